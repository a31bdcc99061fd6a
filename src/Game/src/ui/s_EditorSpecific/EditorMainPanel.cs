/*
 * Runs the level editor's main window and the side windows around it. The side windows are held in
 * static fields, so each one is opened and parked only the first time a main window is created.
 * Later creations and RestoreWindows only show, hide or clear them. LevelEditorConfig stores which
 * side window fills the additional slot and whether the rendering and FOW windows are visible, so
 * the layout survives restarts. Each frame the window also pans the level while the left mouse
 * button and Space are held. A click outside the main panel with isAnyControlPressed true hands
 * the object type chosen there to the level editor.
 */
using Application;
using EditorEvents;
using Game;
using Gameplay;
using Behaviours;
using Callbacks;
using DetailPanels;
using ni.ui;
using ni.utils;
using ni.game;
using ni.camera;
using ni.game.based;
using UnityEngine;
using System;
using ni.game.spots;
using ni.utils.str;
using ni.game.based.ui;
using ni.game.based.text;

namespace EditorWindows
{
public class EditorMainWindow : UIWindowBase
{
    /// <summary>
    /// Static and created once, then reused by every later EditorMainWindow, like the other side
    /// window fields.
    /// </summary>
    public static ObjectsEditorWindow MainPanel;

    private WindowKind activeWindowKind;
    private static ObjectInfoPopup objectInfoPopup;
    private static PropertiesWindow propertiesWindow;
    private static RenderingWindow renderingWindow;
    private static FowWindow fowWindow;
    private static LayerWindow layerWindow;
    private static SelectionWindow selectionWindow;
    /// <summary>
    /// lastMousePoint and isDragging carry the Space-drag pan from one frame to the next.
    /// </summary>
    private Vector2 lastMousePoint;
    private bool isDragging;
    /// <summary>
    /// Pending job that shows objectInfoPopup. It is kept so that a newer hover can hand it back to
    /// UpdateLoop.A before scheduling its own.
    /// </summary>
    private Job objectInfoJob;

    protected override void onCreated()
    {
        base.onCreated();

        // MainPanel is opened first because SetAdditionalWindow below positions the other windows
        // through it.
        if (MainPanel == null)
        {
            MainPanel = Game2.Windows.openWindow<ObjectsEditorWindow>(Str.create("Data/Windows/EditorMainPanel"), WindowType.SystemTopNoModal);
            Game2.ParkObject(MainPanel);
            MainPanel.SetObjectEditor(this);
            MainPanel.KeepWindowOnScreen();
        }
        MainPanel.showNow();

        if (propertiesWindow == null)
        {
            propertiesWindow = Game2.Windows.openWindow<PropertiesWindow>(Str.create("Data/Windows/EditorPropertiesWindow"), WindowType.SystemTopNoModal);
            Game2.ParkObject(propertiesWindow);
        }
        propertiesWindow.hideNow();

        if (renderingWindow == null)
        {
            renderingWindow = Game2.Windows.openWindow<RenderingWindow>(Str.create("Data/Windows/EditorRenderingWindow"), WindowType.SystemTopNoModal);
            Game2.ParkObject(renderingWindow);
        }
        renderingWindow.setActive(LevelEditorConfig.GetBool("ShowRenderingWindow", false));

        if (fowWindow == null)
        {
            fowWindow = Game2.Windows.openWindow<FowWindow>(Str.create("Data/Windows/EditorFOWWindow"), WindowType.SystemTopNoModal);
            Game2.ParkObject(fowWindow);
        }
        fowWindow.setActive(LevelEditorConfig.GetBool("ShowFOWWindow", false));

        if (layerWindow == null)
        {
            layerWindow = Game2.Windows.openWindow<LayerWindow>(Str.create("Data/Windows/EditorLayersWindow"), WindowType.SystemTopNoModal);
            Game2.ParkObject(layerWindow);
        }
        layerWindow.hideNow();

        if (selectionWindow == null)
        {
            selectionWindow = Game2.Windows.openWindow<SelectionWindow>(Str.create("Data/Windows/EditorGlobalsWindow"), WindowType.SystemTopNoModal);
            Game2.ParkObject(selectionWindow);
        }
        selectionWindow.hideNow();

        // Restores the last additional window. A stored negative value, or the -1 default, selects
        // Properties.
        int windowType = LevelEditorConfig.GetInt("LastAdditionalWindowType", -1);
        if (windowType < 0)
        {
            SetAdditionalWindow(WindowKind.Properties);
        }
        else
        {
            SetAdditionalWindow((WindowKind) windowType);
        }

        if (objectInfoPopup == null)
        {
            objectInfoPopup = Game2.Windows.openWindow<ObjectInfoPopup>(Str.create("Data/Windows/EditorObjectInfoPopup"), WindowType.Tooltip);
            Game2.ParkObject(objectInfoPopup);
        }
        objectInfoPopup.hideNow();
           
        // Listeners are attached on every onCreated, while the windows above are created only
        // once.
        listenEvents<MouseClickEvent>(OnMouseClick);

        if (MainPanel.ExitButton != null)
        {
            // Leaving asks about saving only when the level is modified and saving is allowed. Yes
            // calls the level editor's A with a null callback before exiting, and closing the
            // dialog exits without that call. Every path ends by loading the previous state path.
            MainPanel.ExitButton.addListener(delegate (NIButtonBase e)
            {
                if (DebugTools.GetLevelEditor().GetIsLevelModified() && DebugTools.GetLevelEditor().canSave)
                {
                    ConfirmationWindowMesh confirmation = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System);
                    confirmation.setFirstText("%SAVE_LEVEL_CHANGES?%");
                    confirmation.setActionButtonText("%YES_BTN%");
                    confirmation.setCancelButtonText("%NO_BTN%");
                    confirmation.setActionDelegate(delegate {
                        DebugTools.GetLevelEditor().A((Callback) null);
                        DebugTools.GetLevelEditor().ExitEditMode();
                        Game2.Levels.loadLevelOrWindow(Game2.Levels.getPreviousStatePath(), 0);
                    });
                    confirmation.setClosedDelegate(delegate {
                        DebugTools.GetLevelEditor().ExitEditMode();
                        Game2.Levels.loadLevelOrWindow(Game2.Levels.getPreviousStatePath(), 0);
                    });
                }
                else
                {
                    DebugTools.GetLevelEditor().ExitEditMode();
                    Game2.Levels.loadLevelOrWindow(Game2.Levels.getPreviousStatePath(), 0);
                }
            });
        }

        if (MainPanel.SaveButton != null)
        {
            // When saving is not allowed, an info window with a fixed message is shown. Otherwise
            // the level editor's A is called with a null callback and the current level is
            // reloaded.
            MainPanel.SaveButton.addListener(delegate (NIButtonBase e)
            {
                if (DebugTools.GetLevelEditor().canSave)
                {
                    DebugTools.GetLevelEditor().A((Callback) null);
                    DebugTools.GetLevelEditor().ReloadCurrentLevel();
                }
                else
                {
                    InfoWindow infoWindow = Game2.Windows.openWindowWithFog<InfoWindow>(Configuration.GetInfoWindowPath(), WindowType.System);
                    infoWindow.setHeadText("Уровень не может быть сохранен!");
                    infoWindow.setInfoText("Необходимо перезагрузить уровень или заново зайти в редактор");
                }
            });
        }

        if (MainPanel.ReloadButton != null)
        {
            MainPanel.ReloadButton.addListener(delegate (NIButtonBase e)
            {
                ConfirmationWindowMesh confirmation = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System);
                confirmation.setFirstText("%RELOAD_LEVEL?%");
                confirmation.setActionButtonText("%YES_BTN%");
                confirmation.setCancelButtonText("%NO_BTN%");
                // The confirmation window destroys itself before the reload starts.
                confirmation.setActionDelegate(delegate
                {
                    confirmation.destroy();
                    DebugTools.GetLevelEditor().ReloadCurrentLevel();
                });
            });
        }

        listenEvents<ComponentNameEvent>(OnComponentNameChanged);
        listenEvents<ComponentFoldedEvent>(OnComponentFolded);
        listenEvents<MeshAnimatorChangedEvent>(OnMeshAnimatorChanged);
    }

    /// <summary>
    /// Shows the editor again with the layout onCreated builds from config. It needs onCreated to
    /// have run once, so that the static windows exist.
    /// </summary>
    public void RestoreWindows()
    {
        showNow();

        MainPanel.showNow();

        propertiesWindow.hideNow();

        // The rendering and FOW windows are cleared and shown, then set active from config, so a
        // window that config turns off ends up inactive.
        renderingWindow.ClearAll();
        renderingWindow.showNow();
        renderingWindow.setActive(LevelEditorConfig.GetBool("ShowRenderingWindow", false));

        fowWindow.ClearAll();
        fowWindow.showNow();
        fowWindow.setActive(LevelEditorConfig.GetBool("ShowFOWWindow", false));

        layerWindow.hideNow();
        layerWindow.ReloadLayerState();

        selectionWindow.hideNow();
            
        int windowType = LevelEditorConfig.GetInt("LastAdditionalWindowType", -1);
        if (windowType < 0)
        {
            SetAdditionalWindow(WindowKind.Properties);
        }
        else 
        {
            SetAdditionalWindow((WindowKind) windowType);
        }

        objectInfoPopup.hideNow();
    }

    protected override void onUpdateEvent()
    {
        base.onUpdateEvent();
            
        // While left mouse and Space are both held, input is flagged as blocked and the rubber
        // band is turned off. The first such frame only records the mouse point. Each later frame
        // moves the level object by the world-space mouse delta and keeps z: going from (1, 2) to
        // (1.5, 1.8) shifts it by (0.5, -0.2).
        LevelEditor.isInputBlocked = Game2.Windows.isLBPressed() && Game2.Windows.isKeyPressed(KeyCode.Space);

        if (LevelEditor.isInputBlocked)
        {
            LevelEditor.rubberBand.enabled = false;

            Vector2 currentMousePoint = Game2.GameCamera().ScreenToWorldPoint(WindowManager.getMousePoint());
            if (isDragging == true) 
            {
                LevelObject levelObject = LevelObject.getLevelObject();
                if (levelObject != null)
                {
                    Vector3 localPosition = levelObject.transform.localPosition;
                    Vector2 dif = currentMousePoint - lastMousePoint;
                    levelObject.transform.localPosition = new Vector3(localPosition.x + dif.x, localPosition.y + dif.y, localPosition.z);
                }                
            }
            else 
            {
                isDragging = true;
            }
            lastMousePoint = currentMousePoint;
        }
        else
        {
            // Releasing either key resets isDragging, so the next pan starts from a fresh point
            // instead of jumping by the distance the mouse moved in between.
            LevelEditor.rubberBand.enabled = true;
            isDragging = false;
        }
    }

    public Str GetSelectedObjectName()
    {
        return MainPanel.GetSelectedObject();
    }

    /// <summary>
    /// Does nothing while left mouse is held, when the popup is missing, or when ShowObjectsInfo is
    /// off in config. Otherwise it hides the popup and fills it with the entity's info. It places
    /// the popup at the TransformComponent's PosX and PosY and leaves the showing to a job. A null
    /// entity only hides the popup.
    /// </summary>
    public void ShowObjectInfo(GameEntity entity)
    {
        if (objectInfoPopup != null && Game2.Windows.isLBPressed() == false && LevelEditorConfig.GetBool("ShowObjectsInfo", false) == true)
        {
            objectInfoPopup.hideNow();
            if (entity != null)
            {
                objectInfoPopup.SetInfoText(EntityUtils.getEntityInfo(entity));

                TransformComponent posComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                objectInfoPopup.transform.position = new Vector3(posComponent.PosX, posComponent.PosY, objectInfoPopup.transform.position.z);

                // Any earlier pending job is handed to UpdateLoop.A and dropped first, so only the
                // latest hover's job is kept.
                if (objectInfoJob != null)
                {
                    Game2.UpdateLoop.A(objectInfoJob);
                    objectInfoJob = null;
                }

                objectInfoJob = Game2.UpdateLoop.A(100, delegate
                {
                    // The popup is checked again because this delegate runs from the job, not
                    // right away.
                    if (objectInfoPopup != null)
                    {
                        objectInfoPopup.showNow();
                    }
                }, "ShowObjectInfoPopupJob", false);
            }   
        }
    }

    public void HideObjectInfo()
    {
        if (objectInfoPopup != null && objectInfoPopup.isActiveDeeply())
        {
            objectInfoPopup.hideNow();
        }
    }

    public WindowKind GetActiveWindowType()
    {
        return activeWindowKind;
    }

    public void RefreshWindows()
    {
        MainPanel.ShowAdditionalWindowIfOpen();
        renderingWindow.Reset();
        fowWindow.Reset();
    }

    // The other names callers use: G = GetActiveWindowType, openSubMenu = SetAdditionalWindow, g / update / Refresh = RefreshWindows.
    public WindowKind G()
    {
        return GetActiveWindowType();
    }

    public void openSubMenu(WindowKind windowKind)
    {
        SetAdditionalWindow(windowKind);
    }

    public void g()
    {
        RefreshWindows();
    }

    public void update()
    {
        RefreshWindows();
    }

    public void Refresh()
    {
        RefreshWindows();
    }

    /// <summary>
    /// Positions the matching window in MainPanel's additional slot and records the kind. Any kind
    /// other than Properties, Layers or Globals clears the slot and records None. The value passed
    /// in, not activeWindowKind, is what gets saved for the next onCreated or RestoreWindows.
    /// </summary>
    public void SetAdditionalWindow(WindowKind windowKind)
    {
        switch (windowKind)
        {
            case WindowKind.Properties:
                MainPanel.PositionAdditionalWindow(propertiesWindow);
                activeWindowKind = WindowKind.Properties;
                break;
            case WindowKind.Layers:
                MainPanel.PositionAdditionalWindow(layerWindow);
                activeWindowKind = WindowKind.Layers;
                break;
            case WindowKind.Globals:
                MainPanel.PositionAdditionalWindow(selectionWindow);
                activeWindowKind = WindowKind.Globals;
                break;
            default:
                MainPanel.PositionAdditionalWindow(null);
                activeWindowKind = WindowKind.None;
                break;
        }
        LevelEditorConfig.SetInt("LastAdditionalWindowType", (int) windowKind, true);
    }

    public void ClearWindowContents()
    {
        MainPanel.ResetAdditionalWindow();
        renderingWindow.ClearAll();
        fowWindow.ClearAll();
    }

    public void updateTransformProperty()
    {
        // Forwarded only while the properties window is the open additional window.
        if (MainPanel.AdditionalWindowOpen && activeWindowKind == WindowKind.Properties)
            propertiesWindow.updateTransformProperty();
    }

    public void updateDescriptorIndicators()
    {
        if (MainPanel.AdditionalWindowOpen && activeWindowKind == WindowKind.Properties)
            propertiesWindow.updateDescriptorIndicators();
    }

    /// <summary>
    /// Visibility is saved to config so that onCreated and RestoreWindows restore it.
    /// </summary>
    public void SetRenderingVisible(bool val)
    {
        renderingWindow.setActive(val);
        LevelEditorConfig.SetBool("ShowRenderingWindow", val, true);
    }

    public void SetFowVisible(bool val)
    {
        fowWindow.setActive(val);
        LevelEditorConfig.SetBool("ShowFOWWindow", val, true);
    }

    public void RepositionWindows()
    {
        renderingWindow.ResetPosition();
        fowWindow.ResetPosition();

        // Each side window's x passed to TransformUtils.A is the camera's right-top x minus half
        // the window width: 10 - 4 / 2 = 8. The properties window's value is also saved as
        // AdditionalWindowPositionX.
        propertiesWindow.transform.position = TransformUtils.A(propertiesWindow.transform.position, CameraUtils.getRightTopPoint().x - propertiesWindow.getWindowSize().x / 2);
        layerWindow.transform.position = TransformUtils.A(layerWindow.transform.position, CameraUtils.getRightTopPoint().x - layerWindow.getWindowSize().x / 2);
        selectionWindow.transform.position = TransformUtils.A(selectionWindow.transform.position, CameraUtils.getRightTopPoint().x - selectionWindow.getWindowSize().x / 2);
        LevelEditorConfig.SetFloat("AdditionalWindowPositionX", CameraUtils.getRightTopPoint().x - propertiesWindow.getWindowSize().x / 2, true);
    }

    public void HideAllWindows()
    {
        hide();
        MainPanel.hide();
        objectInfoPopup.hide();
        propertiesWindow.hide();
        renderingWindow.hide();
        fowWindow.hide();
        layerWindow.hide();
        selectionWindow.hide();
    }

    public void updateSelectedDotPosition()
    {
        propertiesWindow.updateSelectedDotPosition();
    }

    public void updateObjectsDropDownList()
    {
        MainPanel.RefreshObjectsList();
    }

    private void OnMouseClick(MouseClickEvent val)
    {
        // Acts on a left click outside MainPanel, with isAnyControlPressed true, on a selectable
        // layer. It passes the type chosen in MainPanel to the level editor and rebuilds the level
        // graph. Nothing happens when no type is chosen.
        if (val.isLeftButtonClick && MainPanel.isMouseHovered() == false && Game2.Windows.isAnyControlPressed() && LayerManager.IsCurrentLayerSelectable())
        {
            Str entityTypeName = GetSelectedObjectName();
            if (!Str.isNullOrEmpty(entityTypeName))
            {
                GameEntity ntt = DebugTools.GetLevelEditor().a(entityTypeName);
                DebugTools.GetLevelEditor().a(ntt);
                DebugTools.GetLevelEditor().RebuildLevelGraph(true);                
                // For names in the spot type list, a BuildGraphJob is also handed to UpdateLoop.A.
                // Its delegate casts the level object to EELevelObject and calls buildGraph.
                if (EELevelObject.getSpotTypeNames().IndexOf(entityTypeName) != -1)
                {
                    Game2.UpdateLoop.A(0, delegate
                    {
                        ((EELevelObject)LevelObject.getLevelObject()).buildGraph();
                    }, "BuildGraphJob", false);
                }
            }
        }
    }

    /// <summary>
    /// Name and fold events refresh all windows, while mesh animator events only update the
    /// descriptor indicators.
    /// </summary>
    private void OnComponentNameChanged(ComponentNameEvent evt)
    {
        RefreshWindows();
    }

    private void OnComponentFolded(ComponentFoldedEvent evt)
    {
        RefreshWindows();
    }

    private void OnMeshAnimatorChanged(MeshAnimatorChangedEvent evt)
    {
        updateDescriptorIndicators();
    }
}
}
