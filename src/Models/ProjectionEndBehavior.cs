namespace LordeVio.Models
{
    /// <summary>
    /// What the stage shows when a video ends: its last frame, or the idle picture after a fade.
    /// Saved and parsed by name; an unknown name loads as HoldOnScreen.
    /// </summary>
    public enum ProjectionEndBehavior
    {
        HoldOnScreen,
        BlackoutOnEnd
    }
}
