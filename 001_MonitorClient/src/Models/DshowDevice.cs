namespace Monitor.Common.Models;

/// <summary>
/// A DirectShow device from the encoder's listing: type 1 video, 2 audio, 3 camera.
/// </summary>
public class DshowDevice
{
    public int DeviceTypeId { get; set; }
    public string DeviceType { get; set; }
    public string DeviceName { get; set; }
}
