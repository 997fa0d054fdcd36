using CyneZa.Models.Workstations;

namespace CyneZa.Models
{
    public class GenericOperationModel
    {
        public bool IsVeryFirstRegistrationOperation { get; }
        public bool StartImmediately { get; set; }
        /// <summary>Operation title.</summary>
        public string Title { get; }
        /// <summary>Operation description.</summary>
        public string Info { get; }
        /// <summary>Task that will be executed during the operation.</summary>
        public Func<Task<OperationResult>> OperationTask { get; }
        /// <summary>Task that will be executed if operation is successful.</summary>
        public Func<Task> OnSuccessTask { get; }
        /// <summary>Task that will be executed if OperationTask fails.</summary>
        public Func<Task> OnErrorTask { get; }
        public bool HideBackButton { get; }

        // True when the workstation has shared accounts available for selection.
        public bool HasSharedAccountsAvailable { get; set; }

        // Transport context for the shared-account selection flow; null when not available.
        public SharedAccountSelectionParams SharedAccountsContext { get; set; }

        public GenericOperationModel(
            string title, 
            string info, 
            Func<Task<OperationResult>> operationTask, 
            Func<Task> onSuccessTask, 
            Func<Task> onErrorTask = null,
            bool isVeryFirstRegistrationOperation = false,
            bool startImmediately = false,
            bool hideBackButton = false)
        {
            Title = title;
            Info = info;
            OperationTask = operationTask;
            OnSuccessTask = onSuccessTask;
            OnErrorTask = onErrorTask;
            IsVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;
            StartImmediately = startImmediately;
            HideBackButton = hideBackButton;
        }
    }
}
