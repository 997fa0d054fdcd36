namespace Valvavan.SDK.Communication.NamedPipes
{
    /// <summary>
    /// Represents result of command execution.
    /// </summary>
    public class TaskResult
    {
        #region Properties

        /// <summary>
        /// Defines if execution is successful or not.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Preview error message.
        /// Human readable error message. Can be shown on the UI.
        /// </summary>
        public string ErrorMessage { get; set; }

        #endregion Properties
    }
}
