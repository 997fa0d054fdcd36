using System.Diagnostics.CodeAnalysis;

namespace CyneZa.Models
{
    public class PhoneInfo
    {
        public string Id { get; set; }
        public string Model { get; set; }
        public string OsVersion { get; set; }
        public string CurrentAppVersion { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        public override bool Equals(object obj)
        {

            if (obj == null)
            {
                return false;
            }

            var objTyped = obj as PhoneInfo;
            return objTyped != null
                && objTyped.OsVersion == OsVersion
                && objTyped.CurrentAppVersion == CurrentAppVersion
                && objTyped.Model == Model
                && objTyped.Id == Id;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode() => HashCode.Combine(Id, Model, OsVersion, CurrentAppVersion);
    }
}
