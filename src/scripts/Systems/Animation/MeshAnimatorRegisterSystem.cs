/*
 * A serializable class whose constructor ignores its argument and whose apply does nothing.
 */
using ni.game.based;

namespace Database
{
	[System.Serializable]
	public class MeshAnimatorRecord
	{
		public MeshAnimatorRecord(MeshAnimatorObject animatorObject)
		{
		}

		public void apply()
		{
		}
	}
}
