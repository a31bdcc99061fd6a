/*
 * Shows a radial menu of feature buttons above a game entity. A FeaturesMenuEvent with its show
 * flag set closes any open menu, frees the previous target and buttons, builds buttons for the
 * features that pass the level, switch and repeat checks, then attaches itself to the grid ground
 * layer above the target's mesh bounds and plays a Y-scale tween. A left click while the menu is
 * open schedules a delayed close that hides it, fires a hide event and releases the target and
 * buttons. Buttons come from the MenuButtonComponent pool and go back to it through free.
 */
namespace taltedex.ui
{
    using System.Collections.Generic;
    using App.Trees;
    using Application;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Gameplay;
    using ni.events;
    using ni.game.based;
    using ni.game.based.ui;
    using ni.game.logic.features;
    using ni.ui;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    public class LevelMenuPopup : UIWindowBase
    {
        /// <summary>
        /// Key under which the scale tween is cached in this window's TweenManager.
        /// </summary>
        static Str str_menuFeature = Str.create("menuFeature");

        GameEntity myTargetEntity;
        Bounds myTargetBounds;

        List<MenuButtonComponent> myMenuButtons;

        /// <summary>
        /// Pending delayed close; while it is non-null, further left clicks do not schedule another
        /// one.
        /// </summary>
        Job myCloseJob;

        protected override void onCreated()
        {
            base.onCreated();

            myMenuButtons = new List<MenuButtonComponent>();

            listenEvents((FeaturesMenuEvent evt) =>
            {
                // Any cached tween is started with false on every event, hide events included,
                // before the show flag is checked.
                Behaviours.TweenManager c = getEntity().get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                ITween jt = c.FindTween(str_menuFeature);
                if (jt != null)
                    jt.Start(false);

                // _hide fires a FeaturesMenuEvent with the flag false, which re-enters this
                // listener and stops here.
                if (evt.myIsShow == false)
                    return;

                // An already open menu is hidden first, which also fires its hide event for the
                // old target.
                if (isActiveDeeply())
                    _hide();

                freeTargetEntity();
                freeMenuButtons();

                // With no eligible buttons, the method returns before the target is stored and the
                // menu is never shown.
                if (loadButtons(evt) == false)
                    return;

                myTargetEntity = evt.myEntity;

                if (myTargetEntity != null)
                {
                    MeshAnimatorComponent renderer = myTargetEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

                    if ((renderer != null) && (renderer.MeshAnimator != null))
                    {
                        // Bounds are taken before the collider is removed; freeTargetEntity
                        // restores the collider with addCollider(null).
                        myTargetBounds = renderer.MeshAnimator.calculateFrameAABB();

                        renderer.MeshAnimator.removeCollider();

                        if (myTargetEntity != null)
                        {
                            Bounds targetBounds = myTargetBounds;

                            float maxY = targetBounds.max.y;

                            Vector3 worldPosition = myTargetEntity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.transform.localPosition;

                            // Placed at the target's local position raised by the top of its frame
                            // bounds, at z -200 on the grid ground layer.
                            LevelObject.getLevelObject().GridgroundLayer.addChild(this, new Vector3(worldPosition.x, worldPosition.y + maxY, -200f));
                        }
                    }
                }

                showNow();

                // The tween is created once and then reused from the TweenManager on later shows.
                if (jt == null)
                {
                    jt = Tweens.CreateScaleYTween(transform, false, 0.5f);
                    c.AddTween(str_menuFeature, jt);
                }

                jt.Restart();
                global::Application.TweenManager.add(jt);
            });

            listenEvents((MouseClickEvent evt) =>
            {
                if ((evt.isLeftButtonClick == true) && (myCloseJob == null) && (isActiveDeeply() == true))
                {
                    // The close runs after a delay of 400 in the update loop's units, so a button
                    // press in the same click can act first.
                    myCloseJob = Game2.UpdateLoop.add(400, () =>
                    {
                        _hide();

                        freeTargetEntity();
                        freeMenuButtons();

                    }, "HideMenuPopupJob", false);
                }

            });
        }

        void _hide()
        {
            // Cancelling first stops a scheduled close from running again after a direct hide.
            cancelHideMenuPopupJob();

            hideNow();

            // The event carries the current target, so callers must call freeTargetEntity only
            // after _hide.
            Game2.Events.fireEvent(new FeaturesMenuEvent(null, myTargetEntity, false));
        }

        public override void hideNow()
        {
            base.hideNow();

            // After hiding, the popup is parked rather than left on the grid layer.
            Game2.ParkObject(this);
        }

        void freeTargetEntity()
        {
            if (myTargetEntity != null)
            {
                MeshAnimatorComponent renderer = myTargetEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

                if (renderer != null && renderer.MeshAnimator != null)
                {
                    renderer.MeshAnimator.addCollider(null);
                }

                myTargetEntity = null;
            }
        }

        /// <summary>
        /// Each button returns to the shared holder and is deactivated; clearing the list lets the
        /// next loadButtons start empty.
        /// </summary>
        void freeMenuButtons()
        {
            for (int i = 0; i < myMenuButtons.Count; i++)
            {
                myMenuButtons[i].free();
            }

            myMenuButtons.Clear();
        }

        public void cancelHideMenuPopupJob()
        {
            if (myCloseJob != null)
            {
                Game2.UpdateLoop.remove(myCloseJob);
                myCloseJob = null;
            }
        }


        bool loadButtons(FeaturesMenuEvent showFeaturesMenuEvent)
        {
            IndexedList<FeatureBase> featuresInMenu = showFeaturesMenuEvent.myFeaturesMenuFeature.getFeaturesInMenu();

            // Features are scanned from last to first, so the last eligible feature gets index 0
            // in the layout.
            for (int i = featuresInMenu.getCount() - 1; i >= 0; i--)
            {
                FeatureBase feature = featuresInMenu.get(i);

                if (feature.getMinLevel() <= LevelObject.getLevelObject().getLevelNum() &&
                    feature.checkSwitchVar() && feature.checkRepeatsVar())
                {
                    MenuButtonComponent button = MenuButtonComponent.getOrCreate(feature);

                    // The listener detaches itself on the first press, so a button acts once per
                    // show. It updates the info popup's type and hides it, with the configured
                    // timeout when resources and workers are short and 0 otherwise, then runs the
                    // feature's actions on the target.
                    button.setListener((NIButtonBaseMesh btn) =>
                    {
                        button.removeAllListeners();

                        TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.setPopupType();
                        TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.requeueUpdate();


                        if (TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.myType == LevelInfoPopup.LevelInfoPopupType.NotEnoughResourcesAndWorkers)
                        {
                            TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.hidePopup(false, Configuration.GetMenuButtonInfoPopupHideTimeout());
                        }
                        else
                        {
                            TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.hidePopup(false, 0);
                        }

                        feature.doActions(showFeaturesMenuEvent.myEntity, null);
                    });

                    button.setActive(true);
                    button.initialize(feature, showFeaturesMenuEvent.myEntity);

                    myMenuButtons.Add(button);
                }
            }

            //расстановка 
            float radius = 1.2f;

            // Buttons fan out on a circle of radius 1.2 around the popup origin, 45 degrees apart
            // and centred on straight up: for 3 buttons the angles are -44, 1 and 46; for 1 button
            // the angle is 0, giving (0, 1.2).
            float angleDelta = -22 * (myMenuButtons.Count - 1);
            float perButtonDelta = 45.0f;

            {
                {
                    for (int i = 0; i < myMenuButtons.Count; i++)
                    {
                        MenuButtonComponent button = myMenuButtons[i];

                        Vector3 buttonPosition = Quaternion.AngleAxis(i * perButtonDelta + angleDelta, Vector3.forward) * Vector3.up * radius;

                        // Coordinates are rounded to two decimals before the button is attached as
                        // a child.
                        addChild(button, new Vector3(NIMathUtils.roundXdigits(buttonPosition.x, 2), NIMathUtils.roundXdigits(buttonPosition.y, 2), 0));
                    }

                    // True when at least one feature passed the checks.
                    return myMenuButtons.Count > 0;
                }
            }
        }

        /// <summary>
        /// Opening the menu closes any info popup still on screen.
        /// </summary>
        protected override void onShow()
        {
            TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.hidePopup(true, -1);
        }
    }
}
