/*
 * Shows, for the single selected entity, whether game-object descriptors exist at three key
 * levels. The three levels are the object name alone, the name plus "#" and a sequence, and that
 * string plus "$" and the entity's name key. Each level has its own tile, coloured green when a
 * descriptor is found and red when it is not. A green tile gets a collider and a left-click
 * listener that passes a ".txt" path built from the data folder and the descriptor's file name to
 * PathUtils.A. A red tile loses its collider, so it cannot be clicked.
 */
using Application;
using App.Events;
using Behaviours;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace Editor.Panels
{
  public class DescriptorIndicator : FoldablePanel
  {
    /// <summary>
    /// Layout file loaded into the window panel when the control is created.
    /// </summary>
    private static readonly Str DESCRIPTOR_INDICATOR_PANEL = Str.create("Data/Windows/EditorDescriptorIndicatorPanel");
    /// <summary>
    /// Tile for the lookup keyed by the object name alone.
    /// </summary>
    private MeshAnimatorObject descriptorIndicatorName;
    /// <summary>
    /// Tile for the lookup keyed by name, "#" and sequence.
    /// </summary>
    private MeshAnimatorObject descriptorIndicatorSequence;
    /// <summary>
    /// Tile for the lookup keyed by name, "#", sequence, "$" and name key.
    /// </summary>
    private MeshAnimatorObject descriptorIndicatorObjName;

    /// <summary>
    /// The window panel must be created and added before base.onCreated, because the base clears
    /// its hover collider and looks for a FoldingButton child. The tiles are looked up afterwards,
    /// by name, inside the loaded layout.
    /// </summary>
    protected override void onCreated()
    {
      windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>("DescriptorIndicatorPanel");
      windowPanel.loadFromFile(DESCRIPTOR_INDICATOR_PANEL);
      addChild(windowPanel);
      base.onCreated();
      this.descriptorIndicatorName = getChildByName<MeshAnimatorObject>("DescriptorIndicatorName");
      this.descriptorIndicatorSequence = getChildByName<MeshAnimatorObject>("DescriptorIndicatorSequence");
      this.descriptorIndicatorObjName = getChildByName<MeshAnimatorObject>("DescriptorIndicatorObjName");
    }

    /// <summary>
    /// The `new` modifier hides FoldablePanel.GetWidth and does not override it, so calls through a
    /// FoldablePanel reference still reach the float version. This method does nothing unless
    /// exactly one entity is selected (GetSingle gives null otherwise) and that entity has a
    /// MeshAnimatorComponent. All three tiles are restyled on every call.
    /// </summary>
    public new void GetWidth()
    {
      EntityHandle entities = SelectionManager.GetSingle();
      if (entities == null)
        return;
      MeshAnimatorComponent animationControl = entities.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
      if (animationControl == null)
        return;
      // Same entity as `entities`, fetched again from the selection.
      NameComponent typeControl = SelectionManager.GetSingle().a<NameComponent>(NameComponent.TypeId);
      TransformComponent displayControl = entities.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
      Str catName = displayControl.Target.getName();
      string descriptor;
      // Only a transform target that is a MeshAnimator contributes its current sequence name;
      // anything else falls back to "play0". For example, target name "door" with sequence "open"
      // gives "door#open".
      if (displayControl.Target as MeshAnimator != null)
        descriptor = catName.String + "#" + animationControl.MeshAnimator.getCurrentSequenceName(false);
      else
        descriptor = catName.String + "#" + "play0";
      // Continuing the example with a name key of "k1", the key becomes "door#open$k1".
      string treeObject = descriptor + "$" + typeControl.NameKey();
      GameObjectDescriptor posDescript = Game2.Descriptors.getGameObjectDescriptor(Str.create(treeObject));
      if (posDescript != null)
      {
        // Found: the tile is tinted green over a white-pixel texture and given a collider so that
        // it can receive the click. The file name is captured in the closure at this point.
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.setColor(Color.green);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.updateShader();
        descriptorIndicatorObjName.myMeshAnimator.addCollider(null);
        string fileName = Game2.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(posDescript);
        descriptorIndicatorObjName.myMeshAnimator.setLBClickListener(new Callbacks.Callback(() => PathUtils.A(UnityEngine.Application.dataPath + "/" + fileName + ".txt")));
      }
      else
      {
        // Not found: the tile is tinted red and its collider removed, which drops it from click
        // handling.
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.setColor(Color.red);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        descriptorIndicatorObjName.myMeshAnimator.rendererHolder.updateShader();
        descriptorIndicatorObjName.myMeshAnimator.removeCollider();
      }

      // Second level: the same lookup without the "$" name-key suffix.
      posDescript = Game2.Descriptors.getGameObjectDescriptor(Str.create(descriptor));
      if (posDescript != null)
      {
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.setColor(Color.green);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.updateShader();
        descriptorIndicatorSequence.myMeshAnimator.addCollider(null);
        string fileName = Game2.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(posDescript);
        descriptorIndicatorSequence.myMeshAnimator.setLBClickListener(new Callbacks.Callback(() => PathUtils.A(UnityEngine.Application.dataPath + "/" + fileName + ".txt")));
      }
      else
      {
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.setColor(Color.red);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        descriptorIndicatorSequence.myMeshAnimator.rendererHolder.updateShader();
        descriptorIndicatorSequence.myMeshAnimator.removeCollider();
      }

      // Base level: the lookup uses the object name Str directly.
      posDescript = Game2.Descriptors.getGameObjectDescriptor(catName);
      if (posDescript != null)
      {
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.setColor(Color.green);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.updateShader();
        this.descriptorIndicatorName.myMeshAnimator.addCollider(null);
        string fileName = Game2.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(posDescript);
        this.descriptorIndicatorName.myMeshAnimator.setLBClickListener(new Callbacks.Callback(() => PathUtils.A(UnityEngine.Application.dataPath + "/" + fileName + ".txt")));
      }
      else
      {
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.setColor(Color.red);
        ResourceHandle<Texture> whiteTile = Game2.Profile.Load<Texture>(SystemStrings.str_whitePixelPath);
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.setTexture(whiteTile.Asset());
        this.descriptorIndicatorName.myMeshAnimator.rendererHolder.updateShader();
        this.descriptorIndicatorName.myMeshAnimator.removeCollider();
      }
    }
  }
}
