namespace LordeVio.Services
{
    /// <summary>
    /// One monitor the stage output goes to: its device key and bounds in physical pixels on the
    /// virtual desktop.
    /// </summary>
    public sealed record StageMonitorTarget(string DeviceKey, int LeftPx, int TopPx, int WidthPx, int HeightPx);
}
