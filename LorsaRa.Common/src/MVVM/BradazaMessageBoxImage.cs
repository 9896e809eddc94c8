namespace LorsaRa.Common.MVVM
{
    /// <summary>
    /// Icon of a message box; the values match the WPF MessageBoxImage.
    /// </summary>
    public enum BradazaMessageBoxImage
    {
        None = 0,
        Hand = 16,
        Error = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64
    }
}
