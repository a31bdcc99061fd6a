/*
 * Edits the tag string of the selected entity through one text box. Each change is trimmed and
 * written into the TagComponent of the single selected entity, if it has one, and LoadFromContext
 * fills the box from the current tags.
 */
using Application;
using Game;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using Gameplay;
using Behaviours;
using EditorEvents;
namespace Editor.Panels {
    public class  TagsPanel : FoldablePanel {
        private static readonly Str layoutPath = Str.create("Data/Windows/EditorTagsPanel");
        private NIEditBox tagsInput;
        protected override void onCreated () {
            componentName = "TagsComponent";
            windowPanel = Game2.Windows.createAsControl <UIWindowBaseObject> (componentName);
            windowPanel.loadFromFile (layoutPath);
            addChild (windowPanel, UnityEngine.Vector3.zero, false);
            base.onCreated ();
            tagsInput = getChildByName <NIEditBox> ("TagsInputField");
            // Looks up the selection on each change instead of keeping an entity, so edits go to
            // whatever single entity is selected at that moment; surrounding whitespace is
            // dropped.
            tagsInput.setOnValueChangeDelegate (delegate (string value) {
                 GameEntity entity = SelectionManager.GetSingle ();
                 if (entity != null && entity.A (TagComponent.TagComponentTypeId)) {
                     entity.a <TagComponent> (TagComponent.TagComponentTypeId).Tags = value.Trim ();
                 }
            });
        }

        /// <summary>
        /// Returns true when folded without touching the box. Otherwise it returns false if the
        /// selected entity has no TagComponent.
        /// </summary>
        public bool LoadFromContext (EntityHandle entity) {
            if (UpdateFolded ()) {
                return true;
            }
            if (SelectionManager.GetSingle ().a <TagComponent> (TagComponent.TagComponentTypeId) != null) {
                tagsInput.setValue (entity.a <TagComponent> (TagComponent.TagComponentTypeId).Tags, true);
                return true;
            }
            return false;
        }
    }
}
