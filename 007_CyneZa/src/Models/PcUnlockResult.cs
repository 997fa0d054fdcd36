/*
 * Pairs the OperationResult of a PC unlock with the UnlockMethod used; both are set once in the
 * constructor.
 */
using CyneZa.Models.Workstations;

namespace CyneZa.Models
{
    public class PcUnlockResult
    {
        public OperationResult OperationResult { get; }

        public UnlockMethod UnlockMethod { get; }

        public PcUnlockResult(OperationResult operationResult, UnlockMethod unlockMethod)
        {
            OperationResult = operationResult;
            UnlockMethod = unlockMethod;
        }
    }
}
