/*
 * Edits the X and Y scale stored in an ObjectSelector registry item and mirrors it on the
 * LabelComponent of the single selected entity. SelectItem binds the spins to the named registry
 * item, and apply saves the registry. GetHeight resets the label to scale 1 and the item to its
 * defaults. This class's UpdateFolded performs that reset and then saves.
 */
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;
using UnityEngine;

namespace Editor.Panels
{
    public class ObjectSelectorPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorObjectSelectorGlobalProperties");

        private NISpinControl scaleXSpin;

        private NISpinControl scaleYSpin;

        private Str selectedItemName;

        protected override void onCreated()
        {
            componentName = "ObjectSelectorPanelGlobals";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            base.onCreated();
            scaleXSpin = getChildByName<NISpinControl>("ScaleXSpin");
            scaleYSpin = getChildByName<NISpinControl>("ScaleYSpin");
        }

        public void SelectItem(Str itemName)
        {
            // base. is needed to reach the inherited bool UpdateFolded, because this class hides
            // that name with a void method that resets and saves.
            if (base.UpdateFolded())
            {
                return;
            }
            // The label and the registry item are captured by the handlers below, so later spin
            // changes edit this item and label even if the selection changes. With no label, only
            // the registry item changes.
            LabelComponent labelComponent = GetSelectedLabelComponent();
            selectedItemName = itemName;
            ObjectSelectorRegistryItem objectSelectorRegistryItem = ObjectSelector.getObjectSelectorRegistryItem(selectedItemName);
            if (labelComponent != null)
            {
                labelComponent.SetScaleX(objectSelectorRegistryItem.ScaleX);
                labelComponent.SetScaleY(objectSelectorRegistryItem.ScaleY);
            }
            scaleXSpin.setValue(objectSelectorRegistryItem.ScaleX, animate: false);
            scaleXSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    objectSelectorRegistryItem.ScaleX = value;
                    if (labelComponent != null)
                    {
                        labelComponent.SetScaleX(value);
                    }
                });
            scaleYSpin.setValue(objectSelectorRegistryItem.ScaleY, animate: false);
            scaleYSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    objectSelectorRegistryItem.ScaleY = value;
                    if (labelComponent != null)
                    {
                        labelComponent.SetScaleY(value);
                    }
                });
        }

        private LabelComponent GetSelectedLabelComponent()
        {
            return SelectionManager.GetSingle()?.GetComponent<LabelComponent>(LabelComponent.TypeId);
        }

        public override void apply()
        {
            ObjectSelector.saveRegistry();
        }

        public new void GetHeight()
        {
            LabelComponent labelComponent = GetSelectedLabelComponent();
            if (labelComponent != null)
            {
                labelComponent.SetScaleX(1f);
                labelComponent.SetScaleY(1f);
            }
            // Resets the registry item last passed to SelectItem.
            ObjectSelector.getObjectSelectorRegistryItem(selectedItemName).setDefault();
        }

        /// <summary>
        /// Hides the inherited UpdateFolded: resets through GetHeight and saves the registry
        /// immediately.
        /// </summary>
        public new void UpdateFolded()
        {
            GetHeight();
            ObjectSelector.saveRegistry();
        }
    }
}
