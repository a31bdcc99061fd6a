/*
 * Edits the NameComponent of the single selected entity through two text fields, one for the name
 * key and one for the locale. Each field's handler trims the text and stores it when both the
 * entity and the component exist, then rebuilds the level graph. The name handler also updates the
 * editor window's descriptor indicators. LoadFromEntity fills both fields from a given entity.
 */
using System;
using Gameplay;
using ni.game.based.ui;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;
using Game;

namespace Editor.Panels
{
    public class NameComponentPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorNameComponentPanel");

        private NIEditBox nameInputField;

        private NIEditBox localeNameInputField;

        protected override void onCreated()
        {
            componentName = "NameComponent";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            base.onCreated();
            nameInputField = getChildByName<NIEditBox>("NameInputField");
            nameInputField.setOnValueChangeDelegate(delegate(string value)
                {
                    EntityHandle entity = SelectionManager.GetSingle();
                    if (entity != null)
                    {
                        NameComponent nameComponent = entity.GetComponent<NameComponent>(NameComponent.TypeId);
                        // Leading and trailing spaces are dropped, so "  door " is stored as
                        // "door". The indicator update and graph rebuild below run even when
                        // nothing is selected.
                        nameComponent?.SetNameKey(Str.create(value.Trim()));
                    }
                    LevelEditor.EditorWindow.updateDescriptorIndicators();
                    DebugTools.GetLevelEditor().RebuildLevelGraph(skipFrameSwitching: true);
                });
            localeNameInputField = getChildByName<NIEditBox>("NameLocaleInputField");
            // Unlike the name handler, the locale handler does not update the descriptor
            // indicators.
            localeNameInputField.setOnValueChangeDelegate(delegate(string value)
                {
                    EntityHandle entity = SelectionManager.GetSingle();
                    if (entity != null)
                    {
                        NameComponent nameComponent = entity.GetComponent<NameComponent>(NameComponent.TypeId);
                        if (nameComponent != null)
                        {
                            nameComponent.Locale = Str.create(value.Trim());
                        }
                    }
                    DebugTools.GetLevelEditor().RebuildLevelGraph(skipFrameSwitching: true);
                });
        }

        /// <summary>
        /// Returns true when the panel is folded, without touching the fields, and false only when
        /// the entity has no NameComponent.
        /// </summary>
        public bool LoadFromEntity(EntityHandle entity)
        {
            if (UpdateFolded())
            {
                return true;
            }
            NameComponent nameComponent = entity.GetComponent<NameComponent>(NameComponent.TypeId);
            if (nameComponent != null)
            {
                nameInputField.setValue(nameComponent.NameKey.String, animate: true);
                localeNameInputField.setValue(nameComponent.Locale.String, animate: true);
                return true;
            }
            return false;
        }
    }
}
