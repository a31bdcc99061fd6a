/*
 * A UI window that, once created, restyles its optional backgroundFill child as a rotated
 * solid-colour fill using the white pixel texture. It then finds its slider and calls
 * ExtraBoxWindow.showGuideForLevel with the current level number, the window and the slider.
 */
namespace taltedex.ui.extra {
    using App.Events;
    using Application;
    using ni.animation.mesh;
    using ni.game.based;
    using ni.game.based.ui;
    using UnityEngine;

    public class SingleGuideWindow : ni.ui.UIWindowBase {
        private NISlideAreaNew mySlider;

        protected override void onCreated() {
            base.onCreated();
            MeshAnimatorObject backgroundFill = this.getChildByName<MeshAnimatorObject>("backgroundFill");
            if (backgroundFill != null) {
                // The fill is rotated 45 degrees about z. updateShader is called only after the
                // texture and the RGBT tint have both been set.
                backgroundFill.myMeshAnimator.transform.rotation = Quaternion.Euler(0, 0, 45);
                ResourceHandle<Texture> whitePixelTexture = Game2.Profile.b<Texture>(ni.game.logic.SystemStrings.str_whitePixelPath);
                backgroundFill.myMeshAnimator.rendererHolder.setTexture(whitePixelTexture.Asset());
                backgroundFill.myMeshAnimator.rendererHolder.setRGBT(new Vector4(0.2706f, 0.2627f, 0.4784f, 1));
                backgroundFill.myMeshAnimator.rendererHolder.updateShader();
            }
            // The slider is looked up by the child name "NISlideAreaNew" and passed on without a
            // null check.
            mySlider = this.getChildByName<NISlideAreaNew>("NISlideAreaNew");
            ExtraBoxWindow.showGuideForLevel(LevelObject.getLevelObject().getLevelNum(), this, mySlider);
        }
        /// <summary>
        /// Sets the renderer's stencil mask and comparison values, then calls updateShader so the
        /// shader is refreshed with them.
        /// </summary>
        private void correctStencilMask(MeshAnimator meshAnimator) {
            meshAnimator.rendererHolder.StencilMask = 255;
            meshAnimator.rendererHolder.StencilComp = 3;
            meshAnimator.rendererHolder.updateShader();
        }
    }
}
