/*
 * Edits the X and Y scale of the selected entity's LabelComponent through two spin controls.
 */
using Gameplay;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Application;
using Game;


namespace Editor.Panels
{
	public class LabelComponentPanel : FoldablePanel
	{
		private static readonly Str PanelPath = Str.create(@"Data/windows/EditorLabelComponentPanel");
				
		private NISpinControl myScaleXSpin;
		private NISpinControl myScaleYSpin;
				
		protected override void onCreated()
		{
			componentName = "LabelComponent";
			windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
			windowPanel.loadFromFile(PanelPath);
			addChild(windowPanel,Vector3.zero,false);
	        
			
			base.onCreated();
			myScaleXSpin = getChildByName<NISpinControl>("ScaleXSpin");
			// Each change is written to the LabelComponent of the currently single-selected
			// entity, if it has one.
			myScaleXSpin.setOnValueChangeDelegate(((pValue) =>
			{
				LabelComponent rScale = SelectionManager.GetSingle().GetComponent<LabelComponent>(LabelComponent.TypeId);
				if (rScale != null)
					rScale.SetScaleX(pValue);
			}));
			
			myScaleYSpin = getChildByName<NISpinControl>("ScaleYSpin");
			myScaleYSpin.setOnValueChangeDelegate(((pValue) =>
			{
				LabelComponent rScale = SelectionManager.GetSingle().GetComponent<LabelComponent>(LabelComponent.TypeId);
				if (rScale != null)
					rScale.SetScaleY(pValue);
			}));
		}
		
		/// <summary>
		/// While folded, returns true without reading values. Otherwise it copies the scales into
		/// the spin controls and runs the component's onChanged callback if one is set. It returns
		/// false when the entity has no LabelComponent.
		/// </summary>
		public bool BindData(EntityHandle pLevelBinding)
		{
			if (UpdateFolded())
				return true;
			
			
			LabelComponent rScale = pLevelBinding.GetComponent<LabelComponent>(LabelComponent.TypeId);
			
			if (rScale!=null)
			{
				myScaleXSpin.setValue(rScale.GetScaleX(),false);
				myScaleYSpin.setValue(rScale.GetScaleY(),false);
				
				if (rScale.onChanged!=null)
					rScale.onChanged();
				
				return true;
			}

			return false;
		}
	}
}
