namespace Shoozla.DataModel
{
    using System;

    /// <summary>
    /// Event Argument Class for Interface IProgressOperation
    /// </summary>
    public class ProgressOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message for a running operation.</value>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum possible state of a running operation.</value>
        public int Maximum
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current value.</value>
        public int Current
        {
            get; 
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressOperationEventArgs"/> class.
        /// </summary>
        /// <param name="current">The current value of an operation.</param>
        /// <param name="maximum">The maximum of an operation.</param>
        /// <param name="messageData">The message of an operation.</param>
        public ProgressOperationEventArgs(int current, int maximum, string messageData)
        {
            this.Message = messageData;
            this.Maximum = maximum;
            this.Current = current;
        }
    }
}
