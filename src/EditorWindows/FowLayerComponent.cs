/*
 * One row in the fog-of-war panel's layer list, holding a layer's index, colour and eye toggle.
 * Create loads the layout, and init then sets the index, label and colour. User actions call back
 * into the owning FogOfWarPanel: the layer checkbox selects the layer, a picked colour triggers a
 * repaint, the delete button removes the layer, and the eye checkbox triggers a repaint. The panel
 * rewrites myLayerIndex through SetLayerIndex when rows are removed.
 */
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Application;
using App.Events;
using Editor.Panels;

namespace EditorWindows
{
	public class FowLayerComponent : UIWindowBaseObject
	{
		private FogOfWarPanel myPanel;
		private TextObjectTMP myLabel;
		private NICheckbox myLayerCheckbox;
		private NICheckbox myEyeCheckbox;
		private MeshAnimatorObject myColorIndicator;
		private NIButton myColorPickerButton;
		private NIButtonMesh myDeleteButton;
		/// <summary>
		/// This row's position in the panel's list, passed back to SelectLayer and RemoveLayer.
		/// </summary>
		private int myLayerIndex;
		public int GetLayerIndex()
		{
			return myLayerIndex;
		}

		public void SetLayerIndex(int pLayerIndex)
		{
			myLayerIndex = pLayerIndex;
		}

		public Color GetLayerColor()
		{
			return myColor;
		}
		
		public static FowLayerComponent Create(int pIndex, Color pColor, FogOfWarPanel pEditorFOWComponentPanel)
		{
			FowLayerComponent rLayer = Game2.Windows.createAsControl<FowLayerComponent>("FOWLayerComponent");
			rLayer.loadFromFile(LayoutPath);
			rLayer.init(pIndex, pColor, pEditorFOWComponentPanel);
			return rLayer;
		}

		private static readonly Str LayoutPath = Str.create(@"Data/windows/EditorFOWLayerComponent");

		/// <summary>
		/// Needs myLabel and myColorIndicator from onCreated. The label reads "fow" plus the index,
		/// e.g. fow2.
		/// </summary>
		private void init(int pIndex, Color pColor, FogOfWarPanel pEditorFOWComponentPanel)
		{
			myLayerIndex = pIndex;
			myPanel = pEditorFOWComponentPanel;
			myLabel.setTextAsIs("fow"+pIndex);
			
			myColor = pColor;
			updateColor();
		}

		protected override void onCreated()
		{
			base.onCreated();
			
			myLabel = getChildByName<TextObjectTMP>("LayerLabel");
			myColorIndicator = getChildByName<MeshAnimatorObject>("ColorIndicator");
			myColorPickerButton = getChildByName<NIButton>("ColorPickerButton");
			myDeleteButton = getChildByName<NIButtonMesh>("DeleteButton");
			myLayerCheckbox = getChildByName<NICheckbox>("FOWLayerCheckbox");
			myEyeCheckbox = getChildByName<NICheckbox>("eyeCheckbox");
			// A white texture lets the indicator show the layer colour unchanged.
			ResourceHandle<Texture> rWhiteTex = Game2.Profile.LoadResource<Texture>(SystemStrings.str_whitePixelPath);
			myColorIndicator.myMeshAnimator.rendererHolder.setTexture(rWhiteTex.Asset());
			updateColor();
			myLayerCheckbox.getRenderer().color = new Color(211f,211f,211f);
			
			
			myColorPickerButton.addListener(onColorPickClicked);
			myDeleteButton.addListener(onDeletePressed);
			myLayerCheckbox.addListener(onSelectLayer);
			myEyeCheckbox.addListener(onSeeLayerChanged);
		}

		private Color myColor = Color.white;

		private void onColorPickClicked(NIButtonBase pNIButtonBase)
		{
			ColorPickerWindow.create(myColor, onColorSelected);
		}

		private void onColorSelected(Color pColor)
		{
			myColor=pColor;
			updateColor();
			
			myPanel.updateLayerColor(myLayerIndex);
		}

		private void onDeletePressed(NIButtonBaseMesh pButton)
		{
			myPanel.RemoveLayer(myLayerIndex);
		}

		/// <summary>
		/// Tints the indicator with the layer colour, reapplies its shader and removes its
		/// collider.
		/// </summary>
		private void updateColor()
		{
			myColorIndicator.myMeshAnimator.rendererHolder.setColor(myColor);
			myColorIndicator.myMeshAnimator.rendererHolder.updateShader();
			myColorIndicator.myMeshAnimator.removeCollider();
		}
		
		/// <summary>
		/// Works as a radio button: clicking a checked box checks it again. Checking calls
		/// SelectLayer, which unchecks all other rows.
		/// </summary>
		private void onSelectLayer(NIButtonBase pNIButtonBase)
		{
			if (myLayerCheckbox.isChecked())
				myPanel.SelectLayer(myLayerIndex);
			else
				myLayerCheckbox.setChecked(true);
		}

		public void Deselect()
		{
			myLayerCheckbox.setChecked(false);
		}
		
		public void Select()
		{
			myLayerCheckbox.setChecked(true);
		}


		/// <summary>
		/// Any change to the eye checkbox repaints the whole mesh.
		/// </summary>
		private void onSeeLayerChanged(NIButtonBase pNIButtonBase)
		{
			myPanel.GetHeight();
		}
		
		/// <summary>
		/// Returns the eye checkbox state. FogOfWarPanel skips layers for which this is true when
		/// it composes colours and paints.
		/// </summary>
		public bool IsVisible()
		{
			return myEyeCheckbox.isChecked();
		}
	}
}
