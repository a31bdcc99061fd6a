/*
 * Builds a tutorial box made of an avatar mesh with an optional tilted speech popup above it.
 * setup creates the avatar, opens a FaceTutorialPopup as a tooltip window when there is text, and
 * sizes its placement from the popup's getSize. It then places the box on the line from the target
 * toward the screen corner farthest from the target. setBoxPosition keeps the box fully on screen.
 */
using Application;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.tutorial;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace taltedex.ui
{
    public class FaceTutorialBox : BaseTutorialWindow
    {
        static readonly Str str_DataWindows_FaceTutorialPopup = Str.create("Data/Windows/FaceTutorialPopup");

        protected override BaseObject getContent()
        {
            MeshAnimatorObject content = BaseObject.createObject<MeshAnimatorObject>();
            content.setMesh(Str.create("gamemapava0"));
            content.name = "TooltipMainWindow";
            return content;
        }
        
        public override void setup(BaseObject tooltipOwner)
        {
            BaseObject content = getContent();
            addChild(content);

            // The popup is created only when there is text; otherwise only the avatar shows.
            if (!string.IsNullOrEmpty(myText))
            {
                FaceTutorialPopup box = Game2.Windows.openWindow<FaceTutorialPopup>(str_DataWindows_FaceTutorialPopup, ni.ui.WindowType.Tooltip, null);
                box.transform.localRotation = Quaternion.Euler(0, 0, 10);
                box.TransformDataComponent.addRotationDelta = true;
                box.TransformDataComponent.setLocalRotationDeltaZ(10f);
                box.setText(myText);
                // Places the popup above the avatar at 0.7 plus the popup's own height, so taller
                // text boxes sit higher.
                content.addChild(box, new Vector3(0.0f, 0.7f + box.getSize().y, -0.1f));
                var tween = Tweens.CreateDropTween(box, false, 0.5f);
                TweenManager.addTween(tween);

                // The drop tween is destroyed together with the popup, so it never outlives the
                // object it animates.
                box.addDestroyHandler(new HookHandler(() =>
                {
                    tween.destroy();
                }));
            }

            setFacePosition();
        }

        
        /// <summary>
        /// Returns the screen corner with the largest squared distance to the target. For example,
        /// a target near the bottom-left corner gives the top-right corner.
        /// </summary>
        public override Vector2 getOutermostPoint(Vector2 target)
        {
            Vector2[] points = new Vector2[] {
                new Vector2(CameraUtils.getMinX(), CameraUtils.getMinY()),
                new Vector2(CameraUtils.getMinX(), CameraUtils.getMaxY()),
                new Vector2(CameraUtils.getMaxX(), CameraUtils.getMinY()),
                new Vector2(CameraUtils.getMaxX(), CameraUtils.getMaxY()),
            };

            Vector2 maxPoint = points[0];
            float maxDistance = 0;
            for (int i = 0; i < points.Length; i++)
            {
                float dist = (target - points[i]).sqrMagnitude;
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    maxPoint = points[i];
                }
            }
            return maxPoint;
        }

        

        void setFacePosition()
        {
            // Steps myTargetToBoxDistance from the target toward the farthest corner, which moves
            // the box away from what it points at.
            Vector2 on = getOutermostPoint(myTargetPosition);

            Vector2 v = myTargetPosition + (on - myTargetPosition).normalized * myTargetToBoxDistance;
            setBoxPosition(v.x, v.y);
        }

        public override void setBoxPosition(float x, float y)
        {
            // Clamps the box center so the whole window stays inside the camera bounds.
            x = Mathf.Clamp(x, CameraUtils.getMinX() + getWindowWidth() / 2, CameraUtils.getMaxX() - getWindowWidth() / 2);
            y = Mathf.Clamp(y, CameraUtils.getMinY() + getWindowHeight() / 2, CameraUtils.getMaxY() - getWindowHeight() / 2);

            Vector3 currentPosition = transform.position;
            // Turns the center into a top-left anchor (x - width/2, y + height/2), rounded to two
            // decimals.
            transform.position = new Vector3(NIMathUtils.roundXdigits(x - getWindowWidth() / 2, 2), NIMathUtils.roundXdigits(y + getWindowHeight() / 2, 2), currentPosition.z);
        }
    }
}
