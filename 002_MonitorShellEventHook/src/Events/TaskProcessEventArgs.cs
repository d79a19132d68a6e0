using System;

namespace Monitor.ShellEventHook.Events
{
    /// <summary>
    /// Carries a single TaskProcessEvent to handlers. The property stays settable after
    /// construction.
    /// </summary>
    public class TaskProcessEventArgs : EventArgs
    {
        public TaskProcessEventArgs(TaskProcessEvent taskProcessEvent)
        {
            this.TaskProcessEvent = taskProcessEvent;
        }

        public TaskProcessEvent TaskProcessEvent { get; set; }
    }
}
