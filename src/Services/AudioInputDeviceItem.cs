namespace LordeVio.Services;

/// <summary>
/// Generic microphone list row (no NAudio type in view model).
/// </summary>
public sealed record AudioInputDeviceItem(int Index, string DisplayName, string DeviceId);
