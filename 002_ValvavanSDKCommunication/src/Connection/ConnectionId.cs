/*
 * Identifies a connection by a string id plus a byte provider value and gives it value equality
 * over just those two. The equality operators settle null and same-instance cases by reference
 * before handing off to Equals.
 */
namespace Valvavan.SDK.Communication.Connection 
{
    public sealed class ConnectionId
    {
        private string _deviceName;
        public string Id { get; }
        public byte IdProvider { get; }
        /// <summary>
        /// The name is left out of equality and hashing, so renaming a connection never changes its
        /// identity.
        /// </summary>
        public string DeviceName { get { return _deviceName ?? Id; } set { _deviceName = value; } }

        public ConnectionId(string id, byte idProvider)
        {
            Id = id;
            IdProvider = idProvider;
        }

        public static bool operator ==(ConnectionId obj1, ConnectionId obj2)
        {
            // Two nulls end here as equal, which lets the null test inside Equals finish without
            // recursing.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (ReferenceEquals(obj1, null))
            {
                return false;
            }
            if (ReferenceEquals(obj2, null))
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(ConnectionId obj1, ConnectionId obj2)
        {
            return !(obj1 == obj2);
        }

        public bool Equals(ConnectionId other)
        {
            if (other == (ConnectionId)null) return false;

            return this.Id == other.Id && this.IdProvider == other.IdProvider;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConnectionId);
        }

        public override int GetHashCode()
        {
            // Concatenation turns the byte into text, e.g. Id "dev" with IdProvider 3 hashes
            // "dev3", so equal pairs always share a hash.
            return (Id + IdProvider).GetHashCode();
        }
    }
}
