/*
 * Wraps an ISpotUpdater animation as an entity component that tracks playing, suspended, busy,
 * ready and finalizing flags. Initialize must supply the animation before update, IsActiveAndReady
 * or Finish run, because they call it directly. Reset sets it back to null and restores every flag
 * default. Finish asks the animation to stop finalization and keeps the caller's callback until
 * OnFinalizationStopped runs. Loading a true stopAnimation calls Finish straight away.
 */
namespace Gameplay
{
	using ni.animation.mesh;
	using ni.serialization;
	using Callbacks;
	using EditorEvents;
	using Game;
	
	public class AnimationComponent : ComponentKey
	{
		/// <summary>
		/// Each flag is written only when it differs from its default (enableAtRuntime true,
		/// stopAnimation false), which are the defaults unSerialize uses for a missing key.
		/// </summary>
		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			if(!this.EnableAtRuntime)
			{
				json.add("enableAtRuntime", false);
			}
			if(StopAnimation)
			{
				json.add("stopAnimation", true);
			}
		}
		
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			this.EnableAtRuntime = json.getBool("enableAtRuntime", true);
			this.StopAnimation = json.getBool("stopAnimation", false);
			// Finish calls into the animation, so Initialize must already have run on this
			// component before it is unserialized.
			if(StopAnimation)
			{
				this.Finish(null);
			}
		}
		
		public void Initialize(ISpotUpdater animation, bool isPlaying)
		{
			this.animation = animation;
			this.isPlaying = isPlaying;
		}
		
		private bool isPlaying = true;
		
		public bool IsPlaying
		{
			get
			{
				return isPlaying;
			}
			set
			{
				isPlaying = value;
			}
		}
		
		public bool IsSuspended
		{
			get
			{
				return this.isSuspended;
			}
			set
			{
				this.isSuspended = value;
			}
		}
		
		/// <summary>
		/// Busy is checked first, so the animation is never queried for a busy component.
		/// </summary>
		public bool IsActiveAndReady()
		{
			return !this.IsBusy && this.IsReady() && this.animation.isActive();
		}
		
		public ISpotUpdater Animation
		{
			get
			{
				return this.animation;
			}
		}
		
		public bool EnableAtRuntime
		{
			get
			{
				return this.enableAtRuntime;
			}
			set
			{
				this.enableAtRuntime = value;
			}
		}
		
		/// <summary>
		/// Sets EnableAtRuntime (ButtonBaseControl: D(true) after registering for updates).
		/// </summary>
		public void D(bool enableAtRuntime)
		{
			this.EnableAtRuntime = enableAtRuntime;
		}
		
		public bool StopAnimation
		{
			get
			{
				return this.stopAnimation;
			}
			set
			{
				this.stopAnimation = value;
			}
		}
		
		public bool IsReady()
		{
			return this.isReady;
		}
		
		public bool IsFinalizing()
		{
			return this.isFinalizing;
		}
		
		public void MarkReady()
		{
			this.SetReady(true);
		}
		
		/// <summary>
		/// While finalizing, a further Finish is ignored and does not replace the stored callback.
		/// If _sys_stopFinalization returns true, completion comes back through
		/// OnFinalizationStopped. If it returns false, the two flags are set here and no callback
		/// runs here.
		/// </summary>
		public void Finish(Callback callback = null, SequenceSwitchType switchType = SequenceSwitchType.Normal)
		{
			if(this.isFinalizing)
			{
				return;
			}
			this.finishCallback = callback;
			if(!this.animation._sys_stopFinalization(new Callback(this.OnFinalizationStopped), switchType))
			{
				isFinalizing = true;
				isReady = true;
			}
		}
		
		/// <summary>
		/// Ready stays false after this until MarkReady or SetReady(true) is called.
		/// </summary>
		private void OnFinalizationStopped()
		{
			this.isFinalizing = false;
			this.isReady = false;
			if(this.finishCallback != null)
			{
				this.finishCallback.Invoke();
			}
		}
		
		public void SetReady(bool ready)
		{
			this.isReady = ready;
		}
		
		public bool IsBusy
		{
			get
			{
				return this.isBusy;
			}
			set
			{
				this.isBusy = value;
			}
		}
		
		/// <summary>
		/// Clears only finalizing, leaving ready and the stored callback as they are, so the next
		/// Finish is no longer ignored.
		/// </summary>
		public void ResetFinalizing()
		{
			this.isFinalizing = false;
		}
		
		public override void Reset()
		{
			this.animation = null;
			this.isPlaying = true;
			this.isBusy = false;
			this.isReady = true;
			this.isFinalizing = false;
			this.isSuspended = false;
			enableAtRuntime = true;
			stopAnimation = false;
		}
		
		/// <summary>
		/// IsSuspended is not consulted here; only isPlaying and isActiveDeeply gate the update,
		/// and both deltas are passed through unchanged.
		/// </summary>
		public void update(float deltaTime, float deltaTimeForGameplay)
		{
			if(this.isPlaying)
			{
				if(this.animation.isActiveDeeply())
				{
					this.animation.update(deltaTime, deltaTimeForGameplay);
				}
			}
		}
		
		private bool isBusy;
		
		private ISpotUpdater animation;
		
		private bool isReady = true;
		
		private bool isFinalizing;
		
		private bool isSuspended;
		
		private bool enableAtRuntime = true;
		
		private bool stopAnimation;
		
		private Callback finishCallback;
		
		public static readonly int TypeId = TypeRegistry.A(typeof(AnimationComponent)).A();
	}

	/// <summary>
	/// The method forms in which callers also use AnimationComponent's flags: no argument reads, one argument sets.
	/// </summary>
	public static class AnimationComponentExtensions
	{
		public static void IsPlaying(this AnimationComponent component, bool isPlaying)
		{
			component.IsPlaying = isPlaying;
		}

		public static bool IsSuspended(this AnimationComponent component)
		{
			return component.IsSuspended;
		}

		public static void IsSuspended(this AnimationComponent component, bool isSuspended)
		{
			component.IsSuspended = isSuspended;
		}

		public static void EnableAtRuntime(this AnimationComponent component, bool enableAtRuntime)
		{
			component.EnableAtRuntime = enableAtRuntime;
		}

		public static void StopAnimation(this AnimationComponent component, bool stopAnimation)
		{
			component.StopAnimation = stopAnimation;
		}

		public static void IsBusy(this AnimationComponent component, bool isBusy)
		{
			component.IsBusy = isBusy;
		}

		/// <summary>
		/// Sets IsSuspended, i.e. whether the animation runs on gameplay time (AnimatorRegistry: B().B(gameplayTime)).
		/// </summary>
		public static void B(this AnimationComponent component, bool gameplayTime)
		{
			component.IsSuspended = gameplayTime;
		}
	}
}
