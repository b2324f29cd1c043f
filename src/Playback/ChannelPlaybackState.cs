namespace LordeVio.Playback
{
    /// <summary>
    /// What a channel is doing. Stopping is the short moment a stop (or a vinyl brake) has begun
    /// and the sound is not yet gone; after any stop the track stays loaded as Cued.
    /// </summary>
    public enum ChannelPlaybackState
    {
        Stopped,
        Cued,
        Playing,
        Paused,
        FadingIn,
        FadingOut,
        Stopping
    }
}
