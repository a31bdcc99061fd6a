/*
 * Binds an entity to a descriptor named by a target signature, or detaches it from its current
 * descriptor, and fires EntityBindActionEvent afterwards. The mode comes from the "action" name,
 * because ActionFabric maps both "bind" and "unbind" to this class.
 */
using ni.events;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using ni.game.logic.features;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;

namespace ni.game.logic.actions
{
	/// <summary>
	/// Tells listeners which entity was bound or unbound and with which target signature.
	/// </summary>
	public class EntityBindActionEvent : AbstractEvent
	{
		public readonly EntityHandle myEntity;
		public readonly Str myTargetSignature;
		public readonly bool myIsBind;

		public EntityBindActionEvent(EntityHandle entity, bool isBind, Str targetSignature)
		{
			myEntity = entity;
			myIsBind = isBind;
			myTargetSignature = targetSignature;
		}
	}

	public class BindAction : ActionBase
	{
		private Str myTargetSignature;
		/// <summary>
		/// Overwritten by loadFromJson, so this initial value only matters for an instance that was
		/// never loaded.
		/// </summary>
		private bool myIsBind = true;

		public override ActionBase createInstance()
		{
			return new BindAction();
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			// Only the exact text "bind" selects binding; "unbind" and any other value select
			// unbinding.
			if (json.getString("action", "") == "bind")
			{
				myIsBind = true;
			}
			else
			{
				myIsBind = false;
			}
			myTargetSignature = json.getStr("targetSignature");
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (EntityUtils.isEntityValid(entity) && checkAllConditions(entity))
			{
				if (myIsBind)
				{
					Game2.Descriptors.bindEntity(entity, myTargetSignature, true);
					Game2.Events.fireEvent<EntityBindActionEvent>(new EntityBindActionEvent(entity, myIsBind, myTargetSignature));
				}
				else
				{
					// Unbinding goes through the descriptor recorded on the entity's
					// FeatureCallbackRegistry. Without that component or descriptor, nothing
					// happens and no event fires.
					FeatureCallbackRegistry bindingComponent = entity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
					if (bindingComponent != null && bindingComponent.descriptor != null)
					{
						bindingComponent.descriptor.unbind(entity);
						Game2.Events.fireEvent<EntityBindActionEvent>(new EntityBindActionEvent(entity, myIsBind, myTargetSignature));
					}
				}
			}
			complete();
		}
	}
}
