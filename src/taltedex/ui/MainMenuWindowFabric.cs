/*
 * Factory that creates the main menu window through BaseObjectFabric.
 */
namespace taltedex.ui
{
	public class MainMenuWindowFabric : ni.game.based.BaseObjectFabric<MainMenuWindow>
	{
		public MainMenuWindowFabric() : base(false, true)
		{
		}
	}
}
