/*
 * Queues callbacks per feature so they can run later. InvokeFor runs one feature's callbacks in
 * order, then empties that list but keeps its key. InvokeAndClearAll walks a copy of the keys and
 * then drops every entry. Reset runs all pending callbacks before clearing descriptor and
 * listener.
 */
namespace Gameplay
{
	using System.Collections.Generic;
	using Game;
	using EditorEvents;
	using ni.game.logic.features;
	using ni.game.logic;
	using Callbacks;
	
	public class FeatureCallbackRegistry : ComponentKey
	{
		public void InvokeAndClearAll()
		{
			foreach(FeatureBase featureBase in new List<FeatureBase>(callbacks.Keys))
			{
				this.InvokeFor(featureBase);
			}
			callbacks.Clear();
		}
		
		public void InvokeFor(FeatureBase feature)
		{
			List<Callback> actionList;
			callbacks.TryGetValue(feature, out actionList);
			if(actionList != null)
			{
				// Count is re-read on each pass, so a callback registered for this feature during
				// the loop also runs.
				for(int i = 0; i < actionList.Count; i++)
				{
					actionList[i].Invoke();
				}
				callbacks[feature].Clear();
			}
		}
		
		public void Register(FeatureBase feature, Callback action)
		{
			List<Callback> actionList;
			callbacks.TryGetValue(feature, out actionList);
			if(actionList == null)
			{
				actionList = new List<Callback>();
				callbacks.Add(feature, actionList);
			}
			actionList.Add(action);
		}
		
		private readonly Dictionary<FeatureBase, List<Callback>> callbacks = new Dictionary<FeatureBase, List<Callback>>();
		
		public GameObjectDescriptor descriptor;
		
		public BindDelegate listener;
		
		public override void Reset()
		{
			this.InvokeAndClearAll();
			this.descriptor = null;
			this.listener = null;
		}
		
		public readonly static int TypeId = TypeRegistry.A(typeof(FeatureCallbackRegistry)).A();
	}
}
