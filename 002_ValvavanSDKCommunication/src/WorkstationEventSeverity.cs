/*
 * Info is 0, so a default severity reads as Info; Error is 1 and Warning is 2.
 */
namespace Valvavan.SDK.Communication
{
    public enum WorkstationEventSeverity
    {
        Info,
        Error,
        Warning
    }
}
