/*
 * A pooled menu button for one feature in the level menu popup. getOrCreate keeps one instance per
 * feature icon name in a static dictionary, parented under a parked holder object, and free
 * returns it there. initialize binds the button's entity to the feature through a new
 * GameObjectDescriptor and, for most icons, starts a repeating late-update job that swaps the
 * background mesh according to canDoActions. The icon copies the button mesh's frame and brightens
 * on hover, and the pressed state shifts both down slightly. Hovering shows the shared level-info
 * popup for this entity and leaving schedules its hide.
 */
namespace taltedex.ui
{
    using System.Collections.Generic;
    using Application;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Game;
    using Gameplay;
    using ni.game.based;
    using ni.game.based.text;
    using ni.game.based.ui;
    using ni.game.logic;
    using ni.game.logic.features;
    using ni.ui;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    class MenuButtonComponent : UIWindowBase
    {
        static readonly Str str_MenuButtonComponentPath = Str.create("Data/Windows/LevelMenuPopupButton");

        /// <summary>
        /// Keyed by icon name, so features that share an icon also share one button instance.
        /// </summary>
        static Dictionary<Str, MenuButtonComponent> myMenuButtonComponentsDictionary = new Dictionary<Str, MenuButtonComponent>();
        /// <summary>
        /// Created on the first getOrCreate call and parked; free reparents buttons here.
        /// </summary>
        static BaseObject myMenuButtonComponentsHolder;

        static readonly Str str_gmbtn0 = Str.create("gmbtn0");
        static readonly Str str_gmbtn1 = Str.create("gmbtn1");
        static readonly Str str_gmbtn2 = Str.create("gmbtn2");
        static readonly Str str_gmbtn3 = Str.create("gmbtn3");

        static readonly Str str_gmico5 = Str.create("gmico5");
        static readonly Str str_gmico6 = Str.create("gmico6");

        NIButtonMesh myButtonMesh;
        Vector3 myButtonMeshOriginalPosition;
        Vector3 myButtonMeshPressedPosition;
        MeshAnimatorObject myButtonIcon;
        Vector3 myButtonIconOriginalPosition;
        Vector3 myButtonIconPressedPosition;
        FeatureBase myFeature;
        /// <summary>
        /// Six slots are filled in onCreated from children named ResIcon0 to ResIcon5, and likewise
        /// for the mult and count texts.
        /// </summary>
        readonly MeshAnimatorObject[] myResIcons = new MeshAnimatorObject[6];
        readonly TextObjectTMP[] myResMults = new TextObjectTMP[6];
        readonly TextObjectTMP[] myResCounts = new TextObjectTMP[6];
        Vector3 iconScale = new Vector3(0.9f, 0.9f, 1f);


        const int maxResourcesInLineCount = 6;
        /// <summary>
        /// Set to false for gmico5 and gmico6 buttons so their fixed background is never replaced
        /// by the counter job.
        /// </summary>
        bool myIsNeedButtonResUpdate = true;

        /// <summary>
        /// Handle of the repeating job started in initialize; free removes it.
        /// </summary>
        Job myButtonResUpdater;

        protected override void onCreated()
        {
            myButtonMesh = getChildByName<NIButtonMesh>("Button");
            myButtonMeshOriginalPosition = myButtonMesh.transform.localPosition;
            // The pressed pose sits 0.02 lower in local y than the layout pose, and the icon gets
            // the same offset.
            myButtonMeshPressedPosition = new Vector3(myButtonMeshOriginalPosition.x,
                myButtonMeshOriginalPosition.y - 0.02f,
                myButtonMeshOriginalPosition.z);

            myButtonIcon = getChildByName<MeshAnimatorObject>("ButtonIcon");
            myButtonIcon.transform.localScale = iconScale;
            myButtonIconOriginalPosition = myButtonIcon.transform.localPosition;
            myButtonIconPressedPosition = new Vector3(myButtonIconOriginalPosition.x,
                myButtonIconOriginalPosition.y - 0.02f,
                myButtonIconOriginalPosition.z);

            for (int i = 0; i < maxResourcesInLineCount; i++)
            {
                myResIcons[i] = getChildByName<MeshAnimatorObject>("ResIcon" + i);
                myResMults[i] = getChildByName<TextObjectTMP>("ResMultText" + i);
                myResCounts[i] = getChildByName<TextObjectTMP>("ResCount" + i);
            }

            {
                // Points the entity's mesh animator, color renderer and transform target at the
                // icon, and gives it a placeholder descriptor that initialize later replaces.
                MeshAnimatorComponent meshAnimatorComponent = getEntity().get<MeshAnimatorComponent>(Game2.Tweener.getKey<MeshAnimatorComponent>());
                meshAnimatorComponent.MeshAnimator = myButtonIcon.myMeshAnimator;
                getEntity().get<RendererColorSettings>(RendererColorSettings.TypeId).Renderer = meshAnimatorComponent.MeshAnimator.rendererHolder;
                getEntity().get<FeatureCallbackRegistry>(Game2.Tweener.getKey<FeatureCallbackRegistry>()).descriptor = new GameObjectDescriptor();
                getEntity().get<TransformComponent>(TransformComponent.TransformComponentTypeId).Target = myButtonIcon.myMeshAnimator;
            }


            if (myButtonMesh != null)
            {
                // Every state change re-syncs the icon, then uses the pressed pose only for the
                // down state.
                myButtonMesh.addOnSetStateDelegate((NIButtonStates previousState, NIButtonStates currentState) =>
                {
                    updateButtonIcon();

                    if (currentState == NIButtonStates.down)
                    {
                        myButtonMesh.transform.localPosition = myButtonMeshPressedPosition;
                        myButtonIcon.transform.localPosition = myButtonIconPressedPosition;
                    }
                    else
                    {
                        myButtonMesh.transform.localPosition = myButtonMeshOriginalPosition;
                        myButtonIcon.transform.localPosition = myButtonIconOriginalPosition;
                    }
                });

                myButtonMesh.addOnHoverEnterDelegate(() =>
                {
                    if ((TaltedexBootManager.myLevelMainUIWindow != null) &&
                        (TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup != null))
                    {
                        // Shows the info popup for this button's entity at the button's world
                        // position, after the configured show timeout.
                        TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.showPopup(getEntity(), myButtonMesh.transform.position, Configuration.GetMenuButtonInfoPopupShowTimeout());
                    }

                    // The tooltip is hidden on every hover enter, even when no info popup exists.
                    EntityContext.hideTooltip();
                });

                myButtonMesh.addOnHoverLeaveDelegate(() =>
                {
                    if ((TaltedexBootManager.myLevelMainUIWindow != null) &&
                        (TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup != null))
                    {
                        TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.hidePopup(false, Configuration.GetMenuButtonInfoPopupHideTimeout());
                    }
                });
            }
        }

        public static MenuButtonComponent getOrCreate(FeatureBase feature)
        {
            MenuButtonComponent btn;

            Str featureIconName = feature.getIconName();
            if (myMenuButtonComponentsDictionary.ContainsKey(featureIconName) == true)
            {
                btn = myMenuButtonComponentsDictionary[featureIconName];
            }
            else
            {
                btn = Game2.Windows.createAsControl<MenuButtonComponent>("MenuButtonComponent");
                btn.loadFromFile(str_MenuButtonComponentPath);

                // gmico5 gets the fixed gmbtn1 background and gmico6 the fixed gmbtn0; other icons
                // start on gmbtn0 until updateButtonResByCounters replaces it.
                if (featureIconName == str_gmico5)
                {
                    btn.setButtonResource(str_gmbtn1);
                    btn.myIsNeedButtonResUpdate = false;
                }
                else if (featureIconName == str_gmico6)
                {
                    btn.setButtonResource(str_gmbtn0);
                    btn.myIsNeedButtonResUpdate = false;
                }
                else
                {
                    btn.setButtonResource(str_gmbtn0);
                }

                btn.setButtonIcon(featureIconName);

                // Only newly created buttons reach this point, so a key is never added twice.
                myMenuButtonComponentsDictionary.Add(featureIconName, btn);

                if (myMenuButtonComponentsHolder == null)
                {
                    myMenuButtonComponentsHolder = BaseObject.createObject<BaseObject>(null, true);
                    myMenuButtonComponentsHolder.name = "MenuButtonComponentsHolder";

                    Game2.ParkObject(myMenuButtonComponentsHolder);
                }

                myMenuButtonComponentsHolder.addChild(btn);
            }

            return btn;
        }

        public void free()
        {
            Game2.LateUpdateLoop.remove(myButtonResUpdater);

            myMenuButtonComponentsHolder.addChild(this);
            // The button is reset to up before it is deactivated, so a reused button does not
            // start pressed.
            myButtonMesh.setState(NIButtonStates.up);
            setActive(false);
        }

        public void initialize(FeatureBase feature, GameEntity targetEntity)
        {
            myFeature = feature;
            GameEntity entity = getEntity();

            entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).SetPosition(this.transform.position);

            // A fresh descriptor per call holds only this feature, replacing the one from the
            // previous use of the pooled button.
            GameObjectDescriptor gameObjectDescriptor = new GameObjectDescriptor();
            entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor = gameObjectDescriptor;
            gameObjectDescriptor.addFeature(feature);

            entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).SetPosition(this.transform.position);
            // When the target has no mesh animator component, the descriptor's name is left unset.
            MeshAnimatorComponent renderer = targetEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (renderer != null)
            {
                gameObjectDescriptor.setName(renderer.MeshAnimator.getName());
            }
            gameObjectDescriptor.setLocalizedName(feature.getPresentationName());

            updateButtonIcon();

            if (myIsNeedButtonResUpdate == true)
            {
                // The background is set once now and then rechecked by a job added with an
                // interval of 1000 to the late-update loop.
                updateButtonResByCounters();
                myButtonResUpdater = Game2.LateUpdateLoop.add(1000, () =>
                {
                    updateButtonResByCounters();
                }, "ButtonResUpdaterJob", true);
            }
        }

        /// <summary>
        /// Selects gmbtn2 when the feature can run its actions and gmbtn3 otherwise; setMesh is
        /// called only when the resource actually changes, so most ticks do nothing.
        /// </summary>
        void updateButtonResByCounters()
        {
            if (myFeature.canDoActions(null) == true)
            {
                if (myButtonMesh.getResName() != str_gmbtn2)
                {
                    setButtonResource(str_gmbtn2);
                }
            }
            else
            {
                if (myButtonMesh.getResName() != str_gmbtn3)
                {
                    setButtonResource(str_gmbtn3);
                }
            }
        }

        void setButtonIcon(Str resName)
        {
            myButtonIcon.setMesh(resName);
            updateButtonIcon();
        }

        void setButtonResource(Str resName)
        {
            myButtonMesh.setMesh(resName);
            updateButtonIcon();
        }

        /// <summary>
        /// The icon copies the button mesh's current frame. Hover raises the third HSBA component
        /// to 0.3 while other states use 0, and the shader is refreshed after the change.
        /// </summary>
        public void updateButtonIcon()
        {
            if (myButtonIcon != null && myButtonMesh != null)
            {
                myButtonIcon.setFrame(myButtonMesh.getFrame());

                if (myButtonMesh.getCurrentState() == NIButtonStates.hover)
                {
                    myButtonIcon.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0.3f, 1));
                }
                else
                {
                    myButtonIcon.myMeshAnimator.rendererHolder.setHSBA(new Vector4(0, 0, 0, 1));
                }

                myButtonIcon.myMeshAnimator.rendererHolder.updateShader();
            }
        }

        /// <summary>
        /// Clearing first means a reused button runs only the listener of its current show.
        /// </summary>
        public void setListener(NIButtonBaseMesh.onButtonPressed listener)
        {
            myButtonMesh.removeAllListeners();
            myButtonMesh.addListener(listener);
        }

        public void removeAllListeners()
        {
            myButtonMesh.removeAllListeners();
        }
    }
}
