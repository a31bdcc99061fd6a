/*
 * Builds preset animations that scale, move, rotate, fade and recolour display objects, Unity
 * transforms and game entities. Most factories first read the target's starting scale, position,
 * angle or colour into a small private state object. They then give one of that object's handlers
 * to a FloatTween, which calls it with the tweened float; the handler turns the float into a
 * scale, position, angle, alpha or colour write. Multi-step effects put several FloatTweens into a
 * TweenSequence, and some results are passed through ContinueWith(true). When a target is null,
 * dead or lacks a TransformComponent, many factories return FloatTween.c() instead of building
 * anything.
 */
using UnityEngine;
using ni.utils;
using ni.utils.math;
using ni.animation;
using ni.game.based;
using System.Collections.Generic;
using App.Trees;
using App.Events;
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using ni.utils.str;

namespace Application
{
  public static class Tweens
  {
    /// <summary>
    /// Because this is readonly and initialised to true, CreateForegroundTween takes its alpha-fade
    /// branch, and the shrink branch is not reached.
    /// </summary>
    public static readonly bool UseSimpleForegroundPath = true;
    public static readonly Str PulseScaleKey = Str.create("pulseScaleForBlockerEntityEffect");
    
    /// <summary>
    /// Scales relative to the scale captured at creation. Without overshoot, one tween runs the
    /// factor 0.6 to 1 over duration. With overshoot, the factor grows 0.6 to 1.06 over duration
    /// and then settles 1.06 to 1 over a fixed 0.1 s. Example: a captured scale of (2, 1) with
    /// overshoot goes (1.2, 0.6), then (2.12, 1.06), then (2, 1).
    /// </summary>
    public static ITween CreateBounceTween(BaseObject target, bool start, float duration, bool overshoot)
    {
      // The scale snapshot is taken once, here; the handlers multiply this snapshot, so any scale
      // set on the target between creation and playback is overwritten.
      ScaleState state = new ScaleState();
      state.target = target;
      state.scaleX = state.target.TransformDataComponent.GetScaleX();
      state.scaleY = state.target.TransformDataComponent.GetScaleY();
      var tweens = !overshoot ? new ITween[1]
      {
        new FloatTween(duration, 0.6f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateScale), start)
      } : new ITween[2]
      {
        new FloatTween(duration, 0.6f, 1.06f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start),
        new FloatTween(0.1f, 1.06f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateSettle), start)
      };
      return new TweenSequence(tweens, start);
    }

    /// <summary>
    /// Shifts Y by an offset running from -0.3 up to 0 over startY, so the object rises into the
    /// height it had at creation. Example: startY 2 goes 1.7 to 2. Nothing moves the object down at
    /// creation, so it sits at startY until the first update places it at 1.7.
    /// </summary>
    public static ITween CreateDropTween(BaseObject target, bool start, float duration = 0.5f)
    {
      PositionState state = new PositionState();
      state.target = target;
      state.startY = state.target.TransformDataComponent.PosY;
      return new TweenSequence(new FloatTween(duration, -0.3f, 0.0f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateY), start), start);
    }

    /// <summary>
    /// Every descendant display object reached by forEachChildren has its alpha recorded and then
    /// set to 0 right away, inside CollectChild. The children are therefore hidden from the moment
    /// this method runs, not from when the tween starts. The tween then brings each child from 0
    /// back to its recorded alpha over duration.
    /// </summary>
    public static ITween CreateChildAlphaFadeTween(BaseObject target, bool start = false, float duration = 0.75f)
    {
      AlphaState state = new AlphaState();
      // The list has to exist before forEachChildren runs, because CollectChild adds to it during
      // that call.
      state.children = new List<AlphaPair<DisplayObject, float>>();
      target.forEachChildren<DisplayObject>(new ChildPredicate(state.CollectChild), true);
      return new TweenSequence(new FloatTween(duration, 0.0f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateAlpha), start), start);
    }

    /// <summary>
    /// Moves the target 0.3 below its position at creation, in both the Unity transform and
    /// TransformDataComponent, before anything plays. Two steps follow: 0.5 s with EaseInOut that
    /// scales 0.6 to 1.06 while rising back, then 0.1 s with EaseOut that settles 1.06 to 1. Both
    /// inner tweens get false for start; only the sequence receives the caller's flag.
    /// </summary>
    public static ITween CreateShrinkTween(BaseObject target, bool start = false)
    {
      DropState state = new DropState();
      state.target = target;
      state.startPosition = state.target.transform.localPosition;
      // This offset equals what UpdateDrop writes at factor 0, so the first drop frame starts
      // exactly where the object was placed and does not jump.
      state.target.transform.localPosition = new Vector3(state.startPosition.x, state.startPosition.y - 0.3f, state.startPosition.z);
      state.target.TransformDataComponent.PosY = state.startPosition.y - 0.3f;
      return new TweenSequence
      (
        new ITween[]
        {
          new FloatTween(0.5f, 0.0f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdateDrop), false),
          new FloatTween(0.1f, 1.06f, 1f, new EasingFunction(Easing.EaseOut), new TweenValueHandler(state.UpdateSettle), false)
        }
        , start
      );
    }

    /// <summary>
    /// Looks up a child named "foreground"; when none is found, FloatTween.c() is returned and
    /// nothing is faded.
    /// </summary>
    public static ITween CreateForegroundTween(BaseObject target)
    {
      DisplayObject foreground = target.getChildByName<DisplayObject>("foreground");
      if ((Object) foreground != (Object) null)
      {
        if (!UseSimpleForegroundPath)
          return CreateShrinkTween(foreground, false);
        else
          return CreateChildAlphaFadeTween(foreground, false, 0.75f);
      }
      else
      {
        return FloatTween.c();
      }
    }

    /// <summary>
    /// With a "foreground" child, returns CreateScaleUpTween on it: 0.6 to 1 of the child's scale
    /// at creation over 0.9 s.
    /// </summary>
    public static ITween CreateForegroundScaleTween(BaseObject target)
    {
      DisplayObject foreground = target.getChildByName<DisplayObject>("foreground");
      if ((Object) foreground != (Object) null)
      {
        return CreateScaleUpTween(foreground);
      }
      else
      {
        return FloatTween.c();
      }
    }

    /// <summary>
    /// Grows the factor 0.6 to 1.2 linearly over 0.5 s, then settles 1.2 to 1 with EaseOut over 0.1
    /// s, both times the x and y captured here; z is written as 1. Example: a scale of (2, 2) goes
    /// 1.2, then 2.4, then 2. The five-argument CreateScaleTween further down is a different,
    /// pulsing animation.
    /// </summary>
    public static ITween CreateScaleTween(Transform target, bool start)
    {
      TransformScaleState state = new TransformScaleState();
      state.target = target;
      // Comparing through the Object cast uses UnityEngine's equality, so a destroyed transform
      // also takes this early return.
      if ((Object)state.target == (Object)null)
        return FloatTween.c();
      Vector3 scale = state.target.localScale;
      state.scaleX = scale.x;
      state.scaleY = scale.y;
      return new TweenSequence
      (
        new ITween[]
        {
          new FloatTween(0.5f, 0.6f, 1.2f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start),
          new FloatTween(0.1f, 1.2f, 1f, new EasingFunction(Easing.EaseOut), new TweenValueHandler(state.UpdateSettle), start)
        }, start
      );
    }

    /// <summary>
    /// Scales x and y from 0.01 to 1 times the scale captured here, with EaseInOut over duration; z
    /// is written as 1. Example: a captured (3, 3) starts at 0.03 and ends at 3. The target never
    /// passes through exactly zero scale.
    /// </summary>
    public static ITween CreateScaleYTween(Transform target, bool start, float duration = 0.5f)
    {
      ScaleXYState state = new ScaleXYState();
      state.target = target;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      Vector3 scale = state.target.localScale;
      state.scaleX = scale.x;
      state.scaleY = scale.y;
      return new TweenSequence(new ITween[] { new FloatTween(duration, 0.01f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdateScale), start) }, start);
    }

    /// <summary>
    /// Has no null check. The factor runs 0.6 to 1 of the scale captured here over 0.9 s with
    /// EaseInOut, and the captured z is kept. Start is passed as false here.
    /// </summary>
    public static ITween CreateScaleUpTween(BaseObject target)
    {
      ObjectScaleState state = new ObjectScaleState();
      state.target = target;
      state.startScale = state.target.transform.localScale;
      return new FloatTween(0.9f, 0.6f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdateScale), false);
    }

    /// <summary>
    /// Runs the opposite direction to CreateScaleYTween: x and y go from 1 to 0.01 times the
    /// captured scale, so a captured (3, 3) ends at (0.03, 0.03) with z written as 1.
    /// </summary>
    public static ITween CreateScaleXTween(Transform target, bool start, float duration = 0.5f)
    {
      ScaleYState state = new ScaleYState();
      state.target = target;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      Vector3 scale = state.target.localScale;
      state.scaleX = scale.x;
      state.scaleY = scale.y;
      return new TweenSequence(new ITween[] { new FloatTween(duration, 1f, 0.01f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdateScale), start) }, start);
    }

    /// <summary>
    /// The entity must pass EntityUtils.isEntityValid and yield a TransformComponent, or
    /// FloatTween.c() comes back. The from and to values multiply the scale captured here: a
    /// captured 0.5 tweened from 1 to 2 goes 0.5 to 1.
    /// </summary>
    public static ITween CreateEntityScaleTween(GameEntity entity, float from, float to, bool start = false, float duration = 0.5f)
    {
      EntityScaleState state = new EntityScaleState();
      if (!EntityUtils.isEntityValid(entity))
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      return new FloatTween(duration, from, to, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateScale), start);
    }

    /// <summary>
    /// Multiplies the captured x and y by the tweened value and keeps the captured z. Example: (1,
    /// 2, 1) tweened from 0 to 1 goes (0, 0, 1) to (1, 2, 1).
    /// </summary>
    public static ITween CreateTransformScaleTween(Transform target, float from, float to, bool start = false, float duration = 0.5f)
    {
      TransformScaleVectorState state = new TransformScaleVectorState();
      state.target = target;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      state.startScale = state.target.localScale;
      return new FloatTween(duration, from, to, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateScale), start);
    }

    /// <summary>
    /// Absolute rather than relative: the value is written directly as the x and y scale, with z 1.
    /// A from of 0.5 therefore jumps the target to 0.5 whatever its earlier scale was.
    /// </summary>
    public static ITween CreateUniformScaleTween(Transform target, float from, float to, bool start = false, float duration = 0.5f)
    {
      TransformScaleUniformState state = new TransformScaleUniformState();
      state.target = target;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      return new FloatTween(duration, from, to, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateScale), start);
    }

    /// <summary>
    /// Adds turns × 360 degrees to the Z angle captured here, linearly. The defaults give one full
    /// turn in 0.8 s, and 0.25 turns gives 90 degrees. There is no null check, and start is passed
    /// as false.
    /// </summary>
    public static FloatTween CreateSpinTween(Transform target, float turns = 1f, float duration = 0.8f)
    {
      RotationZState state = new RotationZState();
      state.target = target;
      state.startAngles = state.target.localRotation.eulerAngles;
      return new FloatTween(duration, 0.0f, turns, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateSpin), false);
    }

    /// <summary>
    /// Writes the tweened value as an absolute Z angle and keeps the captured X and Y angles, so
    /// fromAngle 0 to toAngle 180 spins a half turn regardless of the earlier Z. Easing falls back
    /// to EaseOut when null.
    /// </summary>
    public static FloatTween CreateRotationTween(BaseObject target, float fromAngle, float toAngle, float duration = 0.8f, EasingFunction easing = null)
    {
      RotationState state = new RotationState();
      state.target = target;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      state.startAngles = state.target.transform.localRotation.eulerAngles;
      return new FloatTween(duration, fromAngle, toAngle, easing, new TweenValueHandler(state.UpdateRotation), false);
    }

    /// <summary>
    /// Both ends of the tween are 1 and the easing is WobbleEasing.create(1.2, 0.5), over 1.5 s.
    /// The handler multiplies the captured x and y by the value, writes z as 1, and skips targets
    /// that are null or not alive.
    /// </summary>
    public static ITween CreateWobbleScaleTween(BaseObject target)
    {
      ObjectScaleAliveState state = new ObjectScaleAliveState();
      state.target = target;
      state.startScale = state.target.transform.localScale;
      return new FloatTween(1.5f, 1f, 1f, WobbleEasing.create(1.2f, 0.5f), new TweenValueHandler(state.UpdateScale), false);
    }

    /// <summary>
    /// Straight-line move in world space from the position captured here to destination, with
    /// EaseInOut. X and y pass through NIMathUtils.roundXdigits with 2, and z does not. Example:
    /// (0, 0, 0) to (4, 2, 0) at progress 0.5 gives (2, 1, 0).
    /// </summary>
    public static FloatTween CreateMoveTween(Transform target, Vector3 destination, bool start = false, float duration = 0.5f)
    {
      PositionArcState state = new PositionArcState();
      state.target = target;
      state.endPosition = destination;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      Vector3 position = state.target.position;
      state.startX = position.x;
      state.startY = position.y;
      state.startZ = position.z;
      return new FloatTween(duration, 0.0f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdatePosition), start);
    }

    /// <summary>
    /// Same path as CreateMoveTween, except that y also subtracts 2 × sin(progress × π). That term
    /// is 0 at both ends and 2 at the midpoint, so a move from (0, 0) to (4, 0) passes (2, -2)
    /// halfway.
    /// </summary>
    public static FloatTween CreateArcMoveTween(Transform target, Vector3 destination, bool start = false, float duration = 0.5f)
    {
      PositionArcSineState state = new PositionArcSineState();
      state.target = target;
      state.endPosition = destination;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      Vector3 position = state.target.position;
      state.startX = position.x;
      state.startY = position.y;
      state.startZ = position.z;
      return new FloatTween(duration, 0.0f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdatePosition), start);
    }

    /// <summary>
    /// Entity version of the sine-dip path, starting from the TransformComponent's PosX and PosY
    /// captured here. Z is not interpolated: every update writes destination's z.
    /// </summary>
    public static FloatTween CreateEntityArcMoveTween(GameEntity entity, Vector3 destination, bool start = false, float duration = 0.5f)
    {
      EntityPositionState state = new EntityPositionState();
      state.endPosition = destination;
      if (!EntityUtils.isEntityValid(entity))
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.startX = state.component.PosX;
      state.startY = state.component.PosY;
      return new FloatTween(duration, 0.0f, 1f, new EasingFunction(Ease.EaseInOut), new TweenValueHandler(state.UpdatePosition), start);
    }

    /// <summary>
    /// Each update reads the anchor's current world position, so the target follows a moving anchor
    /// while its offset slides from fromOffset to toOffset. The target's own z is kept. Example:
    /// anchor x 5 and offsets 0 to 2 at progress 0.5 give x 6. Easing defaults to EaseOut.
    /// </summary>
    public static ITween CreateFollowSlideTween(Transform target, Transform anchor, Vector2 fromOffset, Vector2 toOffset, bool start = false, float duration = 0.5f, EasingFunction easing = null)
    {
      TransformSlideState state = new TransformSlideState();
      state.target = target;
      state.anchor = anchor;
      state.fromOffset = fromOffset;
      state.toOffset = toOffset;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      return new FloatTween(duration, 0.0f, 1f, easing, new TweenValueHandler(state.UpdatePosition), start);
    }

    /// <summary>
    /// The tweened value is written directly as alpha, with EaseOut when easing is null; the
    /// handler does nothing while target is null.
    /// </summary>
    public static ITween CreateAlphaTween(IAlphable target, bool start, float from, float to, float duration = 0.5f, EasingFunction easing = null)
    {
      AlphaTweenState state = new AlphaTweenState();
      state.target = target;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      return new FloatTween(duration, from, to, easing, new TweenValueHandler(state.UpdateAlpha), start);
    }

    /// <summary>
    /// Each update reads the holder's HSBA at that moment and replaces only its z, the third
    /// component, with the tweened value, then calls updateShader.
    /// </summary>
    public static ITween CreateBrightnessTween(global::ni.animation.RendererHolder holder, bool start, float from, float to, float duration = 0.5f, EasingFunction easing = null)
    {
      HueTweenState state = new HueTweenState();
      state.holder = holder;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      return new FloatTween(duration, from, to, easing, new TweenValueHandler(state.UpdateBrightness), start);
    }

    /// <summary>
    /// Multiplies the effect vector by the tweened value and sends the result as the effect HSBA.
    /// The w comes from the holder's ordinary HSBA captured here, not from its effect. Example:
    /// effect (0, 0, 0.5) at value 0.5 gives z 0.25.
    /// </summary>
    public static ITween CreateEffectHsbaTween(global::ni.animation.RendererHolder holder, bool start, Vector3 effect, float from, float to, float duration = 0.5f, EasingFunction easing = null)
    {
      EffectHsbaState state = new EffectHsbaState();
      state.holder = holder;
      state.effect = effect;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      state.startHsba = state.holder.getHSBA();
      return new FloatTween(duration, from, to, easing, new TweenValueHandler(state.UpdateEffect), start);
    }

    /// <summary>
    /// Interpolates the first three HSBA components from the values captured here toward targetHsb,
    /// keeping the captured alpha. Example: hue 0.2 toward 0.6 at value 0.5 gives 0.4. The value
    /// acts as progress, so from 0 to 1 covers the whole way; other ranges stop short or run past
    /// targetHsb.
    /// </summary>
    public static ITween CreateHsbaTween(global::ni.animation.RendererHolder holder, bool start, Vector3 targetHsb, float from, float to, float duration = 0.5f, EasingFunction easing = null)
    {
      HsbaTweenState state = new HsbaTweenState();
      state.holder = holder;
      state.targetHsb = targetHsb;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      state.startHsba = state.holder.getHSBA();
      return new FloatTween(duration, from, to, easing, new TweenValueHandler(state.UpdateHsba), start);
    }

    /// <summary>
    /// Same interpolation on four components: the start is read with getRGBT and each step is
    /// written with setEffectRGBT. W stays at the captured start, so targetRgbt.w has no effect.
    /// </summary>
    public static ITween CreateRgbtTween(global::ni.animation.RendererHolder holder, bool start, Vector4 targetRgbt, float from, float to, float duration = 0.5f, EasingFunction easing = null)
    {
      RgbtTweenState state = new RgbtTweenState();
      state.holder = holder;
      state.targetRgbt = targetRgbt;
      if (easing == null)
        easing = new EasingFunction(Easing.EaseOut);
      state.startRgbt = state.holder.getRGBT();
      return new FloatTween(duration, from, to, easing, new TweenValueHandler(state.UpdateRgbt), start);
    }

    /// <summary>
    /// Scales the factor 0.6 to 1.2 of the captured scale over 0.5 s in a one-step sequence. When
    /// the target has a renderer holder, its alpha also runs from 1 down to 0.05 as the scale
    /// grows; the arithmetic is in BlockerPulseState.UpdateScale.
    /// </summary>
    public static ITween CreateScaleFadeTween(EntityHandle entity, bool start)
    {
      BlockerPulseState state = new BlockerPulseState();
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.target = state.component.Target();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      // Whether to fade is decided once, here, so a renderer holder that appears later is not
      // faded.
      state.fadeAlpha = state.target.rendererHolder != null;
      return new TweenSequence(new ITween[] { new FloatTween(0.5f, 0.6f, 1.2f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateScale), start) }, start);
    }

    /// <summary>
    /// Grows the factor from fromScale to 1.05 × toScale over 0.5 s, then settles to toScale over
    /// 0.1 s, both times the captured scale. Example: fromScale 0.5 and toScale 1 run 0.5 to 1.05
    /// to 1. With fade set and a renderer holder present, alpha follows the same factor through
    /// BlockerFadeState.
    /// </summary>
    public static ITween CreateEntityAppearTween(EntityHandle entity, float fromScale, float toScale, bool fade, bool start)
    {
      BlockerFadeState state = new BlockerFadeState();
      state.toScale = toScale;
      state.fromScale = fromScale;
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      state.target = state.component.Target();
      state.fadeAlpha = fade && state.target.rendererHolder != null;
      return new TweenSequence(
        new ITween[]
        {
          new FloatTween(0.5f, state.fromScale, state.toScale * 1.05f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start),
          new FloatTween(0.1f, state.toScale * 1.05f, state.toScale, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateSettle), start)
        }, start
      );
    }

    /// <summary>
    /// Moves the entity 1 unit up over 0.8 s with EaseInOut, with start true. Position and
    /// destination are Vector3 values passed into Vector2 parameters, so their z is dropped, and
    /// EntityOffsetState writes z as 0.
    /// </summary>
    public static FloatTween CreateFloatUpTween(EntityHandle entity)
    {
      Vector3 position = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition();
      Vector3 destination = new Vector3(position.x, position.y + 1f, position.z);
      return CreateEntityMoveTween(entity, position, destination, true, 0.8f, new EasingFunction(Ease.EaseInOut));
    }

    /// <summary>
    /// Forwards to CreateMoveTween with a destination 1 unit higher, 0.8 s and start true. Start
    /// and destination share z, so the transform's z stays put.
    /// </summary>
    public static FloatTween CreateFloatUpTween(Transform target)
    {
      Vector3 position = target.position;
      Vector3 destination = new Vector3(position.x, position.y + 1f, position.z);
      return CreateMoveTween(target, destination, true, 0.8f);
    }

    /// <summary>
    /// Easing defaults to linear here, unlike the EaseOut default of the other presets. Delta is
    /// computed once as to minus from, and each update places the entity at from + progress ×
    /// delta. Example: from (1, 1) to (3, 5) at progress 0.5 gives (2, 3, 0).
    /// </summary>
    public static FloatTween CreateEntityMoveTween(EntityHandle entity, Vector2 from, Vector2 to, bool start = false, float duration = 0.5f, EasingFunction easing = null)
    {
      EntityOffsetState state = new EntityOffsetState();
      state.from = from;
      if (easing == null)
        easing = new EasingFunction(EaseKind.EaseLinear);
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.delta = to - state.from;
      return new FloatTween(duration, 0.0f, 1f, easing, new TweenValueHandler(state.UpdatePosition), start);
    }

    /// <summary>
    /// Two 0.5 s linear steps take the factor 1 to 1.2 and back to 1 times the captured scale; the
    /// sequence is then passed through ContinueWith(true).
    /// </summary>
    public static ITween CreateEntityPulseTween(EntityHandle entity, bool start)
    {
      EntityScalePairState state = new EntityScalePairState();
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      return new TweenSequence(new ITween[] { new FloatTween(0.5f, 1f, 1.2f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start), new FloatTween(0.5f, 1.2f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateShrink), start) }, start).ContinueWith(true);
    }

    /// <summary>
    /// Splits duration evenly between the grow and shrink steps. With the defaults, 0.5 s goes from
    /// 1 to 1.2 and 0.5 s back to 1.
    /// </summary>
    public static ITween CreateEntityScalePulseTween(GameEntity entity, bool start, float from = 1f, float to = 1.2f, float duration = 1f)
    {
      EntityScaleSplitState state = new EntityScaleSplitState();
      if (!EntityUtils.isEntityValid(entity))
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      return new TweenSequence(new ITween[] { new FloatTween(duration / 2f, from, to, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start), new FloatTween(duration / 2f, to, from, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateShrink), start) }, start).ContinueWith(true);
    }

    /// <summary>
    /// Transform version of the split pulse; x and y follow the factor and the captured z is kept.
    /// </summary>
    public static ITween CreateTransformPulseTween(Transform target, bool start, float from = 1f, float to = 1.2f, float duration = 1f)
    {
      TransformScaleSplitState state = new TransformScaleSplitState();
      state.target = target;
      if ((Object) state.target == (Object) null)
        return FloatTween.c();
      state.startScale = state.target.localScale;
      return new TweenSequence(new ITween[] { new FloatTween(duration / 2f, from, to, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start), new FloatTween(duration / 2f, to, from, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateShrink), start) }, start).ContinueWith(true);
    }

    /// <summary>
    /// A quick bump: 0.1 s up from 1 to 1.4 and 0.1 s back to 1, times the scale captured here.
    /// </summary>
    public static ITween CreateEntityBumpTween(EntityHandle entity, bool start)
    {
      EntityScalePulseState state = new EntityScalePulseState();
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      return new TweenSequence(new ITween[] { new FloatTween(0.1f, 1f, 1.4f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGrow), start), new FloatTween(0.1f, 1.4f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateShrink), start) }, start);
    }

    /// <summary>
    /// Three linear steps: squash for 0.1 s, stretch for 0.2 s, restore to 1 for 0.1 s. The squash
    /// and stretch amounts come from the larger side of the target's calculateMaxAABB bounds.
    /// </summary>
    public static ITween CreateEntitySquashTween(EntityHandle entity, bool start)
    {
      EntityScaleBlockState state = new EntityScaleBlockState();
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      // Used unchanged when neither side of the bounds exceeds 1.
      float squashScale = 0.8f;
      float stretchScale = 1.1f;
      Bounds bounds = state.component.Target().calculateMaxAABB();
      float width = bounds.max.x - bounds.min.x;
      float height = bounds.max.y - bounds.min.y;
      // The larger side decides. If it is over 1, squash takes 0.2 units off that side and stretch
      // adds 0.1 units to it. Example: width 2 and height 1 give squash 1.8 / 2 = 0.9 and stretch
      // 2.1 / 2 = 1.05. A tie goes to the height branch. Width 0.5 and height 0.8 keep 0.8 and
      // 1.1.
      if ((double) width > (double) height)
      {
        if ((double) width > 1.0)
        {
          squashScale = (width - 0.2f) / width;
          stretchScale = (width + 0.1f) / width;
        }
      }
      else if ((double) height > 1.0)
      {
        squashScale = (height - 0.2f) / height;
        stretchScale = (height + 0.1f) / height;
      }
      return new TweenSequence(
        new ITween[]
        {
          new FloatTween(0.1f, 1f, squashScale, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateSquash), start),
          new FloatTween(0.2f, squashScale, stretchScale, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateStretch), start),
          new FloatTween(0.1f, stretchScale, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateRestore), start)
        }, start
      );
    }

    /// <summary>
    /// Effect brightness runs 0 to 0.4 and back to 0, 0.5 s each, then ContinueWith(true). No check
    /// is made here; the handlers check the target each update.
    /// </summary>
    public static ITween CreateGlowBlinkTween(BaseObject target, bool start)
    {
      EffectHsbaBlinkState state = new EffectHsbaBlinkState();
      state.target = target;
      return new TweenSequence(new ITween[] { new FloatTween(0.5f, 0.0f, 0.4f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGlowIn), start), new FloatTween(0.5f, 0.4f, 0.0f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateGlowOut), start) }, start).ContinueWith(true);
    }

    /// <summary>
    /// A three-phase wobble built from WobbleOffset and WobbleDuration, lasting 0.375 s, 0.75 s and
    /// 0.375 s with the defaults. Each phase feeds its handler a 0 to 1 progress, and the
    /// precomputed extremes make each phase begin where the previous one ended.
    /// </summary>
    public static ITween CreateEntityWobbleTween(EntityHandle entity, bool start)
    {
      BlockerGlowState state = new BlockerGlowState();
      if (entity == null || !entity.isAlive())
        return FloatTween.c();
      state.component = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (state.component == null)
        return FloatTween.c();
      state.scaleX = state.component.GetScaleX();
      state.scaleY = state.component.GetScaleY();
      // These extremes use WobbleOffset as it is now, but the handlers read WobbleOffset on every
      // update. Changing it after creation makes the phases no longer meet end to end.
      state.shrunkScaleX = state.scaleX - WobbleOffset;
      state.shrunkScaleY = state.scaleY - WobbleOffset;
      state.expandedScaleX = state.scaleX + WobbleOffset;
      state.expandedScaleY = state.scaleY + WobbleOffset;
      return new TweenSequence(new ITween[] { new FloatTween(WobbleDuration * 0.25f, 0.0f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateFirst), start), new FloatTween(WobbleDuration * 0.5f, 0.0f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateSecond), start), new FloatTween(WobbleDuration * 0.25f, 0.0f, 1f, new EasingFunction(EaseKind.EaseLinear), new TweenValueHandler(state.UpdateThird), start) }, start).ContinueWith(true);
    }

    // The other names and argument forms in which callers use the presets above.
    public static FloatTween A(Transform target, Vector3 destination, bool start, float duration)
    {
      // Forwards to the straight-line world move with all four arguments given; this is not the
      // sine-dip path.
      return CreateMoveTween(target, destination, start, duration);
    }

    public static ITween A(IAlphable target, bool start, float from, float to, float duration, EasingFunction easing)
    {
      // Absolute alpha, with easing falling back to EaseOut when null.
      return CreateAlphaTween(target, start, from, to, duration, easing);
    }

    public static ITween A(EntityHandle entity, float fromScale, float toScale, bool fade, bool start)
    {
      // Same arguments in the same order as CreateEntityAppearTween.
      return CreateEntityAppearTween(entity, fromScale, toScale, fade, start);
    }

    public static ITween to(Transform target, float from, float to, bool start, float duration)
    {
      // From and to multiply the scale captured at creation; they are not absolute scales.
      return CreateTransformScaleTween(target, from, to, start, duration);
    }

    public static ITween to(IAlphable target, bool start, float from, float to, float duration, EasingFunction easing)
    {
      // Behaves exactly like the IAlphable overload of A.
      return CreateAlphaTween(target, start, from, to, duration, easing);
    }

    public static ITween CreateSwitchTween(IAlphable target, bool start, float from, float to, float duration, EasingFunction easing)
    {
      // Same absolute alpha tween as A with an IAlphable target.
      return CreateAlphaTween(target, start, from, to, duration, easing);
    }

    public static ITween getFadeBackForth(IAlphable target, bool start, float from, float to, float duration, EasingFunction easing)
    {
      // Same absolute alpha tween; the from and to values given are used as is, one way.
      return CreateAlphaTween(target, start, from, to, duration, easing);
    }

    public static FloatTween CreateMoveTween(EntityHandle entity, Vector2 from, Vector2 to, bool start, float duration, EasingFunction easing)
    {
      // A null easing falls back to linear inside CreateEntityMoveTween.
      return CreateEntityMoveTween(entity, from, to, start, duration, easing);
    }

    public static FloatTween CreateFlightTween(EntityHandle entity, Vector2 from, Vector2 to, bool start, float duration)
    {
      // No easing is passed, so the move is linear.
      return CreateEntityMoveTween(entity, from, to, start, duration);
    }

    public static ITween CreateMoveTween(Transform target, Transform anchor, Vector2 fromOffset, Vector2 toOffset, bool start, float duration, EasingFunction easing)
    {
      // Anchor-following slide; offsets are relative to the anchor's position read on each update.
      return CreateFollowSlideTween(target, anchor, fromOffset, toOffset, start, duration, easing);
    }

    public static FloatTween CreateFlyTween(Transform target)
    {
      // Rises 1 unit over 0.8 s with start true.
      return CreateFloatUpTween(target);
    }

    public static FloatTween rotateForever(Transform target, float turns, float duration)
    {
      // CreateSpinTween builds the tween with start false. This wrapper calls ContinueWith(true)
      // on that same tween instance and returns it.
      FloatTween tween = CreateSpinTween(target, turns, duration);
      tween.ContinueWith(true);
      return tween;
    }

    public static ITween CreateScaleTween(Transform target, bool start, float from, float to, float duration)
    {
      // Unlike the two-argument CreateScaleTween, this forwards to the two-step pulse, whose
      // halves each take duration / 2.
      return CreateTransformPulseTween(target, start, from, to, duration);
    }

    public static ITween CreatePulseScaleTween(Transform target, float from, float to, bool start, float duration)
    {
      // Forwards to the one-step relative scale from from to to; there is no return leg.
      return CreateTransformScaleTween(target, from, to, start, duration);
    }

    public static ITween pulseScale(GameEntity entity, bool start, float from, float to, float duration)
    {
      // Two-step entity pulse with duration split in half; the entity must pass
      // EntityUtils.isEntityValid.
      return CreateEntityScalePulseTween(entity, start, from, to, duration);
    }

    public static ITween createTweenToHighlightItem(EntityHandle entity, bool start)
    {
      // The fixed 1 to 1.2 to 1 entity pulse, 0.5 s per half.
      return CreateEntityPulseTween(entity, start);
    }

    public static ITween createTweenToShowFlicker(EntityHandle entity, float fromScale, float toScale, bool fade, bool start)
    {
      // Same grow-and-settle appear tween as A with an EntityHandle first argument.
      return CreateEntityAppearTween(entity, fromScale, toScale, fade, start);
    }

    public static ITween CreateEntityTween(EntityHandle entity, bool start)
    {
      // Squash, stretch and restore sized from the entity's bounds.
      return CreateEntitySquashTween(entity, start);
    }

    public static ITween pulseBrightness(BaseObject target, bool start)
    {
      // Effect-brightness blink 0 to 0.4 to 0.
      return CreateGlowBlinkTween(target, start);
    }

    public static ITween CreatePulseTween(BaseObject target, bool start)
    {
      // Same blink as pulseBrightness.
      return CreateGlowBlinkTween(target, start);
    }

    public static ITween CreateBrightnessTween(BaseObject target, bool start)
    {
      // Overloads are chosen by the first argument's type. A BaseObject gets the glow blink here,
      // while a RendererHolder selects the absolute-brightness tween above.
      return CreateGlowBlinkTween(target, start);
    }

    public static ITween clearField(global::ni.animation.RendererHolder holder, bool start, Vector3 targetHsb, float from, float to, float duration)
    {
      // No easing is passed, so EaseOut is used.
      return CreateHsbaTween(holder, start, targetHsb, from, to, duration);
    }

    /// <summary>
    /// Amount added to or subtracted from each axis during the wobble. It is a mutable static, and
    /// BlockerGlowState's handlers read it directly.
    /// </summary>
    private static float WobbleOffset = 0.1f;
    /// <summary>
    /// Total wobble time, divided 25%, 50% and 25% across the three phases.
    /// </summary>
    private static float WobbleDuration = 1.5f;

    /// <summary>
    /// Scale snapshot for CreateBounceTween. All three handlers do the same thing: multiply the
    /// snapshot by the value, set it, then call ApplyTransform. They differ only in which tween
    /// calls them.
    /// </summary>
    private sealed class ScaleState
    {
      public BaseObject target;
      public float scaleX;
      public float scaleY;

      public ScaleState()
      {
      }

      internal void UpdateGrow(object value)
      {
        float factor = (float) value;
        target.TransformDataComponent.SetScale(scaleX * factor, scaleY * factor);
        target.TransformDataComponent.ApplyTransform();
      }

      internal void UpdateSettle(object value)
      {
        float factor = (float) value;
        target.TransformDataComponent.SetScale(scaleX * factor, scaleY * factor);
        target.TransformDataComponent.ApplyTransform();
      }

      internal void UpdateScale(object value)
      {
        float factor = (float) value;
        target.TransformDataComponent.SetScale(scaleX * factor, scaleY * factor);
        target.TransformDataComponent.ApplyTransform();
      }
    }

    /// <summary>
    /// Start height for CreateDropTween; the tweened value is an offset added to it.
    /// </summary>
    private sealed class PositionState
    {
      public BaseObject target;
      public float startY;

      public PositionState()
      {
      }

      /// <summary>
      /// Example: startY 2 with an offset of -0.15 sets PosY to 1.85 before ApplyTransform runs.
      /// </summary>
      internal void UpdateY(object value)
      {
        float offset = (float) value;
        target.TransformDataComponent.PosY = startY + offset;
        target.TransformDataComponent.ApplyTransform();
      }
    }

    /// <summary>
    /// Children and the alphas they had before CreateChildAlphaFadeTween zeroed them.
    /// </summary>
    private sealed class AlphaState
    {
      public List<AlphaPair<DisplayObject, float>> children;

      public AlphaState()
      {
      }

      /// <summary>
      /// The current alpha is stored before it is zeroed, so UpdateAlpha can later restore each
      /// child in proportion; a child that had alpha 0 stays at 0.
      /// </summary>
      internal bool CollectChild(BaseObject child)
      {
        DisplayObject display = (DisplayObject) child;
        children.Add(new AlphaPair<DisplayObject, float>(display, display.getAlpha()));
        display.setAlpha(0.0f);
        return true;
      }

      /// <summary>
      /// Each entry multiplies the float read through a() by factor and sets the result through
      /// A(). Example: a recorded 0.8 at factor 0.5 gives 0.4, and at factor 1 every child is back
      /// at its recorded alpha.
      /// </summary>
      internal void UpdateAlpha(object value)
      {
        float factor = (float) value;
        for (int index = 0; index < children.Count; ++index)
        {
          float baseAlpha = children[index].a();
          children[index].A().setAlpha(factor * baseAlpha);
        }
      }
    }

    /// <summary>
    /// Position captured before CreateShrinkTween lowered the target; all offsets are measured from
    /// it.
    /// </summary>
    private sealed class DropState
    {
      public BaseObject target;
      public Vector3 startPosition;

      public DropState()
      {
      }

      /// <summary>
      /// Scale is absolute: 0.6 + 0.46 × factor. The offset is -0.3 + 0.3 × factor. Factor 0 gives
      /// scale 0.6 and offset -0.3, factor 0.5 gives 0.83 and -0.15, and factor 1 gives 1.06 and 0.
      /// Both the Unity transform and TransformDataComponent are written, so they agree.
      /// </summary>
      internal void UpdateDrop(object value)
      {
        float factor = (float) value;
        float scale = 0.6f + 0.46f * factor;
        target.transform.localScale = new Vector3(scale, scale, 1f);
        target.TransformDataComponent.SetScale(scale, scale);
        float offset = -0.3f + 0.3f * factor;
        target.transform.localPosition = new Vector3(startPosition.x, startPosition.y + offset, startPosition.z);
        target.TransformDataComponent.SetPositionXY(startPosition.x, startPosition.y + offset);
      }

      /// <summary>
      /// The value is the absolute scale, 1.06 to 1, written with z 1 to both the transform and
      /// TransformDataComponent.
      /// </summary>
      internal void UpdateSettle(object value)
      {
        float scale = (float) value;
        target.transform.localScale = new Vector3(scale, scale, 1f);
        target.TransformDataComponent.SetScale(scale, scale);
      }
    }

    /// <summary>
    /// Scale snapshot for the two-argument CreateScaleTween; both handlers multiply it and write z
    /// as 1.
    /// </summary>
    private sealed class TransformScaleState
    {
      public Transform target;
      public float scaleX;
      public float scaleY;

      public TransformScaleState()
      {
      }

      internal void UpdateGrow(object value)
      {
        float factor = (float) value;
        target.localScale = new Vector3(scaleX * factor, scaleY * factor, 1f);
      }

      internal void UpdateSettle(object value)
      {
        float factor = (float) value;
        target.localScale = new Vector3(scaleX * factor, scaleY * factor, 1f);
      }
    }

    /// <summary>
    /// Each update checks for null first, so a transform destroyed mid-tween stops being written.
    /// </summary>
    private sealed class ScaleXYState
    {
      public Transform target;
      public float scaleX;
      public float scaleY;

      public ScaleXYState()
      {
      }

      internal void UpdateScale(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float factor = (float) value;
        this.target.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
      }
    }

    /// <summary>
    /// Multiplies the captured x and y and keeps the captured z; there is no null check.
    /// </summary>
    private sealed class ObjectScaleState
    {
      public BaseObject target;
      public Vector3 startScale;

      public ObjectScaleState()
      {
      }

      internal void UpdateScale(object value)
      {
        float factor = (float) value;
        this.target.transform.localScale = new Vector3(this.startScale.x * factor, this.startScale.y * factor, this.startScale.z);
      }
    }

    /// <summary>
    /// Same multiply-and-write as ScaleXYState, used by CreateScaleXTween.
    /// </summary>
    private sealed class ScaleYState
    {
      public Transform target;
      public float scaleX;
      public float scaleY;

      public ScaleYState()
      {
      }

      internal void UpdateScale(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float factor = (float) value;
        this.target.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
      }
    }

    /// <summary>
    /// Writes through the TransformComponent's SetScaleX and SetScaleY, not through a Unity
    /// transform.
    /// </summary>
    private sealed class EntityScaleState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;

      public EntityScaleState()
      {
      }

      internal void UpdateScale(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }
    }

    /// <summary>
    /// Keeps the captured z and skips updates once the transform is null.
    /// </summary>
    private sealed class TransformScaleVectorState
    {
      public Transform target;
      public Vector3 startScale;

      public TransformScaleVectorState()
      {
      }

      internal void UpdateScale(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float factor = (float) value;
        this.target.localScale = new Vector3(this.startScale.x * factor, this.startScale.y * factor, this.startScale.z);
      }
    }

    /// <summary>
    /// Holds no snapshot because the value is used as the absolute scale.
    /// </summary>
    private sealed class TransformScaleUniformState
    {
      public Transform target;

      public TransformScaleUniformState()
      {
      }

      internal void UpdateScale(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float scale = (float) value;
        this.target.localScale = new Vector3(scale, scale, 1f);
      }
    }

    private sealed class RotationZState
    {
      public Transform target;
      public Vector3 startAngles;

      public RotationZState()
      {
      }

      /// <summary>
      /// Example: a start Z of 30 with 0.5 turns gives 30 + 180 = 210 degrees; X and Y stay at
      /// their captured values.
      /// </summary>
      internal void UpdateSpin(object value)
      {
        float turns = (float) value;
        this.target.localRotation = Quaternion.Euler(this.startAngles.x, this.startAngles.y, this.startAngles.z + turns * 360f);
      }
    }

    private sealed class RotationState
    {
      public BaseObject target;
      public Vector3 startAngles;

      public RotationState()
      {
      }

      /// <summary>
      /// Only Z follows the value; the captured X and Y are reapplied on every update.
      /// </summary>
      internal void UpdateRotation(object value)
      {
        float angle = (float) value;
        this.target.transform.localRotation = Quaternion.Euler(this.startAngles.x, this.startAngles.y, angle);
      }
    }

    private sealed class ObjectScaleAliveState
    {
      public BaseObject target;
      public Vector3 startScale;

      public ObjectScaleAliveState()
      {
      }

      /// <summary>
      /// Skips the write when the target is null or not alive, so removed objects are left alone.
      /// </summary>
      internal void UpdateScale(object value)
      {
        if (!((Object) this.target != (Object) null) || !this.target.isAlive())
          return;
        float factor = (float) value;
        this.target.transform.localScale = new Vector3(this.startScale.x * factor, this.startScale.y * factor, 1f);
      }
    }

    private sealed class PositionArcState
    {
      public Transform target;
      public float startX;
      public Vector3 endPosition;
      public float startY;
      public float startZ;

      public PositionArcState()
      {
      }

      /// <summary>
      /// Plain linear interpolation on each axis, with rounding on x and y only.
      /// </summary>
      internal void UpdatePosition(object value)
      {
        float progress = (float) value;
        this.target.position = new Vector3(NIMathUtils.roundXdigits(this.startX + (this.endPosition.x - this.startX) * progress, 2), NIMathUtils.roundXdigits(this.startY + (this.endPosition.y - this.startY) * progress, 2), this.startZ + (this.endPosition.z - this.startZ) * progress);
      }
    }

    private sealed class PositionArcSineState
    {
      public Transform target;
      public float startX;
      public Vector3 endPosition;
      public float startY;
      public float startZ;

      public PositionArcSineState()
      {
      }

      internal void UpdatePosition(object value)
      {
        float progress = (float) value;
        // The subtracted 2 × sin(progress × π) bends the path below the straight line: it is 0 at
        // progress 0 and 1 and at most 2 at 0.5.
        this.target.position = new Vector3(NIMathUtils.roundXdigits(this.startX + (this.endPosition.x - this.startX) * progress, 2), NIMathUtils.roundXdigits(this.startY + (this.endPosition.y - this.startY) * progress - 2f * Mathf.Sin(progress * 3.14159274f), 2), this.startZ + (this.endPosition.z - this.startZ) * progress);
      }
    }

    private sealed class EntityPositionState
    {
      public TransformComponent component;
      public float startX;
      public Vector3 endPosition;
      public float startY;

      public EntityPositionState()
      {
      }

      /// <summary>
      /// X and Y follow the sine-dip path, while PosZ is set to the destination z on every update.
      /// </summary>
      internal void UpdatePosition(object value)
      {
        float progress = (float) value;
        this.component.PosX = NIMathUtils.roundXdigits(this.startX + (this.endPosition.x - this.startX) * progress, 2);
        this.component.PosY = NIMathUtils.roundXdigits(this.startY + (this.endPosition.y - this.startY) * progress - 2f * Mathf.Sin(progress * 3.14159274f), 2);
        this.component.PosZ = this.endPosition.z;
      }
    }

    private sealed class TransformSlideState
    {
      public Transform target;
      public Transform anchor;
      public Vector2 fromOffset;
      public Vector2 toOffset;

      public TransformSlideState()
      {
      }

      internal void UpdatePosition(object value)
      {
        float progress = (float) value;
        // The anchor's current position is read on each update, and the target's own z is kept.
        this.target.position = new Vector3(NIMathUtils.roundXdigits(this.anchor.position.x + this.fromOffset.x + (this.toOffset.x - this.fromOffset.x) * progress, 2), NIMathUtils.roundXdigits(this.anchor.position.y + this.fromOffset.y + (this.toOffset.y - this.fromOffset.y) * progress, 2), this.target.position.z);
      }
    }

    private sealed class AlphaTweenState
    {
      public IAlphable target;

      public AlphaTweenState()
      {
      }

      /// <summary>
      /// A null target makes the update do nothing.
      /// </summary>
      internal void UpdateAlpha(object value)
      {
        if (this.target == null)
          return;
        float alpha = (float) value;
        this.target.setAlpha(alpha);
      }
    }

    private sealed class HueTweenState
    {
      public global::ni.animation.RendererHolder holder;

      public HueTweenState()
      {
      }

      /// <summary>
      /// The HSBA is read fresh each time, so hue, saturation and alpha changed elsewhere during
      /// the tween are kept.
      /// </summary>
      internal void UpdateBrightness(object value)
      {
        float brightness = (float) value;
        if (this.holder == null)
          return;
        Vector4 hsba = this.holder.getHSBA();
        this.holder.setHSBA(new Vector4(hsba.x, hsba.y, brightness, hsba.w));
        this.holder.updateShader();
      }
    }

    private sealed class EffectHsbaState
    {
      public global::ni.animation.RendererHolder holder;
      public Vector3 effect;
      public Vector4 startHsba;

      public EffectHsbaState()
      {
      }

      internal void UpdateEffect(object value)
      {
        float factor = (float) value;
        // The w component comes from the startHsba snapshot, not from the effect.
        this.holder.setEffectHSBA(new Vector4(this.effect.x * factor, this.effect.y * factor, this.effect.z * factor, this.startHsba.w));
        this.holder.updateShader();
      }
    }

    private sealed class HsbaTweenState
    {
      public global::ni.animation.RendererHolder holder;
      public Vector4 startHsba;
      public Vector3 targetHsb;

      public HsbaTweenState()
      {
      }

      internal void UpdateHsba(object value)
      {
        float progress = (float) value;
        // Each of the first three components moves from start toward target by progress; w stays
        // at its start value.
        this.holder.setHSBA(new Vector4(this.startHsba.x + (this.targetHsb.x - this.startHsba.x) * progress, this.startHsba.y + (this.targetHsb.y - this.startHsba.y) * progress, this.startHsba.z + (this.targetHsb.z - this.startHsba.z) * progress, this.startHsba.w));
        this.holder.updateShader();
      }
    }

    private sealed class RgbtTweenState
    {
      public global::ni.animation.RendererHolder holder;
      public Vector4 startRgbt;
      public Vector4 targetRgbt;

      public RgbtTweenState()
      {
      }

      internal void UpdateRgbt(object value)
      {
        float progress = (float) value;
        // Start and target are interpolated per component except w, which stays at the start
        // value.
        this.holder.setEffectRGBT(new Vector4(this.startRgbt.x + (this.targetRgbt.x - this.startRgbt.x) * progress, this.startRgbt.y + (this.targetRgbt.y - this.startRgbt.y) * progress, this.startRgbt.z + (this.targetRgbt.z - this.startRgbt.z) * progress, this.startRgbt.w));
        this.holder.updateShader();
      }
    }

    private sealed class BlockerPulseState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;
      public BaseObject target;
      public bool fadeAlpha;

      public BlockerPulseState()
      {
      }

      /// <summary>
      /// The TransformComponent is used when present; the Unity transform is written only when the
      /// component is null.
      /// </summary>
      internal void UpdateScale(object value)
      {
        float factor = (float) value;
        if (this.component != null)
        {
          this.component.SetScaleX(this.scaleX * factor);
          this.component.SetScaleY(this.scaleY * factor);
        }
        else if ((Object) this.target != (Object) null)
          this.target.transform.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
        if (!this.fadeAlpha || !((Object) this.target != (Object) null) || (this.target.rendererHolder == null || !this.target.isAlive()))
          return;
        // Maps the factor range 0.6 to 1.2 onto alpha 1 down to 0.05: factor 0.6 gives 1, 0.9
        // gives 0.525 and 1.2 gives 0.05. Other HSBA components are read fresh and kept.
        float alpha = 1f - 0.95f * ((factor - 0.6f) / 0.6f);
        Vector4 hsba = this.target.rendererHolder.getHSBA();
        this.target.rendererHolder.setHSBA(new Vector4(hsba.x, hsba.y, hsba.z, alpha));
        this.target.rendererHolder.updateShader();
      }
    }

    private sealed class BlockerFadeState
    {
      public BaseObject target;
      public TransformComponent component;
      public float scaleX;
      public float scaleY;
      public bool fadeAlpha;
      public float toScale;
      public float fromScale;

      public BlockerFadeState()
      {
      }

      /// <summary>
      /// The early return comes before scaling, so a target without a renderer holder is not scaled
      /// either. The equality guard stops a division by zero when toScale equals fromScale.
      /// Example: from 0.5 to 1 at factor 0.75 gives alpha 0.5.
      /// </summary>
      internal void UpdateGrow(object value)
      {
        if ((Object) this.target == (Object) null || this.target.rendererHolder == null || !this.target.isAlive())
          return;
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
        if (!this.fadeAlpha || NIMathUtils.equal(this.toScale, this.fromScale))
          return;
        float alpha = (factor - this.fromScale) / (this.toScale - this.fromScale);
        this.target.rendererHolder.setAlpha(alpha);
        this.target.rendererHolder.updateShader();
      }

      /// <summary>
      /// Same guard and alpha formula as UpdateGrow. During the settle the factor runs from 1.05 ×
      /// toScale down to toScale, so from 0.5 to 1 gives alpha 1.1 falling to 1.
      /// </summary>
      internal void UpdateSettle(object value)
      {
        if ((Object) this.target == (Object) null || this.target.rendererHolder == null || !this.target.isAlive())
          return;
        float factor = (float) value;
        if (this.component != null)
        {
          this.component.SetScaleX(this.scaleX * factor);
          this.component.SetScaleY(this.scaleY * factor);
        }
        else
          this.component.Target().transform.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
        if (!this.fadeAlpha || NIMathUtils.equal(this.toScale, this.fromScale))
          return;
        float alpha = (factor - this.fromScale) / (this.toScale - this.fromScale);
        this.target.rendererHolder.setAlpha(alpha);
        this.target.rendererHolder.updateShader();
      }
    }

    /// <summary>
    /// Start point and the precomputed step from start to end.
    /// </summary>
    private sealed class EntityOffsetState
    {
      public TransformComponent component;
      public Vector2 from;
      public Vector2 delta;

      public EntityOffsetState()
      {
      }

      internal void UpdatePosition(object value)
      {
        float progress = (float) value;
        // The Vector2 result is widened to a Vector3 with z 0, so the entity's z is set to 0 on
        // every update.
        this.component.SetPosition((Vector3) (this.from + progress * this.delta));
      }
    }

    /// <summary>
    /// Scale snapshot for CreateEntityPulseTween; grow and shrink apply the same multiply.
    /// </summary>
    private sealed class EntityScalePairState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;

      public EntityScalePairState()
      {
      }

      internal void UpdateGrow(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }

      internal void UpdateShrink(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }
    }

    /// <summary>
    /// Scale snapshot for CreateEntityScalePulseTween; both handlers multiply it by the value.
    /// </summary>
    private sealed class EntityScaleSplitState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;

      public EntityScaleSplitState()
      {
      }

      internal void UpdateGrow(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }

      internal void UpdateShrink(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }
    }

    /// <summary>
    /// Keeps the captured z and skips updates once the transform is null.
    /// </summary>
    private sealed class TransformScaleSplitState
    {
      public Transform target;
      public Vector3 startScale;

      public TransformScaleSplitState()
      {
      }

      internal void UpdateGrow(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float factor = (float) value;
        this.target.localScale = new Vector3(this.startScale.x * factor, this.startScale.y * factor, this.startScale.z);
      }

      internal void UpdateShrink(object value)
      {
        if ((Object) this.target == (Object) null)
          return;
        float factor = (float) value;
        this.target.localScale = new Vector3(this.startScale.x * factor, this.startScale.y * factor, this.startScale.z);
      }
    }

    /// <summary>
    /// Scale snapshot for CreateEntityBumpTween; both handlers multiply it by the value.
    /// </summary>
    private sealed class EntityScalePulseState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;

      public EntityScalePulseState()
      {
      }

      internal void UpdateGrow(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }

      internal void UpdateShrink(object value)
      {
        float factor = (float) value;
        this.component.SetScaleX(this.scaleX * factor);
        this.component.SetScaleY(this.scaleY * factor);
      }
    }

    /// <summary>
    /// Scale snapshot for CreateEntitySquashTween. The three handlers share the same body, and the
    /// tween values alone make them squash, stretch or restore.
    /// </summary>
    private sealed class EntityScaleBlockState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;

      public EntityScaleBlockState()
      {
      }

      internal void UpdateSquash(object value)
      {
        float factor = (float) value;
        if (this.component != null)
        {
          this.component.SetScaleX(this.scaleX * factor);
          this.component.SetScaleY(this.scaleY * factor);
        }
        else
          this.component.Target().transform.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
      }

      internal void UpdateStretch(object value)
      {
        float factor = (float) value;
        if (this.component != null)
        {
          this.component.SetScaleX(this.scaleX * factor);
          this.component.SetScaleY(this.scaleY * factor);
        }
        else
          this.component.Target().transform.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
      }

      internal void UpdateRestore(object value)
      {
        float factor = (float) value;
        if (this.component != null)
        {
          this.component.SetScaleX(this.scaleX * factor);
          this.component.SetScaleY(this.scaleY * factor);
        }
        else
          this.component.Target().transform.localScale = new Vector3(this.scaleX * factor, this.scaleY * factor, 1f);
      }
    }

    private sealed class EffectHsbaBlinkState
    {
      public BaseObject target;

      public EffectHsbaBlinkState()
      {
      }

      /// <summary>
      /// Sets only the effect brightness, z, keeping the other effect components as read on this
      /// update; targets that are null, dead or without a renderer holder are skipped.
      /// </summary>
      internal void UpdateGlowIn(object value)
      {
        if ((Object) this.target == (Object) null || this.target.rendererHolder == null || !this.target.isAlive())
          return;
        float brightness = (float) value;
        Vector4 hsba = this.target.rendererHolder.getEffectHSBA();
        this.target.rendererHolder.setEffectHSBA(new Vector4(hsba.x, hsba.y, brightness, hsba.w));
        this.target.rendererHolder.updateShader();
      }

      /// <summary>
      /// Same write as UpdateGlowIn; here the tween feeds it values falling from 0.4 to 0.
      /// </summary>
      internal void UpdateGlowOut(object value)
      {
        if ((Object) this.target == (Object) null || this.target.rendererHolder == null || !this.target.isAlive())
          return;
        float brightness = (float) value;
        Vector4 hsba = this.target.rendererHolder.getEffectHSBA();
        this.target.rendererHolder.setEffectHSBA(new Vector4(hsba.x, hsba.y, brightness, hsba.w));
        this.target.rendererHolder.updateShader();
      }
    }

    /// <summary>
    /// Captured scale plus the precomputed ends of each wobble phase.
    /// </summary>
    private sealed class BlockerGlowState
    {
      public TransformComponent component;
      public float scaleX;
      public float scaleY;
      public float expandedScaleX;
      public float shrunkScaleY;
      public float shrunkScaleX;
      public float expandedScaleY;

      public BlockerGlowState()
      {
      }

      /// <summary>
      /// Phase one widens x and narrows y. Example: scale 1 with offset 0.1 goes x 1 to 1.1 and y 1
      /// to 0.9.
      /// </summary>
      internal void UpdateFirst(object value)
      {
        float progress = (float) value;
        if (this.component == null)
          return;
        this.component.SetScaleX(this.scaleX + WobbleOffset * progress);
        this.component.SetScaleY(this.scaleY - WobbleOffset * progress);
      }

      /// <summary>
      /// Phase two swings both axes past centre by twice the offset: x 1.1 to 0.9 and y 0.9 to 1.1
      /// for scale 1.
      /// </summary>
      internal void UpdateSecond(object value)
      {
        float progress = (float) value;
        if (this.component == null)
          return;
        this.component.SetScaleX(this.expandedScaleX - 2f * WobbleOffset * progress);
        this.component.SetScaleY(this.shrunkScaleY + 2f * WobbleOffset * progress);
      }

      /// <summary>
      /// Phase three returns to the captured scale: x 0.9 to 1 and y 1.1 to 1 for scale 1.
      /// </summary>
      internal void UpdateThird(object value)
      {
        float progress = (float) value;
        if (this.component == null)
          return;
        this.component.SetScaleX(this.shrunkScaleX + WobbleOffset * progress);
        this.component.SetScaleY(this.expandedScaleY - WobbleOffset * progress);
      }
    }
  }
}
