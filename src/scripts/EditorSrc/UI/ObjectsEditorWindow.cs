/*
 * Serves as the level editor's toolbar window. onCreated looks up named child controls and wires
 * each one: most checkboxes restore their state from LevelEditorConfig and write it back on every
 * click, the category drop-down and search field rebuild the object list through
 * RefreshObjectsList, and the level buttons and number field switch levels, offering to save
 * unsaved changes first. The window also drives an optional properties panel, an AdditionalWindow
 * assigned later through PositionAdditionalWindow, whose wanted visibility is kept in
 * AdditionalWindowOpen and mirrored by the properties checkbox. SetObjectEditor must be called
 * before the rendering, fog-of-war and default-position controls are used, because their listeners
 * reach the main window through the field it sets.
 */
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Callbacks;
using Editor.Panels;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.game.gameresources.events;
using ni.ui;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace EditorWindows
{
    public class ObjectsEditorWindow : UIWindowBase
    {
        public NIButton ExitButton;
        public NIButton SaveButton;
        public NIButton ReloadButton;
        NIButton moveToolbarButton;
        NIButton defaultPositionButton;
        NICheckbox showPropertiesCheckbox;
        NICheckbox renderingWindowCheckbox;
        NICheckbox fowWindowCheckbox;
        NICheckbox showTechnicalUiCheckbox;
        NICheckbox showBorderCheckbox;
        public NICheckbox GlobalShowSpotsCheckbox;
        public NICheckbox ShowHotzoneCheckbox;
        NIButton hideButton;
        public NICheckbox ShowObjectsInfoCheckbox;
        NICheckbox defaultDecorCheckbox;
        NIDropDownList categoriesDropDownList;
        PreviewDropDownList objectsDropDownList;
        NIButton showEditorButton;
        NIButton previousLevelButton;
        NIButton nextLevelButton;
        InputFieldObject levelNumberInputField;
        public NIEditBox SearchField;
        NIButton clearSearchButton;
        /// <summary>
        /// Set only by SetObjectEditor; listeners that call into it assume that call has already
        /// happened.
        /// </summary>
        EditorMainWindow mainWindow;
        /// <summary>
        /// The properties panel currently attached; null until PositionAdditionalWindow supplies
        /// one.
        /// </summary>
        AdditionalWindow additionalWindow;

        /// <summary>
        /// Wanted visibility of the properties panel, kept apart from whether a panel exists yet,
        /// so a panel attached later is shown or hidden to match.
        /// </summary>
        public bool AdditionalWindowOpen = false;


        protected override void onCreated()
        {
            base.onCreated();

            objectsDropDownList = getChildByName<PreviewDropDownList>("ObjectsDropDownList");

            categoriesDropDownList = getChildByName<NIDropDownList>("CategoriesDropDownList");
            if (categoriesDropDownList != null)
            {
                // "Spots" is inserted first so that index 0 means spots in RefreshObjectsList;
                // animator categories follow from index 1.
                List<string> list = new List<string> { "Spots" };
                list.AddRange(AnimatorRegistry.getNotEmptyCategories());
                categoriesDropDownList.initialize(list);

                // Restores the last chosen category, falling back to "Spots" when nothing has been
                // stored yet.
                categoriesDropDownList.setSelectedItem(Str.create(LevelEditorConfig.GetString("LastSelectedObjectCategory", "Spots")));
                categoriesDropDownList.setOnSelectItemDelegate(() =>
                {
                    RefreshObjectsList();

                    LevelEditorConfig.SetString("LastSelectedObjectCategory", categoriesDropDownList.getSelectedItem().String, true);
                });
            }

            clearSearchButton = getChildByName<NIButton>("ClearSearch");
            // The lambda reads SearchField only when clicked, by which time the assignment below
            // has run.
            clearSearchButton.addListener((ni.game.based.ui.NIButtonBase obj) =>
            {
                SearchField.setValue("", true);
                RefreshObjectsList();
            });

            SearchField = getChildByName<NIEditBox>("SearchField");
            if (SearchField != null)
            {
                SearchField.setValue("", true);
                SearchField.setOnValueChangedDelegate(delegate
                {
                    // Copies the text from the native field into the edit box's value before
                    // rebuilding, so RefreshObjectsList reads the text just typed.
                    SearchField.setValue(SearchField.getValueFromNativeField(), true);

                    RefreshObjectsList();
                });
            }

            // Builds the object list once for the restored category before any user input.
            RefreshObjectsList();

            SaveButton = getChildByName<NIButton>("SaveButton");

            ReloadButton = getChildByName<NIButton>("ReloadButton");

            showBorderCheckbox = getChildByName<NICheckbox>("ShowBorderCheckbox");
            if (showBorderCheckbox != null)
            {
                // The saved border setting is applied to the level editor right away, not only on
                // the first click, and each click both applies and persists it.
                showBorderCheckbox.setChecked(LevelEditorConfig.GetBool("ShowBorderInEditor", false));
                DebugTools.GetLevelEditor().SetBorderVisible(showBorderCheckbox.isChecked());
                showBorderCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    DebugTools.GetLevelEditor().SetBorderVisible(showBorderCheckbox.isChecked());
                    LevelEditorConfig.SetBool("ShowBorderInEditor", showBorderCheckbox.isChecked(), true);
                });
            }

            showTechnicalUiCheckbox = getChildByName<NICheckbox>("ShowTechnicalUICheckbox");
            if (showTechnicalUiCheckbox != null)
            {
                // Technical UI defaults to on; its checkbox drives the level editor's animation
                // preview.
                showTechnicalUiCheckbox.setChecked(LevelEditorConfig.GetBool("ShowTechnicalUI", true));
                DebugTools.GetLevelEditor().SetAnimationPreviewActive(showTechnicalUiCheckbox.isChecked());
                showTechnicalUiCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    DebugTools.GetLevelEditor().SetAnimationPreviewActive(showTechnicalUiCheckbox.isChecked());
                    LevelEditorConfig.SetBool("ShowTechnicalUI", showTechnicalUiCheckbox.isChecked(), true);
                });
            }

            // The spot filter is queried once, when the window is created, and the listener below
            // reuses these handles instead of querying again.
            ReadOnlyList<EntityHandle> spotHandles = Game2.Tweener.ToHandles(Game2.Tweener.CreateFilter(new System.Type[] { typeof(SpotComponent) }).GetEntities());

            GlobalShowSpotsCheckbox = getChildByName<NICheckbox>("GlobalShowSpotsCheckbox");
            if (GlobalShowSpotsCheckbox != null)
            {
                GlobalShowSpotsCheckbox.setChecked(LevelEditorConfig.GetBool("GlobalShowSpotsCheckbox", true));
                GlobalShowSpotsCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    bool flag = GlobalShowSpotsCheckbox.isChecked();
                    LevelEditorConfig.SetBool("GlobalShowSpotsCheckbox", flag, true);
                    for (int j = 0; j < spotHandles.GetCount(); j++)
                    {
                        GameEntity entity = (GameEntity)spotHandles.Get(j).GetEntity();
                        LayerComponent layer = entity.GetComponentById<LayerComponent>(LayerComponent.LayerTypeId);
                        // A spot is shown only if the global box is checked and its own layer is
                        // visible; for example, checked with the spot's layer hidden still gives
                        // false, so layer visibility is not overridden.
                        LayerManager.SetEntityVisible(entity, flag && LayerManager.IsLayerVisible(layer.GetLayerNumber()));
                    }
                });
            }

            ShowHotzoneCheckbox = getChildByName<NICheckbox>("ShowHotzoneCheckbox");
            if (ShowHotzoneCheckbox != null)
            {
                // The listener only writes the setting to config; nothing in this class reads it
                // back after start-up.
                ShowHotzoneCheckbox.setChecked(LevelEditorConfig.GetBool("ShowHotzoneCheckbox", false));
                ShowHotzoneCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    LevelEditorConfig.SetBool("ShowHotzoneCheckbox", ShowHotzoneCheckbox.isChecked(), true);
                });
            }

            showPropertiesCheckbox = getChildByName<NICheckbox>("ShowPropertiesCheckbox");
            // The saved properties state (default on) is applied from an update-loop job, not
            // inline. Open and close are called with notify false because the checkbox is set
            // explicitly just before each.
            Game2.UpdateLoop.AddJob(0, delegate { if (LevelEditorConfig.GetBool("ShowAdditionalWindow", true)) { showPropertiesCheckbox.setChecked(true); OpenAdditionalWindow(false); ShowAdditionalWindowIfOpen(); } else { showPropertiesCheckbox.setChecked(false); CloseAdditionalWindow(false); } }, "InitShowPropertiesCheckboxJob", false, 0);
            // Clicking opens or closes the panel with notify false, since the checkbox already
            // shows the new state, then stores that state under "ShowAdditionalWindow".
            showPropertiesCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
            {
                if (showPropertiesCheckbox.isChecked())
                {
                    OpenAdditionalWindow(false);
                    ShowAdditionalWindowIfOpen();
                }
                else
                {
                    CloseAdditionalWindow(false);
                }
                LevelEditorConfig.SetBool("ShowAdditionalWindow", showPropertiesCheckbox.isChecked(), true);
            });

            renderingWindowCheckbox = getChildByName<NICheckbox>("RenderingWindowCheckbox");
            // Only the checkbox's initial state comes from config; the listener forwards changes
            // to the main window and does not write config back.
            renderingWindowCheckbox.setChecked(LevelEditorConfig.GetBool("ShowRenderingWindow", false));
            renderingWindowCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
            {
                mainWindow.SetRenderingVisible(renderingWindowCheckbox.isChecked());
            });

            fowWindowCheckbox = getChildByName<NICheckbox>("FOWWindowCheckbox");
            fowWindowCheckbox.setChecked(LevelEditorConfig.GetBool("ShowFOWWindow", false));
            fowWindowCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
            {
                mainWindow.SetFowVisible(fowWindowCheckbox.isChecked());
            });

            ExitButton = getChildByName<NIButton>("ExitButton");

            ShowObjectsInfoCheckbox = getChildByName<NICheckbox>("ShowObjectsInfoCheckbox");
            if (ShowObjectsInfoCheckbox != null)
            {
                ShowObjectsInfoCheckbox.setChecked(LevelEditorConfig.GetBool("ShowObjectsInfo", false));
                ShowObjectsInfoCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    LevelEditorConfig.SetBool("ShowObjectsInfo", ShowObjectsInfoCheckbox.isChecked(), true);
                });
            }

            hideButton = getChildByName<NIButton>("HideButton");

            defaultDecorCheckbox = getChildByName<NICheckbox>("DefaultDecorCheckbox");
            if (defaultDecorCheckbox != null)
            {
                // The saved default-decor value (default true) is applied through an update-loop
                // job, like the properties checkbox.
                Game2.UpdateLoop.AddJob(0, () => defaultDecorCheckbox.setChecked(LevelEditorConfig.GetBool("DefaultDecor", true)), "InitDefaultDecorCheckboxJob", false, 0);
                defaultDecorCheckbox.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    LevelEditorConfig.SetBool("DefaultDecor", defaultDecorCheckbox.isChecked(), true);
                });
            }

            moveToolbarButton = getChildByName<NIButton>("MoveToolbarButton");
            if (moveToolbarButton != null)
            {
                moveToolbarButton.addListener(delegate
                {
                    // Mirrors the toolbar across x = 0, e.g. x = 5 becomes -5, which moves it
                    // between the sides KeepWindowOnScreen distinguishes by sign.
                    Vector3 vector = transform.position;
                    transform.position = TransformUtils.WithX(vector, -vector.x);
                });
            }

            defaultPositionButton = getChildByName<NIButton>("DefaultPositionToolbarButton");
            if (defaultPositionButton != null)
            {
                defaultPositionButton.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    mainWindow.RepositionWindows();
                });
            }

            previousLevelButton = getChildByName<NIButton>("PreviousLevelButton");
            if (previousLevelButton != null)
            {
                previousLevelButton.addListener((ni.game.based.ui.NIButtonBase obj) =>
                {
                    // The prompt appears only when the level is modified and the editor allows
                    // saving; otherwise the previous level loads at once.
                    if (DebugTools.GetLevelEditor().GetIsLevelModified() && DebugTools.GetLevelEditor().canSave)
                    {
                        ConfirmationWindowMesh confirmationWindowMesh = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System, null);
                        confirmationWindowMesh.setFirstText("%SAVE_LEVEL_CHANGES?%");
                        confirmationWindowMesh.setActionButtonText("%YES_BTN%");
                        confirmationWindowMesh.setCancelButtonText("%NO_BTN%");
                        // "Yes" saves with no callback, then loads; the closed delegate loads
                        // without saving.
                        confirmationWindowMesh.setActionDelegate(delegate
                        {
                            DebugTools.GetLevelEditor().SaveLevel((Callback)null);
                            LevelEditor.LoadPreviousLevel();
                        });
                        confirmationWindowMesh.setClosedDelegate(delegate
                        {
                            LevelEditor.LoadPreviousLevel();
                        });
                    }
                    else
                    {
                        LevelEditor.LoadPreviousLevel();
                    }
                });
            }

            nextLevelButton = getChildByName<NIButton>("NextLevelButton");
            if (nextLevelButton != null)
            {
                nextLevelButton.addListener(delegate
                {
                    // Same flow as the previous-level button, but moving to the next level.
                    if (DebugTools.GetLevelEditor().GetIsLevelModified() && DebugTools.GetLevelEditor().canSave)
                    {
                        ConfirmationWindowMesh confirmationWindowMesh2 = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System, null);
                        confirmationWindowMesh2.setFirstText("%SAVE_LEVEL_CHANGES?%");
                        confirmationWindowMesh2.setActionButtonText("%YES_BTN%");
                        confirmationWindowMesh2.setCancelButtonText("%NO_BTN%");
                        confirmationWindowMesh2.setActionDelegate(delegate
                        {
                            DebugTools.GetLevelEditor().SaveLevel((Callback)null);
                            LevelEditor.LoadNextLevel();
                        });
                        confirmationWindowMesh2.setClosedDelegate(delegate
                        {
                            LevelEditor.LoadNextLevel();
                        });
                    }
                    else
                    {
                        LevelEditor.LoadNextLevel();
                    }
                });
            }

            levelNumberInputField = getChildByName<InputFieldObject>("LevelNumberInputField");
            // Shows the current level number at creation; the SceneLoadedEvent listener keeps it
            // up to date after each load.
            levelNumberInputField.setText(LevelObject.getLevelObject().getLevelNum().ToString());
            Game2.Events.registerListener<SceneLoadedEvent>(delegate (SceneLoadedEvent z)
            {
                // Falls back to an empty field when no level object exists after the scene loads.
                string value = string.Empty;
                global::ni.game.based.LevelObject levelObject = LevelObject.getLevelObject();
                if (levelObject != null)
                {
                    value = levelObject.getLevelNum().ToString();
                }
                levelNumberInputField.setText(value);
            });

            levelNumberInputField.setOnEndEditDelegate(delegate
            {
                int num;
                // Loads only a parsed number that differs from the current level and lies in
                // 1..(levels + test levels); with 100 levels and 20 test levels, 120 is accepted
                // and 121 is not. Any rejected entry, including the current number, puts the
                // current number back.
                if (NIMathUtils.TryParse(levelNumberInputField.getText(), out num) && num != LevelObject.getLevelObject().getLevelNum() && num > 0 && num <= Configuration.GetLevelsNumber() + Configuration.GetTestLevelsNumber())
                {
                    // "D3" pads to three digits, so 7 becomes "level007" and 1234 stays
                    // "level1234".
                    DebugTools.LoadLevel(Str.create("Data/Levels/level" + num.ToString("D3")));
                }
                else
                {
                    levelNumberInputField.setText(string.Concat(LevelObject.getLevelObject().getLevelNum()));
                }
            });

            levelNumberInputField.setActive(false);
            levelNumberInputField.setActive(true);

            // Re-clamps the window to a screen edge whenever the resolution changes, and once now
            // for the starting position.
            listenEvents<ScreenResolutionAppliedEvent>(delegate (ScreenResolutionAppliedEvent z)
            {
                KeepWindowOnScreen();
            });

            KeepWindowOnScreen();
        }

        /// <summary>
        /// Returns whatever item the object drop-down currently has selected.
        /// </summary>
        public Str GetSelectedObject()
        {
            return objectsDropDownList.getSelectedItem();
        }

        /// <summary>
        /// Rebuilds the object drop-down for the current category and search text; does nothing
        /// until both drop-downs have been found.
        /// </summary>
        public void RefreshObjectsList()
        {
            if (objectsDropDownList != null && categoriesDropDownList != null)
            {
                List<Str> list;
                // Index 0 is the "Spots" entry added at creation; any index at or below 0 falls
                // back to spot types, and the search text is ignored in this branch.
                if (categoriesDropDownList.getSelectedItemIndex() <= 0)
                {
                    list = EELevelObject.getSpotTypeNames();
                    // Each item button is set up with a spot preview, with the item index passed
                    // as both arguments.
                    objectsDropDownList.setOnSetupItemButtonDelegate(delegate (int num, NIButton nibutton)
                        {
                            objectsDropDownList.ShowSpotPreview(num, num);
                        });
                }
                else
                {
                    // A non-empty search takes precedence over the category and matches names
                    // across the registry rather than within the selected category.
                    string value = SearchField.getValue();
                    if (string.IsNullOrEmpty(value))
                    {
                        list = AnimatorRegistry.getTypesForCategory(categoriesDropDownList.getSelectedItem().String);
                    }
                    else
                    {
                        list = AnimatorRegistry.getObjectsWithNameContains(value);
                    }
                    // Only animator results are sorted; spot names keep their order.
                    list.Sort();
                    objectsDropDownList.setOnSetupItemButtonDelegate(delegate (int num, NIButton ui)
                    {
                        Str item = objectsDropDownList.getItem(num);
                        // Animator items get a preview scaled to 0.24 on both axes.
                        objectsDropDownList.ShowPreview(num, item, new Vector2(0.24f, 0.24f));
                    });
                }
                // The item-setup delegate is assigned before initialize so the new list uses the
                // preview style for its kind.
                objectsDropDownList.initialize(list);
            }
        }

        /// <summary>
        /// Replaces the attached properties panel, hiding the previous one only if it is a
        /// different object. The new panel is shown if the panel is meant to be open, then placed
        /// at the saved X.
        /// </summary>
        public void PositionAdditionalWindow(AdditionalWindow window)
        {
            if (additionalWindow != null && additionalWindow != window)
            {
                additionalWindow.hideNow();
            }
            additionalWindow = window;

            if (additionalWindow != null)
            {
                if (AdditionalWindowOpen && additionalWindow != null)
                {
                    additionalWindow.show();
                }
                // By default the panel's centre sits half its width left of the camera's right
                // edge, so its right side lines up with the screen edge. The value is written
                // back, which makes that default the stored position from then on.
                float num = LevelEditorConfig.GetFloat("AdditionalWindowPositionX", CameraUtils.getRightTopPoint().x - additionalWindow.getWindowSize().x / 2f);
                additionalWindow.transform.position = TransformUtils.WithX(additionalWindow.transform.position, num);
                LevelEditorConfig.SetFloat("AdditionalWindowPositionX", num, true);
            }
        }

        /// <summary>
        /// Keeps the main window and builds a hidden "show editor" button under it. When the
        /// HIDE_EDITOR_UI action arrives, the toolbar closes and the button appears where the hide
        /// button was; clicking it reopens the toolbar and hides the button again.
        /// </summary>
        public void SetObjectEditor(EditorMainWindow window)
        {
            mainWindow = window;

            showEditorButton = ni.game.based.BaseObject.createObject<NIButton>(null, true);
            showEditorButton.setSprites("Textures/editor/editor_button0");
            showEditorButton.applyModifications();
            showEditorButton.setEnabled(true);
            showEditorButton.setHoverable(true);
            SpriteObject spriteObject = ni.game.based.BaseObject.createObject<SpriteObject>(null, true);
            spriteObject.setSprite(Str.create("Textures/editor/plus_icon"), false);
            showEditorButton.addChild(spriteObject, default(Vector3), false);
            // Moves the plus icon slightly along Z from the button so the two do not share a
            // depth.
            TransformUtils.SetZ(spriteObject.transform, -0.001f);
            mainWindow.addChild(showEditorButton, default(Vector3), false);
            showEditorButton.setActive(false);
            if (showEditorButton != null)
            {
                showEditorButton.addListener(delegate
                {
                    OpenWindow();
                    if (showEditorButton != null)
                    {
                        showEditorButton.setActive(false);
                    }
                });
            }

            listenEvents<ActionEvent>(delegate (ActionEvent ACTIONEVENT)
            {
                if (ACTIONEVENT.ACTION == "HIDE_EDITOR_UI")
                {
                    if (showEditorButton != null)
                    {
                        showEditorButton.transform.position = hideButton.transform.position;
                        showEditorButton.setActive(true);
                    }
                    CloseWindow();
                }
            });
        }

        /// <summary>
        /// Snaps the window flush with the left or right screen edge based on the sign of its X.
        /// With a camera spanning -10..10 and a width of 4, x = -3 moves to -8 and x = 2 to 8; x =
        /// 0 counts as the left side.
        /// </summary>
        public void KeepWindowOnScreen()
        {
            Vector3 position = transform.position;
            if (position.x <= 0f)
            {
                transform.position = TransformUtils.WithX(position, CameraUtils.getLeftBottomPoint().x + getWindowSize().x / 2f);
            }
            else
            {
                transform.position = TransformUtils.WithX(position, CameraUtils.getRightTopPoint().x - getWindowSize().x / 2f);
            }
        }
        /// <summary>
        /// Shows the toolbar and restores the properties panel only when its checkbox is still
        /// checked.
        /// </summary>
        public void OpenWindow()
        {
            show();

            if (showPropertiesCheckbox.isChecked())
            {
                OpenAdditionalWindow(false);
                ShowAdditionalWindowIfOpen();
            }
        }
        /// <summary>
        /// Hides the panel with notify false, leaving the checkbox checked so OpenWindow can bring
        /// the panel back.
        /// </summary>
        public void CloseWindow()
        {
            hide();

            if (showPropertiesCheckbox.isChecked())
            {
                CloseAdditionalWindow(false);
            }
        }

        /// <summary>
        /// Refreshes the attached panel's contents, but only while it is meant to be open.
        /// </summary>
        public void ShowAdditionalWindowIfOpen()
        {
            if (!AdditionalWindowOpen)
            {
                return;
            }

            if (additionalWindow != null)
            {
                additionalWindow.Refresh();
            }
        }

        /// <summary>
        /// Clears the attached panel's contents, again only while it is meant to be open.
        /// </summary>
        public void ResetAdditionalWindow()
        {

            if (!AdditionalWindowOpen)
            {
                return;
            }

            if (additionalWindow != null)
            {
                additionalWindow.ClearAll();
            }
        }

        /// <summary>
        /// Marks the panel open and shows it if one is attached; calling it while already open does
        /// not show it again. With notify true the checkbox is also set, which callers outside the
        /// checkbox listener need to keep the two in step.
        /// </summary>
        public void OpenAdditionalWindow(bool notify = true)
        {
            if (!AdditionalWindowOpen)
            {
                AdditionalWindowOpen = true;

                if (additionalWindow != null)
                {
                    additionalWindow.show();
                }
            }

            if (notify)
            {
                showPropertiesCheckbox.setChecked(true);
            }
        }

        /// <summary>
        /// Reverse of OpenAdditionalWindow: hides the attached panel immediately on the first
        /// close, and unchecks the box only when notify is true.
        /// </summary>
        public void CloseAdditionalWindow(bool notify = true)
        {
            if (AdditionalWindowOpen)
            {
                AdditionalWindowOpen = false;

                if (additionalWindow != null)
                {
                    additionalWindow.hideNow();
                }
            }

            if (notify)
            {
                showPropertiesCheckbox.setChecked(false);
            }
        }
    }
}
