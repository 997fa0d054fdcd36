using Valvavan.SDK.Communication.HES.DTO;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.HES.Client
{
    public interface IHesApiRequests
    {
        Task RegisterWorkstationRequest(string serverUrl, WorkstationInfoDTO workstationInfoDto);
        Task<string> GetChallengeRequest(string serverUrl);
        Task<string> GetTokenRequest(string serverUrl, TokenCredentialsDTO tokenCredentialsDTO);
    }
}
