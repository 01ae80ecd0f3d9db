/*
 * Declares delegate types that each take a sender and an event-argument object; three take plain
 * EventArgs, while the history and transfer pairs each split into progress and completion
 * delegates with their own argument types.
 */
using System;

namespace Pelratec.BasisTransport
{
    public delegate void ComPortChangedEventHandler(object sender, EventArgs e);
    public delegate void DatabaseChangedEventHandler(object sender, EventArgs e);
    public delegate void GetHistoryCompletedEventHandler(object sender, GetHistoryCompletedEventArgs e);
    public delegate void GetHistoryProgressChangedEventHandler(object sender, GetHistoryProgressEventArgs e);
    public delegate void LoggedInChangedEventHandler(object sender, EventArgs e);
    public delegate void TransferCompletedEventHandler(object sender, TransferCompletedEventArgs e);
    public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressEventArgs e);
}
