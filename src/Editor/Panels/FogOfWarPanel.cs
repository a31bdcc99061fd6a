/*
 * Lets the editor paint fog-of-war alpha layers onto the bound entity's mesh. BindData attaches
 * the panel to an entity's MeshAnimator and builds one FowLayerComponent row for each fog layer
 * that already exists. The rows call back into SelectLayer, RemoveLayer, updateLayerColor and
 * GetHeight. While the brush checkbox is on, onUpdateEvent moves the brush circles with the mouse,
 * and drawOnCollision writes per-vertex alpha into the selected layer. GetHeight then rebuilds the
 * mesh vertex colours from the layers. myColorsList and the animator's layer list are kept in the
 * same order, and myLayerSelectedIndex must point into both before GetHeight runs.
 */
using System;
using System.Collections.Generic;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils.draw;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Application;
using Game;
using Gameplay;
using Behaviours;
using EditorWindows;

namespace Editor.Panels
{
	public class FogOfWarPanel : FoldablePanel
	{
		/// <summary>
		/// Unity input axis read each frame in brush mode to resize the brush.
		/// </summary>
		private const string MouseScrollAxis = "Mouse ScrollWheel";

		private NICheckbox myEnableFOWCheckbox;
		private NICheckbox mySeeAllFOWCheckbox;
		private NICheckbox myDebugFOWCheckbox;
		private NICheckbox myShowFinalCheckbox;
		/// <summary>
		/// Brush-mode checkbox; while it is checked, mouse input paints the selected layer.
		/// </summary>
		private NICheckbox rBrushSizeSpinControl;
		private NISpinControl myBrushSizeSpinControl;
		private NISpinControl myBorderSizeSpinControl;
		private RendererHolder myRendererHolder;
		private MeshAnimator myEditorPlayerMeshAnimator;
		private NIButtonMesh myAddButton;
		private DisplayObject myLayerContainer;
		private int myLayerSelectedIndex;
		/// <summary>
		/// Static, so every instance of the panel shares one brush object; it is null while brush
		/// mode is off.
		/// </summary>
		private static BaseObject myBrushTransform;

		protected override void onCreated()
		{
			componentName = "FOWComponent";
			registerForUpdates();
			
			windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
			windowPanel.loadFromFile(PanelPath);

			addChild(windowPanel,Vector3.zero,false);
			
			
			base.onCreated();
			// Controls are looked up only after the panel layout has been loaded and added as a
			// child.
			myBrushSizeSpinControl = getChildByName<NISpinControl>("BrushSizeSpinControl");
			myBorderSizeSpinControl = getChildByName<NISpinControl>("BorderSizeSpinControl");
			myEnableFOWCheckbox = getChildByName<NICheckbox>("EnableFOWCheckbox");
			mySeeAllFOWCheckbox = getChildByName<NICheckbox>("SeeAllFOWCheckbox");
			myDebugFOWCheckbox = getChildByName<NICheckbox>("BorderCheckbox");
			myShowFinalCheckbox = getChildByName<NICheckbox>("showFinalCheckbox");
			rBrushSizeSpinControl = getChildByName<NICheckbox>("BrushCheckbox");
			myAddButton = getChildByName<NIButtonMesh>("AddFOWLayerButton");
			myLayerContainer = getChildByName<DisplayObject>("LayerContainer");

			
			myBrushSizeSpinControl.setOnValueChangeDelegate(myBrushSizeChanged);
			myBorderSizeSpinControl.setOnValueChangeDelegate(myBorderSizeChanged);
			myEnableFOWCheckbox.addListener(onEnableFOWChanged);
			mySeeAllFOWCheckbox.addListener(onSeeAllFOWChanged);
			myDebugFOWCheckbox.addListener(onDebugFOWChanged);
			myShowFinalCheckbox.addListener(onShowFinalFOWChanged);
			rBrushSizeSpinControl.addListener(onBrushChecked);
			myAddButton.addListener(onAddPressed);
			
		}
		
		/// <summary>
		/// Brush mode is allowed only in FOW mode; otherwise the box is unchecked again. Turning it
		/// on draws the brush circles, suppresses selection events so clicks paint instead of
		/// selecting, and unfreezes all entities. Turning it off restores selection events, reloads
		/// layer settings and destroys the brush object.
		/// </summary>
		private void onBrushChecked(NIButtonBase pBase)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode() != MeshAnimator.Mode.FOW)
			{
				rBrushSizeSpinControl.setChecked(false);
				return;
			}
			
			if (rBrushSizeSpinControl.isChecked())
			{
				createSpinCircles(((int) myBrushSizeSpinControl.getValue()));	
				SelectionManager.SetEventSuppressed(true);
				LayerManager.UnfreezeAllEntities();
			}
			else
			{
				SelectionManager.SetEventSuppressed(false);
				LayerManager.LoadLayerSettings();
				
				if (myBrushTransform!=null)
				{
					myBrushTransform.destroy();
					myBrushTransform = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds the brush gizmo as an inner circle of radius brush/10 and an outer circle of
		/// radius (brush+border)/10, the same radii drawOnCollision paints with. For brush 10 and
		/// border 5 the radii are 1.0 and 1.5. The outer circle is parented to the inner one, so
		/// rotating the inner circle turns both.
		/// </summary>
		private void createSpinCircles(int pBrushSize)
		{
			if (myBrushTransform!=null)
				myBrushTransform.destroy();
			
			myBrushTransform = BaseObject.createObject<BaseObject>(null, true);
			
			LineRenderer rBrushCircle = DrawUtils.createCircle(((float) pBrushSize) / 10f, 0.01f);
			rBrushCircle.transform.SetParent(myBrushTransform.transform);
			
			LineRenderer rBorderCircle = DrawUtils.createCircle(((float) pBrushSize + myBorderSizeSpinControl.getValue()) / 10f, 0.01f);
			rBorderCircle.transform.SetParent(rBrushCircle.transform);
				
			rBrushCircle.transform.localRotation = Quaternion.Euler(-90f,0f,0f);
		}

		/// <summary>
		/// Recomposes the mesh vertex colours from the fog layers. The buffer starts as opaque
		/// black, and layers whose eye checkbox is checked are skipped. The colours buffer and each
		/// layer array share the vertex index s, so each layer array is expected to hold one entry
		/// per vertex.
		/// </summary>
		public void GetHeight()
		{
			Color32[] rColors32 = myEditorPlayerMeshAnimator.getFOWColorsBuffer();
			
			for (int i=0; i< rColors32.Length; ++i)
				rColors32[i] = Color.black;

			// Final view: each vertex keeps the lowest alpha of all shown layers, which is the
			// least fog. Layers at 0.8 and 0.3 give bytes 204 and 76, so 76 is kept.
			if (myShowFinalCheckbox.isChecked())
			{
				int rCount = myEditorPlayerMeshAnimator.getFOWColorLayersCount();
				for (int z=0; z<rCount;++z)
				{
					if (myColorsList[z].IsVisible())
						continue;
						
					float[] rAlhaArray = myEditorPlayerMeshAnimator.getFOWColorLayer(z);
					for (int s=0; s< rAlhaArray.Length; ++s)
					{
						float rCurrentLayerAlpha = rAlhaArray[s];
						if (rColors32[s].a > (byte) (rCurrentLayerAlpha*255))
							rColors32[s].a= (byte) (rCurrentLayerAlpha*255);
					}
				}
				
				myEditorPlayerMeshAnimator.getMesh().colors32 = rColors32;
				return;
			}
			
			
			
			// Colour for the selected layer; it stays black unless see-all is on and that layer is
			// shown.
			Color rInternalOverLayerColor = Color.black;
			if (mySeeAllFOWCheckbox.isChecked())
			{
				int rCount = myEditorPlayerMeshAnimator.getFOWColorLayersCount();
			
				// Shown layers other than the selected one are painted in their own colour
				// wherever their alpha is below 1. A later layer overwrites an earlier one at the
				// same vertex.
				for (int z=0; z<rCount;++z)
				{
					if (z == myLayerSelectedIndex || myColorsList[z].IsVisible())
						continue;
			
					float[] rAlhaArray = myEditorPlayerMeshAnimator.getFOWColorLayer(z);
					for (int s=0; s< rAlhaArray.Length; ++s)
					{
						float rCurrentLayerAlpha = rAlhaArray[s];
						
						if (rCurrentLayerAlpha < 1f)
						{
							rColors32[s]=myColorsList[z].GetLayerColor();
							rColors32[s].a=(byte) (rCurrentLayerAlpha*255);
						}
					}
				}
				
				if (!myColorsList[myLayerSelectedIndex].IsVisible())
					rInternalOverLayerColor = myColorsList[myLayerSelectedIndex].GetLayerColor();
			}
			
			// The selected layer is applied last, so it is drawn over all the others.
			if (!myColorsList[myLayerSelectedIndex].IsVisible())
			{
				float[] rAlhaArray = myEditorPlayerMeshAnimator.getFOWColorLayer(myLayerSelectedIndex);
				for (int s=0; s< rAlhaArray.Length; ++s)
				{
					float rCurrentLayerAlpha = rAlhaArray[s];
					
					if (rCurrentLayerAlpha < 1f)
					{
						rColors32[s]=rInternalOverLayerColor;
						rColors32[s].a=(byte) (rCurrentLayerAlpha*255);
					}
				}	
			}
			
			myEditorPlayerMeshAnimator.getMesh().colors32 = rColors32;
		}

		private static readonly Str PanelPath = Str.create(@"Data/Windows/EditorFOWComponentPanel");
		
		/// <summary>
		/// Leaving FOW mode is refused: the error is logged and the checkbox is set back to
		/// checked. Entering FOW mode switches the animator, sets up its FOW info and creates a
		/// first black layer if none exists.
		/// </summary>
		private void onEnableFOWChanged(NIButtonBase pBase)
		{
			if (myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
			{
				Debug.LogError("Reverse from FOW does not implemented yet");
				myEnableFOWCheckbox.setChecked(myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW);
			}
			else
			{
				if (myEnableFOWCheckbox.isChecked())
				{
					myEditorPlayerMeshAnimator._sys_setMode(MeshAnimator.Mode.FOW);
					myEditorPlayerMeshAnimator._sys_setFOWInfo();

					if (myColorsList.Count == 0)
						createLayer(Color.black,false);
				}
			}
		}
		
		/// <summary>
		/// Redraws the circles only when a renderer is bound and the animator is in FOW mode; the
		/// size is read back from the spin control.
		/// </summary>
		private void myBrushSizeChanged(float pFloat)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW && myRendererHolder != null)
				createSpinCircles(((int) myBrushSizeSpinControl.getValue()));
		}

		private void myBorderSizeChanged(float pFloat)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
				createSpinCircles(((int) myBrushSizeSpinControl.getValue()));
		}

		private void onShowFinalFOWChanged(NIButtonBase pBase)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode()==MeshAnimator.Mode.FOW)
				GetHeight();
		}

		private void onSeeAllFOWChanged(NIButtonBase pBase)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode()==MeshAnimator.Mode.FOW)
				GetHeight();
		}

		private void onDebugFOWChanged(NIButtonBase pBase)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode()==MeshAnimator.Mode.FOW)
			{
				// Flips the renderer's debug flag on each change and then reapplies the shader.
				myEditorPlayerMeshAnimator.rendererHolder.debugFOW = !myEditorPlayerMeshAnimator.rendererHolder.debugFOW;
				myEditorPlayerMeshAnimator.rendererHolder.updateShader();
			}
		}
		
		private void onAddPressed(NIButtonBaseMesh b)
		{
			if (myEditorPlayerMeshAnimator!=null && myEditorPlayerMeshAnimator.getMode()==MeshAnimator.Mode.FOW)
				onAddClicked(false);	
		}
		
        /// <summary>
        /// Default colour for each new layer, chosen by how many layers already exist.
        /// </summary>
        private static readonly Color[] LayerColors = new Color[]
        {
	        Color.black,
            Color.blue,
            Color.cyan,
            Color.green,
            Color.magenta,
            Color.red,
            Color.yellow,
        };
        
        /// <summary>
        /// Picks the next palette colour; from the eighth layer on, each new layer is white. With
        /// three layers present, the new one is green.
        /// </summary>
        private void onAddClicked(bool pIsFolded)
        {
	        int rCount = myColorsList.Count;

	        Color rColor = Color.white;
	        
	        if (rCount < LayerColors.Length)
		        rColor = LayerColors[rCount];

	        createLayer(rColor, pIsFolded);
        }
        
        /// <summary>
        /// Adds a UI row and makes it the selected layer. Rows stack downward 0.42 units apart.
        /// With pIsFolded true, only the row is built, for a layer the animator already holds.
        /// Otherwise a new animator layer is added and the mesh is repainted.
        /// </summary>
        private void createLayer(Color pColor, bool pIsFolded)
        {
	        myLayerSelectedIndex = myColorsList.Count;
	        
	        FowLayerComponent rLayer = FowLayerComponent.Create(myColorsList.Count, pColor, this);
	        
	        myColorsList.Add(rLayer);
	        myLayerContainer.addChild(rLayer, new Vector3(0f, myCurrentLayerOffset, 0f),false);
	        myCurrentLayerOffset -= 0.42f;

	        
	        Vector3[] rVectors = myEditorPlayerMeshAnimator.getMesh().vertices;

	        float[] rAlha = new float[rVectors.Length];
	        
	        for (int i=0; i<rVectors.Length; ++i)
		        rAlha[i] = 1f;


	        if (!pIsFolded)
	        {
		        myEditorPlayerMeshAnimator.addFOWLayer();
		        GetHeight();
	        }
        }
        
		/// <summary>
		/// Y offset for the next layer row; reset and rebuildFoldingLayer set it back to 0.
		/// </summary>
		private float myCurrentLayerOffset = 0f;

		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();
			
			// Brush handling runs only in brush mode, while the mouse is not captured by UI and
			// the animator's window accepts events.
			if (!rBrushSizeSpinControl.isChecked() || Game2.Windows.isMouseLockedByUI() || !Game2.Windows.isWindowAccessibleForEvents(myEditorPlayerMeshAnimator))
				return;
			
			float rMouseAxis = Input.GetAxis(MouseScrollAxis);

			// Scrolling up shrinks the brush by 1, down to a minimum of 1. Scrolling down grows it
			// by 1, up to a maximum of 999. From 10, one step up gives 9.
			if (rMouseAxis > 0f)
			{
				int rNewValue = ((int) myBrushSizeSpinControl.getValue())-1;
				
				if (rNewValue < 1)
					rNewValue = 1;
					
				myBrushSizeSpinControl.setValue(rNewValue, true);
			}
			else if (rMouseAxis < 0f)
			{
				int rNewValue = ((int) myBrushSizeSpinControl.getValue())+1;
						
				if (rNewValue > 999)
					rNewValue = 999;
				
				myBrushSizeSpinControl.setValue(rNewValue, true);
			}
			
			
			// Moves the brush gizmo under the mouse in x and y and keeps its current z.
			Vector3 rMousePosition = WindowManager.getMousePoint();
					
			rMousePosition = Game2.GameCamera().ScreenToWorldPoint(rMousePosition);

			myBrushTransform.transform.position = new Vector3(rMousePosition.x,rMousePosition.y,myBrushTransform.transform.position.z);
			
			// Painting touches only the selected layer, and only while its eye checkbox is
			// unchecked. The left button clears fog unless an object is being dragged; the right
			// button restores fog.
			if (!myColorsList[myLayerSelectedIndex].IsVisible())
			{
				if (BaseObject.DraggedObject == null && Game2.Windows.isLBPressed())
					drawOnCollision(true);
				else if (Game2.Windows.isRBPressed())
					drawOnCollision(false);
			}
		}
		
		/// <summary>
		/// Paints into the selected layer around the point the camera ray hits; if the top UI
		/// collision is a different collider, nothing is painted. With pPlus, alpha becomes 0
		/// inside the brush radius and ramps up to the border radius, never raising a value that is
		/// already lower. Without pPlus, each vertex inside the border radius gets alpha 1.
		/// </summary>
		private void drawOnCollision(bool pPlus)
		{
	        RaycastHit rDraggingRaycastHit;
	        
			if (Physics.Raycast(Game2.GameCamera().ScreenPointToRay(WindowManager.getMousePoint()), out rDraggingRaycastHit, Mathf.Infinity))
			{
				Collider rHitCollider = Game2.Windows.getTopCollision().collider;
				
				if (rHitCollider!=null && rHitCollider != rDraggingRaycastHit.collider)
					return;
				

				float[] rAlhaArray = myEditorPlayerMeshAnimator.getFOWColorLayer(myLayerSelectedIndex);
				Transform rObjTransform = myEditorPlayerMeshAnimator.transform;

				float rBrushSize = (myBrushSizeSpinControl.getValue())/10;
				float rBorderSize = (myBrushSizeSpinControl.getValue()+myBorderSizeSpinControl.getValue())/10;
								
				
				// Width of the soft ring. In the ramp branch the distance is at least the brush
				// radius and below the border radius, so this width is then above zero.
				float rBrushDistanceSpan = rBorderSize - rBrushSize;
				float rBorderDistanceSPQR = rBorderSize*rBorderSize;
				
				Vector3[] rVertices = myEditorPlayerMeshAnimator.getMesh().vertices;

				// Squared world distances are compared first, so the square root is taken only for
				// vertices inside the border.
				for (int i = 0; i < rVertices.Length; i++)
				{
					Vector3 rDispposition = rObjTransform.TransformPoint(rVertices[i]) - rDraggingRaycastHit.point;
					
					if (rDispposition.sqrMagnitude  < rBorderDistanceSPQR)
					{
						float rProgress = rAlhaArray[i];
						rAlhaArray[i] = 1;
						
						if (pPlus)
						{
							float rDistance = rDispposition.magnitude;
							if (rDistance < rBrushSize)
								rProgress = 0f;
							else
							{
								// Example: brush 10 and border 5 give radii 1.0 and 1.5. A vertex
								// 1.25 away gets 0.25/0.5 = 0.5, which is kept only if it is lower
								// than its old alpha.
								float rDistanceClamped = rDistance - rBrushSize;
								rProgress = Mathf.Min(rProgress,rDistanceClamped/rBrushDistanceSpan);
							}
						}
						else
							rProgress = 1f;
						
						rAlhaArray[i] = rProgress;
					}
				}	

				GetHeight();
			}
		}
		/// <summary>
		/// Layer rows, in the same order as the animator's fog layers.
		/// </summary>
		private readonly List<FowLayerComponent> myColorsList = new List<FowLayerComponent>();
		
		
		/// <summary>
		/// Destroys every layer row, clears the list and restores selection events.
		/// </summary>
		public override void reset()
		{
			base.reset();
			
			myCurrentLayerOffset = 0f;
			myRendererHolder = null;
			
			int rCount = myColorsList.Count;
			
			for (int i=0; i<rCount; ++i)
				myColorsList[i].destroy();
				
			myColorsList.Clear();
			
			SelectionManager.SetEventSuppressed(false);
		}

		/// <summary>
		/// Returns false when the entity lacks a mesh animator, colour settings, a transform with a
		/// target, or a renderer. When the panel is folded it returns true without touching the
		/// controls. Otherwise the controls get their saved defaults (brush 10, border 5) and brush
		/// mode is off. In FOW mode, one row is rebuilt for each existing layer, which leaves the
		/// last layer selected.
		/// </summary>
		public bool BindData(EntityHandle pEntity)
		{
			reset();
			
			MeshAnimatorComponent rMeshComponent = pEntity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			
			if (rMeshComponent == null)
				return false;
			
			myEditorPlayerMeshAnimator = rMeshComponent.MeshAnimator();
			
			RendererColorSettings rColorSettings = pEntity.GetComponent<RendererColorSettings>(RendererColorSettings.TypeId);
			TransformComponent rTransform = pEntity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);

			if (rColorSettings == null || rTransform == null || rTransform.Target() == null || rColorSettings.Renderer == null)
				return false;
			
			myRendererHolder = rColorSettings.Renderer;
			
			if (base.UpdateFolded())
				return true;
			
			myBrushSizeSpinControl.setValue( LevelEditorConfig.GetInt("FOWBrushSize",10),false);
			myBorderSizeSpinControl.setValue( LevelEditorConfig.GetInt("FOWBorderSize",5), false);
			myEnableFOWCheckbox.setChecked(myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW);
			rBrushSizeSpinControl.setChecked(false);
			mySeeAllFOWCheckbox.setChecked(true);
			myDebugFOWCheckbox.setChecked(false);
			myShowFinalCheckbox.setChecked(false);
			
			if (myEditorPlayerMeshAnimator.getMode() == MeshAnimator.Mode.FOW)
			{
				int rCount = myEditorPlayerMeshAnimator.getFOWColorLayersCount();
				for (int i=0; i<rCount; ++i)
					onAddClicked(true);

				GetHeight();
			}
			
			return true;
		}

		/// <summary>
		/// Deletes the row and the matching animator layer, then renumbers the remaining rows so
		/// their stored indices match their list positions again, and selects layer 0. The repaint
		/// is skipped when no layers are left, because GetHeight indexes the selected row.
		/// </summary>
		public void RemoveLayer(int pLayerIndex)
		{
			myColorsList[pLayerIndex].destroy();
			myColorsList.RemoveAt(pLayerIndex);
			rebuildFoldingLayer();

			myEditorPlayerMeshAnimator.removeFOWLayer(pLayerIndex);
			
			myLayerSelectedIndex = 0;
			if (myColorsList.Count > 0)
				GetHeight();
		}
		
		/// <summary>
		/// Makes one row the only checked layer, turns brush mode on through onBrushChecked and
		/// repaints.
		/// </summary>
		public void SelectLayer(int pLayerIndex)
		{
			int rCount = myColorsList.Count;
			for (int i=0; i<rCount; ++i)
				myColorsList[i].Deselect();

			
			myColorsList[pLayerIndex].Select();
			myLayerSelectedIndex = pLayerIndex;
			
			rBrushSizeSpinControl.setChecked(true);
			onBrushChecked(rBrushSizeSpinControl);
			GetHeight();
		}

		/// <summary>
		/// Repaints the whole mesh so the new layer colour shows.
		/// </summary>
		public void updateLayerColor(int myIndex)
		{
			GetHeight();
		}

		/// <summary>
		/// Restacks the rows from y 0 and rewrites each row's index to its list position.
		/// </summary>
		private void rebuildFoldingLayer()
		{
			myCurrentLayerOffset = 0f;
			int rCount = myColorsList.Count;
			for (int i=0; i<rCount; ++i)
			{
				myColorsList[i].transform.localPosition = new Vector3(0f, myCurrentLayerOffset, 0f);
				myColorsList[i].SetLayerIndex(i);
				myCurrentLayerOffset -= 0.42f;
			}
		}
	}
}
