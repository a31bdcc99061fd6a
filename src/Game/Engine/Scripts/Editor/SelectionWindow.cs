/*
 * The properties window for the current selection. On creation it makes four panels once and keeps
 * them as hidden children. Reset clears the stack, then for a single selected entity sets the
 * title and shows the mesh-animator, transform and object-selector panels that apply to it. For a
 * multiple selection it shows the count and the multiple-selection panel. Shown panels are tracked
 * in items. Apply calls apply on each of them and then round-trips the level through a temporary
 * save, which is deleted when the next scene finishes loading.
 */
using UnityEngine;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.utils.str;
using Application;
using Behaviours;
using Editor.Panels;
using Game;
using Gameplay;

namespace DetailPanels
{
  public class SelectionWindow : PropertiesWindow
  {
    protected override void onCreated()
    {
      base.onCreated();

      // These three buttons are used without null checks, so the window's layout must contain
      // them.
      applyButton = getChildByName<NIButton>("ApplyButton");
      applyButton.addListener(applyAllChanges);

      resetToDefaultsButton = getChildByName<NIButton>("ResetToDefaultsButton");
      resetToDefaultsButton.addListener(resetPropertiesDefaults);

      resetButton = getChildByName<NIButton>("ResetButton");
      resetButton.addListener(resetProperties);

      //Set additional properties
      propertiesCharacteristics = createObject<MeshAnimatorGlobalsPanel>();
      // Each panel is created once here and hidden. Reset decides which ones become active and
      // join items.
      addChild(propertiesCharacteristics);
      propertiesCharacteristics.setActive(false);

      plainSpotPropertiesObject = createObject<MultipleSelectionPanel>();
      addChild(plainSpotPropertiesObject);
      plainSpotPropertiesObject.setActive(false);

      cameraObject = createObject<TransformGlobalsPanel>();
      addChild(cameraObject);
      cameraObject.setActive(false);

      npcPropertiesObject = createObject<ObjectSelectorPanel>();
      addChild(npcPropertiesObject);
      npcPropertiesObject.setActive(false);
    }

    /// <summary>
    /// Saves the edited level to a temporary copy and reloads it. A one-shot listener then deletes
    /// the copy on the next SceneLoadedEvent.
    /// </summary>
    public void ReloadAfterSceneLoad()
    {
      // The listener variable is declared before assignment so the lambda can reach it and
      // unlisten itself, which makes it fire only once.
      IListenerHolder sceneListener = null;

      DebugTools.GetLevelEditor().SaveTempLevel();

      DebugTools.GetLevelEditor().ReloadTempLevel();

      sceneListener = Game2.Events.registerListener<SceneLoadedEvent>((sceneEvent) =>
      {
        sceneListener.unlisten();
        DebugTools.GetLevelEditor().DeleteTempLevel();
      });
    }

    public override void Reset()
    {
      // stackOffset starts at 4.45 and drops by each stacked panel's height. Every panel's z is
      // -0.1 + items.Count * 0.01, so with two items already added the next sits at z -0.08,
      // slightly in front of earlier ones.
      stackOffset = 4.45f;
      ClearAll();

      selectedTitle = Str.Empty;
      EntityHandle selectedObject = SelectionManager.GetSingle();
      // When there is no single entity but more than one is selected, the multi-selection branch
      // runs. With nothing selected the window stays cleared.
      if (selectedObject != null)
      {
        NameComponent characteristicsData = selectedObject.getProperty<NameComponent>(NameComponent.TypeId);

        selectedTitle = characteristicsData.TypeName();
        // The order fixes each panel's position in items and therefore its z and its turn during
        // apply.
        setCommonObjectSpecificProperties();
        setSharedProperties();
        setUniqueProperties();
      }
      else if (SelectionManager.GetCount() > 1)
      {
        setTextAsIs("TitleText", "Selected: " + SelectionManager.GetCount());

        plainSpotPropertiesObject.GetWidth();
        plainSpotPropertiesObject.transform.localPosition = new Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
        items.Add(plainSpotPropertiesObject);
        plainSpotPropertiesObject.setActive(true);

        stackOffset -= propertiesCharacteristics.GetHeight();
      }
    }

    protected void setCommonObjectSpecificProperties()
    {
      setTextAsIs("TitleText", selectedTitle.String);
      MeshAnimatorComponent characteristicsObject = SelectionManager.GetSingle().getProperty<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
      // The animator panel appears only for entities that have a MeshAnimatorComponent.
      if (characteristicsObject != null)
      {
        propertiesCharacteristics.LoadFromEntity(characteristicsObject);
        propertiesCharacteristics.transform.localPosition = new Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
        items.Add(propertiesCharacteristics);
        propertiesCharacteristics.setActive(true);

        stackOffset -= propertiesCharacteristics.GetHeight();
      }
    }

    private void setSharedProperties()
    {
      TransformComponent cameraData = SelectionManager.GetSingle().getProperty<TransformComponent>(TransformComponent.TransformComponentTypeId);
      if (cameraData != null)
      {
        cameraObject.LoadTransformValues(selectedTitle, cameraData);
        // The transform panel uses a fixed y of 1.45 instead of stackOffset.
        cameraObject.transform.localPosition = new Vector3(0, 1.45f, -0.1f + items.Count * 0.01f);
        items.Add(cameraObject);
        cameraObject.setActive(true);
      }
      else
      {
        // It is removed from items as well as hidden, so apply skips it for entities without a
        // transform.
        items.Remove(cameraObject);
        cameraObject.setActive(false);
      }
    }

    private void setUniqueProperties()
    {
      // Entities whose type name equals SystemStrings.str_spot get no selector panel.
      if (selectedTitle != SystemStrings.str_spot)
      {
        npcPropertiesObject.SelectItem(selectedTitle);
        npcPropertiesObject.transform.localPosition = new Vector3(0, 0, -0.1f + items.Count * 0.01f);
        items.Add(npcPropertiesObject);
        npcPropertiesObject.setActive(true);
      }
      else
      {
        items.Remove(npcPropertiesObject);
        npcPropertiesObject.setActive(false);
      }
    }

    private void applyAllChanges(NIButtonBase button)
    {
      // Applies the shown panels in stacking order and skips null entries, then reloads the level
      // so the changes take effect.
      for (int i = 0; i < items.Count; i++)
      {
        FoldablePanel property = items[i];
        if (property != null)
        {
          property.apply();
        }
      }

      ReloadAfterSceneLoad();
    }

    private void resetPropertiesDefaults(NIButtonBase button)
    {
      if (SelectionManager.GetSingle() != null)
      {
        if (propertiesCharacteristics != null)
        {
          propertiesCharacteristics.GetWidth();
        }
        if (cameraObject != null)
        {
          cameraObject.GetHeight();
        }
        if (npcPropertiesObject != null)
        {
          npcPropertiesObject.UpdateFolded();
        }

        // Only the single-selection branch reloads the level.
        ReloadAfterSceneLoad();
      }
      else if (SelectionManager.GetCount() > 1)
      {
        if (plainSpotPropertiesObject != null)
        {
          plainSpotPropertiesObject.GetHeight();
        }
      }
    }

    private void resetProperties(NIButtonBase button)
    {
      if (cameraObject != null)
      {
        cameraObject.GetWidth();
      }
      if (npcPropertiesObject != null)
      {
        npcPropertiesObject.GetHeight();
      }

      ReloadAfterSceneLoad();
    }

    private NIButton applyButton;
    private NIButton resetButton;
    private NIButton resetToDefaultsButton;
    private Str selectedTitle;

    private TransformGlobalsPanel cameraObject;
    private MeshAnimatorGlobalsPanel propertiesCharacteristics;
    private ObjectSelectorPanel npcPropertiesObject;
    private MultipleSelectionPanel plainSpotPropertiesObject;
  }
}
