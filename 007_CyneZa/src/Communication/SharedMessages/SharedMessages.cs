// Messages the phone and the workstation exchange through the server (IHesMessenger binds them by
// class name, ServerMessenger by full name). Each carries the fields the procedures set and read;
// the constructor parameters match the property names so both JSON serializers can rebuild them.
namespace Valvavan.SharedMessages
{
    public interface ISharedMessage
    {
    }
}

namespace Valvavan.SharedMessages.VscProvisioning
{
    public class ProvisionVscAuthSharedMessage : ISharedMessage
    {
        public ProvisionVscAuthSharedMessage(string senderId, string certificateTemplateId, string certificateConfig, string cspName,
            string userName, string domain, string mobileDeviceName, string mobileDeviceId, string token)
        {
            SenderId = senderId;
            CertificateTemplateId = certificateTemplateId;
            CertificateConfig = certificateConfig;
            CspName = cspName;
            UserName = userName;
            Domain = domain;
            MobileDeviceName = mobileDeviceName;
            MobileDeviceId = mobileDeviceId;
            Token = token;
        }

        public string SenderId { get; }
        public string CertificateTemplateId { get; }
        public string CertificateConfig { get; }
        public string CspName { get; }
        public string UserName { get; }
        public string Domain { get; }
        public string MobileDeviceName { get; }
        public string MobileDeviceId { get; }
        public string Token { get; }
    }

    public class SaveVscAuthCredentialsSharedMessage : ISharedMessage
    {
        public SaveVscAuthCredentialsSharedMessage(string senderId, string vscName, string pin, char offlineId)
        {
            SenderId = senderId;
            VscName = vscName;
            Pin = pin;
            OfflineId = offlineId;
        }

        public string SenderId { get; }
        public string VscName { get; }
        public string Pin { get; }
        public char OfflineId { get; }
    }

    public class SaveVscCredentialsReplySharedMessage : ISharedMessage
    {
        public SaveVscCredentialsReplySharedMessage(string senderId, bool success)
        {
            SenderId = senderId;
            Success = success;
        }

        public string SenderId { get; }
        public bool Success { get; }
    }

    public class VscAuthProvisioningFailedSharedMessage : ISharedMessage
    {
        public VscAuthProvisioningFailedSharedMessage(string senderId)
        {
            SenderId = senderId;
        }

        public string SenderId { get; }
    }

    public class ProvisioningInProgressSharedMessage : ISharedMessage
    {
        public ProvisioningInProgressSharedMessage(string senderId)
        {
            SenderId = senderId;
        }

        public string SenderId { get; }
    }

    public class RenewVscAuthSharedMessage : ISharedMessage
    {
        public RenewVscAuthSharedMessage(string senderId, string mobileDeviceId, string renewRequestId, string vscName, string vscPin,
            string certificateTemplateId, string certificateConfig, string token)
        {
            SenderId = senderId;
            MobileDeviceId = mobileDeviceId;
            RenewRequestId = renewRequestId;
            VscName = vscName;
            VscPin = vscPin;
            CertificateTemplateId = certificateTemplateId;
            CertificateConfig = certificateConfig;
            Token = token;
        }

        public string SenderId { get; }
        public string MobileDeviceId { get; }
        public string RenewRequestId { get; }
        public string VscName { get; }
        public string VscPin { get; }
        public string CertificateTemplateId { get; }
        public string CertificateConfig { get; }
        public string Token { get; }
    }

    public class RenewVscAuthReplySharedMessage : ISharedMessage
    {
        public RenewVscAuthReplySharedMessage(string senderId, string renewRequestId, bool renewed)
        {
            SenderId = senderId;
            RenewRequestId = renewRequestId;
            Renewed = renewed;
        }

        public string SenderId { get; }
        public string RenewRequestId { get; }
        public bool Renewed { get; }
    }

    public class RenewInProgressSharedMessage : ISharedMessage
    {
        public RenewInProgressSharedMessage(string senderId)
        {
            SenderId = senderId;
        }

        public string SenderId { get; }
    }

    public class DisableVscAuthSharedMessage : ISharedMessage
    {
        public DisableVscAuthSharedMessage(string senderId, string mobileDeviceId, string vscName)
        {
            SenderId = senderId;
            MobileDeviceId = mobileDeviceId;
            VscName = vscName;
        }

        public string SenderId { get; }
        public string MobileDeviceId { get; }
        public string VscName { get; }
    }

    public class DisableVscAuthReplySharedMessage : ISharedMessage
    {
        public DisableVscAuthReplySharedMessage(string senderId, string vscName)
        {
            SenderId = senderId;
            VscName = vscName;
        }

        public string SenderId { get; }
        public string VscName { get; }
    }

    public class VscAuthDisabledByUserSharedMessage : ISharedMessage
    {
        public VscAuthDisabledByUserSharedMessage(string senderId, string vscName)
        {
            SenderId = senderId;
            VscName = vscName;
        }

        public string SenderId { get; }
        public string VscName { get; }
    }

    public class UpdateOfflineAuthDataSharedMessage : ISharedMessage
    {
        public UpdateOfflineAuthDataSharedMessage(string senderId, string updateRequestId, string mobileDeviceId, char offlineId,
            byte[] hotpSecret, byte codeLength, byte maxCounts, string vscPin, string userName, string domain)
        {
            SenderId = senderId;
            UpdateRequestId = updateRequestId;
            MobileDeviceId = mobileDeviceId;
            OfflineId = offlineId;
            HotpSecret = hotpSecret;
            CodeLength = codeLength;
            MaxCounts = maxCounts;
            VscPin = vscPin;
            UserName = userName;
            Domain = domain;
        }

        public string SenderId { get; }
        public string UpdateRequestId { get; }
        public string MobileDeviceId { get; }
        public char OfflineId { get; }
        public byte[] HotpSecret { get; }
        public byte CodeLength { get; }
        public byte MaxCounts { get; }
        public string VscPin { get; }
        public string UserName { get; }
        public string Domain { get; }
    }

    public class UpdateOfflineAuthDataReplySharedMessage : ISharedMessage
    {
        public UpdateOfflineAuthDataReplySharedMessage(string senderId, string updateRequestId, bool success)
        {
            SenderId = senderId;
            UpdateRequestId = updateRequestId;
            Success = success;
        }

        public string SenderId { get; }
        public string UpdateRequestId { get; }
        public bool Success { get; }
    }
}

namespace Valvavan.SharedMessages.VscProvisioning.EntraId
{
    public class ProvisionEntraIdVscAuthSharedMessage : ISharedMessage
    {
        public ProvisionEntraIdVscAuthSharedMessage(string senderId, string userName, string domain, string mobileDeviceName,
            string mobileDeviceId, string token, string cspName)
        {
            SenderId = senderId;
            UserName = userName;
            Domain = domain;
            MobileDeviceName = mobileDeviceName;
            MobileDeviceId = mobileDeviceId;
            Token = token;
            CspName = cspName;
        }

        public string SenderId { get; }
        public string UserName { get; }
        public string Domain { get; }
        public string MobileDeviceName { get; }
        public string MobileDeviceId { get; }
        public string Token { get; }
        public string CspName { get; }
    }

    public class CreateCertificateForEntraIdSharedMessage : ISharedMessage
    {
        public CreateCertificateForEntraIdSharedMessage(string senderId, string tenantId, string csr)
        {
            SenderId = senderId;
            TenantId = tenantId;
            CSR = csr;
        }

        public string SenderId { get; }
        public string TenantId { get; }
        public string CSR { get; }
    }

    public class CreateCertificateForEntraIdSharedMessageReply : ISharedMessage
    {
        public CreateCertificateForEntraIdSharedMessageReply(string signedCertificate, string caPublicCertificate)
        {
            SignedCertificate = signedCertificate;
            CaPublicCertificate = caPublicCertificate;
        }

        public string SignedCertificate { get; }
        public string CaPublicCertificate { get; }
    }

    public class RenewEntraIdVscAuthSharedMessage : ISharedMessage
    {
        public RenewEntraIdVscAuthSharedMessage(string senderId, string routingId, string renewRequestId, string offlineId,
            string cachedPassword, string token)
        {
            SenderId = senderId;
            RoutingId = routingId;
            RenewRequestId = renewRequestId;
            OfflineId = offlineId;
            CachedPassword = cachedPassword;
            Token = token;
        }

        public string SenderId { get; }
        public string RoutingId { get; }
        public string RenewRequestId { get; }
        public string OfflineId { get; }
        public string CachedPassword { get; }
        public string Token { get; }
    }
}

namespace Valvavan.SharedMessages.Logon
{
    public class UnlockWithVscSharedMessage : ISharedMessage
    {
        public UnlockWithVscSharedMessage(string senderId, string mobileDeviceId, string unlockRequestId, string routingId,
            string vscPin, string userName, string domain, bool isOfflinePasswordUpdateNecessary)
        {
            SenderId = senderId;
            MobileDeviceId = mobileDeviceId;
            UnlockRequestId = unlockRequestId;
            RoutingId = routingId;
            VscPin = vscPin;
            UserName = userName;
            Domain = domain;
            IsOfflinePasswordUpdateNecessary = isOfflinePasswordUpdateNecessary;
        }

        public string SenderId { get; }
        public string MobileDeviceId { get; }
        public string UnlockRequestId { get; }
        public string RoutingId { get; }
        public string VscPin { get; }
        public string UserName { get; }
        public string Domain { get; }
        public bool IsOfflinePasswordUpdateNecessary { get; }
    }

    public class UnlockWithPasswordSharedMessage : ISharedMessage
    {
        public UnlockWithPasswordSharedMessage(string senderId, string unlockRequestId, string routingId, string userName, string password)
        {
            SenderId = senderId;
            UnlockRequestId = unlockRequestId;
            RoutingId = routingId;
            UserName = userName;
            Password = password;
        }

        public string SenderId { get; }
        public string UnlockRequestId { get; }
        public string RoutingId { get; }
        public string UserName { get; }
        public string Password { get; }
    }

    public class UnlockResultSharedMessage : ISharedMessage
    {
        public UnlockResultSharedMessage(string senderId, string unlockRequestId, bool success)
        {
            SenderId = senderId;
            UnlockRequestId = unlockRequestId;
            Success = success;
        }

        public string SenderId { get; }
        public string UnlockRequestId { get; }
        public bool Success { get; }
    }

    public class LockSessionSharedMessage : ISharedMessage
    {
        public LockSessionSharedMessage(string senderId, string lockRequestId)
        {
            SenderId = senderId;
            LockRequestId = lockRequestId;
        }

        public string SenderId { get; }
        public string LockRequestId { get; }
    }

    public class LockResultSharedMessage : ISharedMessage
    {
        public LockResultSharedMessage(string senderId, string lockRequestId)
        {
            SenderId = senderId;
            LockRequestId = lockRequestId;
        }

        public string SenderId { get; }
        public string LockRequestId { get; }
    }
}
