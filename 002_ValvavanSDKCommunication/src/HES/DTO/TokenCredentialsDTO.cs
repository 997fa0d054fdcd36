/*
 * Three strings sent together: a recipient id, a token challenge and a signature.
 */
namespace Valvavan.SDK.Communication.HES.DTO
{
    public class TokenCredentialsDTO
    {
        public string RecipientId { get; set; }
        public string TokenChallenge { get; set; }
        public string Signature { get; set; }
    }
}
