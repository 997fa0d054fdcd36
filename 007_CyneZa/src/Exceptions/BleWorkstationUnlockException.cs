using CyneZa.Modules.Ble;

namespace CyneZa.Exceptions
{
    // This exception is not derived from ServerActionException to prevent cloud actions upon BLE unlock failure
    class BleWorkstationUnlockException : Exception
    {
        public BleCommandErrorCodes ErrorCode { get; }

        public BleWorkstationUnlockException(string errorMessage) : base(errorMessage)
        {
            ErrorCode = BleCommandErrorCodes.UnknownError;
        }

        public BleWorkstationUnlockException(BleCommandErrorCodes errorCode, string errorMessage) : base(errorMessage)
        {
            ErrorCode = errorCode;
        }
    }
}
