namespace ni.game.based.ui
{
    /// <summary>
    /// States of the buttons. The value of a state is the index of the frame (or sprite) that shows it;
    /// a checked checkbox shows the frame of its state + 4.
    /// </summary>
    public enum NIButtonStates
    {
        none = -1,
        up = 0,
        hover = 1,
        down = 2,
        disabled = 3
    }
}
