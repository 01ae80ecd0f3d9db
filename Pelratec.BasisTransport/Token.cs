using System;

namespace Pelratec.BasisTransport
{
    /// <summary>
    /// Exception thrown when the user presses the 'Cancel' button on an operation.
    /// </summary>
    public class UserCancelledOperationException : Exception
    {
        public UserCancelledOperationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// EventArgs class for transfer progress notification events.
    /// </summary>
    public class TransferProgressEventArgs : EventArgs
    {
        public string MainStatusString;
        /// <summary>
        /// Reports a progress change; BarValue is meant to be read against BarMaxRange.
        /// </summary>
        public bool ResetProgress;
        public int BarValue;
        public int BarMaxRange;
        public Exception Result;
    }

    /// <summary>
    /// EventArgs class for transfer completed events.
    /// </summary>
    public class TransferCompletedEventArgs : System.ComponentModel.RunWorkerCompletedEventArgs
    {
        /// <summary>
        /// Not set by the constructor; it stays false unless the sender assigns it after
        /// construction.
        /// </summary>
        public bool IsTokenDbFull;

        /// <summary>
        /// Passes result, error and cancelled straight to RunWorkerCompletedEventArgs, so handlers
        /// read them through its Result, Error and Cancelled properties.
        /// </summary>
        public TransferCompletedEventArgs(Object result, Exception error, bool cancelled) : base(result, error, cancelled)
        {
        }
    }

    /// <summary>
    /// EventArgs class for get history progress notification events.
    /// </summary>
    public class GetHistoryProgressEventArgs : EventArgs
    {
        public string MainStatusString;
        public bool ResetProgress;
        public int BarValue;
        public int BarMaxRange;
        public System.Exception Result;
    }

    /// <summary>
    /// EventArgs class for get history completed events.
    /// </summary>
    public class GetHistoryCompletedEventArgs : System.ComponentModel.RunWorkerCompletedEventArgs
    {
        public GetHistoryCompletedEventArgs(Object result, Exception error, bool cancelled)
            : base(result, error, cancelled)
        {
        }
    }

    /// <summary>
    /// Represents a token.
    /// </summary>
    public class Token
    {
        public int CardId;
        /// <summary>
        /// Unsigned, unlike CardId, so a time-zone number can never be negative.
        /// </summary>
        public uint TzId;

        /// <summary>
        /// Both fields start at zero; the assignments match the default values C# already gives
        /// them.
        /// </summary>
        public Token()
        {
            CardId = 0;
            TzId = 0;
        }
    }
}
