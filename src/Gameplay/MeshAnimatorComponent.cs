/*
 * Holds a MeshAnimator for an entity and persists its sequence, frame rate, camera and
 * animator-specific extras. Assigning a non-null animator copies its name into the NameComponent's
 * display name. FPS is saved only when it differs from the registry value for that animator and
 * sequence, or from 30 when the registry reports -1. Loading falls back to the default sequence if
 * the saved one fails validation.
 */
namespace Gameplay
{
	using ni.animation.mesh;
	using ni.serialization;
	using ni.game.logic;
	using ni.animation;
	using ni.utils.str;
	using Game;
	using EditorEvents;
	using ni.game.based;
	using UnityEngine;
	
	public class MeshAnimatorComponent : ComponentKey
	{
		public bool isInitialized = true;
		
		public override void Reset()
		{
			this.isInitialized = true;
			this.MeshAnimator = null;
			this.switchType = ni.animation.mesh.SequenceSwitchType.Normal;
		}
		
		private MeshAnimator meshAnimator;
		
		public MeshAnimator MeshAnimator
		{
			get
			{
				return this.meshAnimator;
			}
			set
			{
				this.meshAnimator = value;
				if(this.meshAnimator != null)
				{
					base.C().a<NameComponent>(NameComponent.TypeId).DisplayName = this.meshAnimator.getName();
				}
			}
		}
		
		public override void serialize(JsonSerializer json)
		{
			json.add("type", ni.game.logic.SystemStrings.str_meshAnimator);
			base.serialize(json);
			json.add("sequenceName", this.MeshAnimator.getCurrentSequenceName(false));
			float currentFPS = this.MeshAnimator.getCurrentSequenceFPS();
			int registryFPS = AnimatorRegistry.getFPSFromRegistry(this.MeshAnimator.getName().String, this.MeshAnimator.getCurrentSequenceName(false).String);
			// Example: registry 24 with current 24 writes nothing, while registry -1 with current
			// 25 writes 25.
			if((registryFPS != -1 && currentFPS != registryFPS) || (registryFPS == -1 && currentFPS != 30))
			{
				json.add("fps", this.MeshAnimator.getCurrentSequenceFPS());
			}
			if(this.MeshAnimator.getCamerasCount() > 0 && this.MeshAnimator.getCameraIndex() != 0)
			{
				json.add("camera", this.MeshAnimator.getCameraIndex());
			}
			this.MeshAnimator.serializeExtra(json);
		}
		
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			try
			{
				// The saved sequence uses the component's switchType, but the fallback always uses
				// Normal.
				this.MeshAnimator.setSequence(json.getStr("sequenceName"), this.switchType);
			}
			catch(ValidationException)
			{
				this.MeshAnimator.setSequence(this.MeshAnimator.getDefaultSequence(), ni.animation.mesh.SequenceSwitchType.Normal);
			}
			int fps = json.getInt("fps", -1);
			if(fps > -1)
			{
				this.MeshAnimator.setCurrentSequenceFPS(fps);
			}
			// The camera defaults to 0 and is always set, which matches serialize leaving out
			// index 0.
			int camera = json.getInt("camera", 0);
			this.MeshAnimator.setCameraIndex(camera);
			this.MeshAnimator.unSerializeExtra(json);
		}
		
		public ni.animation.mesh.SequenceSwitchType switchType;
		
		public readonly static int TypeId = TypeRegistry.A(typeof(MeshAnimatorComponent)).A();
	}

	/// <summary>
	/// The method form in which callers also read MeshAnimatorComponent.MeshAnimator.
	/// </summary>
	public static class MeshAnimatorComponentExtensions
	{
		public static MeshAnimator MeshAnimator(this MeshAnimatorComponent component)
		{
			return component.MeshAnimator;
		}
	}
}
