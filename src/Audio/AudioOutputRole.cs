namespace LordeVio.Audio
{
    /// <summary>
    /// The three outputs of the engine, each on a sound card of its own choice: the stage
    /// speakers, the aux ("3rd output", an on-stage speaker) and the headphone preview.
    /// </summary>
    public enum AudioOutputRole
    {
        Stage,
        Aux,
        Preview
    }
}
