namespace Monitor.ShellEventHook.Events
{
    /// <summary>
    /// A task window event: what happened, to which process, under which window title.
    /// </summary>
    public class TaskProcessEvent
    {
        public TaskEventType EventType { get; set; }

        public string ProcessName { get; set; }

        public string WindowTitle { get; set; }
    }
}
