/*
 * Keeps one shared list of selected editor entities, along with the visuals that mark them. Select
 * and SelectAll add entities that pass the layer check, turn on the outline, selector and hotzone
 * visuals, and fire SelectionChangedEvent(true). The Deselect methods hide those visuals, fire
 * SelectionChangedEvent(false) and reset Game2.Windows.SuppressColliders. Batch methods call the
 * single-entity versions with events off, then fire one event themselves. While
 * SetEventSuppressed(true) is in effect, no method fires an event, but the list still changes.
 */
using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using System.Collections.Generic;

namespace Game
{
  public static class SelectionManager
  {
    /// <summary>
    /// Kept in insertion order. It holds no duplicates because Select checks Contains before
    /// adding.
    /// </summary>
    private static readonly List<GameEntity> mySelectedEntities = new List<GameEntity>();
    private static bool silent_mode = false;

    public static bool IsEventSuppressed()
    {
      return SelectionManager.silent_mode;
    }

    public static void SetEventSuppressed(bool value)
    {
      SelectionManager.silent_mode = value;
    }

    public static void ClearSelection()
    {
      // The count is taken before Clear so an event fires only if something was removed. Unlike
      // Deselect, this path turns off only the outline.
      int count = SelectionManager.mySelectedEntities.Count;
      for (int index = 0; index < count; ++index)
        SelectionManager.setHoverHighlight(SelectionManager.mySelectedEntities[index], false);
      SelectionManager.mySelectedEntities.Clear();
      if (count <= 0 || SelectionManager.silent_mode)
        return;
      Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(false));
    }

    public static int GetCount()
    {
      return SelectionManager.mySelectedEntities.Count;
    }

    public static bool Contains(GameEntity entity)
    {
      return SelectionManager.mySelectedEntities.Contains(entity);
    }

    public static List<GameEntity> GetAll()
    {
      // Returns a copy, so callers can loop over it while Deselect removes entries from the live
      // list.
      return new List<GameEntity>((IEnumerable<GameEntity>) SelectionManager.mySelectedEntities);
    }

    public static GameEntity GetFirst()
    {
      if (SelectionManager.mySelectedEntities.Count == 0)
        return (GameEntity) null;
      return SelectionManager.mySelectedEntities[0];
    }

    /// <summary>
    /// Returns null for zero or for two or more entries. With two selected, GetFirst returns the
    /// first entity but GetSingle returns null.
    /// </summary>
    public static GameEntity GetSingle()
    {
      if (SelectionManager.mySelectedEntities.Count != 1)
        return (GameEntity) null;
      return SelectionManager.mySelectedEntities[0];
    }

    public static bool CanSelect(GameEntity entity)
    {
      // An entity is selectable only when its layer is both unfrozen and visible. The
      // LayerComponent is used without a null check.
      LayerComponent layer = entity.a<LayerComponent>(LayerComponent.LayerTypeId);
      return !LayerManager.IsLayerFrozen(layer.GetLayerNumber()) && LayerManager.IsLayerVisible(layer.GetLayerNumber());
    }

    private static void setHoverHighlight(GameEntity entity, bool on)
    {
      // When this config flag is false, the outline is never changed, on or off.
      if (!LevelEditorConfig.GetBool("ShowHoverHotzone", false))
        return;
      TransformComponent transformComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      // Entities without a SpotComponent get the outline on their first hotzone mesh part, if
      // there is one. If there is no animator, the empty list keeps the entity's own transform.
      if (entity.a<SpotComponent>(SpotComponent.SpotComponentTypeId) == null)
      {
        List<SequencePart> sequenceParts = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId)?.MeshAnimator.getParts() ?? new List<SequencePart>();
        for (int index = 0; index < sequenceParts.Count; ++index)
        {
          if (sequenceParts[index].mySequencePart.PartType == PartTypeEnum.hotzone)
          {
            transformComponent = sequenceParts[index].mySequencePart.getEntity().a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            break;
          }
        }
      }
      transformComponent.Target.rendererHolder.isOutline = on;
      transformComponent.Target.rendererHolder.updateShader();
    }

    public static bool Select(GameEntity entity, ISpotGrid selector, bool ignoreDisplayableParam = false, bool fireEvent = true)
    {
      bool flag = false;
      // ignoreDisplayableParam skips the frozen and visible layer check.
      if (ignoreDisplayableParam || SelectionManager.CanSelect(entity))
      {
        if (!SelectionManager.mySelectedEntities.Contains(entity))
        {
          SelectionManager.mySelectedEntities.Add(entity);
          SelectionManager.setHoverHighlight(entity, true);
          flag = true;
          ObjectInteractionHelper.SetSelectorVisible(entity, true, selector);
          ObjectInteractionHelper.SetHotzoneVisible(entity, true);
        }
      }
      // Selecting an entity that is already selected returns false and fires nothing.
      if (flag && fireEvent && !SelectionManager.silent_mode)
        Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(true));
      return flag;
    }

    public static bool SelectAll(List<GameEntity> entities, ISpotGrid selector, bool ignoreDisplayableParam = false, bool fireEvent = true)
    {
      bool flag = false;
      // The loop runs backwards, so entities are added in reverse order. From an empty selection,
      // SelectAll([A,B,C]) stores C,B,A and GetFirst returns C.
      for (int i = entities.Count - 1; i >= 0; --i)
      {
        if (SelectionManager.Select(entities[i], selector, ignoreDisplayableParam, false))
          flag = true;
      }
      if (flag && fireEvent && !SelectionManager.silent_mode)
        Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(true));
      return flag;
    }

    public static bool Deselect(GameEntity entity, ISpotGrid selector, bool removeSelectionFromBackStage = true)
    {
      // The visuals are hidden even when the entity was not selected. The return value only
      // reports whether it was in the list.
      ObjectInteractionHelper.SetSelectorVisible(entity, false, selector);
      ObjectInteractionHelper.SetHotzoneVisible(entity, false);
      bool flag = SelectionManager.mySelectedEntities.Remove(entity);
      SelectionManager.setHoverHighlight(entity, false);
      // Passing false leaves the collider reset and the event to the batch caller.
      if (removeSelectionFromBackStage)
        Game2.Windows.SuppressColliders = false;
      if (flag && removeSelectionFromBackStage && !SelectionManager.silent_mode)
        Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(false));
      return flag;
    }

    public static bool DeselectAll(ISpotGrid selector, bool removeSelectionFromBackStage = true)
    {
      bool flag = false;
      // A snapshot is used so that removals inside Deselect do not shift the indices being
      // iterated.
      List<GameEntity> selectedEntities = SelectionManager.GetAll();
      for (int i = selectedEntities.Count - 1; i >= 0; --i)
      {
        if (SelectionManager.Deselect(selectedEntities[i], selector, false))
          flag = true;
      }
      if (removeSelectionFromBackStage)
        Game2.Windows.SuppressColliders = false;
      if (flag && removeSelectionFromBackStage && !SelectionManager.silent_mode)
        Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(false));
      return flag;
    }

    public static bool DeselectGroup(int type, ISpotGrid selector, bool removeSelectionFromBackStage = true)
    {
      bool flag = false;
      List<GameEntity> selectedEntities = SelectionManager.GetAll();
      for (int index = selectedEntities.Count - 1; index >= 0; --index)
      {
        // Thanks to short-circuit &&, entities on other layer numbers are never passed to
        // Deselect.
        if (selectedEntities[index].a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber() == type && SelectionManager.Deselect(selectedEntities[index], selector, false))
          flag = true;
      }
      if (removeSelectionFromBackStage)
        Game2.Windows.SuppressColliders = false;
      if (flag && removeSelectionFromBackStage && !SelectionManager.silent_mode)
        Game2.Events.fireEvent<SelectionChangedEvent>(new SelectionChangedEvent(false));
      return flag;
    }
  }
}
