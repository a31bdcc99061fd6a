/*
 * Level object whose editor preparation calls prepareStructure(null) and ignores the sizes.
 */
namespace taltedex
{
	public class TaltedexLevelObject : ni.game.based.LevelObject
	{
		public override void prepareForEditor(int xSize, int ySize)
		{
			prepareStructure(null);
		}
	}
}
