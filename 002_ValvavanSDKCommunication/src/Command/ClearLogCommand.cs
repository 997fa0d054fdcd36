/*
 * Builds a header-only 0xA0FC frame; no length or payload follows the code.
 */
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;

namespace Valvavan.SDK.Communication.Command
{
    sealed class ClearLogCommand : CommandBase
    {
        public ClearLogCommand()
        {
            Data = CreateData(MESSAGE_HEADER_LEN);
            PutValue((ushort)0xA0FC, true);
        }
    }
}
