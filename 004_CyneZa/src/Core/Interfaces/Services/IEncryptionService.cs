/*
 * Declares an async attempt to start encryption from PIN bytes.
 */
using System.Threading.Tasks;

namespace CyneZa.Core.Interfaces.Services;

public interface IEncryptionService
{
    Task<bool> TryInitializeEncryption(byte[] pin);
}
