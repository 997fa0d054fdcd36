/*
 * Entry points that start workflows from scanned or linked text. Each takes the raw string, and
 * StartWsSpecificUnlockWorkflow also receives a preselected account plus the workstation id and
 * name.
 */
using CyneZa.Models;

namespace CyneZa.Interfaces.Modules;

public interface IFlowsDirector
{
    Task StartWorkflow(string scannedText);
    Task StartRegistrationWorkflow(string scannedText);
    Task<bool> TryStartRegistrationWorkflowFromLink(string scannedText);
    Task StartPCAccountCreationWorkflow(string scannedText);
    Task StartWorkflowFromLink(string scannedText);  // Handles all link types (unlock/migration/registration)
    Task StartWsSpecificUnlockWorkflow(string scannedText, Models.Workstations.WsBaseCredentialsModel specificAccount, string workstationId, string workstationName);

}
