/*
 * Holds the tutorial fog screen's static state: one top-layer window, the highlighted objects with
 * their entities, an arrow and a balloon. openFogScreen closes any earlier screen, blocks key
 * presses, adds a fresh window and fires TutorialOpenFogScreenEvent. addObject lifts an entity out
 * of the darkening: it adds the entity's target to the window's dispatcher pump, undarkens it and
 * can start a brightness tween. removeObject and removeAllObjects reverse this and darken again.
 * closeFogScreen clears everything without darkening and unblocks keys. addObject and removeObject
 * use the window, so the screen must be open.
 */
using ni.animation.mesh;
using ni.animation;
using ni.camera;
using ni.game.based;
using ni.utils.str;
using UnityEngine;
using System.Collections.Generic;
using ni.events;
using ni.game.gameresources;
using ni.utils.math;
using ni.game.logic;
using System.Runtime.CompilerServices;
using ni.manuscript.expressions;
using ni.manuscript.expressions.functions;
using ni.ui;
using ni.game.based.text;
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;

namespace ni.game.tutorial
{
    public class TutorialOpenFogScreenEvent: AbstractEvent
    {
    }

    public static class TutorialManager
    {
        private static UIWindowBaseObject myTutorialWindow = null;
        private static readonly List<BaseObject> myObjects = new List<BaseObject>();
        private static readonly List<GameEntity> myEntities = new List<GameEntity>();
        private static BaseObject myArrow = null;
        private static BaseObject myBalloon = null;
        private static readonly Str str_tutorial_brightness_effect = Str.create("tutorial_brightness_effect");

        public static bool isDarkenMode = false;

        public static void openFogScreen()
        {
            // Closing first leaves only one fog window. Keys are blocked again because
            // closeFogScreen unblocks them.
            closeFogScreen();
            Game2.Windows.blockKeyPressed(true);
            myTutorialWindow = BaseObject.createObject<UIWindowBaseObject>();
            myTutorialWindow.name = "TutorialFogScreen";
            Game2.Windows.addWindow(myTutorialWindow, WindowType.SystemTop);
            Game2.Events.fireEvent(new TutorialOpenFogScreenEvent());
        }

        public static BaseObject getArrow()
        {
            return myArrow;
        }

        public static bool isFogScreenOpened()
        {
            return myTutorialWindow != null;
        }

        public static void addArrow(BaseObject bo)
        {
            // Setting a new arrow destroys the previous one; addBalloon does the same for
            // balloons.
            removeArrow();
            myArrow = bo;
        }

        public static void removeArrow()
        {
            if (myArrow != null)
            {
                BaseObject.destroy(myArrow);
                myArrow = null;
            }
        }

        public static void addBalloon(BaseObject bo)
        {
            removeBalloon();
            myBalloon = bo;
        }

        public static void removeBalloon()
        {
            if (myBalloon != null)
            {
                myBalloon.destroy();
                myBalloon = null;
            }
        }

        /// <summary>
        /// Returns the live list, so callers see and affect later changes.
        /// </summary>
        public static List<BaseObject> getObjects()
        {
            return myObjects;
        }

        public static List<GameEntity> getEntities()
        {
            return myEntities;
        }

        public static void setDarkenHSBA(GameEntity entity)
        {
            // Entities without a renderer are left as they are. updateShader applies the darken
            // flag to the renderer.
            RendererHolder renderer = entity.get<RendererColorSettings>(RendererColorSettings.RendererColorSettingsTypeId).Renderer;
            if (renderer == null)
            {
                return;
            }
            renderer.setDarken(true, false);
            renderer.updateShader();
        }

        public static void addObject(GameEntity entity, bool allowTween = true)
        {
            TransformComponent transformDataComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            // Entities without a transform or target are ignored and nothing is recorded.
            if (transformDataComponent == null || transformDataComponent.Target() == null)
            {
                return;
            }
            myObjects.Add(transformDataComponent.Target());
            myEntities.Add(entity);
            myTutorialWindow.addToDispatcherPump(transformDataComponent.Target());
            TextObjectTMP textComp = transformDataComponent.Target() as TextObjectTMP;
            if (textComp != null)
            {
                // Text gets its own undarkening, and it still goes through the renderer path below
                // if it has a renderer.
                textComp.darkenText(false);
            }
            // Without a renderer there is nothing to brighten, so no tween is started.
            if (transformDataComponent.Target().rendererHolder == null)
            {
                return;
            }
            transformDataComponent.Target().rendererHolder.setDarken(false, false);
            transformDataComponent.Target().rendererHolder.updateShader();
            if (!allowTween)
            {
                return;
            }
            Behaviours.TweenManager tweenComponent = entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
            if (tweenComponent == null)
            {
                return;
            }
            // The tween is reused by name. An existing one is stopped and restarted so the effect
            // plays from the start, and a new one is registered under the name for later lookup
            // and removal.
            ITween tween = tweenComponent.FindTween(str_tutorial_brightness_effect);
            if (tween == null)
            {
                tween = Tweens.CreateBrightnessTween(transformDataComponent.Target(), false);
                tweenComponent.AddTween(str_tutorial_brightness_effect, tween);
            }
            else
            {
                Application.TweenManager.Stop(tween);
                tween.Restart();
            }
            Application.TweenManager.Play(tween);
        }

        public static void removeObject(GameEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            TransformComponent transformDataComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            if (transformDataComponent != null)
            {
                TextObjectTMP textComp = transformDataComponent.Target() as TextObjectTMP;
                if (textComp != null)
                {
                    // Text is darkened with darkenText(true); all other entities go through
                    // setDarkenHSBA.
                    textComp.darkenText(true);
                }
                else
                {
                    setDarkenHSBA(entity);
                }
                myObjects.Remove(transformDataComponent.Target());
                myTutorialWindow.removeFromDispatcherPump(transformDataComponent.Target());
                entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId)?.destroyTween(str_tutorial_brightness_effect);
            }
            // The entity is dropped from the list even when it has no transform.
            myEntities.Remove(entity);
        }
        /// <summary>
        /// With closing true, nothing is darkened again because the fog is being removed.
        /// </summary>
        public static void removeAllObjects(bool closing = false)
        {
            for (int i = 0; i < myObjects.Count; i++)
            {
                BaseObject o = myObjects[i];
                myTutorialWindow.removeFromDispatcherPump(o);
            }
            myObjects.Clear();
            for (int i = 0; i < myEntities.Count; i++)
            {
                GameEntity o = myEntities[i];
                TransformComponent transformDataComponent = o.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                if (transformDataComponent != null)
                {
                    if (!closing)
                    {
                        setDarkenHSBA(o);
                    }
                    myTutorialWindow.removeFromDispatcherPump(transformDataComponent.Target());
                    o.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId)?.destroyTween(str_tutorial_brightness_effect);
                }

            }
            myEntities.Clear();
            // The arrow and balloon are cleared together with the objects.
            removeArrow();
            removeBalloon();
        }

        public static void closeFogScreen()
        {
            Game2.Windows.blockKeyPressed(false);
            removeAllObjects(true);
            if (myTutorialWindow != null)
            {
                Game2.Windows.removeWindow(myTutorialWindow);
                myTutorialWindow.destroy();
                myTutorialWindow = null;
            }
        }

        public static bool isTutorialActive()
        {
            // The tutorial counts as active while the IsTutorialActive variable is above zero.
            return TypeConvert.asInt(Game2.MainLogic.getVariableValue(SystemStrings.str_IsTutorialActive)) > 0;
        }
    }
}
