/*
 * Keeps one BaseObject, fixed at construction, and calls its applyModifications whenever apply
 * runs.
 */
using System;
using ni.game.based;

namespace Game
{
	[Serializable]
	public class ModificationApplier
	{
		private BaseObject target;

		public ModificationApplier(BaseObject target)
		{
			this.target = target;
		}

		public void apply()
		{
			target.applyModifications();
		}
	}
}
