/*
 * An arrow mesh scaled to 0.6 that, once setup runs, slides back and forth along its own right
 * axis, starting from where it stands when setup is called.
 */
using ni.animation.mesh;
using ni.game.based;
using UnityEngine;
using Application;
using App.Events;

namespace ni.game.tutorial
{
    public class TutorialArrow : MeshAnimatorObject
    {
        protected override void onCreated()
        {
            base.onCreated();
            setMesh(Configuration.GetTutorialArrowResourceName());
            transform.localScale = new Vector3(0.6f, 0.6f, 1);
        }

        public void setup(float distance)
        {
            Vector3 pos = transform.position;
            // Two one-second linear tweens move from offset 0 to distance and back. Each offset is
            // added to the captured start position along transform.right, which is read on every
            // step, so rotating the arrow changes the direction.
            ITween[] tweens = new ITween[]{
                new FloatTween(1.0f, 0, distance, EaseKind.Linear, (object value)=>
                {
                    float floatValue = (float)value;
                    transform.position = pos + transform.right * floatValue;
                }, false),
                new FloatTween(1.0f, distance, 0, EaseKind.Linear, (object value)=>
                {
                    float floatValue = (float)value;
                    transform.position = pos + transform.right * floatValue;
                }, false)
            };
            ITween tween1 = TweenManager.Play(new TweenSequence(tweens, false).ContinueWith(true));

            // The tween is destroyed together with the arrow.
            addDestroyHandler(delegate
           {
               tween1.destroy(false);
           }, null);
        }
    }
}
