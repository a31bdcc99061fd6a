namespace ni.ui
{
    /// <summary>
    /// The window layers of the WindowManager, in the order their z bases are indexed
    /// (WindowManager.LayerZBase): Main 900, HUD 500, Form 400, Popup 300, Tooltip 200,
    /// System 100, SystemTop 50, SystemTopNoModal 10.
    /// </summary>
    public enum WindowType
    {
        Main = 0,
        HUD = 1,
        Form = 2,
        Popup = 3,
        Tooltip = 4,
        System = 5,
        SystemTop = 6,
        SystemTopNoModal = 7
    }
}
