/*
 * Holds the AddEntityEvent, WorkerFeature and Queue references, an IsQueued flag and a
 * ProgressCurve. a() clears the first four; A() also resets ProgressCurve to a function returning
 * 1. ClearWorkQueue calls only a(), so ProgressCurve is kept.
 */
using ni.game.logic.workqueue;
using Callbacks;
using Gameplay;
using EditorEvents;
using Game;

namespace Behaviours
{
	public class WorkQueueComponent : ComponentKey
	{
		public static readonly int WorkQueueComponentTypeId = TypeRegistry.A(typeof(WorkQueueComponent)).A();

		public AddEntityToQueueEvent AddEntityEvent;

		public WorkerBaseFeature WorkerFeature;

		public FeatureCallbackRegistry Queue;

		public bool IsQueued;

		public FloatDelegate ProgressCurve = () => 1f;

		public override void a()
		{
			AddEntityEvent = null;
			WorkerFeature = null;
			IsQueued = false;
			Queue = null;
		}

		public override void A()
		{
			a();
			ProgressCurve = () => 1f;
		}

		public void ClearWorkQueue()
		{
			a();
		}
	}
}
