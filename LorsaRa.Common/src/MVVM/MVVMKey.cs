namespace LorsaRa.Common.MVVM
{
    /// <summary>
    /// Keyboard keys asked for through <see cref="INavigationService.IsKeyDown"/>; the values match the WPF Key.
    /// </summary>
    public enum MVVMKey
    {
        PageUp = 19,
        PageDown = 20,
        Left = 23,
        Up = 24,
        Right = 25,
        Down = 26,
        V = 65,
        Add = 85,
        Subtract = 87,
        Shift = 116,
        LeftCtrl = 118,
        Ctrl = LeftCtrl,
        Control = LeftCtrl,
        ControlKey = LeftCtrl,
        VK_CONTROL = LeftCtrl
    }
}
