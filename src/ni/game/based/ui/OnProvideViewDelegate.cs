using ni.ui;

namespace ni.game.based.ui
{
    /// <summary>Fills the view of the grid item number id (IGridLayout.setup).</summary>
    public delegate void OnProvideViewDelegate(int id, IWindowControl item);
}
