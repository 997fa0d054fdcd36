/*
 * Opens a named background task held as an IDisposable, and describes current conditions as text.
 */
namespace Valvavan.BLE.Mobile.Interface
{
    public interface IKeepaliveHost
    {
        IDisposable BeginBackgroundTask(string name);
        string DescribeConditions();
    }
}
