using Game;
using ni.game.based;
using UnityEngine;

namespace EditorWindows
{
    /// <summary>
    /// The renderer window of the mesh animation editor (Data/Windows/MAEditorComponents/MAEditorRendererComponentWindow):
    /// hue/saturation/brightness/alpha, tint, blending and tiling of the selected part, edited by the level editor's
    /// renderer panel (Editor.Panels.RendererPanel) shown in the window (at the child PanelPlaceHolder when the
    /// layout has one).
    /// </summary>
    public class RendererComponentWindow : EditorWindowBase
    {
        private Editor.Panels.RendererPanel myPanel;

        public override string GetXKey()
        {
            return "RendererComponentWindowX";
        }

        public override string GetYKey()
        {
            return "RendererComponentWindowY";
        }

        public override string GetActiveKey()
        {
            return "RendererComponentWindowActive";
        }

        protected override void onCreated()
        {
            base.onCreated();
            if (myPanel == null)
            {
                myPanel = BaseObject.createObject<Editor.Panels.RendererPanel>(null, true);
                components.Add(myPanel);
            }
            BaseObject placeHolder = getChildByName("PanelPlaceHolder");
            addChild(myPanel, placeHolder != null ? placeHolder.transform.localPosition : Vector3.zero, true);
        }

        /// <summary>shows the renderer of the entity; false when it has none</summary>
        public bool BindRenderer(EntityHandle entity)
        {
            if (entity == null || myPanel == null)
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
    }
}
