namespace Monitor.Common.Models;

/// <summary>
/// A display as Utilities.GetVideoDevices reports it.
/// </summary>
public class VideoDevice
{
    public string DisplayName { get; set; }
    public string Bounds { get; set; }
    public string Type { get; set; }
    public string WorkingArea { get; set; }
    public bool IsPrimarySceeen { get; set; }
    public float Scale { get; set; }
    public int ScaledResolutionX { get; set; }
    public int ScaledResolutionY { get; set; }
    public int ScaledOffsetX { get; set; }
    public int OffsetY { get; set; }
}
