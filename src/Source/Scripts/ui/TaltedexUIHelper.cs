/*
 * Lays out HUD pieces against the camera's left and right edges, runs a pooled, repeating ring
 * highlight under an entity, and keeps two side panels of stacked booster and special-resource
 * controls in step with game events. Rings go from addCirclesEffect through LateUpdateLoop jobs
 * into _runCircle. _runCircle takes a ring from a per-color Stack, tweens it, and hands it back
 * through freeCircle. The pool, the list of rings in use and the holder object are static, so
 * every entity shares them. Each panel reacts only after its initialize has run, and its destroy
 * handler unsubscribes again. Each panel shows at most five children, centered vertically on y 0,
 * and hides the rest.
 */
using System;
using System.Collections.Generic;
using Application;
using Callbacks;
using EditorWindows;
using Game;
using Gameplay;
using Resources;
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.ui;
using ni.ui.tooltip;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using App.Trees;
using UnityEngine;

namespace taltedex.ui
{
    /// <summary>
    /// Static helpers for placing HUD elements and for the ring highlight effect, whose pooled
    /// objects and level-unload listener live in the static fields below.
    /// </summary>
    public static class TaltedexUIHelper
    {
        /// <summary>
        /// Puts the logo's left edge on the camera's minimum x by moving its center half its bounds
        /// width inward, rounded to two digits. y and z stay as they were, and null is ignored.
        /// </summary>
        public static void setLogoPosition(MeshAnimatorObject logo)
        {
            if (logo != null) {
                Vector3 vector3 = logo.transform.localPosition;
                logo.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMinX() + logo.getBoundsSize().x / 2f,2), vector3.y, vector3.z);
            }
        }

        /// <summary>
        /// Uses a fixed 2.38 inset from the camera's minimum x instead of the measured bounds, so
        /// the result is the same for any logo size.
        /// </summary>
        public static void setSmallLogoPosition(MeshAnimatorObject logo)
        {
            if (logo != null) {
                Vector3 vector3 = logo.transform.localPosition;
                logo.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMinX() + 2.38f, 2), vector3.y, vector3.z);
            }
        }
   
        /// <summary>
        /// Widens part 2 of the background to fit the text, then moves the background left and the
        /// text right by half the new window width. Both moves are added to the current positions,
        /// so each call shifts them again. Example: if getMaxX16x9 returns 10, the default minimum
        /// is (10 - 8.32) * 2 = 3.36; a text width of 8 gives 2.4, so 3.36 is used.
        /// </summary>
        public static void setBottomPanelPositionAndSize(
            Multiline backgroundMultiline,
            TextObjectTMP infoText,
            float minPartWidth = -1f)
        {
            // If either object is missing, nothing is resized or moved.
            if (!(backgroundMultiline != null) || !(infoText != null))
                return;
            // A negative minPartWidth, the default, means the minimum is computed from the 16:9
            // camera extent.
            if ((double)minPartWidth < 0.0)
                minPartWidth = (CameraUtils.getMaxX16x9() - 8.32f) * 2f;
            float val1 = Math.Max(infoText.getTextWidth() - 5.6f, minPartWidth);
            backgroundMultiline.setPartWidth(2, val1);
            // The window width read below only reflects the new part width after
            // applyModifications.
            backgroundMultiline.applyModifications();
            // The background moves in world position and the text in local position, each by the
            // same half width.
            backgroundMultiline.transform.position += new Vector3(-backgroundMultiline.getWindowWidth() / 2f, 0.0f, 0.0f);
            infoText.transform.localPosition += new Vector3(backgroundMultiline.getWindowWidth() / 2f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Places the button center 1.6 units inside the camera's left edge, rounded to two digits.
        /// </summary>
        public static void setLeftBottomButtonPosition(NIButtonMesh button)
        {
            if (button != null) {
                Vector3 vector3 = button.transform.localPosition;
                button.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMinX() + 1.6f,2), vector3.y, vector3.z);
            }
        }

        /// <summary>
        /// Mirror of the left button: 1.6 units inside the camera's maximum x.
        /// </summary>
        public static void setRightBottomButtonPosition(NIButtonMesh button)
        {
            if (button != null) {
                Vector3 vector3 = button.transform.localPosition;
                button.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMaxX() - 1.6f,2), vector3.y, vector3.z);
            }
        }

        /// <summary>
        /// Blackboard key under which an entity stores its repeating ring job, so a later call can
        /// cancel it.
        /// </summary>
        private static readonly Str str_otherCirclesRunnerJob = Str.create("otherCirclesRunnerJob");
        
        /// <summary>
        /// Cancels only the repeating job found on the entity's blackboard. Rings already spawned
        /// finish their own tweens and go back to the pool by themselves. If no job is stored,
        /// nothing happens.
        /// </summary>
        public static void removeCirclesEffect(EntityHandle entity)
        {
            Job job = (Job)EntityUtils.getObjectFromBlackboard(entity, TaltedexUIHelper.str_otherCirclesRunnerJob);
            if (job == null)
                return;
            Game2.LateUpdateLoop.removeJob(job);
        }
        
        /// <summary>
        /// Local offset given to each ring when it is attached to the entity's animator.
        /// </summary>
        private static readonly Vector3 circlePosition = new Vector3(0.0f, 0.0f, 0.0003f);
        public const int maxCirclesCount = 100500;

        /// <summary>
        /// Spawns one ring at once and, when circlesCount &gt; 1, a repeating job every 800 for
        /// circlesCount - 1 more. For example, 3 gives one immediate ring plus two repeats. A null
        /// color means green. Any earlier effect on the entity is removed first, so each entity
        /// keeps at most one stored repeating job.
        /// </summary>
        public static void addCirclesEffect(EntityHandle entity, Str circlesColor = null, int circlesCount = 100500, bool stopOnClick = false) {
            if (circlesColor == null) {
                circlesColor = SystemStrings.str_green;
            }
            TaltedexUIHelper.removeCirclesEffect(entity);
            // Both jobs read MeshAnimator() from this component each time they run.
            MeshAnimatorComponent animatorComponent = entity.getObj<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            Game2.LateUpdateLoop.addJob(0, new VoidCallback(() => TaltedexUIHelper._runCircle(animatorComponent.MeshAnimator(), circlesColor)), "FirstCircleRunnerJob", false, 0);
            if (circlesCount > 1) {
                // Only this repeating job is stored on the blackboard; the immediate one runs once
                // and is not tracked.
                Job job = Game2.LateUpdateLoop.addJob(800, new VoidCallback(() => TaltedexUIHelper._runCircle(animatorComponent.MeshAnimator(), circlesColor)), "OtherCirclesRunnerJob", true, circlesCount - 1);
                EntityUtils.setBlackboardValue(entity, TaltedexUIHelper.str_otherCirclesRunnerJob, (object)job);
            }
            // With stopOnClick, the first mouse click of any kind ends the effect and drops its
            // own listener.
            if (stopOnClick)
            {
                // Set to null first so the lambda can refer to the holder that registerListener
                // returns.
                IListenerHolder mouseClickListener = null;
                mouseClickListener = Game2.Events.registerListener<MouseClickEvent>(
                    new EventCallback<MouseClickEvent>(evt => {
                        mouseClickListener.unlisten();
                        TaltedexUIHelper.removeCirclesEffect(entity);
                }));
            }
            // The level-unload listener is static and is registered only by the first call that
            // reaches here.
            if (myLevelUnloadedListener != null)
                return;
            myLevelUnloadedListener = Game2.Events.registerListener<LevelUnLoadedEvent>(new EventCallback<LevelUnLoadedEvent>(evt =>
            {
                // Passes false so the list is not changed during the loop; it is cleared in one
                // step afterwards.
                for (int i = 0; i < TaltedexUIHelper.myUsedCircles.Count; ++i)
                    TaltedexUIHelper.freeCircle(TaltedexUIHelper.myUsedCircles[i], false);
                TaltedexUIHelper.myUsedCircles.Clear();
            }));
        }

        /// <summary>
        /// Spawns one ring under parent. Scale and alpha are reset because a pooled ring keeps
        /// whatever state its last tweens left. The alpha tween is built now but added to
        /// TweenManager only by a job delayed by 2300. When that tween completes, the ring returns
        /// to the pool.
        /// </summary>
        private static void _runCircle(BaseObject parent, Str circlesColor) {
            MeshAnimator circle = TaltedexUIHelper.getCircleFromPool(circlesColor);
            parent.addChild(circle, TaltedexUIHelper.circlePosition, false);
            circle.transform.localScale = TaltedexUIHelper.defaultCircleScale;
            ((IAlphable) circle.rendererHolder).setAlpha(1f);
            circle.rendererHolder.updateShader();
            TweenManager.add(Tweens.to(circle.transform, 0.3f, 2.4f, true, 3f));
            ITween alphaTween = Tweens.to((IAlphable) circle.rendererHolder, true, 1f, 0.0f, 0.7f, (EasingFunction)null);
            // This completion callback is the only path in this method that returns the ring to
            // its stack.
            alphaTween.SetOnCompleted(new TweenCallback(() => TaltedexUIHelper.freeCircle(circle, true)));
            Game2.LateUpdateLoop.addJob(2300, new VoidCallback(() => TweenManager.add(alphaTween)), "AlphaTweenRunnerJob", false, 0);
        }

        /// <summary>
        /// Pops a ring of the requested color, or builds one from that color's resource with
        /// sequence idle0 when the stack is empty. Both paths record the ring in myUsedCircles.
        /// </summary>
        private static MeshAnimator getCircleFromPool(Str circlesColor) {
            Stack<MeshAnimator> circlesStack = TaltedexUIHelper.getCirclesStack(circlesColor);
            if (circlesStack.Count == 0) {
                MeshAnimator circle = (MeshAnimator) ni.animation.AnimatorRegistry.createFromResource(
                    getCirclesResourceName((Str) circlesColor), true, false, false);
                circle.setSequence((Str) SystemStrings.str_idle0, SequenceSwitchType.Normal);
                // freeCircle parses this name back into a color to pick the stack, so the name
                // format must match getColorByCircleName.
                circle.name = "circle_" + circlesColor;
                circle.transform.localScale = TaltedexUIHelper.defaultCircleScale;
                TaltedexUIHelper.myUsedCircles.Add(circle);
                return circle;
            }

            var circle1 = circlesStack.Pop();
            TaltedexUIHelper.myUsedCircles.Add(circle1);
            return circle1;
        }

        /// <summary>
        /// Parks the ring under a hidden holder and pushes it onto the stack for the color in its
        /// name. The holder is created on first use, parked through Game2 and set inactive, so its
        /// child rings are not shown.
        /// </summary>
        private static void freeCircle(MeshAnimator circle, bool removeFromUsedCirclesList = true) {
            if (TaltedexUIHelper.myCirclesHolder == null) {
                TaltedexUIHelper.myCirclesHolder = BaseObject.createObject<BaseObject>(null, true);
                TaltedexUIHelper.myCirclesHolder.name = "CirclesHolder";
                Game2.ParkObject(TaltedexUIHelper.myCirclesHolder);
                TaltedexUIHelper.myCirclesHolder.setActive(false);
            }
            TaltedexUIHelper.myCirclesHolder.addChild(circle, new Vector3(), false);
            TaltedexUIHelper.getCirclesStack(TaltedexUIHelper.getColorByCircleName(circle.name)).Push(circle);
            // The level-unload path passes false and clears myUsedCircles itself after its loop.
            if (!removeFromUsedCirclesList)
                return;
            TaltedexUIHelper.myUsedCircles.Remove(circle);
        }

        /// <summary>
        /// Returns the stack for a color, creating and storing an empty one the first time that
        /// color is asked for.
        /// </summary>
        private static Stack<MeshAnimator> getCirclesStack(Str color) {
            Stack<MeshAnimator> stack = TaltedexUIHelper.myCirclesPool.get(color);
            if (stack == null) {
                stack = new Stack<MeshAnimator>();
                TaltedexUIHelper.myCirclesPool.set(color, stack);
            }
            return stack;
        }

        /// <summary>
        /// Resource names used to build rings; getCirclesResourceName chooses among them.
        /// </summary>
        private static readonly Str str_resourceRed = Str.create("highlight2");
        private static readonly Str str_resourceGreen = Str.create("highlight1");
        private static readonly Str str_resourceBlue = Str.create("highlightblue");


        /// <summary>
        /// Red and blue get their own resources; any other color, including green, uses the green
        /// resource.
        /// </summary>
        private static Str getCirclesResourceName(Str color) {
            if (color == (Str) SystemStrings.str_red)
                return TaltedexUIHelper.str_resourceRed;
            return color == (Str) SystemStrings.str_blue ? TaltedexUIHelper.str_resourceBlue : TaltedexUIHelper.str_resourceGreen;
        }

        /// <summary>
        /// Reverse of the "circle_" + color naming in getCircleFromPool, used to choose a stack
        /// when a ring is freed.
        /// </summary>
        private static Str getColorByCircleName(string name) {
            switch (name) {
                case "circle_red":
                    return SystemStrings.str_red;
                case "circle_blue":
                    return SystemStrings.str_blue;
                case "circle_green":
                    return SystemStrings.str_green;
                default:
                    return Str.Empty;
            }
        }

        /// <summary>
        /// Free rings grouped by color, filled by freeCircle and drained by getCircleFromPool.
        /// </summary>
        private static readonly KeyValueMap<Str, Stack<MeshAnimator>> myCirclesPool =
            new KeyValueMap<Str, Stack<MeshAnimator>>();
        /// <summary>
        /// Rings currently taken from the pool. On level unload every one is pushed back and the
        /// list is emptied.
        /// </summary>
        private static readonly List<MeshAnimator> myUsedCircles = new List<MeshAnimator>();
        /// <summary>
        /// Scale each ring is reset to before its tween starts, with y half of x and z.
        /// </summary>
        private static readonly Vector3 defaultCircleScale = new Vector3(1f, 0.5f, 1f);
        /// <summary>
        /// Inactive parked parent for pooled rings, created by the first freeCircle.
        /// </summary>
        private static BaseObject myCirclesHolder = (BaseObject) null;
        /// <summary>
        /// Holder of the single static level-unload listener, used only as a flag that it is
        /// registered.
        /// </summary>
        private static IListenerHolder myLevelUnloadedListener = (IListenerHolder) null;

        
        /// <summary>
        /// Sets part 2 to (getMaxX16x9 - 6) * 2, for example 8 when that value is 10. It then moves
        /// the background left by half its window width and turns off its dynamic XY positioning.
        /// The same negative half width is stored as bottomOffset on both objects.
        /// </summary>
        public static void setMapBottomPanelPositionAndSize(Multiline background, TextObjectTMP infoText)
        {
            if (background != null)
            {
                float val1 = (CameraUtils.getMaxX16x9() - 1.5f - 3f - 1.5f) * 2f; 
                background.setPartWidth(2, val1); 
                background.applyModifications();
                background.transform.position += new Vector3((float) (-(double) background.getWindowWidth() / 2.0), 0.0f, 0.0f);
                background.TransformDataComponent.dynamicPositionXY = false;
                background.TransformDataComponent.bottomOffset = (float) (-(double) background.getWindowWidth() / 2.0);
            }
            // The text shift and offset below use background's window width.
            if (!(infoText != null))
                return;
            infoText.transform.localPosition += new Vector3(background.getWindowWidth() / 2f, 0.0f, 0.0f);
            infoText.TransformDataComponent.bottomOffset = (float) (-(double) background.getWindowWidth() / 2.0);
        }
    }

    /// <summary>
    /// Text tooltip whose window is built from the InfoTooltip layout and whose middle part grows
    /// to fit the text.
    /// </summary>
    public class InfoTooltip : TextTooltip
    {
        /// <summary>
        /// Creates a control named after the layout path, then fills it from that same path.
        /// </summary>
        protected override BaseObject getContent()
        {
            UIWindowBaseObject uw = Game2.Windows.createAsControl<UIWindowBaseObject>(strInfoTooltipPath.String);
            uw.loadFromFile(InfoTooltip.strInfoTooltipPath);
            return (BaseObject)uw;
        }

        
        private static readonly Str strInfoTooltipPath = Str.create("Data/Windows/InfoTooltip");

        /// <summary>
        /// Sizes part 2 to the text minus fixed margins, clamped at 0. For example, a text width of
        /// 0.5 gives max(0, 0.5 - 0.68) = 0. Nothing happens when there is no text or no text
        /// object.
        /// </summary>
        protected override void resizeTooltip()
        {
            if (string.IsNullOrEmpty(myText) || myTextObject == null)
                return;
            getTooltipMainWindow().setPartWidth(2, Mathf.Max(0.0f, myTextObject.getTextWidth() - 0.68f));
            getTooltipMainWindow().setPartHeight(2, Mathf.Max(0.0f, this.myTextObject.getTextHeight() - 0.2f));
            applyModifications();
        }

        /// <summary>
        /// Attaches the tooltip at the owner's local origin when an owner is given, stores the
        /// text, then runs onSetup, which sees the new text.
        /// </summary>
        public void initialize(string text, BaseObject owner) {
            if(owner != null)
                owner.addChild(this, new Vector3(), false);
            myText = text;
            this.onSetup(owner);
        }
    }

    public partial class LevelBoosterProgressPanel : UIWindowBase
    {
        /// <summary>
        /// Passed to the scale tween to choose whether it runs on gameplay time.
        /// </summary>
        public bool isUseGameplayTime = true;
        /// <summary>
        /// Number of components placed in visible slots, capped at maxDisplayed.
        /// </summary>
        private int currentlyDisplayed = 0;
        private const int maxDisplayed = 5;
        public const float topX = 0.8f;
        private const float centerY = 0f;
        private const float stepY = 0.9f;
        /// <summary>
        /// One live component per booster name; a name is present only between its start and stop
        /// events.
        /// </summary>
        private readonly KeyValueMap<Str, BoosterProgressComponent>
            myBoosterProgressComponentsMap = new KeyValueMap<Str, BoosterProgressComponent>();
        public static List<Str> myBoosterItemNames;
        /// <summary>
        /// Booster name to icon name. Boosters missing from this map are ignored by the event
        /// listener.
        /// </summary>
        public static KeyValueMap<Str, Str> myBoosterToItemNameMap;
        /// <summary>
        /// Starting time given to a booster's component when it is first created.
        /// </summary>
        public static KeyValueMap<Str, int> myBoosterToItemTimeMap;
        private static Str str_BoosterProgressComponentPath;
        /// <summary>
        /// Static counter that makes each created control name unique across all panels.
        /// </summary>
        private static int boosterProgressComponentID;

        /// <summary>
        /// Fills the static booster tables once per type, before any panel uses them.
        /// </summary>
        static LevelBoosterProgressPanel()
        {
            LevelBoosterProgressPanel.myBoosterItemNames = new List<Str>()
            {
                Str.create("bonusitm0"),
                Str.create("bonusitm1"), Str.create("bonusitm2"), Str.create("bonusitm3") };
            KeyValueMap<Str, Str> lightMap1 = new KeyValueMap<Str, Str>();
            lightMap1.set(Str.create("booster.worker.runspeed"), Str.create("bonusitm0$base"));
            lightMap1.set(Str.create("booster.productionspeed"), Str.create("bonusitm1$base"));
            lightMap1.set(Str.create("booster.worker.jobspeed"), Str.create("bonusitm2$base"));
            lightMap1.set(Str.create("booster.worker.add"), Str.create("bonusitm3$base"));
            LevelBoosterProgressPanel.myBoosterToItemNameMap = lightMap1;
            KeyValueMap<Str, int> lightMap2 = new KeyValueMap<Str, int>();
            lightMap2.set(Str.create("booster.worker.runspeed"), 15);
            lightMap2.set(Str.create("booster.productionspeed"), 7);
            lightMap2.set(Str.create("booster.worker.jobspeed"), 15);
            lightMap2.set(Str.create("booster.worker.add"), 15);
            LevelBoosterProgressPanel.myBoosterToItemTimeMap = lightMap2;
            LevelBoosterProgressPanel.str_BoosterProgressComponentPath =
                Str.create("Data/Windows/BoosterProgressComponent");
            LevelBoosterProgressPanel.boosterProgressComponentID = 0;
        }

        /// <summary>
        /// Subscribes to booster start and stop events and to level unload, which resets the panel.
        /// The destroy handler drops both subscriptions and resets, so initialize should be called
        /// once per panel.
        /// </summary>
        public void initialize(){
            IListenerHolder levelUnLoadedEventListenerHolder =
                Game2.Events.registerListener<LevelUnLoadedEvent>(
                    new EventCallback<LevelUnLoadedEvent>(evn => this.reset()));
            IListenerHolder boosterEventListenerHolder =
                Game2.Events.registerListener<BoosterEvent>(
                    new EventCallback<BoosterEvent>(boosterEvent =>
                    {
                        if (!myBoosterToItemNameMap.has(boosterEvent.boosterName))
                            return;
                        // A start adds a component or extends an existing one; any other event for
                        // a known booster removes it.
                        if(boosterEvent.isStarted)
                            this.addBoosterProgressComponent(boosterEvent.boosterName);
                        else
                            this.removeBoosterProgressComponent(boosterEvent.boosterName);
                    }));
            this.addDestroyHandler((HookHandler) (() =>
            {
                boosterEventListenerHolder.unlisten();
                levelUnLoadedEventListenerHolder.unlisten();
                this.reset();
            }), null);
        }

        /// <summary>
        /// Destroys the booster's component if present, then lays out the remaining ones again so
        /// the gap closes.
        /// </summary>
        private void removeBoosterProgressComponent(Str boosterName)
        {
            BoosterProgressComponent progressComponent = this.myBoosterProgressComponentsMap.get(boosterName);
            if (!(progressComponent != null))
                return;
            this.myBoosterProgressComponentsMap.remove(boosterName);
            progressComponent.destroy();
            this.updateSpecialResourceComponentsPosition();
        }

        /// <summary>
        /// On a first start, builds a component with the booster's icon and starting time. A
        /// repeated start while it is still shown only adds 15 to its time, whatever the time map
        /// says. Only the first five components are tweened in and active; later ones are created
        /// hidden until a slot frees.
        /// </summary>
        private void addBoosterProgressComponent(Str boosterName)
        {
            BoosterProgressComponent progressComponent = this.myBoosterProgressComponentsMap.get(boosterName);
            if (progressComponent == null)
            {
                progressComponent = Game2.Windows.createAsControl<BoosterProgressComponent>(
                    "BoosterProgressComponent_" + (object) LevelBoosterProgressPanel.boosterProgressComponentID);
                ++LevelBoosterProgressPanel.boosterProgressComponentID;
                progressComponent.loadFromFile(LevelBoosterProgressPanel.str_BoosterProgressComponentPath);
                progressComponent.setBoosterIcon(myBoosterToItemNameMap.get(boosterName));
                progressComponent.addCurrentTime(myBoosterToItemTimeMap.get(boosterName));
                this.myBoosterProgressComponentsMap.set(boosterName, progressComponent);
                // The position is computed from the count before the increment below and is then
                // corrected by updateSpecialResourceComponentsPosition.
                this.addChild(progressComponent,
                    new Vector3(0.8f, this.getY(this.currentlyDisplayed), 0.0f), false);
                if (this.currentlyDisplayed < 5)
                {
                    ++this.currentlyDisplayed;
                    ITween tweener = Tweens.CreateScaleYTween(progressComponent.transform,
                        this.isUseGameplayTime, 0.5f);
                    tweener.Restart();
                    TweenManager.add(tweener);
                    // When the component is destroyed, its tween is stopped, taken off
                    // TweenManager and destroyed along with it.
                    progressComponent.addDestroyHandler((HookHandler) (() =>
                    {
                        tweener.Start(false);
                        TweenManager.remove(tweener);
                        tweener.destroy(false);
                    }), null);
                    this.updateSpecialResourceComponentsPosition();
                }
                else
                    progressComponent.setActive(false);
            }
            else
                progressComponent.addCurrentTime(15);
        }

        /// <summary>
        /// Walks the map, reactivating and placing components until five slots are filled; any
        /// beyond that keep their current state.
        /// </summary>
        private void updateSpecialResourceComponentsPosition()
        {
            this.currentlyDisplayed = 0;
            foreach (KeyValuePair<Str, BoosterProgressComponent> pair in this.myBoosterProgressComponentsMap)
            {
                if (this.currentlyDisplayed >= maxDisplayed)
                    break;
                pair.Value.setActive(true);
                pair.Value.transform.localPosition = new Vector3(topX, this.getY(this.currentlyDisplayed), 0.0f);
                ++this.currentlyDisplayed;
            }
        }

        /// <summary>
        /// Centers the visible stack on y 0 with 0.9 between slots. For count 3, slot 0 is (2 *
        /// 0.9) / 2 = 0.9, slot 1 is 0 and slot 2 is -0.9. Counts above five are treated as five,
        /// and a count of 0 or 1 gives 0.
        /// </summary>
        private float getY(int componentIndex)
        {
            int count = this.myBoosterProgressComponentsMap.Count;
            return count > 1 ? NIMathUtils.roundXdigits((float)((Math.Min(count, 5) - 1) * stepY / 2.0 - stepY * (double)componentIndex), 2) : 0.0f;
        }
    }

    public partial class LevelCraftPanel : UIWindowBase
    {
        /// <summary>
        /// Passed to setIcon for every component created by this panel.
        /// </summary>
        public bool isHoverableIcons = false;
        public bool isUseGameplayTime;
        /// <summary>
        /// Variable names in the order their components were created; the layout uses this order,
        /// and the map is used for lookups.
        /// </summary>
        private readonly List<Str> mySpecialResourceList = new List<Str>();
        private readonly KeyValueMap<Str, SpecialResourceComponent> mySpecialResourceComponentsMap = new KeyValueMap<Str, SpecialResourceComponent>();
        private readonly List<LevelCraftPanel.SpecialResourceAmountUpdater> myUpdaters = new List<LevelCraftPanel.SpecialResourceAmountUpdater>();

        private static Str str_SpecialResourceComponentPath = Str.create("Data/Windows/SpecialResourceComponent");
        private static int specialResourceComponentID = 0;
        private static readonly Str strSpecialResources = Str.create("special.resource");
        private int currentlyDisplayed = 0;
        private const int maxDisplayed = 5;
        public const float topX = -0.56f;
        private const float centerY = 0f;
        private const float stepY = 0.9f;
        /// <summary>
        /// Variables of the special-resource group, fetched again on each level load.
        /// </summary>
        private List<CalcVarBase> myVariables;

        /// <summary>
        /// Builds amount updaters on each level load and resets on unload. The destroy handler
        /// drops both subscriptions and resets.
        /// </summary>
        public void initialize()
        {
            IListenerHolder levelLoadedEventListenerHolder = Game2.Events
                .registerListener<LevelLoadedEvent>(new EventCallback<LevelLoadedEvent>(evn => this.createResourcesAmountUpdaters()));
            IListenerHolder levelUnLoadedEventListenerHolder =
                Game2.Events.registerListener<LevelUnLoadedEvent>(
                    new EventCallback<LevelUnLoadedEvent>(evn => this.reset()));
            this.addDestroyHandler((HookHandler) (() =>
            {
                levelLoadedEventListenerHolder.unlisten();
                levelUnLoadedEventListenerHolder.unlisten();
                this.reset();
            }), null);
        }

        /// <summary>
        /// A value of 0 or less removes the resource's component. Otherwise the component is
        /// created if missing and given the value. A new component that gets a visible slot is
        /// tweened in, and when the tween completes an ActionEvent
        /// "shown_specialResourceComponent:" + name is fired.
        /// </summary>
        public void setSpecialResourceComponentValue(Str varName, int varValue)
        {
            if (varValue <= 0)
            {
                this.removeSpecialResourceComponent(varName);
            }
            else
            {
                SpecialResourceComponent resourceComponent = this.mySpecialResourceComponentsMap.get(varName);
                if (resourceComponent == null)
                {
                    resourceComponent = Game2.Windows.createAsControl<SpecialResourceComponent>(
                        "SpecialResourceComponent_" + (object) LevelCraftPanel.specialResourceComponentID);
                    ++LevelCraftPanel.specialResourceComponentID;
                    resourceComponent.loadFromFile(LevelCraftPanel.str_SpecialResourceComponentPath);
                    resourceComponent.setIcon(LogicHelper.getIcon2Name(varName), this.isHoverableIcons);
                    resourceComponent.setVarName(varName);
                    this.mySpecialResourceComponentsMap.set(varName, resourceComponent);
                    this.mySpecialResourceList.Add(varName);
                    this.addChild(resourceComponent,
                        new Vector3(-0.56f, this.getY(this.currentlyDisplayed), 0.0f), false);
                    // Components created beyond the fifth skip the tween, so no shown event fires
                    // for them.
                    if (this.currentlyDisplayed < 5)
                    {
                        ++this.currentlyDisplayed;
                        ITween tweener = Tweens.CreateScaleYTween(resourceComponent.transform,
                            this.isUseGameplayTime, 0.5f);
                        tweener.Restart();
                        tweener.SetOnCompleted(new TweenCallback(() =>
                                Game2.Events
                                    .fireEvent<ActionEvent>(new ActionEvent("shown_specialResourceComponent:" +
                                                                        (object) varName))));
                        TweenManager.add(tweener);
                        resourceComponent.addDestroyHandler((HookHandler) (() =>
                        {
                            tweener.Start(false);
                            TweenManager.remove(tweener);
                            tweener.destroy(false);
                        }), null);
                        this.updateSpecialResourceComponentsPosition();
                    }
                    else
                        resourceComponent.setActive(false);
                }

                // Reached both for new and for existing components, so every positive update
                // refreshes the displayed value.
                resourceComponent.setValue(varValue);
            }
        }

        /// <summary>
        /// Same centering as the booster panel but counts the list. The long literal is 0.9f
        /// widened to double, so slots are still 0.9 apart after rounding.
        /// </summary>
        private float getY(int componentIndex)
        {
            int count = this.mySpecialResourceList.Count;
            return count > 1 ? NIMathUtils.roundXdigits((float)((Math.Min(count, 5) - 1) * 0.899999976158142 / 2.0 - 0.899999976158142 * (double)componentIndex), 2) : 0.0f;
        }

        /// <summary>
        /// Removes the component from both the map and the ordered list, destroys it and closes the
        /// gap. Unknown names are ignored.
        /// </summary>
        public void removeSpecialResourceComponent(Str varName)
        {
            SpecialResourceComponent resourceComponent = this.mySpecialResourceComponentsMap.get(varName);
            if (!(resourceComponent != null))
                return;
            this.mySpecialResourceComponentsMap.remove(varName);
            this.mySpecialResourceList.Remove(varName);
            resourceComponent.destroy();
            this.updateSpecialResourceComponentsPosition();
        }

        private void updateSpecialResourceComponentsPosition()
        {
            // Walking the list in creation order keeps earlier resources in the top slots; when
            // one is removed, the first hidden resource moves into view.
            List<Str>.Enumerator enumerator = this.mySpecialResourceList.GetEnumerator();
            this.currentlyDisplayed = 0;
            while (enumerator.MoveNext())
            {
                if (this.currentlyDisplayed >= 5)
                    break;
                SpecialResourceComponent resourceComponent =
                    this.mySpecialResourceComponentsMap.get(enumerator.Current);
                resourceComponent.setActive(true);
                resourceComponent.transform.localPosition =
                    new Vector3(-0.56f, this.getY(this.currentlyDisplayed), 0.0f);
                ++this.currentlyDisplayed;
            }
        }

        /// <summary>
        /// Resets first so updaters from a previous level do not stay, then creates one updater per
        /// variable in the special-resource group.
        /// </summary>
        private void createResourcesAmountUpdaters()
        {
            this.reset();
            this.myVariables = Game2.MainLogic.getVariables(strSpecialResources);
            for (int index = 0; index < this.myVariables.Count; ++index)
                this.myUpdaters.Add(new LevelCraftPanel.SpecialResourceAmountUpdater(this, this.myVariables[index]));
        }

        /// <summary>
        /// Forwards one variable's value changes to the panel. Destroying it runs the handler that
        /// removes its value listener.
        /// </summary>
        private class SpecialResourceAmountUpdater : DestroyHook
        {
            private Str myVarName;
            private int myVarValue;
            private LevelCraftPanel myPanel;

            public SpecialResourceAmountUpdater(LevelCraftPanel panel, CalcVarBase calcVar)
                : base(null)
            {
                this.myPanel = panel;
                this.myVarName = calcVar.getName();
                // The listener id is kept so the destroy handler can remove exactly this listener.
                ulong listenerId = calcVar.addValueListener(new CalcVarBase.SetValueListener(this.varListenerHolder));
                this.addHandler((HookHandler) (() => calcVar.removeValueListener(listenerId)), null);
                // A variable that is already non-zero is pushed to the panel at once, so its
                // component appears without waiting for a change.
                if (!NIMathUtils.zero(calcVar.getValue()))
                    this.varListenerHolder(calcVar, 0.0f, calcVar.getValue());
            }

            /// <summary>
            /// Converts the new value to int and passes it on; the panel removes the component when
            /// the result is 0 or less.
            /// </summary>
            public void varListenerHolder(CalcVarBase calcVar, float oldValue, float newValue)
            {
                this.myVarValue = TypeConvert.asInt((object)newValue);
                this.myPanel.setSpecialResourceComponentValue(this.myVarName, this.myVarValue);
            }
        }
    }


    /// <summary>
    /// Event carrying the clicked special-resource icon and the variable name it stands for.
    /// </summary>
    public class SpecialResourceIconClickEvent : AbstractEvent
    {
        public ni.game.based.MeshAnimatorObject icon;
        public ni.utils.str.Str varName;

        public SpecialResourceIconClickEvent(ni.game.based.MeshAnimatorObject icon, ni.utils.str.Str varName)
        {
            this.icon = icon;
            this.varName = varName;
        }
    }
}
