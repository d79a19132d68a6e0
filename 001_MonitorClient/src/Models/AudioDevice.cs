namespace Monitor.Common.Models;

/// <summary>
/// An active audio endpoint and the default roles it holds, as Utilities.GetAudioDevices reports it.
/// </summary>
public class AudioDevice
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string DataFlow { get; set; }
    public bool IsDefaultCommunicationsDevice { get; set; }
    public bool IsDefaultConsoleDevice { get; set; }
    public bool IsDefaultMultimediaDevice { get; set; }
}
