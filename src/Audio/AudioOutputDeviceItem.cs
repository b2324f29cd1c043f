namespace LordeVio.Audio
{
    /// <summary>
    /// One row of the output device list; Index -1 with an empty DeviceId is the system default.
    /// </summary>
    public sealed record AudioOutputDeviceItem(int Index, string DisplayName, string DeviceId);
}
