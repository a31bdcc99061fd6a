/*
 * Shows and edits the AnimatorRegistry category shared by all selected entities. The registry key
 * for each entity is the name of its TransformComponent target. GetWidth fills the list and
 * attaches a handler that writes the chosen category to every entity in the selection. apply
 * saves, and GetHeight removes each selected entity's category and saves at once.
 */
using System.Collections.Generic;
using EditorEvents;
using Behaviours;
using Game;
using Gameplay;
using ni.animation;
using ni.game.based.ui;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;

namespace Editor.Panels
{
    public class MultipleSelectionPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorMultipleSelectedObjectsGlobalPanel");

        private NIDropDownList categoryDropDown;

        public new void GetWidth()
        {
            if (UpdateFolded())
            {
                return;
            }
            categoryDropDown.initialize(AnimatorRegistry.getCategories());
            // The list is captured by the handler below, so a later pick applies to the selection
            // as it was at this call. At least one entity must be selected, because element 0
            // supplies the reference category.
            List<GameEntity> selectedObjects = SelectionManager.GetAll();
            bool flag = true;
            string category = AnimatorRegistry.getCategory(selectedObjects[0].GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.getName());
            // Example: categories A, A, B stop the loop at the third entity, so the list shows
            // empty text. Categories A, A, A select A.
            for (int i = 0; i < selectedObjects.Count; i++)
            {
                if (category != AnimatorRegistry.getCategory(selectedObjects[i].GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.getName()))
                {
                    flag = false;
                    break;
                }
            }
            if (flag)
            {
                categoryDropDown.setSelectedItem(Str.create(category));
            }
            else
            {
                categoryDropDown.setDropdownText(string.Empty);
            }
            categoryDropDown.setOnSelectItemDelegate(delegate
                {
                    for (int j = 0; j < selectedObjects.Count; j++)
                    {
                        AnimatorRegistry.setObjectCategoryToRegistry(selectedObjects[j].GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.getName().String, categoryDropDown.getSelectedItem().String);
                    }
                });
        }

        public override void apply()
        {
            AnimatorRegistry.saveRegistry();
        }

        /// <summary>
        /// Removes the category of each selected entity and saves without waiting for apply.
        /// </summary>
        public new void GetHeight()
        {
            List<GameEntity> list = SelectionManager.GetAll();
            for (int i = 0; i < list.Count; i++)
            {
                AnimatorRegistry.removeObjectCategoryFromRegistry(list[i].GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target.getName().String);
            }
            AnimatorRegistry.saveRegistry();
        }

        protected override void onCreated()
        {
            componentName = "MultipleSelectedPanel";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            base.onCreated();
            categoryDropDown = getChildByName<NIDropDownList>("MoveToCategoryDropDownList");
        }
    }
}
