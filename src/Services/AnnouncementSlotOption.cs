namespace LordeVio.Services;

/// <summary>
/// A foyer announcement slot the last generated sound can be assigned to, by minutes before the
/// show starts (0 is the start itself).
/// </summary>
public sealed record AnnouncementSlotOption(int MinutesBefore, string Label);
