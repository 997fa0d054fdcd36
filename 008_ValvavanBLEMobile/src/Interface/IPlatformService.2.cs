/*
 * Starts and stops a platform foreground service, both asynchronously.
 */
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Interface;

public interface IPlatformService
{
    Task StartForegroundServiceAsync();
    Task StopForegroundServiceAsync();

}
