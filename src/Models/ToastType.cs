namespace LordeVio.Models
{
    /// <summary>
    /// The kind of a toast notification, which picks its colour and icon.
    /// </summary>
    public enum ToastType
    {
        Info,
        Success,
        Warning,
        Error
    }
}
