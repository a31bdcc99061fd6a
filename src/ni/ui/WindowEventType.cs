namespace ni.ui
{
    /// <summary>
    /// Kind of a WindowEvent: the mouse/raycast/drag notifications BaseObject routes through
    /// the window layers, and the button click of the buttons.
    /// </summary>
    public enum WindowEventType
    {
        MOUSE_ENTER,
        MOUSE_LEAVE,
        MOUSE_DOWN,
        MOUSE_UP,
        MOUSE_WHEEL,
        RAYCAST_ENTER,
        RAYCAST_LEAVE,
        DRAG,
        DRAG_START,
        DRAG_STOP,
        BTN_CLICK
    }
}
