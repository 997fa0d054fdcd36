/*
 * Counts incorrect PIN entries behind a synchronous interface by blocking on async calls. Reads go
 * through the authentication service, while writes go directly to secure storage.
 */
using CyneZa.Interfaces.Services;
using CyneZa.MasterKey;
using Microsoft.Maui.Storage;

namespace CyneZa.Services
{
    public sealed class SecureStorageAttemptCounter : IAttemptCounter
    {
        private readonly IAuthenticationService _authenticationService;

        public SecureStorageAttemptCounter(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }
    
        public int Read()
        {
            return _authenticationService.GetCounterForIncorrectPinEntries().GetAwaiter().GetResult();
        }

        public void Write(int count)
        {
            // The count is stored as text because secure storage holds strings, and the call
            // blocks until the write finishes.
            SecureStorage.SetAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY, count.ToString()).GetAwaiter().GetResult();
        }

        public void Reset()
        {
            // A reset clears both the count and the timestamp of the last incorrect entry.
            _authenticationService.ResetCounterForIncorrectPinEntries();
            _authenticationService.RemoveTimestampOfLastIncorrectPinEntry();
        }
    }
}
