using LordeVio.Models;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// Base of the window view models (MainViewModel, KeyboardStudioViewModel).
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
