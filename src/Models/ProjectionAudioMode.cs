namespace LordeVio.Models
{
    /// <summary>
    /// How loud a projection video plays on stage. Saved by name in project files and parsed by
    /// name (ignoring case) from command parameters, so the member names are part of the file
    /// format.
    /// </summary>
    public enum ProjectionAudioMode
    {
        Muted,
        BackgroundLow,
        FullVolume
    }
}
