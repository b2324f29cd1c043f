using System;
using LordeVio.Models;

namespace LordeVio.Hotkeys
{
    /// <summary>
    /// A key that belongs to one particular cue or effect pad was pressed. Exactly one of Cue and
    /// EffectPadNumber is set (EffectPadNumber is 0 for a cue).
    /// </summary>
    public sealed class SpecificHotkeyEventArgs : EventArgs
    {
        public SpecificHotkeyEventArgs(CueItem? cue, int effectPadNumber)
        {
            Cue = cue;
            EffectPadNumber = effectPadNumber;
        }

        public CueItem? Cue { get; }
        public int EffectPadNumber { get; }
    }
}
