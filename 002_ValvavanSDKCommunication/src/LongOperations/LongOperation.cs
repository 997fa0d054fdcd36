using System;

namespace Valvavan.SDK.Communication.LongOperations
{
    /// <summary>
    /// Represents long client operation like enrollment of the credential or introduction of the device.
    /// Allows to subscribe to the progress changes.
    /// </summary>
    public sealed class LongOperation
    {        
        double _progress;
        readonly double EPSILON = 0.01;

        /// <summary>
        /// Indicates that operation is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Current progress of the operation.
        /// </summary>
        public double Progress
        {
            get => _progress;
            set
            {
                if (Math.Abs(_progress - value) > EPSILON)
                {
                    _progress = value;
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Raises when progress changed.
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Mark operation as running.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Mark operation as completed.
        /// </summary>
        public void Done()
        {
            IsRunning = false;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
