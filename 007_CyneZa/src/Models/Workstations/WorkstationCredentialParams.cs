/*
 * Bundles a credential with its workstation for passing as one parameter. The constructor rejects
 * null for either value, although the public setters can replace them later.
 */
namespace CyneZa.Models.Workstations
{
    public class WorkstationCredentialParams
    {
        public WsBaseCredentialsModel Credential { get; set; }
        public WorkstationAccountModel WorkstationModel { get; set; }

        public WorkstationCredentialParams(WsBaseCredentialsModel credential, WorkstationAccountModel workstationModel)
        {
            // Throws ArgumentNullException naming the null argument, so a partly built instance is
            // never returned.
            Credential = credential ?? throw new ArgumentNullException(nameof(credential));
            WorkstationModel = workstationModel ?? throw new ArgumentNullException(nameof(workstationModel));
        }
    }
}
