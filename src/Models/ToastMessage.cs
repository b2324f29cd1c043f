namespace LordeVio.Models
{
    /// <summary>
    /// One notification of the main window's toast list; it leaves the list when its time is up.
    /// </summary>
    public class ToastMessage
    {
        public ToastMessage(string message, ToastType type, double durationSeconds)
        {
            Message = message;
            Type = type;
            DurationSeconds = durationSeconds;
        }

        public string Message { get; }

        public ToastType Type { get; }

        public double DurationSeconds { get; }
    }
}
