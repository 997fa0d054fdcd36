
/*
 * A FIDO2 credential with relying-party id, user handle, signature counter and raw key bytes. It
 * does not implement IEntity, so FileManager<T> cannot store it. DisplayName starts as an empty
 * string, not null.
 */
namespace CyneZa.DAL.Entities
{
    public class Fido2Credential
    {
        public string Id { get; set; }
        public string CredentialId { get; set; }
        public string RpId { get; set; }
        public string ServiceName { get; set; }
        public byte[] UserHandle { get; set; }
        public uint Counter { get; set; }
        public byte[] Keys { get; set; }
        public string DisplayName { get; set; } = "";
    }
}
