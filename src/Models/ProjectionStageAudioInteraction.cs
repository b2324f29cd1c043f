namespace LordeVio.Models
{
    /// <summary>
    /// What a projection item does to the stage playlist's audio when it goes live. Saved and
    /// parsed by name like ProjectionAudioMode.
    /// </summary>
    public enum ProjectionStageAudioInteraction
    {
        None,
        FadeOutPlaylist,
        DuckStageAudio,
        StopPlaylistImmediate
    }
}
