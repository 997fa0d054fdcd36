using System;

namespace Valvavan.SDK.Communication
{
    public class ValvavanException : Exception
    {
        public ValvavanErrorCode ErrorCode { get; }

        public ValvavanException(ValvavanErrorCode errorCode)
            : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public ValvavanException(ValvavanErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ValvavanException(Exception innerException)
            : base(innerException.Message, innerException)
        {
            ErrorCode = ValvavanErrorCode.UnknownError;
        }

        /// <summary>
        /// Bootloader statuses translate to ValvavanErrorCode by name (see FwBootCommandStatus).
        /// </summary>
        public static void ThrowBootError(byte status)
        {
            var name = ((FwBootCommandStatus)status).ToString();
            if (Enum.IsDefined(typeof(FwBootCommandStatus), status) && Enum.TryParse(name, out ValvavanErrorCode code))
                throw new ValvavanException(code);
            throw new ValvavanException(ValvavanErrorCode.BootUnknownError);
        }

        /// <summary>
        /// Each CryptolibErrorCode plus 0xC8 gives the ValvavanErrorCode of the same name.
        /// </summary>
        public static void ThrowCryptolibError(byte result)
        {
            if (Enum.IsDefined(typeof(CryptolibErrorCode), result))
                throw new ValvavanException((ValvavanErrorCode)(result + 0xC8));
            throw new ValvavanException(ValvavanErrorCode.CryptolibUnknownError);
        }
    }
}
