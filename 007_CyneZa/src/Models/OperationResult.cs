/*
 * Outcome of an operation: success flag, title, description, display timeout, optional exception
 * and payload, all fixed in the constructor; only IsReInstallRequired and IsRegisterRequired can
 * change later. ResultDescription defaults to an empty string, and Exception and ResultData
 * default to null.
 */
namespace CyneZa.Models
{
    public class OperationResult
    {
        public bool Success { get; }
        public string ResultTitle { get; }
        public string ResultDescription { get; }
        public int ResultDisplayTimeout { get; }
        public Exception Exception { get; }
        public object ResultData { get; }
        public bool IsReInstallRequired { get; set; }
        public bool IsRegisterRequired { get; set; }

        public OperationResult(bool success,
            string resultTitle,
            int resultDisplayTimeout,
            string resultDescription = "",
            Exception exception = null,
            object resultData = null)
        {
            Success = success;
            ResultTitle = resultTitle;
            ResultDescription = resultDescription;
            ResultDisplayTimeout = resultDisplayTimeout;
            Exception = exception;
            ResultData = resultData;
        }
    }
}
