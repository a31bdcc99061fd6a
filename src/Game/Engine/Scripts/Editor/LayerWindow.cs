/*
 * The layer panel of the level editor. Each layer has a row with a freeze checkbox, a hide
 * checkbox, an optional current-layer checkbox and a three-letter summary of what the layer holds.
 * On creation it restores the open level's chosen layer from config, loads the layer settings,
 * then wires every row. Freeze and hide clicks update the checkbox, tell LayerManager, deselect
 * the layer's entities when turning on, and store the value under a per-level key, with one save
 * per click. LayerChangedEvent refreshes the summaries of the old and new layer. ReloadLayerState
 * re-reads all of this without adding new listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.utils.str;
using Application;
using EditorEvents;
using EditorWindows;
using Game;
using Gameplay;

namespace DetailPanels
{
  public class LayerWindow : AdditionalWindow
  {
    protected override void onCreated()
    {
      base.onCreated();

      // On each layer change only the previous and new layer rows are recomputed, through
      // onChangeVisibility.
      this.listenEvents<LayerChangedEvent>(onChangeVisibility);

      closeButton = getChildByName<NIButton>("CloseButton");
      if (closeButton != null)
      {
        closeButton.addListener(onCloseButtonPressed);
      }

      autoSelectLayerCheckbox = getChildByName<NICheckbox>("AutoSelectLayerCheckbox");
      if (autoSelectLayerCheckbox != null)
      {
        // When the key is absent, auto-select starts on.
        autoSelectLayerCheckbox.setChecked(LevelEditorConfig.GetBool("AutoSelectLayer", true));
        autoSelectLayerCheckbox.addListener(onAutoSelectChanged);
      }

      // levelNum stays empty when the level object is not an EELevelObject, and then the stored
      // chosen layer is not applied.
      string levelNum = string.Empty;
      EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
      if (levelObject != null)
      {
        levelNum = levelObject.getLevelNum().ToString();
      }

      if (!string.IsNullOrEmpty(levelNum))
      {
        // The key is built per level, so level 12 reads "Level12_ChosenLayer", and layer 0 is the
        // fallback.
        LayerManager.SetCurrentLayer(
            LevelEditorConfig.GetInt("Level" + levelNum + "_ChosenLayer", 0),
            false);
      }

      // This runs before the loop so that IsLayerFrozen and IsLayerVisible below report the loaded
      // state.
      LayerManager.LoadLayerSettings();

      for (int i = 0; i < Configuration.GetLayersNumber(); i++)
      {
        int index = i; //Solution for closure selecting wrong index
        // Children are named by layer index, for example "layer2FreezeCheck". Freeze, hide and
        // number children are used without null checks, so they must exist for every layer, while
        // the current-layer checkbox is optional.
        freezeCheckboxes[i] = getChildByName<NICheckbox>("layer" + i + "FreezeCheck");
        hideCheckboxes[i] = getChildByName<NICheckbox>("layer" + i + "HideCheck");
        entityCounts[i] = getChildByName<TextObjectTMP>("layer" + i + "Number");

        freezeCheckboxes[i].setChecked(LayerManager.IsLayerFrozen(i));
        freezeCheckboxes[i].addListener((button) =>
        {
          // The level number is read again at click time, so the setting is stored for whichever
          // level is open when the box is clicked.
          string currentLevelNum = LevelObject.getLevelObject().getLevelNum().ToString();
          bool value = freezeCheckboxes[index].isChecked();

          onLayerFrozen(index, value, currentLevelNum);
          LevelEditorConfig.SaveConfig();
        });

        // The hide box shows the inverse of visibility: it is checked when the layer is not
        // visible.
        hideCheckboxes[i].setChecked(!LayerManager.IsLayerVisible(i));
        hideCheckboxes[i].addListener((button) =>
        {
          string currentLevelNum = LevelObject.getLevelObject().getLevelNum().ToString();
          bool value = hideCheckboxes[index].isChecked();

          onLayerHidden(index, value, currentLevelNum);
          LevelEditorConfig.SaveConfig();
        });

        layerCurrentCheckboxes[i] = getChildByName<NICheckbox>("currentLayerCheckbox" + i);
        if (layerCurrentCheckboxes[i] != null)
        {
          layerCurrentCheckboxes[i].addListener((button) =>
                                                {
                                                  string currentLevelNum = LevelObject.getLevelObject().getLevelNum().ToString();

                                                  // Picking a layer stores it as that level's chosen
                                                  // layer and saves at once, so onCreated and
                                                  // ReloadLayerState restore it later.
                                                  LayerManager.SetCurrentLayer(index, true);
                                                  LevelEditorConfig.SetInt("Level" + currentLevelNum + "_ChosenLayer", index);
                                                  LevelEditorConfig.SaveConfig();
                                                });
        }
      }

      NICheckbox freezeAllCheck = getChildByName<NICheckbox>("FreezeAllCheck");
      // Unlike the per-layer boxes, these two master checkboxes are used without a null check.
      freezeAllCheck.addListener(onFreezeAllChecked);

      NICheckbox hideAllCheck = getChildByName<NICheckbox>("HideAllCheck");
      hideAllCheck.addListener(onHideAllChecked);
    }

    private void onChangeVisibility(LayerChangedEvent eventObject)
    {
      EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;

      updateEntityCounts(levelObject, eventObject.PreviousLayer, eventObject.NewLayer);
    }

    private void updateEntityCounts(EELevelObject levelObject, int prevLayer, int newLayer)
    {
      updateEntityCount(levelObject, prevLayer);
      updateEntityCount(levelObject, newLayer);
    }

    private void updateEntityCount(EELevelObject levelObject, int layer)
    {
      // A layer of -1 is skipped, so an event carrying -1 refreshes only the other layer.
      if (layer != -1)
      {
        List<GameEntity> entities = levelObject.getEntities(layer);
        if (entities.Count > 0)
        {
          bool isDialog = false;
          bool isObject = false;
          bool isSpot = false;
          // The current-layer checkbox is tinted with the highlight colour whenever the layer
          // holds at least one entity.
          layerCurrentCheckboxes[layer].getRenderer().color = highlightColor;

          // Each entity falls into exactly one class. A spot component wins first, then a decor
          // name component counts as "d", and anything else counts as "o".
          for (int i = 0; i < entities.Count; i++)
          {
            GameEntity entity = entities[i];

            if (entity.getProperty<SpotComponent>(SpotComponent.SpotComponentTypeId) != null)
            {
              isSpot = true;
            }
            else if (entity.getProperty<NameComponent>(NameComponent.TypeId) != null &&
                     entity.getProperty<NameComponent>(NameComponent.TypeId).IsDecor())
            {
              isDialog = true;
            }
            else
            {
              isObject = true;
            }

            if (isDialog && isObject && isSpot)
            {
              // The loop only needs to know whether each class occurs, so it stops once all three
              // are seen.
              break; //Don't want to count all of them or smth, just first of each type
            }
          }

          // The summary is always three characters, d, o and s in that order, with "_" for each
          // class that is absent. A layer with one spot and one plain object shows "_os".
          string entityText = "";
          if (isDialog)
          {
            entityText += "d";
          }
          else
          {
            entityText += "_";
          }

          if (isObject)
          {
            entityText += "o";
          }
          else
          {
            entityText += "_";
          }

          if (isSpot)
          {
            entityText += "s";
          }
          else
          {
            entityText += "_";
          }

          entityCounts[layer].setTextAsIs(entityText);
        }
        else
        {
          // An empty layer gets the grey colour and "___".
          layerCurrentCheckboxes[layer].getRenderer().color = disabledColor;
          entityCounts[layer].setTextAsIs("___");
        }
      }
    }

    /// <summary>
    /// Repeats the restore steps from onCreated and then recomputes every row's summary. It relies
    /// on onCreated having already filled the checkbox arrays.
    /// </summary>
    public void ReloadLayerState()
    {
      autoSelectLayerCheckbox.setChecked(LevelEditorConfig.GetBool("AutoSelectLayer", true));

      string levelNum = string.Empty;
      EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
      if (levelObject != null)
      {
        levelNum = levelObject.getLevelNum().ToString();
      }
      if (!string.IsNullOrEmpty(levelNum))
      {
        LayerManager.SetCurrentLayer(
             LevelEditorConfig.GetInt("Level" + levelNum + "_ChosenLayer", 0),
             false);
      }

      LayerManager.LoadLayerSettings();

      for (int i = 0; i < Configuration.GetLayersNumber(); i++)
      {
        freezeCheckboxes[i].setChecked(LayerManager.IsLayerFrozen(i));
        hideCheckboxes[i].setChecked(!LayerManager.IsLayerVisible(i));

        updateEntityCount(levelObject, i);
      }
    }

    /// <summary>
    /// Checks only the current-layer box that matches LayerManager's current layer and unchecks the
    /// rest. Refresh from AdditionalWindow calls this, so on this window a refresh only resyncs
    /// these boxes.
    /// </summary>
    public override void Reset()
    {
      for (int i = 0; i < Configuration.GetLayersNumber(); i++)
      {
        if (layerCurrentCheckboxes[i] != null)
        {
          layerCurrentCheckboxes[i].setChecked(i == LayerManager.GetCurrentLayer());
        }
      }
    }

    /// <summary>
    /// Both colours are parsed once and shared by all instances. highlightColor marks layers that
    /// have entities and disabledColor marks empty ones.
    /// </summary>
    private static readonly UnityEngine.Color highlightColor = StringUtils.fromHex("aacbea");
    private static readonly UnityEngine.Color disabledColor = StringUtils.fromHex("aaaaaaaa");

    private void onCloseButtonPressed(NIButtonBase button)
    {
      // The window is destroyed only when the pressed button's action is "CLOSE_WINDOW".
      if (button.BUTTON_ACTION == "CLOSE_WINDOW")
      {
        destroy();
      }
    }

    private void onAutoSelectChanged(NIButtonBase button)
    {
      // SetBool saves by default, so this choice is written to the file immediately.
      LevelEditorConfig.SetBool("AutoSelectLayer", autoSelectLayerCheckbox.isChecked());
    }

    /// <summary>
    /// Every layer takes the master checkbox's state. onLayerFrozen stores without saving, so the
    /// file is written once after the loop.
    /// </summary>
    private void onFreezeAllChecked(NIButtonBase button)
    {
      string levelNum = LevelObject.getLevelObject().getLevelNum().ToString();
      for (int i = 0; i < freezeCheckboxes.Length; i++)
      {
        bool value = ((NICheckbox)button).isChecked();
        onLayerFrozen(i, value, levelNum);
      }
      LevelEditorConfig.SaveConfig();
    }

    private void onHideAllChecked(NIButtonBase button)
    {
      string levelNum = LevelObject.getLevelObject().getLevelNum().ToString();
      for (int i = 0; i < hideCheckboxes.Length; i++)
      {
        bool value = ((NICheckbox)button).isChecked();
        onLayerHidden(i, value, levelNum);
      }
      LevelEditorConfig.SaveConfig();
    }

    /// <summary>
    /// Sets the row checkbox itself, so that "freeze all" keeps every row in sync. Freezing
    /// deselects the layer's entities. The value is stored under
    /// "Level&lt;n&gt;_FreezeLayer&lt;k&gt;" without saving, and the caller must call SaveConfig.
    /// </summary>
    private void onLayerFrozen(int layer,
                               bool value,
                               string levelNum)
    {
      freezeCheckboxes[layer].setChecked(value);
      LayerManager.SetLayerFrozen(layer, value);

      if (value)
      {
        SelectionManager.DeselectGroup(layer, DebugTools.GetLevelEditor(), true);
      }

      // With an empty level number the layer state changes in LayerManager, but nothing is stored
      // in the config.
      if (!string.IsNullOrEmpty(levelNum))
      {
        LevelEditorConfig.SetBool("Level" + levelNum + "_FreezeLayer" + layer, value, false);
      }
    }

    /// <summary>
    /// Mirrors onLayerFrozen. value means hidden, so LayerManager receives its negation as
    /// visibility, and hiding deselects the layer's entities.
    /// </summary>
    private void onLayerHidden(int layer,
                               bool value,
                               string levelNum)
    {
      hideCheckboxes[layer].setChecked(value);
      LayerManager.SetLayerVisible(layer, !value);

      if (value)
      {
        SelectionManager.DeselectGroup(layer, DebugTools.GetLevelEditor(), true);
      }

      if (!string.IsNullOrEmpty(levelNum))
      {
        LevelEditorConfig.SetBool("Level" + levelNum + "_HideLayer" + layer, value, false);
      }
    }

    //Window objects
    private NIButton closeButton;
    private NICheckbox autoSelectLayerCheckbox;
    /// <summary>
    /// All four arrays are sized from the layer count when the instance is constructed and are
    /// indexed by layer number.
    /// </summary>
    private readonly NICheckbox[] freezeCheckboxes = new NICheckbox[Configuration.GetLayersNumber()];
    private readonly NICheckbox[] hideCheckboxes = new NICheckbox[Configuration.GetLayersNumber()];
    private readonly NICheckbox[] layerCurrentCheckboxes = new NICheckbox[Configuration.GetLayersNumber()];
    private readonly TextObjectTMP[] entityCounts = new TextObjectTMP[Configuration.GetLayersNumber()];
  }
}
