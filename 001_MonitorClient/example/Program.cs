using System.ComponentModel;
using Monitor.Client;

// The client's part: list what can be recorded, then stream the encoder command given on the command
// line through a BackgroundWorker until it ends or Enter cancels it.
Console.WriteLine("Displays:");
foreach (var display in Utilities.GetVideoDevices())
{
    Console.WriteLine($"  {display.DisplayName} {display.Bounds} working area {display.WorkingArea} primary {display.IsPrimarySceeen} scale {display.Scale} offset {display.ScaledOffsetX},{display.OffsetY}");
}

Console.WriteLine("Audio endpoints:");
try
{
    foreach (var audio in Utilities.GetAudioDevices())
    {
        Console.WriteLine($"  {audio.DataFlow} {audio.DisplayName} [{audio.Id}] console {audio.IsDefaultConsoleDevice} multimedia {audio.IsDefaultMultimediaDevice} communications {audio.IsDefaultCommunicationsDevice}");
    }
}
catch (NoAudioDevicesException e)
{
    Console.WriteLine($"  {e.Message}");
}

var dshowDevices = Utilities.GetDshowDevices();
Console.WriteLine("DirectShow devices:");
foreach (var device in dshowDevices)
{
    Console.WriteLine($"  {device.DeviceType} ({device.DeviceTypeId}) {device.DeviceName}");
}

Console.WriteLine($"Encoder present: {Utilities.IsEncoderPresent()}");
if (args.Length == 0)
{
    return;
}

var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
var completed = new TaskCompletionSource<string>();
string result = null;
worker.DoWork += (sender, e) => result = Utilities.StartEncoderProcess(string.Join(" ", args), worker, e);
worker.ProgressChanged += (sender, e) => Console.WriteLine($"progress: {e.UserState}");
worker.RunWorkerCompleted += (sender, e) => completed.SetResult(result);
worker.RunWorkerAsync();

Console.WriteLine("Streaming; Enter cancels.");
var enter = Task.Run(() => Console.ReadLine() != null);
if (Task.WaitAny(completed.Task, enter) == 1 && enter.Result)
{
    worker.CancelAsync();
}

Console.WriteLine($"Result: {completed.Task.Result}");
try
{
    Console.WriteLine($"Encoder running: {Utilities.IsEncoderRunning()}");
}
catch (InvalidOperationException e)
{
    // Under Mono an encoder that was just killed is listed until it is reaped, and reading its name
    // then throws; once it is gone, the question has an answer.
    Console.WriteLine($"Encoder running: {e.Message}");
    Thread.Sleep(500);
    Console.WriteLine($"Encoder running: {Utilities.IsEncoderRunning()}");
}
