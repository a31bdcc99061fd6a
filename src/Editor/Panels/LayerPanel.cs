/*
 * Moves the selected entity between editor layers with one spin control and shows the bound
 * entity's current layer.
 */
using EditorEvents;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Application;
using Gameplay;
using Game;


namespace Editor.Panels
{
	public class LayerPanel : FoldablePanel
	{
		private static readonly Str PanelPath = Str.create(@"Data/windows/EditorLayerComponentPanel");
		
		private ni.game.based.ui.NISpinControl myLayerSpinControl;

		protected override void onCreated()
		{
			componentName = "LayerComponent";
			
			windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
			windowPanel.loadFromFile(PanelPath);
			addChild(windowPanel,default(Vector3),false);
			
			
			base.onCreated();
			
			myLayerSpinControl = getChildByName<ni.game.based.ui.NISpinControl>("LayerSpinControl");
			// Layers are numbered from 0, so the maximum is one less than the layer count; with 8
			// layers it is 7.
			myLayerSpinControl.setMaxValue(Configuration.GetLayersNumber()-1, true);
			// A change makes the new layer current and moves the single selected entity into it.
			// The entity then takes that layer's frozen and visible state.
			myLayerSpinControl.setOnValueChangeDelegate(value =>
			{
				int rNewLayerValue = (int)value;

				GameEntity rEntity = SelectionManager.GetSingle();
				
				LayerManager.SetCurrentLayer(rNewLayerValue, true);
				
				EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
				levelObject.changeEntityLayer(rNewLayerValue, rEntity);
				
				LayerManager.SetEntityFrozen(rEntity, LayerManager.IsLayerFrozen(rNewLayerValue));
				LayerManager.SetEntityVisible(rEntity, LayerManager.IsLayerVisible(rNewLayerValue));
			});
		}

		/// <summary>
		/// While folded, returns true without reading values; returns false when the entity has no
		/// LayerComponent.
		/// </summary>
		public bool BindData(EntityHandle pLevelBinding)
		{
			if (UpdateFolded())
				return true;
			
			LayerComponent rLayerData = pLevelBinding.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			
			if (rLayerData!=null)
			{
				myLayerSpinControl.setValue(rLayerData.GetLayerNumber(),false);
				
				return true;
			}
			return false;
		}
	}
}
