using System.Collections.Generic;
using Game;
using ni.game.based;
using UnityEngine;

namespace EditorWindows
{
    /// <summary>
    /// The transform window of the mesh animation editor (Data/Windows/MAEditorComponents/MAEditorTransformComponentWindow):
    /// position, scale, angles and flips of the selected part, edited by the level editor's transform panel
    /// (Editor.Panels.TransformDataPanel) shown in the window (at the child PanelPlaceHolder when the layout has one).
    /// </summary>
    public class TransformComponentWindow : EditorWindowBase
    {
        /// <summary>
        /// Windows that updateTransformProperties refreshes. An entry leaves on destroy, and
        /// entries that are null or no longer alive are also dropped during a refresh.
        /// </summary>
        private static readonly List<TransformComponentWindow> ourOpenWindows = new List<TransformComponentWindow>();

        private Editor.Panels.TransformDataPanel myPanel;

        public override string GetXKey()
        {
            return "TransformComponentWindowX";
        }

        public override string GetYKey()
        {
            return "TransformComponentWindowY";
        }

        public override string GetActiveKey()
        {
            return "TransformComponentWindowActive";
        }

        protected override void onCreated()
        {
            base.onCreated();
            // onCreated may run again on the same window. The null check keeps one panel, one
            // components entry and one registry entry, while the panel is still re-attached each
            // time.
            if (myPanel == null)
            {
                myPanel = BaseObject.createObject<Editor.Panels.TransformDataPanel>(null, true);
                components.Add(myPanel);
                ourOpenWindows.Add(this);
            }
            BaseObject placeHolder = getChildByName("PanelPlaceHolder");
            // Without a PanelPlaceHolder child the panel sits at the window's origin.
            addChild(myPanel, placeHolder != null ? placeHolder.transform.localPosition : Vector3.zero, true);
        }

        /// <summary>shows the transform of the entity; false when it has none</summary>
        public bool loadFromEntity(EntityHandle entity)
        {
            if (entity == null || myPanel == null)
            {
                return false;
            }
            // Entities with no TransformComponent are refused before the panel sees them.
            if (entity.a<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId) == null)
            {
                return false;
            }
            return myPanel.LoadFromContext(entity);
        }

        public override void reset()
        {
            base.reset();
            if (myPanel != null)
            {
                myPanel.reset();
            }
        }

        /// <summary>the shown position follows the part (moved with the keys)</summary>
        public void updatePosition()
        {
            if (myPanel != null)
            {
                myPanel.updatePosition();
            }
        }

        /// <summary>the open transform windows show the position their part has now</summary>
        public static void updateTransformProperties()
        {
            // Walks backwards so that RemoveAt(i) does not skip the window after the removed one.
            for (int i = ourOpenWindows.Count - 1; i >= 0; i--)
            {
                if (ourOpenWindows[i] == null || !ourOpenWindows[i].isAlive())
                {
                    ourOpenWindows.RemoveAt(i);
                    continue;
                }
                ourOpenWindows[i].updatePosition();
            }
        }

        protected override void onDestroyEvent()
        {
            ourOpenWindows.Remove(this);
            base.onDestroyEvent();
        }
    }
}
