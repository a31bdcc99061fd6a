/*
 * Plays occasional idle animations on a parked entity. Each configured animation gets its own
 * self-rescheduling job on the late update loop, timed by its randMin and randMax values. When a
 * job fires while the base sequence is playing and the parked flag is set, the entity switches to
 * the idle animation. It returns to base either after idleTime or after a counted number of
 * animation ends. Job handles live in the WorkStateComponent vars so that unbind can cancel them.
 */
namespace ni.game.logic.features {
	using ni.serialization;
	using ni.utils.str;
	using ni.animation.mesh;
	using App.Trees;
	using Application;
	using Callbacks;
	using EditorEvents;
	using Gameplay;

	public class IdleAnimationFeature : FeatureBase {
		public class Animation {
			public Str name;
			public int idleTime;
			public int idleCount;
			public int idleCurrentCount;
			public Str animId;
			public int rMin;
			public int rMax;

			public Animation() {}

			public Animation(Str name, int idleCount) {
				this.name = name;
				this.idleCount = idleCount;
			}
		}

		/// <summary>
		/// Entries keep JSON order, and each index becomes that animation's animId key.
		/// </summary>
		private readonly IndexedList<Animation> myAnimations = new IndexedList<Animation>(8);
		private static readonly Str cancelIdle = Str.create("cancelIdle");
		private Str myBaseAnimation;
		/// <summary>
		/// Keeps its default value unless skipBaseIn is true, and is used on each timed or counted
		/// return to the base sequence.
		/// </summary>
		private SequenceSwitchType mySkipBaseIn;

		public override void loadFromJson(JsonSerializer json) {
			base.loadFromJson(json);
			myBaseAnimation = json.getStr("base");
			if(json.getBool("skipBaseIn", false)) {
				mySkipBaseIn = SequenceSwitchType.Force;
			}

			JsonSerializer.Array animationsArray = json.getArray("animations");
			if(animationsArray != null) {
				for(int i = 0; i < animationsArray.size(); i++) {
					JsonSerializer animationJson = animationsArray.getItem(i);
					Animation animation = new Animation();
					// The key comes from the array index, for example the second entry gives
					// "idleAnim.1". It names the job and is the vars key for its handle.
					animation.animId = Str.create("idleAnim." + i);
					animation.name = animationJson.getStr("name");
					animation.idleTime = animationJson.getInt("idleTime", 0);
					animation.idleCount = animationJson.getInt("idleCount", 0);
					animation.rMin = animationJson.getInt("randMin", 0);
					animation.rMax = animationJson.getInt("randMax", 0);
					myAnimations.add(animation);
				}
			}
		}

		/// <summary>
		/// Schedules one idle attempt and reschedules itself from inside the job, so each animation
		/// keeps a chain of jobs until unbind cancels the latest one.
		/// </summary>
		private void queue(GameEntity entity, MeshAnimatorComponent mac, Animation animation, WorkStateComponent bbc) {
			Job idleJob = Game2.LateUpdateLoop.schedule(animation.rMin, animation.rMax, () => {
				// If the base sequence is not current or the parked flag is missing, this round is
				// skipped, but the chain still continues.
				if((mac.MeshAnimator().getCurrentSequenceName(false) == myBaseAnimation)
				   && (entity.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.get(SystemStrings.str_worker_parked) != null)) {
					AnimationComponent dtuc = entity.get<AnimationComponent>(AnimationComponent.TypeId);
					// The sequence switch runs inside the Finish callback, which then calls
					// MarkReady.
					dtuc.Finish(() => {
						mac.MeshAnimator().setSequence(animation.name, SequenceSwitchType.Normal);
						dtuc.MarkReady();
					}, SequenceSwitchType.Normal);

					// With idleTime above zero the return is timed, and the cancel job switches
					// back only if the idle animation is still the current sequence.
					if(animation.idleTime > 0) {
						Job jobCancelIdle = Game2.LateUpdateLoop.schedule(animation.idleTime, () => {
							if(mac.MeshAnimator().getCurrentSequenceName(false) == animation.name) {
								dtuc.Finish(() => {
									mac.MeshAnimator().setSequence(myBaseAnimation, mySkipBaseIn);
									dtuc.MarkReady();
								}, SequenceSwitchType.Normal);
							}
						}, "cancelIdleAnimation", false, 0);

						// All animations share the single cancelIdle key, so a later cancel job
						// replaces an earlier one's stored handle.
						bbc.Vars.put(cancelIdle, jobCancelIdle);
					} else {
						Sequence targetSequence = mac.MeshAnimator().getSequence(animation.name);
						// Without idleTime, the hook counts animation ends and returns to base at
						// idleCount * 2. For example, idleCount 3 returns after the sixth call,
						// then resets the counter and clears the hook.
						targetSequence.endOfAnimationHook = () => {
							animation.idleCurrentCount++;
							if(animation.idleCurrentCount >= (animation.idleCount * 2)) {
								animation.idleCurrentCount = 0;
								dtuc.Finish(() => {
									targetSequence.endOfAnimationHook = null;
									mac.MeshAnimator().setSequence(myBaseAnimation, mySkipBaseIn);
									dtuc.MarkReady();
								}, SequenceSwitchType.Normal);
							}
						};
					}
				}
				// Rescheduling happens whether or not this round played.
				queue(entity, mac, animation, bbc);
			}, animation.animId.String);

			// Any job already stored for this animId is cancelled before the new handle replaces
			// it.
			Job previousJob = bbc.Vars.get(animation.animId) as Job;
			if(previousJob != null) {
				Game2.LateUpdateLoop.cancelJob(previousJob);
			}
			bbc.Vars.put(animation.animId, idleJob);
		}

		public override void bind(GameEntity entity) {
			base.bind(entity);
			// Sets the parked flag that every idle job checks before playing.
			entity.get<WorkStateComponent>(WorkStateComponent.TypeId).Vars.put(SystemStrings.str_worker_parked, true);
			MeshAnimatorComponent mac = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			WorkStateComponent bbc = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
			for(int i = 0; i < myAnimations.size(); i++) {
				Animation animation = myAnimations.get(i);
				queue(entity, mac, animation, bbc);
			}
		}

		public override void unbind(GameEntity entity) {
			WorkStateComponent bbc = entity.get<WorkStateComponent>(WorkStateComponent.TypeId);
			MeshAnimatorComponent mac = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			for(int i = 0; i < myAnimations.size(); i++) {
				Animation animation = myAnimations.get(i);
				Job jobAnim = bbc.Vars.get(animation.animId) as Job;
				if(jobAnim != null) {
					Game2.LateUpdateLoop.cancelJob(jobAnim);
					bbc.Vars.remove(animation.animId);
				}
				// Clears the hook on every configured sequence so that none keeps counting after
				// unbind.
				mac.MeshAnimator().getSequence(animation.name).endOfAnimationHook = null;
			}
			Job jobCancelIdle = bbc.Vars.get(cancelIdle) as Job;
			if(jobCancelIdle != null) {
				Game2.LateUpdateLoop.cancelJob(jobCancelIdle);
				bbc.Vars.remove(cancelIdle);
			}
			// Forces the base sequence so the entity does not stay in an idle animation.
			mac.MeshAnimator().setSequence(myBaseAnimation, SequenceSwitchType.Force);
			base.unbind(entity);
		}
	}
}
