using System;

namespace Monitor.ShellEventHook
{
    public enum TaskEventType
    {
        /// <summary>
        /// Explicit values keep the numbers stable if they are stored or compared as integers.
        /// </summary>
        TaskOpened = 0,
        TaskClosed = 1,
        TaskActivated = 2,
        TaskTitleChanged = 3
    }

    /// <summary>
    /// Holds the owner process id alongside a child process id.
    /// </summary>
    internal struct WINDOWINFO
    {
        public UInt32 ownerpid;
        public UInt32 childpid;
    }
}
