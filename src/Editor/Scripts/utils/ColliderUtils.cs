/*
 * Applies editor interaction to an entity through its SpotComponent's Spot when it has one, and
 * through its TransformComponent's target otherwise. The helpers toggle hover colliders, attach
 * child objects, wire click, drag and hover callbacks, and set hotzone alpha. They also rebuild or
 * remove dot spots through an ISpotGrid pool and show or hide a "selector" marker.
 * SelectionManager calls SetSelectorVisible and SetHotzoneVisible when selecting and deselecting.
 */
using App.Trees;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.spots;
using ni.ui.dragdrop;
using System.Collections.Generic;

namespace Game
{
  public static class ObjectInteractionHelper
  {
    /// <summary>
    /// Enabling reuses an existing hover collider or adds a new one. Disabling only switches off an
    /// existing collider and never creates one.
    /// </summary>
    public static void SetHoverEnabled(EntityHandle behavoir, bool on)
    {
      SpotComponent spotComponent = behavoir.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
      if (spotComponent != null)
      {
        UnityEngine.Collider hoverCollider = spotComponent.Spot.getHoverCollider();
        if ((UnityEngine.Object) hoverCollider != (UnityEngine.Object) null)
        {
          hoverCollider.enabled = on;
          return;
        }
        if (!on)
          return;
        spotComponent.Spot.addCollider();
      }
      else
      {
        TransformComponent transformComponent = behavoir.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
        if (transformComponent == null)
          return;
        BaseObject baseObject = transformComponent.Target;
        UnityEngine.Collider hoverCollider = baseObject.getHoverCollider();
        if ((UnityEngine.Object) hoverCollider != (UnityEngine.Object) null)
        {
          hoverCollider.enabled = on;
        }
        else
        {
          if (!on)
            return;
          baseObject.addCollider(null);
        }
      }
    }

    /// <summary>
    /// Prefers the Spot. If the entity has neither a spot nor a transform component, nothing is
    /// attached.
    /// </summary>
    public static void AddSpot(EntityHandle behavoir, Spot icon)
    {
      SpotComponent spotComponent = behavoir.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
      if (spotComponent != null)
      {
        spotComponent.Spot.addChild((BaseObject) icon);
      }
      else
      {
        TransformComponent transformComponent = behavoir.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
        if (transformComponent == null)
          return;
        transformComponent.Target.addChild((BaseObject) icon);
      }
    }

    /// <summary>
    /// The spot path assigns the click delegate field, while the transform path uses
    /// setLBClickListener. Drag and drop is enabled in both cases.
    /// </summary>
    public static void SetupInteraction(EntityHandle behavoir, Callbacks.Callback onSelect, Callbacks.Callback onBeginDrag, DragDropHelper.DragDelegate dragDelegate, Callbacks.Callback onStopDrag, Callbacks.Callback onHoverEnter, Callbacks.Callback onHoverLeave)
    {
      SpotComponent spotComponent = behavoir.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
      if (spotComponent != null)
      {
        spotComponent.Spot.myClickDelegate = onSelect;
        spotComponent.Spot.setDDListeners(onBeginDrag, dragDelegate, onStopDrag);
        spotComponent.Spot.addOnHoverEnterDelegate(onHoverEnter);
        spotComponent.Spot.addOnHoverLeaveDelegate(onHoverLeave);
        spotComponent.Spot.enableDD(true);
      }
      else
      {
        TransformComponent transformComponent = behavoir.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
        if (transformComponent == null)
          return;
        BaseObject baseObject = transformComponent.Target;
        baseObject.setLBClickListener(onSelect);
        baseObject.setDDListeners(onBeginDrag, dragDelegate, onStopDrag);
        baseObject.enableDD(true);
        baseObject.addOnHoverEnterDelegate(onHoverEnter);
        baseObject.addOnHoverLeaveDelegate(onHoverLeave);
      }
    }

    /// <summary>
    /// Clears the grid's pool, destroying its spots from last to first, and clears its selected
    /// dot. It then hands each of the entity's dots to the grid's `a`. Entities without a
    /// DotManager are skipped.
    /// </summary>
    public static void RebuildDots(EntityHandle behavoir, ISpotGrid venueUtils)
    {
      DotManager dotManager = behavoir.a<DotManager>(DotManager.TypeId);
      if (dotManager == null)
        return;
      IndexedList<Spot> destroyObjectList = venueUtils.GetSpotPool();
      for (int index = destroyObjectList.A() - 1; index >= 0; --index)
      {
        destroyObjectList.A(index).destroy();
      }
      destroyObjectList.b();
      if (venueUtils != null)
      {
        venueUtils.ClearSelectedDot();
      }
      ReadOnlyList<Dot> entityList = dotManager.GetDots();
      for (int index = 0; index < entityList.A(); ++index)
      {
        venueUtils.a(behavoir, entityList.b(index));
      }
    }

    /// <summary>
    /// Showing adds a spot per dot through the grid's `a` without clearing first. Hiding does the
    /// same teardown as RebuildDots. Nothing happens without a DotManager or a grid.
    /// </summary>
    public static void SetDotsVisible(EntityHandle behavoir, bool displayDotsAllow, ISpotGrid venueUtils)
    {
      DotManager dotManager = behavoir.a<DotManager>(DotManager.TypeId);
      if (dotManager == null || venueUtils == null)
        return;
      ReadOnlyList<Dot> entityList = dotManager.GetDots();
      if (displayDotsAllow)
      {
        for (int index = 0; index < entityList.A(); ++index)
        {
          venueUtils.a(behavoir, entityList.b(index));
        }
      }
      else
      {
        IndexedList<Spot> destroyObjectList = venueUtils.GetSpotPool();
        for (int index = destroyObjectList.A() - 1; index >= 0; --index)
        {
          destroyObjectList.A(index).destroy();
        }
        destroyObjectList.b();
        if (venueUtils != null)
        {
          venueUtils.ClearSelectedDot();
        }
      }
    }

    public static void SetHotzoneVisible(GameEntity tableActor, bool on)
    {
      // Hiding always applies, but showing applies only when "ShowHotzoneCheckbox" is on. Only
      // hotzone parts change: alpha is 0.5 when shown and 0 when hidden.
      if (!on || LevelEditorConfig.GetBool("ShowHotzoneCheckbox", false))
      {
        MeshAnimatorComponent animatorComponent = tableActor.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
        if (animatorComponent == null || (UnityEngine.Object) animatorComponent.MeshAnimator == (UnityEngine.Object) null)
          return;
        List<SequencePart> parts = animatorComponent.MeshAnimator.getParts();
        for (int index = 0; index < parts.Count; ++index)
        {
          if (parts[index].mySequencePart.PartType == PartTypeEnum.hotzone)
          {
            if (on)
              parts[index].mySequencePart.rendererHolder.setAlpha(0.5f);
            else
              parts[index].mySequencePart.rendererHolder.setAlpha(0.0f);
            parts[index].mySequencePart.rendererHolder.updateShader();
          }
        }
      }
    }

    /// <summary>
    /// The clone gets hover enabled and is placed at the source position plus the offset. The
    /// default zero offset puts it exactly on the source; z is not touched.
    /// </summary>
    public static GameEntity CloneWithOffset(GameEntity behavoir, UnityEngine.Vector2 offset = default (UnityEngine.Vector2))
    {
      TransformComponent sourceTransform = behavoir.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      GameEntity clone = ni.utils.EntityUtils.cloneEntity(behavoir);
      SetHoverEnabled(clone, true);
      TransformComponent cloneTransform = clone.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      cloneTransform.PosX = sourceTransform.PosX + offset.x;
      cloneTransform.PosY = sourceTransform.PosY + offset.y;
      return clone;
    }

    /// <summary>
    /// For a spot entity, showing adds a child Spot named "selector" (setup 0.26, type 3) at z
    /// 0.001, and hiding destroys the child found by that name. With a grid, a spot entity's dots
    /// follow `on` and the method returns. Otherwise dots are toggled only for entities with a
    /// MeshAnimatorComponent, and SetDotsVisible itself returns early when there is no grid.
    /// </summary>
    public static void SetSelectorVisible(EntityHandle tableActor, bool on, ISpotGrid venueUtils)
    {
      SpotComponent spotComponent = tableActor.a<SpotComponent>(SpotComponent.SpotComponentTypeId);
      if (spotComponent != null)
      {
        if (on)
        {
          Spot entity = BaseObject.createObject<Spot>(null, true);
          entity.name = "selector";
          entity.setup(0.26f, false);
          entity.setType(3);
          spotComponent.Spot.addChild((BaseObject) entity);
          entity.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, 0.001f);
        }
        else
        {
          Spot childByName = spotComponent.Spot.getChildByName<Spot>("selector");
          if ((UnityEngine.Object) childByName != (UnityEngine.Object) null)
            childByName.destroy();
        }
        if (venueUtils != null)
        {
          SetDotsVisible(tableActor, on, venueUtils);
          return;
        }
      }
      if (tableActor.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId) == null)
        return;
      SetDotsVisible(tableActor, on, venueUtils);
    }
  }
}
