// Stand-in for Windows' audio endpoints, which NAudio.Wasapi reaches through COM: namespace
// NAudio.CoreAudioApi with only the members that Monitor.Client's Utilities calls. The endpoints come
// from the devices file named by the environment variable STUB_DEVICES: each "render NAME" or
// "capture NAME" line is an active endpoint with its own ID. The default endpoint of a flow, for every
// role, is its first; a flow with none throws a COMException, as on Windows.
using System.Runtime.InteropServices;

namespace NAudio.CoreAudioApi;

public enum DataFlow { Render, Capture, All }

public enum Role { Console, Multimedia, Communications }

public enum DeviceState { Active = 1 }

public class MMDevice : IDisposable
{
    internal MMDevice(string id, string deviceFriendlyName, DataFlow dataFlow)
    {
        ID = id;
        DeviceFriendlyName = deviceFriendlyName;
        DataFlow = dataFlow;
    }

    public string ID { get; }
    public string DeviceFriendlyName { get; }
    public DataFlow DataFlow { get; }

    public void Dispose()
    {
    }
}

public class MMDeviceEnumerator : IDisposable
{
    private const int ElementNotFound = unchecked((int)0x80070490);

    public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
    {
        return ReadEndpoints().FirstOrDefault(device => device.DataFlow == dataFlow)
            ?? throw new COMException($"No {dataFlow} endpoint for {role}", ElementNotFound);
    }

    public List<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
    {
        return ReadEndpoints().Where(device => dataFlow == DataFlow.All || device.DataFlow == dataFlow).ToList();
    }

    public void Dispose()
    {
    }

    private static List<MMDevice> ReadEndpoints()
    {
        var endpoints = new List<MMDevice>();
        var path = Environment.GetEnvironmentVariable("STUB_DEVICES");
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return endpoints;
        }

        var lines = File.ReadAllLines(path);
        for (int i = 0; i < lines.Length; i++)
        {
            var parts = lines[i].Split(new[] { ' ' }, 2);
            if (parts.Length == 2 && (parts[0] == "render" || parts[0] == "capture"))
            {
                var flow = parts[0] == "render" ? DataFlow.Render : DataFlow.Capture;
                endpoints.Add(new MMDevice($"{{stub.{parts[0]}}}.{i + 1}", parts[1].Trim(), flow));
            }
        }

        return endpoints;
    }
}
