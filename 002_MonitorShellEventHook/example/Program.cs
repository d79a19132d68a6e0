using System;
using Monitor.ShellEventHook;
using Monitor.ShellEventHook.Events;
using Monitor.ShellEventHook.Utils;

// Labels a foreground window as the hook's caller does, then hands a task event to its handler.
if (args.Length != 4)
{
    Console.Error.WriteLine("usage: <process name> <process path> <window title> <web address>");
    return 1;
}

var (name, path, title, url) = (args[0], args[1], args[2], args[3]);
var process = SanitiseExtensions.SanitiseProcessName(name);

Console.WriteLine($"process label:     {process}");
Console.WriteLine($"process file name: {SanitiseExtensions.SanitiseProcessName(name, path)}");
Console.WriteLine($"application title: {SanitiseExtensions.SanitiseApplicationTitle(process, title)}");
Console.WriteLine($"website title:     {SanitiseExtensions.SanitiseWebsiteTitle(title)}");
Console.WriteLine($"website host:      {SanitiseExtensions.SanitiseWebsiteUrl(url)}");
Console.WriteLine($"website id:        {SanitiseExtensions.UrlToIdentifier(url, title)}");

EventHandler<TaskProcessEventArgs> taskEvent = (sender, e) =>
    Console.WriteLine($"task event:        {e.TaskProcessEvent.EventType} {e.TaskProcessEvent.ProcessName} \"{e.TaskProcessEvent.WindowTitle}\"");
taskEvent(null, new TaskProcessEventArgs(new TaskProcessEvent
{
    EventType = TaskEventType.TaskActivated,
    ProcessName = process,
    WindowTitle = title
}));
return 0;
