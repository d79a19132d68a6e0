/*
 * Gathers descriptions of the machine's displays, audio endpoints and DirectShow devices, and
 * controls the external encoder executable. Display entries come from Windows Forms screens, with
 * a per-monitor scale read through GDI device capabilities. Audio entries come from NAudio's Core
 * Audio enumerator and are flagged against three default endpoints. DirectShow devices are found
 * by launching the encoder with a device-listing command and parsing quoted names from its
 * standard error. Both encoder launchers first kill any process carrying the encoder's name, and
 * the public one streams every stderr line to a BackgroundWorker until the encoder exits or
 * cancellation is requested.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Monitor.Common.Models;
using NAudio.CoreAudioApi;
using VideoDevice = Monitor.Common.Models.VideoDevice;

namespace Monitor.Client;

public static class Utilities
{
    #region Video Capture Devices
    [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", CharSet = CharSet.Unicode)]
    private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    /// <summary>
    /// Index values passed to GetDeviceCaps: VERTRES yields the logical vertical resolution and
    /// DESKTOPVERTRES the physical one, and their ratio is used as the display scale.
    /// </summary>
    public enum DeviceCap
    {
        VERTRES = 10,
        DESKTOPVERTRES = 117
    }

    /// <summary>
    /// Get all VideoDevices currently available on the users computer
    /// </summary>
    /// <exception cref="CaptureDeviceException"></exception>
    public static List<VideoDevice> GetVideoDevices()
    {
        var videoDevices = new List<VideoDevice>();

        // Names are assigned in Screen.AllScreens order starting at 1, so the first screen becomes
        // DISPLAY1 and the second DISPLAY2, whatever Windows itself calls them.
        int deviceIndex = 1;

        // This lookup sits outside the try block, so an error here propagates as it is and is not
        // wrapped in CaptureDeviceException.
        var primary = Screen.AllScreens.First(x => x.Primary);
        
        foreach (var screen in Screen.AllScreens)
        {
            try
            {
                // The scaled resolution is copied straight from Bounds, while both offsets start
                // at the working-area origin and may be adjusted below.
                VideoDevice videoDevice = new()
                {
                    DisplayName = $"DISPLAY{deviceIndex}",
                    Bounds = screen.Bounds.ToString(),
                    Type = screen.GetType().ToString(),
                    WorkingArea = screen.WorkingArea.ToString(),
                    IsPrimarySceeen = screen.Primary,
                    Scale = GetDisplayScalingFactor(screen.DeviceName),
                    ScaledResolutionX = screen.Bounds.Width,
                    ScaledResolutionY = screen.Bounds.Height,
                    ScaledOffsetX = screen.WorkingArea.X,
                    OffsetY = screen.WorkingArea.Y
                };

                deviceIndex++;

                // When the primary working area does not start at x = 0, each screen's offset is
                // reduced by its non-working width; for example, a working X of 60 with Bounds
                // width 1920 and working width 1860 gives 60 - 60 = 0.
                if(primary.WorkingArea.X > 0)
                {
                    videoDevice.ScaledOffsetX = videoDevice.ScaledOffsetX -(screen.Bounds.Width - screen.WorkingArea.Width);
                    
                }

                // Subtracting the screen's own working-area Y from itself sets OffsetY to 0 for
                // every screen whenever the primary working area starts below y = 0, for example Y
                // = 40 gives 40 - 40 = 0.
                if (primary.WorkingArea.Y > 0)
                {
                    videoDevice.OffsetY = videoDevice.OffsetY - screen.WorkingArea.Y;
                    
                }
                
                videoDevices.Add(videoDevice);

            }
            catch (Exception e)
            {
                // Any failure while building an entry, including the scale query, is rethrown with
                // the original exception's text embedded in the message instead of passed as an
                // inner exception.
                throw new CaptureDeviceException($"Error getting video device {e}");
            }
        }

        return videoDevices;
    }

    private static float GetScalingFactorForPrimary()
    {
        var g = Graphics.FromHwnd(IntPtr.Zero);
        var desktop = g.GetHdc();
        var logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
        var physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);
        var screenScalingFactor = (float)physicalScreenHeight / logicalScreenHeight;
        return screenScalingFactor;

    }
    [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Unicode)]
    static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);
    [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
    static extern bool DeleteDC(IntPtr hdc);

    /// <summary>
    /// Opens a device context for the named display and returns physical height divided by logical
    /// height; for example 2160 / 1440 gives 1.5. When both queries return 0, 0/0 is NaN and the
    /// method returns 1 instead.
    /// </summary>
    private static float GetDisplayScalingFactor(string displayDeviceName)
    {
        var hdc = CreateDC(displayDeviceName, null,null,IntPtr.Zero);

        var logicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.VERTRES);
        var physicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.DESKTOPVERTRES);
        // The context is deleted as soon as the two height queries are done, before the ratio is
        // computed.
        DeleteDC(hdc);
        var screenScalingFactor = (float)physicalScreenHeight / logicalScreenHeight;
        return float.IsNaN(screenScalingFactor) ? 1:screenScalingFactor;

    }


    #endregion
    
    #region Audio Devices

    /// <summary>
    /// Get all Audio Devices currently available for the users computer
    /// </summary>
    /// <exception cref="NoAudioDevicesException"></exception>
    public static List<AudioDevice> GetAudioDevices()
    {
        var audioDevices = new List<AudioDevice>();
        
        using MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
        
        // Every failure inside this block, such as a failed default-endpoint lookup for one of the
        // three roles, is replaced by a NoAudioDevicesException carrying the default message.
        try
        {
            // These three defaults serve only for ID comparison: capture for communications, and
            // render for both console and multimedia.
            using var communicationDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);
            using var consoleDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            using var multimediaDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        

            // Enumerates active endpoints in both directions, so the list mixes render and capture
            // devices.
            var activeDevices = enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);
            
        
            foreach (var device in activeDevices)
            {
                audioDevices.Add(new AudioDevice
                 {
                     Id = device.ID,
                     DisplayName = device.DeviceFriendlyName,
                     DataFlow = device.DataFlow.ToString(),
                     IsDefaultCommunicationsDevice = device.ID  == communicationDevice.ID,
                     IsDefaultConsoleDevice = device.ID == consoleDevice.ID,
                     IsDefaultMultimediaDevice = device.ID == multimediaDevice.ID
                    

                 });
                // Each endpoint is disposed right after its ID, friendly name and data flow have
                // been copied into the AudioDevice.
                device.Dispose();
                
                
            }

        }
        catch (Exception)
        {
            throw new NoAudioDevicesException();
        }

        // DataFlow.ToString() yields names such as "Render" and "Capture", so the lowercased
        // checks require at least one endpoint of each direction, otherwise the default exception
        // is thrown.
        if(audioDevices.Count == 0 || audioDevices.Where(x=>x.DataFlow.ToLower()=="render").ToList().Count ==0 || audioDevices.Where(x=>x.DataFlow.ToLower() == "capture").ToList().Count == 0)
        {
            throw new NoAudioDevicesException();
        }

        return audioDevices;



    }

     /// <summary>
    /// Get all DShow capture/audio devices for the users computer
    /// </summary>
    public static List<DshowDevice> GetDshowDevices()
    {
        // Asks the encoder to list DirectShow devices against a dummy input; the listing arrives
        // on standard error and is read line by line below.
        string[] input = {
            "-list_devices true",
            $"-f dshow",
            $"-i dummy"
        };

        using var reader = StartEncoderProcess(input);
        
        List<DshowDevice> devices = new List<DshowDevice>();

        // Type ids used below are 1 for video, 2 for audio and 3 for camera; lines are treated as
        // video until the first "(audio)" marker.
        int defaultType = 1;
        string defaultTypeName = "video";

        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            Console.WriteLine(line);
            
            
            if (line.StartsWith("[dshow"))
            {
          
                // The switch to audio is never reset, so every later device line counts as audio.
                if (line.EndsWith("(audio)"))
                {
                    defaultType = 2;
                    defaultTypeName = "audio";
                }

                // Captures the text of the first double-quoted section; when the line has no
                // quotes the group is empty and the line adds nothing.
                var match = Regex.Match(line, @"""([^""]*)""").Groups[1].Value;
                
                if (match != string.Empty)
                {
                    // Removes every "Â" character from the captured name before it is classified.
                    if (Regex.Match(match, @"[Â]").Success)
                    {
                        match = Regex.Replace(match, @"[Â]", String.Empty);
                    }

                    // A name containing "CAM" is recorded as a camera (type 3) unless it also
                    // contains "MICROPHONE"; for example "HD Webcam" becomes a camera, while
                    // "Webcam Microphone" keeps the current default type.
                    if (match.ToUpper().Contains("CAM"))
                    {
                        if (match.ToUpper().Contains("MICROPHONE"))
                        {
                            devices.Add(
                                new DshowDevice
                                {
                                    DeviceTypeId = defaultType,
                                    DeviceType = defaultTypeName,
                                    DeviceName = match
                                });
                        }
                        else
                        {
                            devices.Add(
                                new DshowDevice
                                {
                                    DeviceTypeId = 3,
                                    DeviceType = "camera",
                                    DeviceName = match
                                });
                        }
                    }
                    else
                    {
                        devices.Add(
                            new DshowDevice
                            {
                                DeviceTypeId = defaultType,
                                DeviceType = defaultTypeName,
                                DeviceName = match
                            });
                    }
                }
            }
        }

        // After parsing, any entry whose name contains "@" is removed from the result.
        devices.RemoveAll(device => device.DeviceName.Contains("@"));
        
        return devices;
    }
    #endregion
    #region EncoderProcess

    
    private static string Convert(string text)
    {
        Encoding iso = Encoding.GetEncoding("ISO-8859-1");
        Encoding utf8 = Encoding.UTF8;
        var utf8Bytes = utf8.GetBytes(text);
        var isoBytes = Encoding.Convert(utf8, iso, utf8Bytes);
        return iso.GetString(isoBytes);
    }
    
    /// <summary>
    /// Start a CommandLine_Std_Error process and report all lines of its stream to the passed backgroundworker
    /// </summary>
    /// <param name="streamCommand"></param>
    /// <param name="worker"></param>
    /// <param name="e"></param>
    /// <returns></returns>
    public static string StartEncoderProcess(string streamCommand, BackgroundWorker worker, DoWorkEventArgs e)
    {
        // Errors are returned as "Error: ..." strings rather than thrown, so callers have to
        // inspect the returned text.
        try
        {
            KillEncoderProcesses();

            string[] input = { streamCommand };

            Process process = new Process();

            process.StartInfo.FileName = GetEncoderPath();

            StringBuilder argsBuilder = new StringBuilder();
            foreach (string arg in input)
            {
                // Each argument gets a leading space, so the single command string is passed
                // through with one space in front.
                argsBuilder.Append($" {arg}");
            }

            process.StartInfo.Arguments = argsBuilder.ToString();
            
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;

            if (!process.Start())
            {
                return $"Error Starting Stream Process";
            }

            StreamReader reader = process.StandardError;

            string? line;
            // ReadLine blocks until the encoder writes a line or closes stderr, so the loop lasts
            // as long as the encoder keeps that stream open.
            while ((line = reader.ReadLine()) != null)
            {
                // Cancellation is only checked when a line arrives; a silent encoder is not killed
                // until it writes again.
                if (worker.CancellationPending)
                {
                    // Setting Cancel marks the DoWork result as cancelled for the worker's
                    // completion handler.
                    e.Cancel = true;
                    process.Kill();
                    process.Close();
                    worker.Dispose();
                    worker = null;
                    GC.Collect();
                    return "Process Complete";
                }

                // Progress is always reported as 10 percent, with the raw stderr line as user
                // state.
                worker.ReportProgress(10, line);
            }

            process.Close();

            // The cancelled return inside the loop exits before this point, so a normal end of
            // output usually falls through to "Process Failed".
            if (e.Cancel)
            {
                return "Process Complete";
            }

            return "Process Failed";
        }
        catch (Exception ex)
        {
            return $"Error: {ex}";
        }
    }



    /// <summary>
    ///     Kill all ixrivex_encoder processes
    /// </summary>
    public static void KillEncoderProcesses()
    {
        // One try wraps the whole loop, so the first exception from a Kill ends it and is only
        // written to debug output.
        try
        {
            Process[] processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                if (process.ProcessName == "ixrivex_encoder")
                {
                    process.Kill();
                }
            }
        }
        catch (Exception e)
        {
            Debug.WriteLine($"Error: {e}");
        }
    }

    /// <summary>
    /// Kills every process named like the encoder, waiting for each to exit, and returns (true,
    /// reason) when one is still running afterwards or none could be killed, or (false, reason)
    /// when none remain.
    /// </summary>
    public static (bool ,string)IsEncoderRunning()
    {
        
                var processes = Process.GetProcesses().Where(p => p.ProcessName == "ixrivex_encoder").ToList();

                if(processes.Count > 0)
                {
                    
                    int killed = 0;
                    //try to kill processes
                    foreach (var process in processes)
                    {
                        try
                        {
                            
                           process.Kill();
                           process.WaitForExit();
                           killed++;
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine($"Error: {e}");
                        }
                    }

                    // The process list is re-read after the kills, because a successful Kill on
                    // some processes says nothing about the others.
                    if(killed > 0)
                    {
                         //check for existing processes again
                        var existingProcess = Process.GetProcesses().Where(p => p.ProcessName == "ixrivex_encoder")
                            .FirstOrDefault();

                        if (existingProcess != null)
                        {
                            return (true, "Killed some user processes but there are still encoder processes running");
                        }

                        return (false, "Killed all the processes running for this user so its okay to start another session");
                    }
                    else
                    {
                         return (true, "Processes running and non were killable by the current user");
                    }
                   


                    
                }

                return (false ,"No processes running");
    }

    /// <summary>
    /// The path is built from Environment.CurrentDirectory, so it depends on the working directory
    /// the client was started in, not on the location of its executable.
    /// </summary>
    private static string GetEncoderPath()
    {
        return $"{Environment.CurrentDirectory}\\encoder\\ixrivex_encoder.exe";
    }

    public static bool IsEncoderPresent()
    {
        return File.Exists(GetEncoderPath());
    }
    /// <summary>
    /// Start a new DShow Encoder process reader and return the reader
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
   private static StreamReader? StartEncoderProcess(string[] input)
    {
        // Clears out any running encoder before launching the listing command, which is the same
        // step the public launcher takes first.
        KillEncoderProcesses();
        
        Process process = new Process();

        process.StartInfo.FileName = GetEncoderPath();
        
        StringBuilder argsBuilder = new StringBuilder();
        foreach (string line in input)
        {
            argsBuilder.Append($" {line}");
        }

        process.StartInfo.Arguments = argsBuilder.ToString();

        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        if (!process.Start())
        {
            Console.WriteLine("Error starting");
            return null;
        }

        // Standard error is re-wrapped with an explicit UTF-8 decoder instead of the process's
        // default stderr encoding.
        var reader = new StreamReader(process.StandardError.BaseStream, Encoding.UTF8);

        process.Close();

        return reader;
    }

    #endregion
    
  
    
 
}


/// <summary>
/// Thrown by GetAudioDevices when enumeration fails or finds no render or no capture endpoint; the
/// parameterless constructor's message states that requirement.
/// </summary>
[Serializable]
public class NoAudioDevicesException : Exception
{
    public NoAudioDevicesException()
        : base("At least 1 capture and 1 render device is needed")
    {
    }

    public NoAudioDevicesException(string message)
        : base(message)
    {
    }

    public NoAudioDevicesException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// Thrown by GetVideoDevices when building a display entry fails.
/// </summary>
[Serializable]
public class CaptureDeviceException : Exception
{
    public CaptureDeviceException()
        : base("Error getting capture devices")
    {
    }

    public CaptureDeviceException(string message)
        : base(message)
    {
    }

    public CaptureDeviceException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
