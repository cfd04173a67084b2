/*
 * Carries one line of progress text from DatabaseMaintainanceTool.NewMessage.
 */
using System;

namespace RentaZo.CP.LogDatabaseCleanup.Lib
{
    public class NewMessageEventArgs : EventArgs
    {
        public NewMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
