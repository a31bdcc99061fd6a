/*
 * Starts one of three tween effects on an entity, chosen by the "effect" string:
 * "pulseBrightness", "pulseScale" or "clearWater". Each tween is stored in the entity's tween
 * component under a matching Str key and registered with TweenManager. Both pulses are ended by a
 * late-update timer after myDuration. The brightness pulse is also ended if its render target is
 * destroyed first, which cancels that timer. Any other effect string does nothing, and completion
 * is reported on every path.
 */
using UnityEngine;
using ni.events;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using ni.game.logic.features;
using Application;
using Behaviours;
using TweenManager = Application.TweenManager;
using Callbacks;
using EditorEvents;

namespace ni.game.logic.actions
{
    public class AddTweenEffectAction : ActionBase
    {
        private int myDuration;
        private string myEffect;

        public AddTweenEffectAction() : base()
        {

        }

        public override ActionBase createInstance()
        {
            return new AddTweenEffectAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            // Passed unchanged as the delay to createPreciseTimer; the default is 1000.
            myDuration = actionJson.getInt("duration", 1000);
            // The empty default matches none of the effect names, so an action without "effect"
            // does nothing.
            myEffect = actionJson.getString("effect", string.Empty);
        }

        /// <summary>
        /// These keys label the tweens inside the entity's tween component, while process itself
        /// compares the plain string myEffect against the same texts.
        /// </summary>
        public static readonly Str str_pulseBrightness = Str.create("pulseBrightness");
        public static readonly Str str_pulseScale = Str.create("pulseScale");
        public static readonly Str str_clearWater = Str.create("clearWater");

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			if (!EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}
			if (checkAllConditions(entity))
			{
				string effect = myEffect;
				if (effect != null)
				{
					if (effect == "pulseBrightness")
					{
						TransformComponent bgColorComponent = entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
						if (bgColorComponent != null)
						{
							ITween pulseBrightnessTween = Tweens.pulseBrightness(bgColorComponent.Target, false);
							EntityUtils.addTweenToTweenComponent(entity, str_pulseBrightness, pulseBrightnessTween, false);

							TweenManager.addComponentTween(pulseBrightnessTween);

							// The job handle is kept so the destroy handler below can cancel this
							// timer.
							Job job = Game2.LateUpdateLoop.createPreciseTimer(myDuration, () =>
							{
								if (pulseBrightnessTween != null)
								{
									pulseBrightnessTween.Start(false);
									pulseBrightnessTween.destroy(false);
								}
							}, "stopPulseBrightnessJob");

							// If the render target is destroyed before the timer fires, this
							// cancels the timer and ends the tween here instead.
							bgColorComponent.Target.addDestroyHandler(new HookHandler(delegate
							{
								Game2.LateUpdateLoop.destroyTask(job);

								if (pulseBrightnessTween != null)
								{
									pulseBrightnessTween.Start(false);
									pulseBrightnessTween.destroy(false);
								}
							}), null);
						}
					}
					else if (effect == "pulseScale")
					{                        
						ITween pulseScaleTween = Tweens.pulseScale(entity, true, 1f, 0.8f, 1f);
						EntityUtils.addTweenToTweenComponent(entity, str_pulseScale, pulseScaleTween, false);

						TweenManager.addComponentTween(pulseScaleTween);

						// Unlike the brightness pulse, this one is also removed from TweenManager
						// when it ends, and it has no destroy handler.
						Game2.LateUpdateLoop.createPreciseTimer(myDuration, () =>
						{
							if (pulseScaleTween != null)
							{
								pulseScaleTween.Start(false);
								TweenManager.removeComponentTween(pulseScaleTween);
								pulseScaleTween.destroy(false);
							}
						}, "stopPulseScaleJob");
					}
					else if (effect == "clearWater")
					{
						// No timer is scheduled for this effect; the tween is only stored and
						// registered.
						ITween clearFieldTween = Tweens.clearField(
							entity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.rendererHolder, true, new Vector3(0, 0, 0), 0, 1, 3);
						EntityUtils.addTweenToTweenComponent(entity, str_clearWater, clearFieldTween, false);

						TweenManager.addComponentTween(clearFieldTween);
					}
				}
			}

			complete();
		}
	}
}
