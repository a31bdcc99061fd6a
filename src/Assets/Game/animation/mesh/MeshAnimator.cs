using System;
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using ni.utils.calc;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.math;
using ni.game.based;
using ni.game.based.grid;
using ni.game.logic;
using ni.ui.alignment;

namespace ni.animation.mesh
{
	public class MeshAnimator : BaseObject, ISpotUpdater
	{
		public MeshAnimatorHolder myBaseObjectHolderApplier;

		/// <summary>
		/// These four lists collect transition sequences while unSerialize reads them, sorted by
		/// the marker in their name. Once every sequence is read, unSerialize links each one to its
		/// main sequence through mainSequence and the matching inSequence, newSequence, outSequence
		/// or delSequence field.
		/// </summary>
		private List<Sequence> myNewSequences = new List<Sequence>();
		private List<Sequence> myDelSequences = new List<Sequence>();
		private List<Sequence> myInSequences = new List<Sequence>();
		private List<Sequence> myOutSequences = new List<Sequence>();

		/// <summary>
		/// The sequence actually being played. For a sequence with camera variants this is the
		/// variant picked for myCurrentCamera, while myBaseSequence keeps the entry stored in
		/// mySequences. Both share the same myIndex.
		/// </summary>
		private Sequence myCurrentSequence;
		private Sequence myBaseSequence;

		private int myCurFrameIndex;

		/// <summary>
		/// Seconds per frame, computed as 1 / fps * speedCoeff. Because _update also scales elapsed
		/// time by speedCoeff, a sequence at 15 fps with coefficient 0.5 gets 1/15 * 0.5 = 1/30
		/// here, and half-speed time still moves one frame every 1/15 s.
		/// </summary>
		private float mySequenceFrameTime;
		/// <summary>
		/// Time left before the next frame change. _update counts it down and refills it from
		/// mySequenceFrameTime, carrying over any overshoot.
		/// </summary>
		private float myCurFrameTime;

		/// <summary>
		/// Upper limit in seconds for one update step, so a long hitch advances the animation by at
		/// most 0.1 s.
		/// </summary>
		private float time100 = 0.1F;

		/// <summary>
		/// Index of the idle0 sequence recorded while loading. The first switch into it while the
		/// game is running starts at a random frame.
		/// </summary>
		private int myIdleSequence = -1;
		/// <summary>
		/// Frame whose keyframes were last run by processKeyFrame. It is set to -1 on every
		/// sequence switch and by setFrame, so the same frame number can fire its keyframes again.
		/// </summary>
		private int lastProcessedFrame = -1;

		/// <summary>
		/// These three tables are kept in step: names and sequences by index, plus a lookup by
		/// name. registerSequence, _sys_addSequence and _sys_removeSequence each update all three.
		/// </summary>
		private readonly IndexedList<Str> mySequencesNames = new IndexedList<Str>(8);
		private readonly IndexedList<Sequence> mySequences = new IndexedList<Sequence>(8);
		private readonly KeyValueMap<Str, Sequence> mySequencesMap = new KeyValueMap<Str, Sequence>();
		/// <summary>
		/// Child parts in the order they were added. getPart returns the first one whose name
		/// matches.
		/// </summary>
		private readonly List<SequencePart> myParts = new List<SequencePart>();

		/// <summary>
		/// Mesh owned by this animator, taken from MeshUtils in unSerialize and handed back in
		/// onDestroyEvent. In Normal mode each frame overwrites its vertices and UVs; the other
		/// modes rebuild it.
		/// </summary>
		private Mesh myMesh;

		/// <summary>
		/// Cell counts of the multiline grid. _sys_setMultilineInfo sets them to the width and
		/// height array lengths minus one.
		/// </summary>
		private int size_x = 3;
		private int size_y = 3;

		/// <summary>
		/// Default UV split fractions for the multiline grid. _sys_setMultilineUVs replaces them,
		/// and _sys_setMultilineInfo maps them into the current frame's atlas rectangle.
		/// </summary>
		private float[] myMultilineUVx = {0f, 0.5f, 0.5f, 1f};
		private float[] myMultilineUVy = {0f, 0.428571437f, 0.571428597f, 1f};

		/// <summary>
		/// Column widths and row heights of the multiline grid. updateMesh keeps entry 0 at zero so
		/// the first vertex row and column sit at the origin; only entries 2 to Length-2 stretch
		/// when the size changes.
		/// </summary>
		private float[] myWidths = {0f, 1.04f, 0f, 1.04f};
		private float[] myHeights = {0f, 0.6f, 0f, 0.6f};

		/// <summary>
		/// Total multiline size, summed from the width and height arrays and compared against
		/// resize requests.
		/// </summary>
		private float myWidth = 1f;
		private float myHeight = 1f;

		/// <summary>
		/// Number of fog-of-war grid cells per side that _sys_setFOWInfo asks GridMeshOneTexture to
		/// build.
		/// </summary>
		private int FOW_RESOLUTION = 250;

		/// <summary>
		/// Part added with the shadow part type. A later shadow part replaces an earlier one here.
		/// </summary>
		private BaseObject myShadow;
		/// <summary>
		/// Copied from the "import" flag. When false, frame counts are taken from a base animator
		/// part where one exists, not from this animator's own data.
		/// </summary>
		private bool myIsImported;
		private int mySequenceFrameCount;
		/// <summary>
		/// Index of the idle0 sequence, or a fallback chosen by _sys_removeSequence. Unknown names
		/// and indices fall back to it.
		/// </summary>
		private int myDefaultSequence;
		private int myCurrentCamera;

		/// <summary>
		/// Run once after an in-transition has switched to its target sequence, then cleared.
		/// </summary>
		private Callback myInAnimationHook;
		/// <summary>
		/// Counts calls to _setSequence. Only the first call can pick the random idle start frame.
		/// </summary>
		private int mySequenceChangesCount;
		/// <summary>
		/// Next free sequence index while loading. registerSequence stores at this index and then
		/// advances it.
		/// </summary>
		private int mySequenceIndexDuringSerialization;
		/// <summary>
		/// Multiline resize requests below these values are ignored by setWindowWidth and
		/// setWindowHeight.
		/// </summary>
		private float myMinWidth;
		private float myMinHeight;

		public int SequenceFrameCount
		{
			get { return mySequenceFrameCount; }
			set { mySequenceFrameCount = value; }
		}

		/// <summary>
		/// Shared empty frame array given to placeholder main sequences that unSerialize creates
		/// for transitions without a main.
		/// </summary>
		private readonly static Frame[] NO_FRAMES = new Frame[0];

		/// <summary>
		/// Called on every completed sequence switch, before the switch is passed on to the parts.
		/// </summary>
		private Callback myChangedSequenceDelegate;
		/// <summary>
		/// Set when the resource JSON names a "base". A part whose name equals this animator's name
		/// is then built from the embedded "baseJson".
		/// </summary>
		private bool myHasBase;

		public int getDefaultSequence()
		{
			return myDefaultSequence;
		}

		private int CurFrameIndex
		{
			get { return myCurFrameIndex; }
			set { myCurFrameIndex = value; }
		}

		private float CurFrameTime
		{
			get { return myCurFrameTime; }
			set { myCurFrameTime = value; }
		}

		public float SequenceFrameTime
		{
			get { return mySequenceFrameTime; }
			set { mySequenceFrameTime = value; }
		}

		/// <summary>
		/// The entity's AnimationComponent. It gates update through IsActiveAndReady and holds the
		/// playing, ready, suspended and finalizing state.
		/// </summary>
		private AnimationComponent myDeltaTimeUpdaterComponent;

		public AnimationComponent DeltaTimeUpdaterComponent
		{
			get { return myDeltaTimeUpdaterComponent; }
		}

		public AnimationComponent Animation { get { return myDeltaTimeUpdaterComponent; } }

		/// <summary>
		/// Links the entity's MeshAnimatorComponent back to this object and initializes the
		/// AnimationComponent. It then wraps a new MeshRenderer in a RendererHolder whose predicate
		/// is false for technical part types, and shares that holder with the RendererColorSettings
		/// component.
		/// </summary>
		protected override void onBaseObjectConstructed(GameEntity thisEntity)
		{
			thisEntity.getComponent<MeshAnimatorComponent>(Game2.Tweener.GetKey<MeshAnimatorComponent>()).MeshAnimator = this;

			myDeltaTimeUpdaterComponent = thisEntity.getComponent<AnimationComponent>(Game2.Tweener.GetKey<AnimationComponent>());
			myDeltaTimeUpdaterComponent.Initialize(this, true);

			rendererHolder = new RendererHolder(addComponent<MeshRenderer>(), TransformDataComponent,
				delegate { return !BaseObject.isTechPartType(myPartType); });
			thisEntity.getComponent<RendererColorSettings>(RendererColorSettings.TypeId).Renderer = rendererHolder;
		}

		/// <summary>
		/// The cast throws InvalidCastException when TAnimator is not MeshAnimator or one of its
		/// base types.
		/// </summary>
		public static TAnimator createErrorAnimator<TAnimator>(Str objectName) where TAnimator: BaseObject
		{
			return (TAnimator)createErrorAnimator(objectName);
		}

		/// <summary>
		/// Builds a stand-alone placeholder: a small circle mesh with a fixed error texture and a
		/// single one-frame idle0 sequence. Its frame reuses the circle's own vertices and UVs, so
		/// applying the frame leaves the shape unchanged.
		/// </summary>
		public static BaseObject createErrorAnimator(Str objectName)
		{
			MeshAnimator animator = createObject<MeshAnimator>(null, true);
			animator.myMesh = MeshUtils.createCircleMesh(4, 0.15f);
			animator.myName = Str.create(objectName.String);
			ResourceHandle<Texture> texture = Game2.Profile.loadSprite<Texture>(str_Textures_temp_spots);
			animator.rendererHolder.allocMaterial("Error - " + objectName.String, MaterialUtils.shaderHSBA);
			animator.rendererHolder.setTexture(texture.Asset());
			animator.rendererHolder.updateShader();
			animator.addComponent<MeshFilter>().mesh = animator.myMesh;
			Sequence sequence = new Sequence();
			sequence.myIndex = 0;
			sequence.myFPS = 1f;
			sequence.myFrames = new Frame[1];
			Frame frame = new Frame();
			frame.myPivot = Vector2.zero;
			frame.mySize = Vector2.one;
			frame.uv = animator.myMesh.uv;
			frame.vertices = animator.myMesh.vertices;
			frame.myUVSize = Vector2.one;
			frame.myRotated = false;
			sequence.myFrames[0] = frame;
			// The three sequence tables are filled by hand here, because no JSON is read for this
			// animator.
			animator.mySequences.set(0, sequence);
			animator.mySequencesNames.set(0, SystemStrings.str_idle0);
			animator.mySequencesMap.add(SystemStrings.str_idle0, sequence);
			animator.myDefaultSequence = 0;
			animator.myIdleSequence = 0;
			animator.myCurrentSequence = sequence;
			// Playback is stopped and finalized at once, so the placeholder never advances or runs
			// transitions.
			animator.DeltaTimeUpdaterComponent.IsPlaying = false;
			animator.DeltaTimeUpdaterComponent.Finish(null, SequenceSwitchType.Normal);
			return animator;
		}

		public void setChangedSequenceDelegate(Callback changedSequenceDelegate)
		{
			myChangedSequenceDelegate = changedSequenceDelegate;
		}

		public override Str getAnimatorType()
		{
			return SystemStrings.str_meshAnimator;
		}

		public override Bounds calculateFrameAABB()
		{
			return calculateFrameAABB(true);
		}

		/// <summary>
		/// Recalculates the mesh bounds and multiplies min and max by the local x and y scale when
		/// asked, flattening z to 0. For example, bounds from (-0.5,-0.5) to (0.5,0.5) at scale
		/// (2,3) become (-1,-1.5) to (1,1.5).
		/// </summary>
		public Bounds calculateFrameAABB(bool considerScale)
		{
			myMesh.RecalculateBounds();
			Bounds bounds = myMesh.bounds;
			Vector3 localScale = transform.localScale;
			float scaleX = localScale.x;
			float scaleY = localScale.y;
			float minX = bounds.min.x * (considerScale ? scaleX : 1f);
			float minY = bounds.min.y * (considerScale ? scaleY : 1f);
			float maxX = bounds.max.x * (considerScale ? scaleX : 1f);
			float maxY = bounds.max.y * (considerScale ? scaleY : 1f);

			bounds.min = new Vector3(minX, minY, 0f);
			bounds.max = new Vector3(maxX, maxY, 0f);

			return bounds;
		}

		/// <summary>
		/// In FOW mode a hit counts when any of the three vertices of the hit triangle has a colour
		/// alpha above 1 of 255, when there are no colours, or while the game is paused. Other
		/// modes ask the renderer first and then each part. For example, triangleIndex 5 checks
		/// myTriangles[15] to [17].
		/// </summary>
		public override bool testAlphaForHit(RaycastHit hit)
		{
			if (myMode == Mode.FOW)
			{
				if (myColors.Length == 0)
				{
					return true;
				}

				int index = hit.triangleIndex * 3;

				for (int i = index; i < index + 3; i++)
				{
					if (myColors[myTriangles[i]].a > 1)
					{
						return true;
					}
				}

				if (Game2.IsPaused())
				{
					return true;
				}

				return false;
			}

			if (rendererHolder.testAlphaForHit(hit))
			{
				return true;
			}

			for (int i = 0; i < myParts.Count; i++)
			{
				if (myParts[i].mySequencePart.testAlphaForHit(hit))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Устанавливает текущую камеру для всех частей анимации.
		/// </summary>
		public void setCameraIndex(int cameraIndex)
		{
			// Acts only when the camera changes. The current sequence is switched again by its
			// shared index with Force, so _setSequence picks the variant for the new camera and
			// starts no in-transition, and then every MeshAnimator part gets the same camera.
			if (myCurrentCamera != cameraIndex)
			{
				myCurrentCamera = cameraIndex;
				setSequence(myCurrentSequence.myIndex, SequenceSwitchType.Force);

				for (int i = 0; i < myParts.Count; i++)
				{
					MeshAnimator part = myParts[i].mySequencePart as MeshAnimator;
					if (part != null)
					{
						part.setCameraIndex(cameraIndex);
					}
				}
			}
		}

		public int getCameraIndex()
		{
			return myCurrentCamera;
		}

		/// <summary>
		/// Returns 1 when the base sequence has no camera table, so callers always see at least one
		/// camera.
		/// </summary>
		public int getCamerasCount()
		{
			if (myBaseSequence != null && myBaseSequence.myCameras != null)
			{
				return myBaseSequence.myCameras.getSize();
			}

			return 1;
		}

		public Str getSequenceName(int sequenceIndex)
		{
			return mySequencesNames.get(sequenceIndex);
		}

		public Sequence getSequence(Str sequenceName)
		{
			return mySequencesMap.get(sequenceName);
		}

		public Sequence getSequence(int index)
		{
			return mySequences.get(index);
		}

		public IndexedList<Str> getSequences()
		{
			return mySequencesNames;
		}

		/// <summary>
		/// An unknown name plays the default sequence and returns its index, so the caller can tell
		/// what actually started.
		/// </summary>
		public int setSequence(Str sequenceName, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
		{
			Sequence sequence = mySequencesMap.get(sequenceName);
			if (sequence == null)
			{
				int defaultSequence = getDefaultSequence();
				setSequence(defaultSequence, sequenceSwitchType);
				return defaultSequence;
			}

			setSequence(sequence.myIndex, sequenceSwitchType);
			return sequence.myIndex;
		}

		public void setSequence(int sequenceIndex, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
		{
			_setSequence(sequenceIndex, true, sequenceSwitchType);
		}

		/// <summary>
		/// Returns false when an out or del transition was started; endOfAnimation then runs only
		/// when that transition ends. Returns true after calling endOfAnimation at once when there
		/// is nothing to play. Del prefers delSequence and falls back to outSequence, while Force
		/// and New never play one.
		/// </summary>
		public override bool _sys_stopFinalization(Callback endOfAnimation,
			SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
		{
			if (myCurrentSequence != null)
			{
				switch (sequenceSwitchType)
				{
					case SequenceSwitchType.Normal:
						if (myCurrentSequence.outSequence != null)
						{
							createOutAnimation(myCurrentSequence.outSequence, endOfAnimation);
							return false;
						}
						break;

					case SequenceSwitchType.Del:
						if (myCurrentSequence.delSequence != null)
						{
							createOutAnimation(myCurrentSequence.delSequence, endOfAnimation);
							return false;
						}
						if (myCurrentSequence.outSequence != null)
						{
							createOutAnimation(myCurrentSequence.outSequence, endOfAnimation);
							return false;
						}
						break;
				}
			}

			if (endOfAnimation != null)
			{
				endOfAnimation();
			}

			return true;
		}

		/// <summary>
		/// The hook goes on the current sequence, which may be a camera variant.
		/// _sys_processEndOfAnimationDelegate reads the hook from the main sequence or its
		/// outSequence when the current sequence is a transition.
		/// </summary>
		public void setEndAnimationHook(Callback endOfAnimation)
		{
			myCurrentSequence.endOfAnimationHook = endOfAnimation;
		}

		/// <summary>
		/// Switches straight to the transition with Force and checkIn false, so no in-transition is
		/// chained. A one-shot end delegate is then installed that runs the caller's callback and
		/// returns false, letting _update stop at the end of the transition.
		/// </summary>
		private void createOutAnimation(Sequence sequence, Callback endOfAnimation)
		{
			Callback ret = () =>
			{
				if (endOfAnimation != null)
				{
					endOfAnimation();
				}
			};

			_setSequence(sequence.myIndex, false, SequenceSwitchType.Force);
			sequence._sys_endOfAnimationDelegate = () =>
			{
				ret();
				return false;
			};
		}

		/// <summary>
		/// Plays the in or new transition first. Its end delegate, placed on the sequence
		/// registered under the transition's index, switches to the real target with Force and then
		/// runs myInAnimationHook once.
		/// </summary>
		private void createInAnimation(int sequenceIndex, Sequence inNewSequence)
		{
			Callback ret = () =>
			{
				_setSequence(sequenceIndex, false, SequenceSwitchType.Force);
				if (myInAnimationHook != null)
				{
					myInAnimationHook();
					myInAnimationHook = null;
				}
			};

			Sequence animationToClean = mySequences.get(inNewSequence.myIndex);
			if (animationToClean != null)
			{
				animationToClean._sys_endOfAnimationDelegate = () =>
				{
					ret();
					return false;
				};
			}

			_setSequence(inNewSequence.myIndex, false, SequenceSwitchType.Force);
		}

		/// <summary>
		/// Looks for a part named "&lt;name&gt;$base" first, then for a part named exactly like
		/// this animator.
		/// </summary>
		private MeshAnimator getBaseAnimator()
		{
			MeshAnimator baseAnimator =
				getPart(Str.create(getName().String + "$base")) as MeshAnimator;

			if (baseAnimator == null)
				baseAnimator = getPart(getName()) as MeshAnimator;

			return baseAnimator;
		}

		/// <summary>
		/// Uses the base animator's sequence of the same name, taking its variant for the current
		/// camera if it has one, and returns its composite frame count or its frame array length.
		/// Without a base or a matching sequence it returns the count from _getSequenceLength.
		/// </summary>
		private int getFramesCountFromBase(Sequence seq)
		{
			MeshAnimator baseAnimator = getBaseAnimator();

			if (baseAnimator != null)
			{
				Sequence seqBase = baseAnimator.getSequence(mySequencesNames.get(seq.myIndex));
				if (seqBase != null)
				{
					if (seqBase.myCameras != null)
						seqBase = seqBase.myCameras.get(myCurrentCamera);

					if (baseAnimator.isComposite())
					{
						return seqBase.myFramesCountForComposite;
					}

					return seqBase.myFrames.Length;
				}
			}

			return _getSequenceLength(seq);
		}

		/// <summary>
		/// The order of sources is: the stored composite count; the count from the base animator
		/// when not imported and non-zero; the SequenceFrameCount of the first independent part,
		/// when there are at least two keyframes; otherwise 1. A part that is not a MeshAnimator,
		/// or has no frames, also yields 1.
		/// </summary>
		private int calculateSequenceFramesCountForComposite()
		{
			if (myCurrentSequence.myFramesCountForComposite == 0)
			{
				if (!myIsImported)
				{
					int framesCountFromBase = getFramesCountFromBase(myCurrentSequence);
					if (framesCountFromBase != 0)
					{
						return framesCountFromBase;
					}
				}

				var keyFrames = myCurrentSequence.myKeyFrames;
				if (keyFrames != null && keyFrames.getSize() > 1)
				{
					for (int i = 0; i < myParts.Count; i++)
					{
						var part = myParts[i];
						if (part.myIndependent)
						{
							var partAnimator = part.mySequencePart as MeshAnimator;
							if (partAnimator == null)
							{
								return 1;
							}

							int framesCount = partAnimator.SequenceFrameCount;
							if (framesCount == 0)
							{
								return 1;
							}

							return framesCount;
						}
					}
				}

				return 1;
			}

			return myCurrentSequence.myFramesCountForComposite;
		}

		/// <summary>
		/// Central sequence switch. It picks the sequence and camera variant, clamps keyframes, may
		/// divert into an in-transition, notifies listeners and parts, then resets frame timing,
		/// mesh and collider.
		/// </summary>
		void _setSequence(int sequenceIndex, bool checkIn, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
		{
			// Switches on destroyed objects are ignored.
			if (!isAlive())
				return;

			mySequenceChangesCount++;
			lastProcessedFrame = -1;

			// A pending finalization is cancelled so the new sequence plays rather than finishing.
			if (DeltaTimeUpdaterComponent.IsFinalizing())
			{
				DeltaTimeUpdaterComponent.ResetFinalizing();
			}
			
			Sequence sequence = mySequences.get(sequenceIndex);

			// An unknown index falls back to the default sequence.
			if (sequence == null)
			{
				sequence = mySequences.get(myDefaultSequence);
			}

			myBaseSequence = sequence;

			// Variant choice: the current camera first, then camera slot 6, then the lowest
			// non-null slot.
			if (sequence.myCameras != null && !sequence.myCameras.isEmpty())
			{
				if (sequence.myCameras.get(myCurrentCamera) != null)
				{
					myCurrentSequence = sequence.myCameras.get(myCurrentCamera);
				}
				else if (sequence.myCameras.get(6) != null)
				{
					myCurrentSequence = sequence.myCameras.get(6);
				}
				else
				{
					for (int i = 0; i < sequence.myCameras.getSize(); i++)
					{
						if (sequence.myCameras.get(i) != null)
						{
							myCurrentSequence = sequence.myCameras.get(i);
							break;
						}
					}
				}
			}
			else
			{
				myCurrentSequence = sequence;
			}

			// Keyframes placed beyond the base frame count are pulled back to the last frame and
			// stored that way. For example, with 10 frames a keyframe at 12 becomes 9.
			if (!myIsImported)
			{
				int framesCount = getFramesCountFromBase(sequence);

				IndexedList<KeyFrame> keyFrames = myCurrentSequence.myKeyFrames;
				if (keyFrames != null)
				{
					for (int i = 0; i < keyFrames.getSize(); i++)
					{
						KeyFrame frame = keyFrames.get(i);

						if (framesCount != 0 && frame.myFrame >= framesCount)
						{
							frame.myFrame = framesCount - 1;
						}
					}
				}
			}

			// In-transitions are chained only for caller-initiated switches. Normal uses
			// inSequence, New prefers newSequence and then inSequence. The early return leaves the
			// rest of the switch to the Force call that createInAnimation makes when the
			// transition ends.
			if (checkIn && sequenceSwitchType != SequenceSwitchType.Force)
			{
				switch (sequenceSwitchType)
				{
					case SequenceSwitchType.Normal:
						if (sequence.inSequence != null)
						{
							createInAnimation(sequenceIndex, sequence.inSequence);
							return;
						}
						break;

					case SequenceSwitchType.New:
						if (sequence.newSequence != null)
						{
							createInAnimation(sequenceIndex, sequence.newSequence);
							return;
						}
						if (sequence.inSequence != null)
						{
							createInAnimation(sequenceIndex, sequence.inSequence);
							return;
						}
						break;
				}
			}

			if (myChangedSequenceDelegate != null)
			{
				myChangedSequenceDelegate();
			}

			// Indicator parts are skipped. Independent parts switch by name, so their own index
			// applies and a missing name plays their default; the others switch by the same index,
			// so their sequence tables must be ordered alike.
			for (int i = 0; i < myParts.Count; i++)
			{
				SequencePart part = myParts[i];
				MeshAnimator meshAnimator = part.mySequencePart as MeshAnimator;

				if (meshAnimator != null && meshAnimator.myPartType != PartTypeEnum.indicator)
				{
					if (part.myIndependent)
					{
						meshAnimator.setSequence(mySequencesNames.get(sequenceIndex), sequenceSwitchType);
					}
					else
					{
						meshAnimator.setSequence(sequenceIndex, sequenceSwitchType);
					}
				}
			}

			Frame[] frames = myCurrentSequence.myFrames;

			if (frames != null && frames.Length != 0)
			{
				// Composite sequences use the calculated composite length instead of the frame
				// array length.
				if (isComposite())
				{
					SequenceFrameCount = calculateSequenceFramesCountForComposite();
				}
				else
				{
					SequenceFrameCount = frames.Length;
				}

				// On the very first switch, into the idle sequence with more than one frame while
				// not paused, playback starts at a random frame from 0 to frames-1. Every frame up
				// to that one is stepped through setFrame so composite keyframes replay; for
				// example, a draw of 3 calls setFrame(0) to setFrame(3).
				if (!Game2.IsPaused() && mySequenceChangesCount == 1 && myIdleSequence == myCurrentSequence.myIndex && frames.Length > 1)
				{
					int randSequenceFrame = NIMathUtils.randomNormal(0, frames.Length - 1);
					for (int i = 0; i <= randSequenceFrame; i++)
						setFrame(i);
				}
				else
				{
					CurFrameIndex = 0;
				}

				// The frame timer is refilled in full, so the new sequence shows its first frame
				// for a whole frame time.
				SequenceFrameTime = 1.0f / myCurrentSequence.myFPS * myCurrentSequence.mySpeedCoeff;
				CurFrameTime = SequenceFrameTime;
				Frame frame = frames[CurFrameIndex];
				// Only Normal mode copies frame geometry; the other modes own the mesh layout.
				if (myMode == Mode.Normal)
				{
					myMesh.vertices = frame.vertices;
					myMesh.uv = frame.uv;
				}
				updateCollider();
			}

			// Rendering stays enabled only when the sequence has frames and either the game is
			// paused or the component allows running at runtime.
			this.setEnabled(frames != null && (Game2.IsPaused() || DeltaTimeUpdaterComponent.EnableAtRuntime));

			// lastProcessedFrame was reset above, so frame 0's keyframes always run here.
			if(isComposite())
			{
				processKeyFrame(0);
			}

			GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
			if (myCollider != null)
			{
				myCollider.enabled = false;
				myCollider.enabled = true;
			}

			if (myMode == Mode.Window)
			{
				setCalcVars(null);
			}
		}

		/// <summary>
		/// Reads the frame array at the current index. For composite sequences the index counts
		/// composite frames, which may exceed the frame array.
		/// </summary>
		public Frame getCurrentFrame()
		{
			return myCurrentSequence.myFrames[CurFrameIndex];
		}

		/// <summary>
		/// The part gets a collider that reports to the holder, routes window events to it and
		/// becomes its subordinate.
		/// </summary>
		private void addPartCollider(BaseObject baseObjectHolder, BaseObject part)
		{
			part.addCollider(baseObjectHolder);
			part.setWindowEventsHandler(baseObjectHolder);
			baseObjectHolder.addSubordinate(part);
		}

		/// <summary>
		/// Reuses or adds a MeshCollider and turns off all cooking options before returning it.
		/// </summary>
		public override Collider getCollider()
		{
			MeshCollider meshCollider = TransformUtils.updateComponent<MeshCollider>(this);
			meshCollider.cookingOptions = MeshColliderCookingOptions.None;
			return meshCollider;
		}

		/// <summary>
		/// Recursive search for hotzone parts, skipping decor parts. Each hotzone gets a collider
		/// routed to the holder, bounds parts only get their collider created, and nested
		/// composites of exactly this type are searched too. Returns true if a hotzone was found at
		/// any depth.
		/// </summary>
		public bool addHotzoneCollider(BaseObject baseObjectHolder)
		{
			bool rc = false;
			for (int i = 0; i < myParts.Count; i++)
			{
				BaseObject obj = myParts[i].mySequencePart;
				if (obj.myIsDecorPart)
					continue;
				if (obj.PartType == PartTypeEnum.hotzone)
				{
					rc = true;
					addPartCollider(baseObjectHolder, obj);
				}
				else if (obj.PartType == PartTypeEnum.bounds)
				{
					obj.getCollider();
				}
				else if (obj.isComposite() && obj.GetType() == typeof(MeshAnimator))
				{
					bool res = ((MeshAnimator)obj).addHotzoneCollider(baseObjectHolder);
					if (res)
						rc = res;
				}
			}

			return rc;
		}

		/// <summary>
		/// A composite routes hits to the given listener, or to itself after registering for
		/// updates. When no hotzone exists, every part that is not decor, technical or an indicator
		/// gets a collider. A Window-mode composite also adds its own collider.
		/// </summary>
		public override void addCollider(BaseObject listener = null)
		{
			if (isComposite())
			{
				BaseObject obj;
				if (listener != null)
					obj = listener;
				else
				{
					obj = this;
					obj.registerForUpdates();
				}

				if (!addHotzoneCollider(obj))
				{
					for (int i = 0; i < myParts.Count; i++)
					{
						BaseObject part = myParts[i].mySequencePart;
						if (part.myIsDecorPart)
							continue;
						if (BaseObject.isTechPartType(part.PartType) || part.PartType == PartTypeEnum.indicator)
							continue;
						addPartCollider(obj, part);
					}
				}

				if (myMode == Mode.Window)
				{
					base.addCollider(listener);
				}
			}
			else
			{
				base.addCollider(listener);
			}
		}

		/// <summary>
		/// A composite unregisters from updates and removes the colliders of all parts, decor parts
		/// included.
		/// </summary>
		public override void removeCollider()
		{
			if (isComposite())
			{
				unRegisterForUpdates();
				for (int i = 0; i < myParts.Count; i++)
				{
					myParts[i].mySequencePart.removeCollider();
				}
			}
			else
			{
				base.removeCollider();
			}
		}

		/// <summary>
		/// A composite first refreshes every part. A tiled renderer then takes its UV rectangle
		/// from frame corners 0 and 2, so uv[0]=(0.1,0.2) and uv[2]=(0.3,0.5) give
		/// setUVs(0.1,0.2,0.3,0.5); its rotation flag follows the frame.
		/// </summary>
		public override void updateCollider()
		{
			if (isComposite())
			{
				for (int i = 0; i < myParts.Count; i++)
				{
					myParts[i].mySequencePart.updateCollider();
				}
			}

			if (rendererHolder != null && rendererHolder.isTiled())
			{
				Frame frame = myCurrentSequence.myFrames[CurFrameIndex];
				Vector2[] coords = frame.uv;
				Vector2 topLeft = coords[0];
				Vector2 bottomRight = coords[2];
				rendererHolder.setUVs(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
				if (rendererHolder.IsRotated != frame.myRotated)
				{
					rendererHolder.IsRotated = frame.myRotated;
				}
				rendererHolder.updateShader();
			}
		}

		/// <summary>
		/// Returns -1 for an unknown name.
		/// </summary>
		public int getSequenceIndex(Str sequenceName)
		{
			Sequence sequence = mySequencesMap.get(sequenceName);
			if (sequence != null)
			{
				return sequence.myIndex;
			}

			return -1;
		}

		public Sequence getCurrentSequence()
		{
			return myCurrentSequence;
		}

		public int getCurrentSequenceIndex()
		{
			return myCurrentSequence.myIndex;
		}

		/// <summary>
		/// Before any switch it returns the default sequence's name. With shortString, a transition
		/// returns the name of its main sequence, which unSerialize sets to the registered main
		/// name.
		/// </summary>
		public Str getCurrentSequenceName(bool shortString = false)
		{
			if (myCurrentSequence == null)
				return mySequencesNames.get(getDefaultSequence());

			if (shortString && myCurrentSequence.mainSequenceName != null)
			{
				return myCurrentSequence.mainSequenceName;
			}

			return mySequencesNames.get(myCurrentSequence.myIndex);
		}

		public float getCurrentSequenceFPS()
		{
			return myCurrentSequence.myFPS;
		}

		/// <summary>
		/// The coefficient is relative to 30 fps: 30 gives 1, 15 gives 0.5 and 60 gives 2. The
		/// speed is applied both to the frame time and to the elapsed time in _update.
		/// </summary>
		private void setSequenceCoeff(Sequence sequence, float newFPS)
		{
			sequence.myFPS = newFPS;
			sequence.mySpeedCoeff = newFPS / 30.0f;
		}

		/// <summary>
		/// Applies the rate to each camera variant and then to the container itself.
		/// </summary>
		private void setSequenceFPSForComposite(Sequence sequence, float fps)
		{
			if (sequence.myCameras != null)
			{
				for (int i = 0; i < sequence.myCameras.getSize(); i++)
				{
					Sequence camera = sequence.myCameras.get(i);
					if (camera != null)
					{
						setSequenceCoeff(camera, fps);
					}
				}
			}

			setSequenceCoeff(sequence, fps);
		}

		/// <summary>
		/// A composite updates both the base and the current sequence, and does not recompute
		/// SequenceFrameTime here. A non-composite changes only myFPS, leaving mySpeedCoeff as is,
		/// and recomputes the frame time; for example, 30 fps with coefficient 1 set to 15 gives
		/// 1/15 s per frame.
		/// </summary>
		public void setCurrentSequenceFPS(float fps)
		{
			if (isComposite())
			{
				setSequenceFPSForComposite(myBaseSequence, fps);
				setSequenceFPSForComposite(myCurrentSequence, fps);
			}
			else
			{
				if (myBaseSequence.myCameras != null)
				{
					for (int i = 0; i < myBaseSequence.myCameras.getSize(); i++)
					{
						if (myBaseSequence.myCameras.get(i) != null)
						{
							myBaseSequence.myCameras.get(i).myFPS = fps;
						}
					}
				}
				myCurrentSequence.myFPS = fps;
				SequenceFrameTime = 1.0f / myCurrentSequence.myFPS * myCurrentSequence.mySpeedCoeff;
			}
		}

		/// <summary>
		/// For a non-composite sequence that is playing now, the new rate is also applied to the
		/// current variant and to the frame time.
		/// </summary>
		public void setSequenceFPS(Str sequenceName, float fps)
		{
			int sequenceIndex = getSequenceIndex(sequenceName);

			if (sequenceIndex >= 0)
			{
				if (isComposite())
				{
					setSequenceFPSForComposite(mySequences.get(sequenceIndex), fps);
				}
				else
				{
					mySequences.get(sequenceIndex).myFPS = fps;
					if(sequenceIndex == getCurrentSequenceIndex())
						setCurrentSequenceFPS(fps);
				}
			}
		}

		/// <summary>
		/// Frames divided by fps; for example, 12 frames at 24 fps last 0.5 s.
		/// </summary>
		public float getCurrentSequenceDuration()
		{
			return _getSequenceLength(myCurrentSequence) / myCurrentSequence.myFPS;
		}

		/// <summary>
		/// A container without frames of its own takes its length from camera variant 0. Unknown
		/// names give 0.
		/// </summary>
		public float getSequenceDuration(Str sequenceName)
		{
			int sequenceIndex = getSequenceIndex(sequenceName);
			if (sequenceIndex >= 0)
			{
				Sequence sequence = mySequences.get(sequenceIndex);
				float len = _getSequenceLength(sequence);
				if (len.zero() && sequence.myCameras != null && sequence.myCameras.getSize() > 0)
					len = _getSequenceLength(sequence.myCameras.get(0));
				len /= sequence.myFPS;
				return len;
			}

			return 0;
		}

		public int getCurrentSequenceFrame()
		{
			return CurFrameIndex;
		}

		/// <summary>
		/// The time is in milliseconds, so fps = frames * 1000 / time. For example, 10 frames over
		/// 500 ms give 20 fps and a coefficient of about 0.667. A result of 0 becomes 1 fps.
		/// </summary>
		private void _fitSequenceLength(Sequence sequence, double time)
		{
			int frameCount;
			if (!myIsImported)
				frameCount = getFramesCountFromBase(sequence);
			else
				frameCount = _getSequenceLength(sequence);
			float fpsValue = (float)(frameCount * 1000.0f / time);
			if(fpsValue == 0f) fpsValue = 1f;
			setSequenceCoeff(sequence, fpsValue);
		}

		/// <summary>
		/// With a camera table only the variants are fitted; the container keeps its rate.
		/// </summary>
		public void fitSequenceLength(Sequence sequence, int time)
		{
			if (sequence.myCameras != null)
			{
				for (int i = 0; i < sequence.myCameras.getSize(); i++)
				{
					Sequence seq = sequence.myCameras.get(i);
					if (seq != null)
						_fitSequenceLength(seq, time);
				}
				return;
			}

			_fitSequenceLength(sequence, time);
		}

		/// <summary>
		/// Fits both the in and the new transition of the named sequence to the same duration.
		/// </summary>
		public void setInSequenceLength(Str sequenceName, int time)
		{
			int sequenceIndex = getSequenceIndex(sequenceName);

			if (sequenceIndex >= 0)
			{
				Sequence inSequence = mySequences.get(sequenceIndex).inSequence;

				if (inSequence != null)
				{
					fitSequenceLength(inSequence, time);
				}

				Sequence inNewSequence = mySequences.get(sequenceIndex).newSequence;

				if (inNewSequence != null)
				{
					fitSequenceLength(inNewSequence, time);
				}
			}
		}

		/// <summary>
		/// Fits both the out and the del transition of the named sequence to the same duration.
		/// </summary>
		public void setOutSequenceLength(Str sequenceName, int time)
		{
			int sequenceIndex = getSequenceIndex(sequenceName);

			if (sequenceIndex >= 0)
			{
				Sequence outSequence = mySequences.get(sequenceIndex).outSequence;

				if (outSequence != null)
				{
					fitSequenceLength(outSequence, time);
				}

				Sequence outDelSequence = mySequences.get(sequenceIndex).delSequence;

				if (outDelSequence != null)
				{
					fitSequenceLength(outDelSequence, time);
				}
			}
		}

		/// <summary>
		/// Returns 0 when the sequence has no frame array. Composites count composite frames, the
		/// others count frame array entries.
		/// </summary>
		private int _getSequenceLength(Sequence sequence)
		{
			if (sequence.myFrames == null)
				return 0;
			if (isComposite())
			{
				return sequence.myFramesCountForComposite;
			}

			return sequence.myFrames.Length;
		}

		/// <summary>
		/// Does nothing outside Normal mode. A composite with keyframes resets its independent
		/// parts to frame 0 and replays keyframes from the start: a step of 1% of the frame time,
		/// then one full frame time per frame up to frameIndex. An out-of-range index on a plain
		/// sequence is ignored.
		/// </summary>
		public void setFrame(int frameIndex)
		{
			if (myMode != Mode.Normal)
				return;

			if (isComposite())
			{
				if (myCurrentSequence != null && myCurrentSequence.myKeyFrames != null)
				{
					for (int i = 0; i < myParts.Count; i++)
					{
						var obj = myParts[i];
						var part = obj.mySequencePart as MeshAnimator;
						if (part != null && obj.myIndependent)
							part.setFrame(0);
					}

					lastProcessedFrame = -1;
					processKeyFrame(0);

					float currentFrameTime = CurFrameTime;
					float tinyOffset = CurFrameTime * 0.01f;
					_update(tinyOffset);

					for (int i = 1; i <= frameIndex; i++)
					{
						_update(currentFrameTime);
						processKeyFrame(i);
					}
					// _update moves the index on its own during the replay, so the target index is
					// set explicitly afterwards.
					CurFrameIndex = frameIndex;
				}
			}
			else if (frameIndex < myCurrentSequence.myFrames.Length)
			{
				CurFrameIndex = frameIndex;
				Frame frame = myCurrentSequence.myFrames[CurFrameIndex];
				myMesh.vertices = frame.vertices;
				myMesh.uv = frame.uv;
				updateCollider();
			}
		}

		/// <summary>
		/// Runs at most once per frame number. In the first pass every keyframe's process may
		/// return tweens to run for this frame. If any keyframe sits exactly on this frame, a
		/// second pass then runs those keyframes' own tweens and commands, after all the first-pass
		/// tweens.
		/// </summary>
		private void processKeyFrame(int currentSequenceFrame)
		{
			if (lastProcessedFrame == currentSequenceFrame || myCurrentSequence.myKeyFrames == null)
				return;
			bool checkCommands = false;
			IndexedList<KeyFrame> keyFrames = myCurrentSequence.myKeyFrames;

			for (int j = 0; j < keyFrames.getSize(); j++)
			{
				KeyFrame keyFrame = keyFrames.get(j);

				if (currentSequenceFrame == keyFrame.myFrame)
				{
					checkCommands = true;
				}

				List<KeyFrame.TweenParam> tweens = keyFrame.process(this, keyFrames, keyFrame, j,
					DeltaTimeUpdaterComponent.IsSuspended);

				if (tweens != null)
				{
					for (int i = 0; i < tweens.Count; i++)
					{
						tweens[i].runTween(currentSequenceFrame);
					}
				}
			}

			if(checkCommands)
			{
				for (int j = 0; j < keyFrames.getSize(); j++)
				{
					KeyFrame keyFrame = keyFrames.get(j);

					if (currentSequenceFrame == keyFrame.myFrame)
					{
						List<KeyFrame.TweenParam> tweens = keyFrame.getTweens();
						if (tweens != null)
						{
							for (int i = 0; i < tweens.Count; i++)
							{
								tweens[i].runTween(currentSequenceFrame);
							}
						}
						KeyFrameCommand.doCommands(this, keyFrame.myPart, keyFrame.myCommands);
					}
				}
			}

			lastProcessedFrame = currentSequenceFrame;
		}

		/// <summary>
		/// Appends a pair of camera-6 keyframes to the current out sequence that fade the first
		/// shadow part's alpha from 1 to 0. They span the out sequence's composite frames, so 20
		/// frames give keyframes at 0 and 19. The shadow must be a MeshAnimator, and each call
		/// appends another pair.
		/// </summary>
		public void addHidingTweenForShadow()
		{
			Sequence sequenceOut = myCurrentSequence.outSequence;
			if(sequenceOut != null)
			{
				BaseObject shadow = null;
				Str partName = null;
				for (int i = 0; i < myParts.Count; i++)
				{
					if (PartTypeEnum.shadow == myParts[i].mySequencePart.PartType)
					{
						shadow = myParts[i].mySequencePart;
						partName = myParts[i].mySequenceName;
						break;
					}
				}

				if (shadow == null)
				{
					return;
				}

				KeyParameter.ColorParameter beginParameter = new KeyParameter.ColorParameter();
				beginParameter.Alpha = 1.0f;
				KeyFrame beginFrame = new KeyFrame();
				beginFrame.myCamera = 6;
				beginFrame.myPart = shadow;
				beginFrame.myPartName = partName;
				beginFrame.myTweenParameters = new List<KeyParameter>() {beginParameter};
				beginFrame.mySequence = ((MeshAnimator)shadow).getCurrentSequenceName();
				beginFrame.myFrame = 0;

				KeyParameter.ColorParameter endParameter = new KeyParameter.ColorParameter();
				endParameter.Alpha = 0f;
				KeyFrame endFrame = new KeyFrame();
				endFrame.myCamera = 6;
				endFrame.myPart = shadow;
				endFrame.myPartName = partName;
				endFrame.myTweenParameters = new List<KeyParameter>() {endParameter};
				endFrame.mySequence = ((MeshAnimator)shadow).getCurrentSequenceName();
				endFrame.myFrame = sequenceOut.myFramesCountForComposite - 1;

				IndexedList<KeyFrame> keyFrames = sequenceOut.myKeyFrames;
				if (keyFrames == null)
					keyFrames = sequenceOut.myKeyFrames = new IndexedList<KeyFrame>(8);

				keyFrames.add(beginFrame);
				keyFrames.add(endFrame);
			}
		}

		/// <summary>
		/// Skipped until the AnimationComponent is active and ready. Suspended animators use
		/// gameplay time, the others real delta time, and either is capped by time100.
		/// </summary>
		public override void update(float deltaTime, float gameplayDeltaTime)
		{
			if (!DeltaTimeUpdaterComponent.IsActiveAndReady())
				return;

			float actualTime;

			if (DeltaTimeUpdaterComponent.IsSuspended)
			{
				actualTime = gameplayDeltaTime;
			}
			else
			{
				actualTime = deltaTime;
			}

			if (actualTime > time100)
				actualTime = time100;

			// Composite keyframe playback is split into steps of the remaining frame time, one for
			// each whole frame time that fits, plus a final partial step, so every frame reached
			// gets its processKeyFrame call.
			if (isComposite() && myCurrentSequence != null && myCurrentSequence.myKeyFrames != null)
			{
				int multiple = (int) (actualTime / mySequenceFrameTime);
				for (int i = 0; i < multiple; i++)
				{
					actualTime -= CurFrameTime;
					_update(CurFrameTime);
					processKeyFrame(CurFrameIndex);
				}

				if (actualTime > 0)
				{
					_update(actualTime);
					processKeyFrame(CurFrameIndex);
				}
			}
			else
			{
				_update(actualTime);
			}
		}

		/// <summary>
		/// Runs the public hook first: a transition that is its main's outSequence uses the out's
		/// own hook, a transition whose main has no out uses the main's hook, and a plain sequence
		/// uses its own. The one-shot system delegate is then run, cleared and its result returned;
		/// true holds the last frame in _update.
		/// </summary>
		private bool _sys_processEndOfAnimationDelegate(Sequence sequence)
		{
			Callback endOfAnimationDelegate = null;
			Sequence mainSequence = sequence.mainSequence;
			if (mainSequence != null)
			{
				if (mainSequence.outSequence == sequence)
				{
					endOfAnimationDelegate = mainSequence.outSequence.endOfAnimationHook;
				}
				else if(mainSequence.outSequence == null)
				{
					endOfAnimationDelegate = mainSequence.endOfAnimationHook;
				}
			}
			else
			{
				endOfAnimationDelegate = sequence.endOfAnimationHook;
			}

			if (endOfAnimationDelegate != null)
			{
				endOfAnimationDelegate();
			}

			if (sequence._sys_endOfAnimationDelegate != null)
			{
				bool rc = sequence._sys_endOfAnimationDelegate();

				sequence._sys_endOfAnimationDelegate = null;

				return rc;
			}

			return false;
		}

		/// <summary>
		/// Elapsed time is scaled by the sequence's speed coefficient, and every part receives the
		/// same scaled time. A one-frame sequence fires the end-of-animation handling on each call;
		/// the system delegate runs only the first time because it is cleared, while the public
		/// hook runs each time.
		/// </summary>
		private void _update(float dTime)
		{
			if (dTime <= 0f)
				return;

			int partCount = myParts.Count;
			dTime *= myCurrentSequence.mySpeedCoeff;

			if (partCount > 0)
			{
				for (int i = 0; i < partCount; i++)
				{
					myParts[i].mySequencePart.update(dTime, dTime);
				}
			}

			if (SequenceFrameCount == 1)
			{
				_sys_processEndOfAnimationDelegate(myCurrentSequence);
			}
			else
			{
				CurFrameTime -= dTime;
				if (CurFrameTime < 0)
				{
					// Overshoot is carried over. With a frame time of 0.05 and CurFrameTime at
					// -0.12, the remainder is 0.02 and divResult is 2, so CurFrameTime becomes
					// 0.03 and the index moves on by 3.
					float remainder = -CurFrameTime % SequenceFrameTime;
					int divResult = (int)(-CurFrameTime / SequenceFrameTime);
					CurFrameTime = SequenceFrameTime - remainder;

					CurFrameIndex += divResult + 1;
					int finalNum = SequenceFrameCount - 1;

					// Past the end, a delegate returning true holds the last frame. Otherwise a
					// transition of a main sequence stops here without touching the mesh, and any
					// other sequence wraps; for example, index 12 of 10 frames becomes 2.
					if (CurFrameIndex > finalNum)
					{
						if (_sys_processEndOfAnimationDelegate(myCurrentSequence))
						{
							CurFrameIndex = finalNum;
						}
						else
						{
							if (myCurrentSequence.mainSequence != null)
							{
								if (myCurrentSequence.mainSequence.delSequence == myCurrentSequence
								    || myCurrentSequence.mainSequence.outSequence == myCurrentSequence
								    || myCurrentSequence.mainSequence.newSequence == myCurrentSequence
								    || myCurrentSequence.mainSequence.inSequence == myCurrentSequence
								)
								{
									return;
								}
							}

							CurFrameIndex %= SequenceFrameCount;
						}
					}

					// Composites have no frame geometry of their own, so only plain sequences
					// write the mesh here.
					if (myCurrentSequence != null && !isComposite() && myCurrentSequence.myFrames.Length != 0)
					{
						if (myMode == Mode.Normal)
						{
							Frame frame = myCurrentSequence.myFrames[CurFrameIndex];
							myMesh.vertices = frame.vertices;
							myMesh.uv = frame.uv;
						}

						updateCollider();
					}
				}
			}
		}

		/// <summary>
		/// Any parse failure yields -1, which callers treat as "not a camera suffix".
		/// </summary>
		private int parseCamera(Str sequenceNamePart)
		{
			try
			{
				return NIMathUtils.ParseToInt(sequenceNamePart.String);
			}
			catch (Exception)
			{
			}
			return -1;
		}

		/// <summary>
		/// Top-level animators first ask the registry for an fps override, where -1 means none;
		/// parts always use the JSON "fps" value, defaulting to 0. The coefficient is then fps /
		/// 30.
		/// </summary>
		private void readFPS(Str sequenceName, Sequence sequence, JsonSerializer sequenceData)
		{
			int fpsValue = -1;
			if (!myIsPart)
			{
				fpsValue = AnimatorRegistry.getFPSFromRegistry(myName.String, sequenceName.String);
			}
			if (fpsValue == -1)
			{
				fpsValue = sequenceData.getInt("fps", 0);
				sequence.myFPS = fpsValue;
				sequence.mySpeedCoeff = fpsValue / 30.0f;
			}
			else
			{
				sequence.myFPS = fpsValue;
				sequence.mySpeedCoeff = fpsValue / 30.0f;
			}
		}

		/// <summary>
		/// The frame array is sized from the JSON array, and each frame is read through
		/// AnimatorRegistry.readFrame before the keyframes are loaded.
		/// </summary>
		private void readFrames(Sequence sequence, JsonSerializer sequenceData)
		{
			//Read frames
			JsonSerializer.Array frames = sequenceData.getArray("frames");
			sequence.myFrames = new Frame[frames.size()];

			for (int j = 0; j < frames.size(); j++)
			{
				Frame frame = AnimatorRegistry.readFrame(frames, j);

				sequence.myFrames[j] = frame;
			}

			// KeyFrames
			readKeyFrames(sequence, sequenceData);
		}

		/// <summary>
		/// A missing "keyframes" array leaves the sequence's keyframes as they were. Otherwise each
		/// entry is stored at its array position with set, so reading again writes over the same
		/// slots.
		/// </summary>
		private void readKeyFrames(Sequence sequence, JsonSerializer sequenceData)
		{
			//Read keyframes
			JsonSerializer.Array keyFrames = sequenceData.getArray("keyframes");

			if (keyFrames != null)
			{
				if (sequence.myKeyFrames == null)
					sequence.myKeyFrames = new IndexedList<KeyFrame>(8);

				var keyFramesList = sequence.myKeyFrames;
				for (int j = 0; j < keyFrames.size(); j++)
				{
					JsonSerializer keyFrameData = keyFrames.getItem(j);

					var keyFrame = new KeyFrame();
					keyFramesList.set(j, keyFrame);
					keyFrame.unSerialize(keyFrameData);
				}
			}
		}

		/// <summary>
		/// Names are compared with ==, and the first matching part wins.
		/// </summary>
		public override BaseObject getPart(Str sequenceName)
		{
			for (int i = 0; i < myParts.Count; i++)
			{
				if (sequenceName == myParts[i].mySequenceName)
				{
					return myParts[i].mySequencePart;
				}
			}

			return null;
		}

		/// <summary>
		/// The part is parented at the origin, marked as a part and then moved to localPosition. A
		/// shadow part left at the origin is pushed to z 0.001; force-up parts are collected for
		/// the z keyframe removal in unSerialize; technical parts have their renderer disabled.
		/// </summary>
		public override void addPart(Str partName, BaseObject part, Vector3 localPosition,
			PartTypeEnum partType = PartTypeEnum.normal, bool independent = false)
		{
			part.PartType = partType;
			addChild(part, Vector3.zero);
			part.myIsPart = true;
			part.transform.localPosition = localPosition;

			SequencePart sequencePart = new SequencePart();
			sequencePart.myIndependent = independent;
			sequencePart.mySequencePart = part;
			sequencePart.mySequenceName = partName;
			myParts.Add(sequencePart);

			if (partType == PartTypeEnum.shadow)
			{
				myShadow = part;
				if (localPosition == Vector3.zero)
				{
					part.transform.localPosition = new Vector3(0, 0, 0.001f);
				}
			}
			else if (partType == PartTypeEnum.fup)
			{
				if (myForceUpParts == null)
					myForceUpParts = new List<SequencePart>();
				myForceUpParts.Add(sequencePart);
			}
			else if (isTechPartType(partType))
			{
				part.rendererHolder.Enabled = false;
			}
		}

		/// <summary>
		/// For a composite, every keyframe targeting the part is removed from each sequence and
		/// each camera variant, walking backwards so removeIndex skips nothing, and the keyframe
		/// state is then reset. Only the first matching part entry is removed.
		/// </summary>
		public override void removePart(BaseObject part)
		{
			part.myIsPart = false;
			if (isComposite())
			{
				for (int i = 0; i < mySequences.getSize(); i++)
				{
					Sequence sequence = mySequences.get(i);
					if (sequence.myKeyFrames != null)
					{
						for (int j = sequence.myKeyFrames.getSize()-1; j >= 0; j--)
						{
							if (sequence.myKeyFrames.get(j).getPart(this) == part)
								sequence.myKeyFrames.removeIndex(j);
						}
						sequence._resetKeyFrames();
					}

					if (sequence.myCameras != null)
					{
						for (int k = 0; k < sequence.myCameras.getSize(); k++)
						{
							Sequence s = sequence.myCameras.get(k);
							if (s != null && s.myKeyFrames != null)
							{
								for (int j = s.myKeyFrames.getSize()-1; j >= 0; j--)
								{
									if (s.myKeyFrames.get(j).getPart(this) == part)
										s.myKeyFrames.removeIndex(j);
								}
								s._resetKeyFrames();
							}
						}
					}
				}
			}

			for (int i = 0; i < myParts.Count; i++)
			{
				if (myParts[i].mySequencePart == part)
				{
					myParts.RemoveAt(i);
					break;
				}
			}
		}

		public override List<SequencePart> getParts()
		{
			return myParts;
		}

		/// <summary>
		/// Appends at the next index and registers the sequence in all three tables. A rate of 0 or
		/// less becomes 30 fps, and a sequence named idle0 becomes the default.
		/// </summary>
		public void _sys_addSequence(Str sequenceName, Sequence sequence)
		{
			int index = mySequences.getSize();
			sequence.myIndex = index;
			mySequences.set(index, sequence);
			mySequencesNames.set(index, sequenceName);
			mySequencesMap.add(sequenceName, sequence);

			if (sequence.myFPS <= 0)
				sequence.myFPS = 30;

			if (sequenceName == SystemStrings.str_idle0)
			{
				myDefaultSequence = index;
			}
		}

		/// <summary>
		/// After removal the remaining sequences are renumbered to their new positions. A default
		/// above the removed index moves down by one, so 3 becomes 2 when index 1 is removed. If
		/// the default itself was removed, the first idle0 found takes its place, or else index 0.
		/// </summary>
		public void _sys_removeSequence(Str sequenceName)
		{
			Sequence sequence = mySequencesMap.get(sequenceName);
			mySequencesMap.remove(sequenceName);
			mySequences.removeIndex(sequence.myIndex);

			if (myDefaultSequence == sequence.myIndex)
			{
				myDefaultSequence = -1;
			}
			else if (myDefaultSequence > sequence.myIndex)
			{
				myDefaultSequence--;
			}

			mySequencesNames.removeIndex(sequence.myIndex);

			for (int i = 0; i < mySequences.getSize(); i++)
			{
				sequence = mySequences.get(i);
				sequence.myIndex = i;
				if (myDefaultSequence == -1 && mySequencesNames.get(i) == SystemStrings.str_idle0)
				{
					myDefaultSequence = i;
				}
			}
			if (myDefaultSequence == -1)
				myDefaultSequence = 0;
		}

		/// <summary>
		/// The effective state is enabled and visible, passed to MeshAnimator parts and the shadow.
		/// A composite never renders itself, and a technical part's renderer is hidden while
		/// running but shown while paused.
		/// </summary>
		protected override void _sys_setEnabled()
		{
			BaseObject shadow;
			bool enabled = isEnabled() && Visible;

			for (int i = 0; i < myParts.Count; i++)
			{
				MeshAnimator part = myParts[i].mySequencePart as MeshAnimator;
				if (part != null)
				{
					part.setEnabled(enabled);
				}
			}

			if (isComposite() || (!Game2.IsPaused() && BaseObject.isTechPartType(myPartType)))
			{
				rendererHolder.Enabled = false;
			}
			else
			{
				rendererHolder.Enabled = enabled;
			}

			shadow = getShadow();
			if (shadow != null)
			{
				shadow.setEnabled(enabled);
			}

			setActive(enabled);
		}

		public BaseObject getShadow()
		{
			return myShadow;
		}

		/// <summary>
		/// A name of the form "x/N" with numeric N becomes camera variant N of the main sequence
		/// "x". The main is created on its first variant, taking this entry's fps, and registered;
		/// the variant shares its index but is not registered on its own. For example, "walk/2"
		/// fills slot 2 of "walk", while "walk/abc" is registered under its full name.
		/// </summary>
		private Sequence processSequenceUnSerializing(JsonSerializer sequenceData, Str sequenceName)
		{
			Sequence sequence = new Sequence();
			sequence.myIndex = mySequenceIndexDuringSerialization;
			int framesCount = 0;

			bool read = true;
			// A non-imported animator takes the composite frame count from its base animator's
			// same-named sequence and skips the JSON value when that count is non-zero.
			if (!myIsImported)
			{
				MeshAnimator baseAnimator = getBaseAnimator();
				if (baseAnimator != null)
				{
					Sequence baseSequence = baseAnimator.getSequence(sequenceName);
					if (baseSequence != null)
					{
						framesCount = baseSequence.myFramesCountForComposite;
						if (framesCount != 0)
						{
							read = false;
							sequence.myFramesCountForComposite = framesCount;
						}
					}
				}
			}

			if (read || myIsImported)
			{
				framesCount = sequenceData.getInt("compositeFrameCount", 0);
				if (framesCount != 0)
				{
					sequence.myFramesCountForComposite = framesCount;
				}
			}

			Str[] sequenceNameParts = sequenceName.split('/');

			if (sequenceNameParts.Length == 2)
			{
				int cameraIndex = parseCamera(sequenceNameParts[1]);
				if (cameraIndex >= 0)
				{
					sequenceName = sequenceNameParts[0];
					Sequence mainSequence = mySequencesMap.get(sequenceName);

					if (mainSequence == null)
					{
						mainSequence = new Sequence();
						mainSequence.myIndex = mySequenceIndexDuringSerialization;
						if (framesCount != 0)
							mainSequence.myFramesCountForComposite = framesCount;
						readFPS(sequenceName, mainSequence, sequenceData);
						registerSequence(mainSequence, sequenceName);
					}

					sequence.myIndex = mainSequence.myIndex;
					if (framesCount != 0)
						sequence.myFramesCountForComposite = framesCount;

					if (mainSequence.myCameras == null)
					{
						mainSequence.myCameras = new IndexedList<Sequence>(8);
					}

					mainSequence.myCameras.set(cameraIndex, sequence);
					readFrames(sequence, sequenceData);
					readFPS(sequenceName, sequence, sequenceData);
					// The variant is returned, not the main sequence; callers that need the
					// registered entry look it up by its index.
					return sequence;
				}

				readFrames(sequence, sequenceData);
				readFPS(sequenceName, sequence, sequenceData);
			}
			else
			{
				readFrames(sequence, sequenceData);
				readFPS(sequenceName, sequence, sequenceData);
			}

			registerSequence(sequence, sequenceName);

			return sequence;
		}

		/// <summary>
		/// Stores the sequence at the running load index in all three tables. idle0 also becomes
		/// the default and idle sequence.
		/// </summary>
		private void registerSequence(Sequence sequence, Str sequenceName)
		{
			mySequences.set(mySequenceIndexDuringSerialization, sequence);
			mySequencesNames.set(mySequenceIndexDuringSerialization, sequenceName);
			mySequencesMap.add(sequenceName, sequence);

			if (sequenceName == SystemStrings.str_idle0)
			{
				myDefaultSequence = mySequenceIndexDuringSerialization;
				myIdleSequence = mySequenceIndexDuringSerialization;
			}

			mySequenceIndexDuringSerialization++;
		}

		/// <summary>
		/// Returns true for any name containing a capital letter. The text before that letter is
		/// the main sequence name, so "walkOut" goes to the out list with main "walk". Markers are
		/// tested as New, In, Del, Out in that order, and a capitalized name matching none of them
		/// is consumed without being read.
		/// </summary>
		private bool processPartUnSerializing(JsonSerializer sequenceData, Str sequenceName)
		{
			int index = StringUtils.indexOfCapitalLetter(sequenceName.String, 0);
			if (index != -1)
			{
				if (sequenceName.String.Contains("New"))
				{
					Sequence sequence = processSequenceUnSerializing(sequenceData, sequenceName);
					// Fetching by index turns a camera variant back into its registered sequence,
					// so each list holds registered entries and adds each one once.
					sequence = mySequences.get(sequence.myIndex);

					if (!myNewSequences.Contains(sequence))
					{
						sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, index));
						myNewSequences.Add(sequence);
					}

					return true;
				}
				else if (sequenceName.String.Contains("In"))
				{
					Sequence sequence = processSequenceUnSerializing(sequenceData, sequenceName);
					sequence = mySequences.get(sequence.myIndex);

					if (!myInSequences.Contains(sequence))
					{
						sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, index));
						myInSequences.Add(sequence);
					}

					return true;
				}
				else if (sequenceName.String.Contains("Del"))
				{
					Sequence sequence = processSequenceUnSerializing(sequenceData, sequenceName);
					sequence = mySequences.get(sequence.myIndex);

					if (!myDelSequences.Contains(sequence))
					{
						sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, index));
						myDelSequences.Add(sequence);
					}

					return true;
				}
				else if (sequenceName.String.Contains("Out"))
				{
					Sequence sequence = processSequenceUnSerializing(sequenceData, sequenceName);
					sequence = mySequences.get(sequence.myIndex);

					if (!myOutSequences.Contains(sequence))
					{
						sequence.mainSequenceName = Str.create(sequenceName.String.Substring(0, index));
						myOutSequences.Add(sequence);
					}

					return true;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// SplineAnimator parts come from their resource and start playing. Other types that are
		/// not MeshAnimator subclasses are created generically, stopped and read from the part
		/// JSON; MeshAnimator itself is not a subclass of itself and goes this way too. A null type
		/// or a subclass is loaded from its resource, stopped, and gets the multiline or FOW extras
		/// from the part JSON.
		/// </summary>
		private BaseObject createPartObject(Type type, Str maName, JsonSerializer part)
		{
			if (type != null)
			{
				if (type == typeof(SplineAnimator))
				{
					SplineAnimator splineAnimator = AnimatorRegistry.createFromResource<SplineAnimator>(maName,
						DeltaTimeUpdaterComponent.IsSuspended, false, type);
					AnimationComponent deltaTimeUpdater = splineAnimator.getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);
					
					splineAnimator.registerForUpdates();
					splineAnimator.TransformDataComponent.myAABBIsDirty = true;
					deltaTimeUpdater.MarkReady();
					return splineAnimator;
				}

				if (!type.IsSubclassOf(typeof (MeshAnimator)))
				{
					var result = BaseObject.createObject<BaseObject>(type, false);
					var deltaTimeUpdater = result.getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);
					if (deltaTimeUpdater != null)
					{
						deltaTimeUpdater.IsPlaying = false;
					}

					result.myIsPart = true;
					result.unSerialize(part);
					return result;
				}
			}

			MeshAnimator partAnimator = AnimatorRegistry.createFromResource<MeshAnimator>(maName,
				DeltaTimeUpdaterComponent.IsSuspended, false, type);
			AnimationComponent timeUpdater = partAnimator.getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);
			if (timeUpdater != null)
			{
				timeUpdater.IsPlaying = false;
			}
			
			partAnimator.unSerializeExtra(part);
			return partAnimator;
		}

		/// <summary>
		/// Writes only the data of the special modes: multiline writes grid sizes, limits, the
		/// current sequence name and its arrays as strings, and FOW writes one "floats" string per
		/// layer. Normal and Window write nothing.
		/// </summary>
		public void serializeExtra(JsonSerializer serializer)
		{
			switch (myMode)
			{
				case Mode.Multiline:
				{
					serializer.add("isMultiline", true);
					serializer.add("size_x", size_x);
					serializer.add("size_y", size_y);
					serializer.add("Width", myWidth);
					serializer.add("Height", myHeight);
					serializer.add("minWidth", myMinWidth);
					serializer.add("minHeight", myMinHeight);
					serializer.add("sequence", getSequenceName(getCurrentSequenceIndex()).String);
					string arrayServ = SerializerHelper.stringFromArray(myWidths);
					serializer.add("myWidths", arrayServ);
					arrayServ = SerializerHelper.stringFromArray(myHeights);
					serializer.add("myHeights", arrayServ);
					arrayServ = SerializerHelper.stringFromArray(myUVX);
					serializer.add("myUVX", arrayServ);
					arrayServ = SerializerHelper.stringFromArray(myUVY);
					serializer.add("myUVY", arrayServ);
					break;
				}

				case Mode.FOW:
					serializer.add("isFOW", true);
					JsonSerializer.Array arrayLayers = serializer.addArray("fowLayers");
					for (int i = 0; i < getFOWColorLayersCount(); i++)
					{
						JsonSerializer floats = arrayLayers.addItem();
						string arrayServ = SerializerHelper.stringFromArray(myColorLayers[i]);
						floats.add("floats", arrayServ);
					}
					break;
			}
		}

		/// <summary>
		/// In multiline, the UV fractions must be set before _sys_setMultilineInfo maps them, and a
		/// frame must be current because that call reads it. The mode is switched only after the
		/// info is built, so the width and height calls that follow take the multiline path.
		/// </summary>
		public void unSerializeExtra(JsonSerializer serializer)
		{
			if (serializer.getBool("isMultiline", false))
			{
				size_x = serializer.getInt("size_x", 3);
				size_y = serializer.getInt("size_y", 3);
				float width = serializer.getFloat("Width", 3f);
				float height = serializer.getFloat("Height", 3f);
				myMinWidth = serializer.getFloat("minWidth", 0f);
				myMinHeight = serializer.getFloat("minHeight", 0f);
				myWidths = SerializerHelper.floatArrayFromString(serializer.getString("myWidths", ""));
				myHeights = SerializerHelper.floatArrayFromString(serializer.getString("myHeights", ""));
				float[] uvx = SerializerHelper.floatArrayFromString(serializer.getString("myUVX", ""));
				float[] uvy = SerializerHelper.floatArrayFromString(serializer.getString("myUVY", ""));

				_sys_setMultilineUVs(uvx, uvy);

				setSequence(serializer.getStr("sequence"), SequenceSwitchType.Normal);
				setFrame(0);
				_sys_setMultilineInfo(myWidths, myHeights);
				_sys_setMode(Mode.Multiline);
				setWindowWidth(width);
				setWindowHeight(height);
				applyModifications();
			}

			// FOW builds the grid, appends the stored layers and applies the first one to the
			// vertex colours.
			if (serializer.getBool("isFOW", false))
			{
				_sys_setMode(Mode.FOW);
				_sys_setFOWInfo();

				JsonSerializer.Array fowLayers = serializer.getArray("fowLayers");
				for (int i = 0; i < fowLayers.size(); i++)
				{
					float[] floats = SerializerHelper.floatArrayFromString(fowLayers.getItem(i).getString("floats", ""));
					getColorLayers().Add(floats);
				}

				if (getColorLayers().Count > 0)
				{
					processFOW(getColorLayers()[0]);
				}
			}
		}

		/// <summary>
		/// Reveals fog: each vertex alpha becomes the lower of its current value and the larger of
		/// the layer value and coeff, so it can only drop. For example, layer 0.2, coeff 0.5 and a
		/// buffer alpha near 0.78 write 0.5. An index of -1 or past the end only logs an error.
		/// </summary>
		public void clearFOWLayer(int index, float coeff)
		{
			if (index == -1 || index >= getColorLayers().Count)
			{
				Debug.LogError("FOW indexOutOfBounds: " + index + " count = " + getColorLayers().Count);
				return;
			}
			Color32[] buffer = getFOWColorsBuffer();
			float[] alphas = getColorLayers()[index];

			for (int i = 0; i < alphas.Length; i++)
			{
				float currentColor = alphas[i];
				float nextColor = currentColor < coeff ? coeff : currentColor;

				float prevAlpha = buffer[i].a / 255f;

				if (nextColor < prevAlpha)
				{
					buffer[i] = new Color(0, 0, 0, nextColor);
				}
			}

			myMesh.colors32 = buffer;
		}

		/// <summary>
		/// Only layer values below 1 are written, so entries of 1 keep the buffer's current alpha.
		/// Colliders and hover registration follow because the grid only now carries meaningful
		/// alphas.
		/// </summary>
		public void processFOW(float[] alphas)
		{
			Color32[] buffer = getFOWColorsBuffer();
			for (int i = 0; i < alphas.Length; i++)
			{
				float currentColor = alphas[i];
				if (currentColor < 1.0f)
					buffer[i] = new Color(0, 0, 0, currentColor);
			}

			myMesh.colors32 = buffer;
			addCollider();
			registerHoverCollider(getCollider());
		}

		/// <summary>
		/// Window mode reports the stored max bounds instead of computing them.
		/// </summary>
		public override Bounds calculateMaxAABB()
		{
			if (myMode == Mode.Window)
			{
				return getMaxAABB();
			}

			return base.calculateMaxAABB();
		}

		/// <summary>
		/// JSON with a "class" describes a placed instance and goes to _unSerializeImpl, which ends
		/// in onCreated. Anything else is a resource description: bounds and flags, then parts,
		/// sequences, mesh and material, transition links, window setup, extras, layouts and the
		/// force-up cleanup, in that order.
		/// </summary>
		public override void unSerialize(JsonSerializer serializer)
		{
			if (!Str.isNullOrEmpty(serializer.getStr("class")))
			{
				_unSerializeImpl(serializer, true);
				return;
			}

			JsonSerializer value = serializer;
			Bounds maxAABB = new Bounds();
			maxAABB.min = new Vector3(value.getFloat("minX", 0), value.getFloat("minY", 0));
			maxAABB.max = new Vector3(value.getFloat("maxX", 0), value.getFloat("maxY", 0));
			setMaxAABB(maxAABB);
			_sys_setComposite(value.getBool("composite", false));
			_sys_setImported(value.getBool("import", false));

			if (value.getBool("window", false))
			{
				_sys_setMode(Mode.Window);
			}

			myHasBase = value.getString("base", null) != null;

			JsonSerializer.Array parts = value.getArray("parts");

			if (parts != null)
			{
				for (int i = 0; i < parts.size(); i++)
				{
					JsonSerializer part = parts.getItem(i);

					Str maName = part.getStr("name");

					Str typeStr = part.getStr("class");
					Type type = null;

					if (!Str.isNullOrEmpty(typeStr))
					{
						type = Type.GetType(typeStr.String);
					}

					BaseObject animatorPart;
					// The base part comes from the embedded "baseJson", or becomes an error
					// placeholder when that is missing.
					if (myHasBase && myName == maName)
					{
						JsonSerializer baseJson = value.getObject("baseJson");

						if (baseJson != null)
						{
							animatorPart = AnimatorRegistry.createFromJson(baseJson, DeltaTimeUpdaterComponent.IsSuspended);
							var deltaTimeUpdater = animatorPart.getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);
							if (deltaTimeUpdater != null)
							{
								deltaTimeUpdater.IsPlaying = false;
							}
						}
						else
						{
							animatorPart = createErrorAnimator(maName);
						}
					}
					else
					{
						animatorPart = createPartObject(type, maName, part);
					}

					Str typeName = part.getStr("partType");
					PartTypeEnum partType = PartTypeEnum.normal;

					if (!Str.isNullOrEmpty(typeName))
					{
						// Enum.Parse throws for a part type name that is not in PartTypeEnum.
						partType = (PartTypeEnum)Enum.Parse(typeof(PartTypeEnum), typeName.String);
					}

					// Parts read from JSON are always added as independent, so they switch
					// sequences by name.
					addPart
					(
						part.getStr("partName", Str.create("part")),
						animatorPart,
						new Vector3(part.getFloatRounded2("x", 0), part.getFloatRounded2("y", 0),
							part.getFloat("z", 0)),
						partType,
						true
					);

					animatorPart.transform.localScale = new Vector3
					(
						part.getFloat("scaleX", 1),
						part.getFloat("scaleY", 1),
						1
					);

					animatorPart.myIsDecorPart = part.getBool("isDecorPart", false);

					float angle = part.getFloat("angle", 0);
					float xzAngle = part.getFloat("xzAngle", 0);
					// The "xzAngle" value turns the part around the y axis and "angle" around the
					// z axis.
					animatorPart.transform.localRotation = Quaternion.Euler(0, xzAngle, angle);
				}
			}

			JsonSerializer newCommand = null;
			JsonSerializer delCommand = null;

			//read sequences
			JsonSerializer.Array sequences = serializer.getArray("sequences");

			if (sequences != null)
			{
				for (int i = 0; i < sequences.size(); i++)
				{
					JsonSerializer sequenceData = sequences.getItem(i);

					Str sequenceName = sequenceData.getStr("name");

					//Normal read with outer in and out for part sequence
					if (!processPartUnSerializing(sequenceData, sequenceName))
					{
						// The new and del command sequences are held back and registered after all
						// the others, so they take the last indices.
						if (sequenceName == AnimatorRegistry.str_new)
						{
							newCommand = sequenceData;
						}
						else if (sequenceName == AnimatorRegistry.str_del)
						{
							delCommand = sequenceData;
						}
						else
						{
							processSequenceUnSerializing(sequenceData, sequenceName);
						}
					}
				}
			}

			if (newCommand != null)
			{
				processSequenceUnSerializing(newCommand, newCommand.getStr("name"));
			}

			if (delCommand != null)
			{
				processSequenceUnSerializing(delCommand, delCommand.getStr("name"));
			}

			// The mesh starts as a single quad with zero vertices; the first frame fills it.
			myMesh = MeshUtils.getMesh();
			myMesh.name = myName.String;
			createMesh(1);

			rendererHolder.allocMaterial(myName.String, MaterialUtils.shaderHSBA);
			Str atlas = serializer.getStr("atlas");

			if (!Str.isNullOrEmpty(atlas))
			{
				ResourceHandle<Texture> texture = Game2.Profile.loadSprite<Texture>(atlas);
				if (texture != null)
				{
					texture.Asset().name = atlas.String;
					rendererHolder.setTexture(texture.Asset());
				}
			}

			rendererHolder.updateShader();

			base.name = "MA: " + myName;

			MeshFilter meshFilter = addComponent<MeshFilter>();
			meshFilter.mesh = myMesh;

			//Update new references
			for (int i = 0; i < myNewSequences.Count; i++)
			{
				Sequence sequence = myNewSequences[i];
				Sequence mainSequence = getSequence(sequence.mainSequenceName);

				// A transition without a loaded main sequence gets an empty 30 fps placeholder at
				// the next index, so the link always has a target.
				if (mainSequence == null)
				{
					mainSequence = new Sequence();
					mainSequence.myIndex = mySequenceIndexDuringSerialization;
					mainSequence.myFPS = 30;
					mainSequence.myFrames = NO_FRAMES;
					registerSequence(mainSequence, sequence.mainSequenceName);
				}

				mainSequence.newSequence = sequence;
				sequence.mainSequence = mainSequence;

				// The stored prefix is replaced by the name the main sequence is registered under.
				sequence.mainSequenceName = getSequenceName(mainSequence.myIndex);
			}

			for (int i = 0; i < myDelSequences.Count; i++)
			{
				Sequence sequence = myDelSequences[i];
				Sequence mainSequence = getSequence(sequence.mainSequenceName);

				if (mainSequence == null)
				{
					mainSequence = new Sequence();
					mainSequence.myIndex = mySequenceIndexDuringSerialization;
					mainSequence.myFPS = 30;
					mainSequence.myFrames = NO_FRAMES;
					registerSequence(mainSequence, sequence.mainSequenceName);
				}

				mainSequence.delSequence = sequence;
				sequence.mainSequence = mainSequence;

				sequence.mainSequenceName = getSequenceName(mainSequence.myIndex);
			}

			for (int i = 0; i < myInSequences.Count; i++)
			{
				Sequence sequence = myInSequences[i];
				Sequence mainSequence = getSequence(sequence.mainSequenceName);

				if (mainSequence == null)
				{
					mainSequence = new Sequence();
					mainSequence.myIndex = mySequenceIndexDuringSerialization;
					mainSequence.myFPS = 30;
					mainSequence.myFrames = NO_FRAMES;
					registerSequence(mainSequence, sequence.mainSequenceName);
				}

				mainSequence.inSequence = sequence;
				sequence.mainSequence = mainSequence;

				sequence.mainSequenceName = getSequenceName(mainSequence.myIndex);
			}

			for (int i = 0; i < myOutSequences.Count; i++)
			{
				Sequence sequence = myOutSequences[i];
				Sequence mainSequence = getSequence(sequence.mainSequenceName);

				if (mainSequence == null)
				{
					mainSequence = new Sequence();
					mainSequence.myIndex = mySequenceIndexDuringSerialization;
					mainSequence.myFPS = 30;
					mainSequence.myFrames = NO_FRAMES;
					registerSequence(mainSequence, sequence.mainSequenceName);
				}

				mainSequence.outSequence = sequence;
				sequence.mainSequence = mainSequence;

				sequence.mainSequenceName = getSequenceName(mainSequence.myIndex);
			}

			// Window mode shows idle0 at frame 0 and lets each part compute its layout variables
			// against this animator.
			if(myMode == Mode.Window)
			{
				DispatchChildren = true;
				setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
				setFrame(0);
				for(int i = 0; i < myParts.Count; i++)
				{
					BaseObject part = myParts[i].mySequencePart;
					part.setCalcVars(this);
					part.drawGizmos(Color.blue);
				}
			}

			unSerializeExtra(serializer);

			//Layouts
			JsonSerializer.Array layouts = value.getArray("layouts");
			// Layout entries naming an unknown part are skipped. An empty relative name or
			// "$parent" lays out against this animator.
			if (layouts != null)
			{
				for (int i = 0; i < layouts.size(); i++)
				{
					JsonSerializer layout = layouts.getItem(i);

					Str whatName = layout.getStr("what");
					BaseObject what = getPart(whatName);

					if (what == null)
						continue;

					Str relativeName = layout.getStr("relative");
					BaseObject relative;
					if (Str.isNullOrEmpty(relativeName) || relativeName.String == "$parent")
					{
						relative = this;
					}
					else
					{
						relative = getPart(relativeName);
					}

					if (relative == null)
						continue;

					Layout ali = Layout.create(what, relative, layout);
					addLayout(ali);
					myNeedRepack = false;
				}
			}
			
			// Keyframes of force-up parts lose their z parameters in every sequence, using the
			// camera variants where a sequence has them.
			if (myForceUpParts != null)
			{
				for (int i = 0; i < mySequences.getSize(); i++)
				{
					if (mySequences.get(i).myCameras != null)
					{
						for (int k = 0; k < mySequences.get(i).myCameras.getSize(); k++)
						{
							if(mySequences.get(i).myCameras.get(k) != null)
								removeZFromKeyFrames(mySequences.get(i).myCameras.get(k).myKeyFrames);
						}
					}
					else
					{
						removeZFromKeyFrames(mySequences.get(i).myKeyFrames);
					}
				}
			}
		}

		private void _sys_setImported(bool isImported)
		{
			myIsImported = isImported;
		}

		/// <summary>
		/// Keyframes are matched to force-up parts by part name.
		/// </summary>
		private void removeZFromKeyFrames(IndexedList<KeyFrame> keyFrames)
		{
			if (keyFrames != null)
			{
				for (int j = 0; j < keyFrames.getSize(); j++)
				{
					for (int r = 0; r < myForceUpParts.Count; r++)
					{
						if (keyFrames.get(j).myPartName != myForceUpParts[r].mySequenceName)
							continue;
						keyFrames.get(j).removeZKeyParameter();
					}
				}
			}
		}

		public Mesh getMesh()
		{
			return myMesh;
		}

		/// <summary>
		/// Each tile is a quad of four vertices drawn as triangles (0,1,2) and (0,2,3), so one tile
		/// gives 4 vertices and 6 indices. Vertices, normals and UVs start at zero.
		/// </summary>
		private void createMesh(int numTiles)
		{
			int numTris = numTiles * 2;
			int numVerts = numTiles * 4;
			Vector3[] vertices = new Vector3[numVerts];
			Vector3[] normals = new Vector3[numVerts];
			Vector2[] uv = new Vector2[numVerts];
			int[] triangles = new int[numTris * 3];
			int v = 0;
			int t = 0;

			for (int i = 0; i < numTiles; i++)
			{
				// next tile
				triangles[t + 0] = v + 0;
				triangles[t + 1] = v + 1;
				triangles[t + 2] = v + 2;
				triangles[t + 3] = v + 0;
				triangles[t + 4] = v + 2;
				triangles[t + 5] = v + 3;

				v += 4;
				t += 6;
			}

			myMesh.Clear();
			myMesh.vertices = vertices;
			myMesh.triangles = triangles;
			myMesh.normals = normals;
			myMesh.uv = uv;
			updateCollider();
		}

		public Mode getMode()
		{
			return myMode;
		}

		public void _sys_setMode(Mode mode)
		{
			myMode = mode;
		}

		/// <summary>
		/// Needs a current frame. Sizes are the array lengths minus one; the frame's source padding
		/// is subtracted from entries 1 and 3, and the totals are summed. The UV fractions are
		/// mapped into the frame's atlas rectangle, so 0.5 with myUVSize.x 0.25 and myUV.x 0.5
		/// gives 0.625; y is flipped and its order reversed.
		/// </summary>
		public void _sys_setMultilineInfo(float[] widths, float[] heights)
		{
			size_x = widths.Length - 1;
			size_y = heights.Length - 1;
			myWidths = widths;
			myHeights = heights;
			myWidth = 0f;
			myHeight = 0f;

			Frame frame = myCurrentSequence.myFrames[CurFrameIndex];

			myWidths[1] -= frame.mySrcPos.x;
			myWidths[3] -= frame.mySrcSize.x - frame.mySize.x - frame.mySrcPos.x;

			myHeights[1] -= frame.mySrcPos.y;
			myHeights[3] -= frame.mySrcSize.y - frame.mySize.y - frame.mySrcPos.y;

			for (int i = 0; i < myWidths.Length; i++)
			{
				myWidth += myWidths[i];
			}
			for (int i = 0; i < myHeights.Length; i++)
			{
				myHeight += myHeights[i];
			}

			myUVX = new float[myMultilineUVx.Length];
			myUVY = new float[myMultilineUVy.Length];

			for (int i = 0; i < myMultilineUVx.Length; i++)
			{
				myUVX[i] = myMultilineUVx[i] * frame.myUVSize.x + frame.myUV.x;
			}

			for (int i = 0; i < myMultilineUVy.Length; i++)
			{
				myUVY[myMultilineUVy.Length - 1 - i] = 1f - (myMultilineUVy[i] * frame.myUVSize.y + frame.myUV.y);
			}

			// Storage for updateMesh: two triangles per cell and one vertex per grid corner, so 4
			// widths by 4 heights give 16 vertices and 54 triangle indices.
			int numTris = size_x * size_y * 2;
			myTriangles = new int[numTris * 3];

			int partWidth = myWidths.Length;
			int partHeight = myHeights.Length;
			int numVerts = partWidth * partHeight;
			myVertices = new Vector3[numVerts];
			myUV = new Vector2[numVerts];
		}

		/// <summary>
		/// Builds a grid of FOW_RESOLUTION cells per side sized from the frame and the transform
		/// scale, then lays UVs over it row by row, y falling from 1. The UV index formula expects
		/// (width+1) * (height+1) vertices in row order. Colours start black on first use, and
		/// triangles are kept for hit testing.
		/// </summary>
		public void _sys_setFOWInfo()
		{
			GridMeshOneTexture gmot = new GridMeshOneTexture();
			gmot.setMesh(myMesh);
			int width = FOW_RESOLUTION;
			int height = FOW_RESOLUTION;
			TransformDataComponent.update();
			float pixelsPerUnitRatio_X = TransformDataComponent.getScaleX();
			float pixelsPerUnitRatio_Y = TransformDataComponent.getScaleY();
			float cellSize_X = getFrameWidth(TransformDataComponent)/(pixelsPerUnitRatio_X * FOW_RESOLUTION);
			float cellSize_Y = getFrameHeight(TransformDataComponent)/(pixelsPerUnitRatio_Y * FOW_RESOLUTION);
			gmot.buildMesh(width, height, cellSize_X/pixelsPerUnitRatio_X, cellSize_Y/pixelsPerUnitRatio_Y, 0);
			updateCollider();
			Frame frame = myCurrentSequence.myFrames[myCurFrameIndex];
			float stepX = frame.myUVSize.x / width;
			float stepY = frame.myUVSize.y / height;

			Vector2[] newUVs = myMesh.uv;

			for (int y = 0; y < height + 1; y++)
			{
				for (int x = 0; x < width + 1; x++)
				{
					int i = (y * (width + 1) + x);
					newUVs[i] = new Vector2(stepX * x, 1f - stepY * y);
				}
			}

			Vector3[] vertices = myMesh.vertices;

			if (myColors == null)
			{
				myColors = new Color32[vertices.Length];
				for (int i = 0; i < vertices.Length; i++)
				{
					myColors[i] = Color.black;
				}
			}

			myTriangles = myMesh.triangles;
			myMesh.uv = newUVs;
			myMesh.RecalculateNormals();

			rendererHolder.useFOW = true;
			rendererHolder.updateShader();
		}

		/// <summary>
		/// One alpha array per FOW layer, one value per mesh vertex, created on first use.
		/// </summary>
		private List<float[]> myColorLayers;

		private List<float[]> getColorLayers()
		{
			if (myColorLayers == null) myColorLayers = new List<float[]>();
			return myColorLayers;
		}

		/// <summary>
		/// New layers are all 1, which processFOW leaves unapplied.
		/// </summary>
		public void addFOWLayer()
		{
			Vector3[] vertices = myMesh.vertices;
			float[] values = new float[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				values[i] = 1f;
			}
			getColorLayers().Add(values);
		}

		public void removeFOWLayer(int index)
		{
			getColorLayers().RemoveAt(index);
		}

		public Color32[] getFOWColorsBuffer()
		{
			return myColors;
		}

		public float[] getFOWColorLayer(int index)
		{
			return myColorLayers[index];
		}

		public int getFOWColorLayersCount()
		{
			return getColorLayers().Count;
		}

		/// <summary>
		/// Vertex colour buffer for FOW. It starts black, and only its alpha is changed by the FOW
		/// calls before it is written to the mesh.
		/// </summary>
		Color32[] myColors;

		/// <summary>
		/// Rebuilds the multiline grid from the width and height arrays. Vertex positions are
		/// running sums, with y going down, and each cell gets two triangles; with 4 columns the
		/// first cell is (0,5,4) and (0,1,5). Rotated frames store each UV at the transposed index.
		/// The totals end up in myWidth and myHeight.
		/// </summary>
		private void updateMesh()
		{
			//multiline part

			if (myMode != Mode.Multiline)
				return;

			myWidths[0] = 0f;
			myHeights[0] = 0f;

			int partWidth = myWidths.Length;
			int partHeight = myHeights.Length;

			for (int i = 0; i < size_y; i++)
			{
				for (int j = 0; j < size_x; j++)
				{
					int index = (i * size_x + j) * 6;
					myTriangles[index] = i * partWidth + j + 0;
					myTriangles[index + 2] = i * partWidth + j + partWidth + 0;
					myTriangles[index + 1] = i * partWidth + j + partWidth + 0 + 1;
					myTriangles[index + 3] = i * partWidth + j + 0;
					myTriangles[index + 5] = i * partWidth + j + partWidth + 0 + 1;
					myTriangles[index + 4] = i * partWidth + j + 1;
				}
			}

			float x = 0;
			float y = 0;

			Frame frame = myCurrentSequence.myFrames[CurFrameIndex];

			for (int i = 0; i < partHeight; i++)
			{
				x = 0;
				y += myHeights[i];

				for (int j = 0; j < partWidth; j++)
				{
					x += myWidths[j];
					int idx = i * partWidth + j;
					myVertices[idx] = new Vector3(x, -y, 0);

					if (frame.myRotated)
						idx = (partWidth - j - 1) * partHeight + i;

					myUV[idx] = new Vector2(myUVX[j], 1 - myUVY[i]);
				}
			}

			myMesh.Clear();
			myMesh.vertices = myVertices;
			myMesh.triangles = myTriangles;
			myMesh.uv = myUV;

			myWidth = x;
			myHeight = y;

			updateCollider();
		}

		/// <summary>
		/// Only stores the fractions; they take effect at the next _sys_setMultilineInfo.
		/// </summary>
		public void _sys_setMultilineUVs(float[] uvxArray, float[] uvyArray)
		{
			myMultilineUVx = uvxArray;
			myMultilineUVy = uvyArray;
		}

		public void setPartWidth(int index, float width)
		{
			myWidths[index] = width;
		}

		public void setPartHeight(int index, float height)
		{
			myHeights[index] = height;
		}

		public float getPartWidth(int index)
		{
			return myWidths[index];
		}

		public float getPartHeight(int index)
		{
			return myHeights[index];
		}

		public int getPartWidthCount()
		{
			return myWidths.Length;
		}

		public int getPartHeightCount()
		{
			return myHeights.Length;
		}

		private string _myName;

		private float[] myUVX;
		private float[] myUVY;
		private int[] myTriangles;
		private Vector3[] myVertices;
		private Vector2[] myUV;

		/// <summary>
		/// Window mode sets the bounds from x 0 to the width and moves vertices 0 and 1 to it.
		/// Normal and FOW scale x so the unscaled width fits: a width of 2 at scale 1 asked to be 5
		/// gets scale 2.5. Multiline keeps columns 1 and last and stretches the rest.
		/// </summary>
		public override void setWindowWidth(float width)
		{
			if (myMode == Mode.Window)
			{
				Bounds bounds = getMaxAABB();
				Bounds ret = new Bounds();
				ret.min = new Vector3(0, bounds.min.y, 0);
				ret.max = new Vector3(width, 0, 0);
				setMaxAABB(ret);

				Vector3[] _vertices_MESH = myMesh.vertices;
				_vertices_MESH[0] = new Vector3(width, _vertices_MESH[0].y, _vertices_MESH[0].z);
				_vertices_MESH[1] = new Vector3(width, _vertices_MESH[1].y, _vertices_MESH[1].z);

				myMesh.vertices = _vertices_MESH;
				myMesh.RecalculateBounds();
				getAlignmentHolder().getWidthCalcVar().setValue(width);
				return;
			}

			if (myMode != Mode.Multiline)
			{
				Bounds bounds = calculateMaxAABB();

				float ownerSize_X = (bounds.max.x - bounds.min.x) / TransformDataComponent.getScaleX();

				TransformDataComponent.setScale(width / ownerSize_X, TransformDataComponent.getScaleY());
				TransformDataComponent.update();
				getAlignmentHolder().getWidthCalcVar().setValue(width);
				return;
			}

			if (myWidth.equal(width) || myMinWidth > width)
			{
				return;
			}

			// Inner columns are divided by old inner width / new inner width. For widths
			// [0,1,2,2,1] totalling 6, a width of 10 gives a ratio of 4/8 = 0.5 and inner columns
			// of 4. If the ratio is zero, for example because the inner columns were zero, the new
			// inner width is spread evenly over the Length-3 inner columns.
			float added = myWidths[1] + myWidths[myWidths.Length - 1];
			float nonAdded = width - added;
			float newSizeX = 0f;

			if (nonAdded > 0f)
			{
				newSizeX = (myWidth - added) / nonAdded;
			}

			myWidth = width;

			if (newSizeX.zero())
			{
				newSizeX = nonAdded / (myWidths.Length - 3);

				for (int i = 2; i < myWidths.Length - 1; i++)
				{
					myWidths[i] = newSizeX;
				}
			}
			else
			{
				for (int i = 2; i < myWidths.Length - 1; i++)
				{
					myWidths[i] /= newSizeX;
				}
			}

			getAlignmentHolder().getWidthCalcVar().setValue(width);
		}

		/// <summary>
		/// Window mode puts vertices 0 and 3 at y 0 and vertices 1 and 2 at -height, and sets the
		/// bounds to match. The other modes follow the same rules as setWindowWidth on the y axis.
		/// </summary>
		public override void setWindowHeight(float height)
		{
			if (myMode == Mode.Window)
			{
				Bounds bounds = getMaxAABB();
				Bounds ret = new Bounds();
				ret.min = new Vector3(0, -height, 0);
				ret.max = new Vector3(bounds.max.x, 0, 0);
				setMaxAABB(ret);

				Vector3[] _vertices_MESH = myMesh.vertices;
				_vertices_MESH[0] = new Vector3(_vertices_MESH[0].x, 0, _vertices_MESH[0].z);
				_vertices_MESH[1] = new Vector3(_vertices_MESH[1].x, -height, _vertices_MESH[1].z);
				_vertices_MESH[2] = new Vector3(_vertices_MESH[2].x, -height, _vertices_MESH[2].z);
				_vertices_MESH[3] = new Vector3(_vertices_MESH[3].x, 0, _vertices_MESH[3].z);

				myMesh.vertices = _vertices_MESH;
				myMesh.RecalculateBounds();
				getAlignmentHolder().getHeightCalcVar().setValue(height);
				return;
			}

			if (myMode != Mode.Multiline)
			{
				Bounds bounds = calculateMaxAABB();

				float ownerSize_Y = (bounds.max.y - bounds.min.y)/TransformDataComponent.getScaleY();

				TransformDataComponent.setScale(TransformDataComponent.getScaleX(), height / ownerSize_Y);
				TransformDataComponent.update();
				getAlignmentHolder().getHeightCalcVar().setValue(height);
				return;
			}

			if (myHeight.equal(height) || myMinHeight > height)
			{
				return;
			}

			float added = myHeights[1] + myHeights[myHeights.Length - 1];
			float nonAdded = height - added;
			float newSizeY = 0f;

			if (nonAdded > 0f)
			{
				newSizeY = (myHeight - added) / nonAdded;
			}

			myHeight = height;

			if (newSizeY.zero())
			{
				newSizeY = nonAdded / (myHeights.Length - 3);

				for (int i = 2; i < myHeights.Length - 1; i++)
				{
					myHeights[i] = newSizeY;
				}
			}
			else
			{
				for (int i = 2; i < myHeights.Length - 1; i++)
				{
					myHeights[i] /= newSizeY;
				}
			}

			getAlignmentHolder().getHeightCalcVar().setValue(height);
		}

		/// <summary>
		/// Width changes from the alignment variables resize the animator and then rebuild it
		/// through applyModifications.
		/// </summary>
		protected override void absoluteWListener(CalcVarBase calcVar, float oldValue, float newValue)
		{
			setWindowWidth(newValue);
			applyModifications();
		}

		protected override void absoluteHListener(CalcVarBase calcVar, float oldValue, float newValue)
		{
			setWindowHeight(newValue);
			applyModifications();
		}

		/// <summary>
		/// Only multiline mode rebuilds anything here.
		/// </summary>
		protected override void onApplyModifications()
		{
			updateMesh();
		}

		/// <summary>
		/// Restores the default sequence, the identity transform and the renderer defaults, stops
		/// playback by clearing ready, and moves the object to the Default layer before the base
		/// reset runs.
		/// </summary>
		public override void reset()
		{
			setSequence(getDefaultSequence());
			transform.localScale = Vector3.one;
			transform.localRotation = Quaternion.identity;
			TransformDataComponent.setScale(1f, 1f);
			TransformDataComponent.setTextureRotation(0.0f);
			TransformDataComponent.setRotation(0.0f);
			calculateFrameAABB();

			AnimationComponent timeUpdaterComponent =
				getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);
			if (timeUpdaterComponent != null)
			{
				timeUpdaterComponent.SetReady(false);
			}

			rendererHolder.setAlpha(1);
			rendererHolder.StencilMask = 0;
			rendererHolder.StencilComp = 8;
			rendererHolder.updateShader();

			gameObject.layer = LayerMask.NameToLayer("Default");

			base.reset();
		}

		/// <summary>
		/// The mesh goes back to MeshUtils before base teardown.
		/// </summary>
		protected override void onDestroyEvent()
		{
			MeshUtils.freeMesh(myMesh);

			base.onDestroyEvent();
		}

		public void _resetKeyFrames(Sequence sequence)
		{
			sequence._resetKeyFrames();
		}

		/// <summary>
		/// Instance settings filled by _unSerializeImpl, applied in applyConfig and written back by
		/// serialize.
		/// </summary>
		private Str sequenceName = Str.Empty;
		private int sequence = -1;
		private Str myResName = Str.Empty;
		private int frameIndex = 0;
		private bool isPlayAnimation = false;
		private int cameraIndex = 6;
		private bool myIsHoverable = false;
		private bool myIsBlending;
		private int myFps;
		private bool useTiling;
		private float tilingScaleX = 1f;
		private float tilingScaleY = 1f;
		private Vector4 myHSBA = RendererHolder.DefaultHSBA;
		private Vector4 myRGBT = RendererHolder.DefaultRGBT;

		/// <summary>
		/// Turning playback on sets the current rate to the given fps, or to 30 when none is given,
		/// and marks the component ready; turning it off clears ready.
		/// </summary>
		public void playAnimation(bool isPlayAnimation, int fps = -1)
		{
			AnimationComponent timeUpdaterComponent =
				getEntity().getComponent<AnimationComponent>(AnimationComponent.TypeId);

			if (isPlayAnimation)
			{
				if (fps > 0)
				{
					setCurrentSequenceFPS(fps);
				}
				else
				{
					setCurrentSequenceFPS(30);
				}

				if (timeUpdaterComponent != null)
				{
					timeUpdaterComponent.MarkReady();
				}
			}
			else
			{
				if (timeUpdaterComponent != null)
				{
					timeUpdaterComponent.SetReady(false);
				}
			}
		}

		/// <summary>
		/// Instances with a resource name load its JSON, build from it, take the instance name if
		/// one was given, and apply their saved settings before their entity components are
		/// initialized.
		/// </summary>
		protected override void onCreated()
		{
			if (!Str.isNullOrEmpty(myResName))
			{
				JsonSerializer json = AnimatorRegistry.getJson(myResName);

				if (json != null)
				{
					unSerialize(json);
					if (!String.IsNullOrEmpty(_myName))
					{
						base.name = _myName;
					}
					applyConfig();
				}

				GameEntity thisEntity = getEntity();
				thisEntity.initComponent(Game2.Tweener.GetKey<WorkStateComponent>());
				thisEntity.initComponent(Game2.Tweener.GetKey<LabelComponent>());

				NameComponent nameComponent = thisEntity.getComponent<NameComponent>(NameComponent.TypeId);
				nameComponent.SetNameKey(Str.create(base.name));
			}

			if (myMode == Mode.Window)
			{
				layout();
				return;
			}
		}
		
		/// <summary>
		/// The order matters. The sequence name wins over the index, and the frame is set
		/// afterwards. Multiline re-runs the info with the saved size, because that call resets the
		/// totals. setCameraIndex comes after setFrame, and a camera different from the current one
		/// re-applies the sequence, which resets the frame.
		/// </summary>
		private void applyConfig()
		{
			if (myIsHoverable)
			{
				registerForUpdates();
				registerHoverCollider(getCollider());
			}

			if (!Str.isNullOrEmpty(sequenceName))
			{
				setSequence(sequenceName, SequenceSwitchType.Normal);
			}
			else if (sequence >= 0)
			{
				setSequence(sequence, SequenceSwitchType.Normal);
			}

			setFrame(frameIndex);

			if (myMode == Mode.Multiline)
			{
				float width = myWidth;
				float height = myHeight;
				_sys_setMultilineInfo(myWidths, myHeights);
				setWindowWidth(width);
				setWindowHeight(height);
				applyModifications();
			}

			if (myMode == Mode.FOW)
			{
				_sys_setFOWInfo();
			}

			playAnimation(isPlayAnimation, myFps);

			setCameraIndex(cameraIndex);

			rendererHolder.setHSBA(myHSBA);
			rendererHolder.setRGBT(myRGBT);

			if (myIsBlending)
			{
				rendererHolder.IsBlending = myIsBlending;
			}

			if (useTiling)
			{
				TransformDataComponent.setScale(transform.localScale.x, transform.localScale.y);
				rendererHolder.tiling(tilingScaleX, tilingScaleY);
			}

			rendererHolder.updateShader();
			applyModifications();
		}

		/// <summary>
		/// Most values are written only when they differ from their defaults; resName and
		/// frameIndex are always written. getCamerasCount is at least 1, so the camera is written
		/// whenever it is not 0. Colour values are converted to the integer and percent units that
		/// _unSerializeImpl reads back.
		/// </summary>
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);

			serializer.add("resName", myResName);

			if (sequence >= 0)
				serializer.add("sequence", sequence);

			if (!Str.isNullOrEmpty(sequenceName))
				serializer.add("sequenceName", sequenceName);

			if (useTiling)
				serializer.add("useTiling", useTiling);

			if (NIMathUtils.notEqual(tilingScaleX, 1f))
				serializer.add("tilingScaleX", tilingScaleX);

			if (NIMathUtils.notEqual(tilingScaleY, 1f))
				serializer.add("tilingScaleY", tilingScaleY);

			serializer.add("frameIndex", frameIndex);

			if (isPlayAnimation)
				serializer.add("playAnimation", isPlayAnimation);

			if (myIsHoverable)
				serializer.add("isHoverable", myIsHoverable);

			if (myIsBlending)
				serializer.add("isBlending", myIsBlending);

			if(myFps > 0)
				serializer.add("fps", myFps);

			if (getCamerasCount() > 0 && cameraIndex != 0)
				serializer.add("camera", cameraIndex);

			if (myHSBA.x != 0f)
				serializer.add("hue", ColorValueConverter.ToHueInt(myHSBA.x));

			if (myHSBA.y != 0f)
				serializer.add("saturation", ColorValueConverter.ToSaturationPercent(myHSBA.y));

			if (myHSBA.z != 0f)
				serializer.add("lightness", ColorValueConverter.ToLightnessPercent(myHSBA.z));

			if (myHSBA.w < 1f)
				serializer.add("alpha", ColorValueConverter.ToAlphaPercent(myHSBA.w));

			if (myRGBT.x != 1f)
				serializer.add("redTint", myRGBT.x);

			if (myRGBT.y != 1f)
				serializer.add("greenTint", myRGBT.y);

			if (myRGBT.z != 1f)
				serializer.add("blueTint", myRGBT.z);

			if (myRGBT.w != 0f)
				serializer.add("alphaTint", myRGBT.w);

			serializeExtra(serializer);
		}

		/// <summary>
		/// The base part is read without its create step, because onCreated has to run only after
		/// all fields below are set. Missing keys fall back to neutral colours, no tiling, camera 0
		/// and frame 0.
		/// </summary>
		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			base._unSerializeImpl(serializer, false);

			_myName = serializer.getString("name", "");
			myResName = serializer.getStr("resName");
			sequenceName = serializer.getStr("sequenceName");
			sequence = serializer.getInt("sequence", -1);
			cameraIndex = serializer.getInt("camera", 0);
			frameIndex = serializer.getInt("frameIndex", 0);
			isPlayAnimation = serializer.getBool("playAnimation", false);
			myIsHoverable = serializer.getBool("isHoverable", false);
			myIsBlending = serializer.getBool("isBlending", false);
			myFps = serializer.getInt("fps", 0);

			float hue = ColorValueConverter.FromHueInt(serializer.getInt("hue", 0));
			float saturation = ColorValueConverter.FromSaturationPercent(serializer.getInt("saturation", 0));
			float lightness = ColorValueConverter.FromLightnessPercent(serializer.getInt("lightness", 0));
			float alpha = ColorValueConverter.FromAlphaPercent(serializer.getInt("alpha", 100));
			myHSBA = new Vector4(hue, saturation, lightness, alpha);

			float redTint = serializer.getFloat("redTint", 1f);
			float greenTint = serializer.getFloat("greenTint", 1f);
			float blueTint = serializer.getFloat("blueTint", 1f);
			float alphaTint = serializer.getFloat("alphaTint", 0f);
			myRGBT = new Vector4(redTint, greenTint, blueTint, alphaTint);

			useTiling = serializer.getBool("useTiling", false);
			tilingScaleX = serializer.getFloat("tilingScaleX", 1f);
			tilingScaleY = serializer.getFloat("tilingScaleY", 1f);

			if (serializer.getBool("isMultiline", false))
			{
				size_x = serializer.getInt("size_x", 3);
				size_y = serializer.getInt("size_y", 3);
				myWidth = serializer.getFloat("Width", 3f);
				myHeight = serializer.getFloat("Height", 3f);
				myMinWidth = serializer.getFloat("minWidth", 0f);
				myMinHeight = serializer.getFloat("minHeight", 0f);
				myWidths = SerializerHelper.floatArrayFromString(serializer.getString("myWidths", ""));
				myHeights = SerializerHelper.floatArrayFromString(serializer.getString("myHeights", ""));
				float[] uvx = SerializerHelper.floatArrayFromString(serializer.getString("myUVX", ""));
				float[] uvy = SerializerHelper.floatArrayFromString(serializer.getString("myUVY", ""));
				_sys_setMultilineUVs(uvx, uvy);
				_sys_setMode(Mode.Multiline);
				// myWidth and myHeight were just set to these same values, so both calls end at
				// the equality check, and the full layout waits for applyConfig.
				setWindowWidth(myWidth);
				setWindowHeight(myHeight);
			}

			if (serializer.getBool("isFOW", false))
			{
				_sys_setMode(Mode.FOW);
			}

			if (callOnCreate)
			{
				onCreated();
			}
		}

		private Mode myMode = Mode.Normal;

		/// <summary>
		/// Normal copies frame geometry into the mesh; Multiline builds a stretchable grid; Window
		/// is a single quad resized by moving its vertices; FOW is a fine grid whose vertex alphas
		/// come from stored layers.
		/// </summary>
		public enum Mode
		{
			Normal,
			Multiline,
			Window,
			FOW
		}

		/// <summary>
		/// Texture path used by createErrorAnimator.
		/// </summary>
		private static readonly Str str_Textures_temp_spots = Str.create("Textures/utils/spots");
	}
}
