using System.Collections.ObjectModel;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// One row of the studio's on-screen keyboard, left to right.
    /// </summary>
    public sealed class VisualKeyboardRow
    {
        public ObservableCollection<VisualKeycapItem> Keys { get; } = new();
    }
}
