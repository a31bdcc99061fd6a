namespace ni.ui
{
    /// <summary>
    /// Window geometry of a control (implemented by BaseObject). X grows to the right from the
    /// left edge of the parent control, Y grows downwards from its top edge.
    /// </summary>
    public interface IWindowControl
    {

        void setWindowX(float x);

        void setWindowY(float y);

        float getWindowWidth();

        float getWindowHeight();

        void setWindowWidth(float width);

        void setWindowHeight(float height);

        void applyModifications();
    }
}
