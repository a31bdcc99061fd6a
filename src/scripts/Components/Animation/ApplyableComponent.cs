/*
 * Keeps a list of EntityEffect objects, and apply calls each one's apply with the same entity,
 * going up the indexes from 0.
 */
using App.Trees;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class EffectList : ComponentKey
	{
		public virtual void apply(GameEntity entity)
		{
			for (int i = 0; i < Actions.A(); i++)
			{
				Actions.b(i).apply(entity);
			}
		}

		public override void A()
		{
			Actions.b();
		}

		public IndexedList<EntityEffect> Actions = new IndexedList<EntityEffect>(8);
	}
}
