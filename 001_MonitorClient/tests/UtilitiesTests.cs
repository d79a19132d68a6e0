using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using Monitor.Client;
using Xunit;

namespace Monitor.Client.Tests;

// The jobs share the devices file (STUB_DEVICES), the encoder and the working directory, so the tests
// run one at a time, in one class. They run where the build put the stand-ins: encoder/ under the
// working directory, libgdi32.so beside Monitor.Client.dll.
public class UtilitiesTests
{
    private const string Endless = "-re -f lavfi -i testsrc=size=160x120:rate=10 -t 30 -f null -";

    [Fact]
    public void DisplaysFollowTheScreens()
    {
        var displays = Utilities.GetVideoDevices();

        Assert.Equal(new[] { "DISPLAY1", "DISPLAY2" }, displays.Select(d => d.DisplayName));
        Assert.Equal(new[] { true, false }, displays.Select(d => d.IsPrimarySceeen));
        Assert.Equal(new[] { (1280, 1024), (800, 600) }, displays.Select(d => (d.ScaledResolutionX, d.ScaledResolutionY)));
        Assert.All(displays, d => Assert.Equal(1f, d.Scale));
        Assert.Equal("{X=0,Y=0,Width=1280,Height=1024}", displays[0].Bounds);
    }

    [Fact]
    public void AudioEndpointsCarryTheirDefaultRoles()
    {
        UseDevices("render Speakers", "capture Microphone", "render Headphones", "capture Line In");

        var endpoints = Utilities.GetAudioDevices();

        Assert.Equal(
            new[]
            {
                ("Render", "Speakers", true, true, false),
                ("Capture", "Microphone", false, false, true),
                ("Render", "Headphones", false, false, false),
                ("Capture", "Line In", false, false, false)
            },
            endpoints.Select(a => (a.DataFlow, a.DisplayName, a.IsDefaultConsoleDevice, a.IsDefaultMultimediaDevice, a.IsDefaultCommunicationsDevice)));
        Assert.Equal(4, endpoints.Select(a => a.Id).Distinct().Count());
    }

    [Theory]
    [InlineData("render Speakers")]
    [InlineData("capture Microphone")]
    public void AudioNeedsOneRenderAndOneCaptureEndpoint(string device)
    {
        UseDevices(device);

        Assert.Throws<NoAudioDevicesException>(() => Utilities.GetAudioDevices());
    }

    [Fact]
    public void DshowDevicesAreReadFromTheEncoderListing()
    {
        UseDevices("video screen-capture-recorder", "video USB Camera", "capture Microphone (USB Audio)", "render Speakers");

        var devices = Utilities.GetDshowDevices();

        Assert.Equal(
            new[] { (1, "video", "screen-capture-recorder"), (3, "camera", "USB Camera"), (2, "audio", "Microphone (USB Audio)") },
            devices.Select(d => (d.DeviceTypeId, d.DeviceType, d.DeviceName)));
    }

    [Fact]
    public void DshowCameraMicrophonesStayAudioAndNamesWithAtAreDropped()
    {
        UseDevices("video Desk @ Home", "capture Webcam Microphone", "capture Line In");

        var devices = Utilities.GetDshowDevices();

        Assert.Equal(
            new[] { (2, "audio", "Webcam Microphone"), (2, "audio", "Line In") },
            devices.Select(d => (d.DeviceTypeId, d.DeviceType, d.DeviceName)));
    }

    [Fact]
    public void EncoderLinesReachTheWorkerUntilTheStreamEnds()
    {
        var (result, lines) = Stream("-f lavfi -i testsrc=duration=1:size=160x120:rate=10 -f null -", cancel: false);

        Assert.Equal("Process Failed", result);
        Assert.True(SpinWait.SpinUntil(() => lines.Any(l => l.StartsWith("frame=")), 5000));
    }

    [Fact]
    public void CancelledStreamStopsTheEncoderAndReturnsProcessComplete()
    {
        var (result, _) = Stream(Endless, cancel: true);

        // Process.Kill signals and returns: the encoder is listed until it is reaped.
        var stopped = SpinWait.SpinUntil(() => !EncoderListed(), 5000);
        Utilities.KillEncoderProcesses();
        Assert.True(stopped);
        Assert.Equal("Process Complete", result);
    }

    [Fact]
    public void KilledEncodersAreNoLongerRunning()
    {
        var streaming = Task.Run(() => Stream(Endless, cancel: false));
        Assert.True(SpinWait.SpinUntil(EncoderListed, 5000));

        Utilities.KillEncoderProcesses();

        Assert.Equal("Process Failed", streaming.Result.Result);
        Assert.True(SpinWait.SpinUntil(() => !EncoderListed(), 5000));
        Assert.Equal((false, "No processes running"), Utilities.IsEncoderRunning());
    }

    [Fact]
    public void EncoderIsFoundUnderTheWorkingDirectory()
    {
        var workingDirectory = Environment.CurrentDirectory;
        Assert.True(Utilities.IsEncoderPresent());
        try
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Assert.False(Utilities.IsEncoderPresent());
        }
        finally
        {
            Environment.CurrentDirectory = workingDirectory;
        }
    }

    private static void UseDevices(params string[] devices)
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, devices);
        Environment.SetEnvironmentVariable("STUB_DEVICES", path);
    }

    // Runs the command as the client does: StartEncoderProcess inside a BackgroundWorker's DoWork,
    // cancelled at its first progress line when asked.
    private static (string Result, ConcurrentQueue<string> Lines) Stream(string command, bool cancel)
    {
        var lines = new ConcurrentQueue<string>();
        var completed = new ManualResetEventSlim();
        var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        string result = null;
        worker.DoWork += (sender, e) => result = Utilities.StartEncoderProcess(command, worker, e);
        worker.ProgressChanged += (sender, e) =>
        {
            lines.Enqueue((string)e.UserState);
            if (cancel)
            {
                worker.CancelAsync();
            }
        };
        worker.RunWorkerCompleted += (sender, e) => completed.Set();
        Task.Run(() => worker.RunWorkerAsync());

        Assert.True(completed.Wait(30000));
        return (result, lines);
    }

    private static bool EncoderListed()
    {
        return Process.GetProcesses().Any(p =>
        {
            try
            {
                return p.ProcessName == "ixrivex_encoder";
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        });
    }
}
