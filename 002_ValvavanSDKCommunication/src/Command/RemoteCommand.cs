/*
 * Wraps a prebuilt frame as Data without copying or padding.
 */
namespace Valvavan.SDK.Communication.Command
{
    sealed class RemoteCommand : CommandBase
    {
        public RemoteCommand(byte[] data)
        {
            Data = data;
        }
    }
}
