/*
 * Collapsed row for an editor component panel, showing the component's name and an unfold button.
 * Clicking the button stores the key name_Folded as false in the editor config. It then fires a
 * ComponentFoldedEvent with the name.
 */
using Application;
using Game;
using EditorEvents;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace EditorWindows
{
	public class FoldedComponent : UIWindowBaseObject
	{
		private static readonly Str LayoutPath = Str.create(@"Data/windows/EditorFoldedComponentPanel");
		
		private NIButtonMesh myUnfoldButton;
		private NIButtonMesh mySmallUnfoldButton;
		private TextObjectTMP myLabel;
		
		private string myName;
		
		/// <summary>
		/// The control is named str + "_Folded". SetName and SetWidth use controls that onCreated
		/// looks up.
		/// </summary>
		public static FoldedComponent Create(string str, float width)
		{
			FoldedComponent rComp = Game2.Windows.createAsControl<FoldedComponent>(str+ "_Folded");
			rComp.loadFromFile(LayoutPath);
			rComp.SetName(str);
			rComp.SetWidth(width);
			return rComp;
		}
		
		protected override void onCreated()
		{
			base.onCreated();
			
			myLabel = getChildByName<TextObjectTMP>("ComponentLabel");
			myUnfoldButton = getChildByName<NIButtonMesh>("UnfoldingButton");
			mySmallUnfoldButton = getChildByName<NIButtonMesh>("UnfoldingButtonSmall");
			
			// Only the large button takes clicks; the small one has its hover collider cleared.
			mySmallUnfoldButton.clearHoverCollider();
			
			myUnfoldButton.addListener(onClicked);
		}
		
		private void onClicked(NIButtonBaseMesh pButton)
		{
			LevelEditorConfig.SetBool(myName+"_Folded",false,true);
			Game2.Events.fireEvent(new ComponentFoldedEvent(myName));
		}

		public float GetFoldedHeight()
		{
			return myUnfoldButton.getBoundsSize().y;
		}

		/// <summary>
		/// Sets the button's x scale to width divided by its current bounds width, so width 4 and
		/// bounds 2 give scale 2. It also moves the small button to x = width/2 minus half its own
		/// width; with width 4 and a 0.5-wide small button, its x is 1.75.
		/// </summary>
		public void SetWidth(float width)
		{
			myUnfoldButton.transform.localScale = TransformUtils.WithX(myUnfoldButton.transform.localScale,width/myUnfoldButton.getBoundsSize().x);
			mySmallUnfoldButton.transform.localPosition = TransformUtils.WithX(mySmallUnfoldButton.transform.localPosition,width/2f - mySmallUnfoldButton.getBoundsSize().x/2f);
		}

		public void SetName(string str)
		{
			myLabel.setTextAsIs(str);
			myName = str;
		}
	}
}
