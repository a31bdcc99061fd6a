using ni.animation.mesh;
using Spine.Unity;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Actions
{
    // Level objects in the other animator formats (level 4): the kite, a spline animator (Animation/spline/splineMA,
    // format "splineAnimator"), moves its image along its key points over its two seconds, looped; the banner, a Spine
    // animator (Animation/spine/spineMA, format "spineAnimator"), runs the skeleton read from its JSON and atlas text.
    public class AnimatorFormatsTests
    {
        [Fact]
        public void TheKiteFliesAlongItsSplineAndTheBannerRunsItsSkeleton()
        {
            ActionsSession.StartLevelFour();
            SplineAnimator kite = BootedGame.FindByName("SA: kite").GetComponent<SplineAnimator>();
            // The kite's first child is the image the spline moves.
            Transform image = kite.transform.GetChild(0);
            // its key points: (0, 0) at the start and end, (0.6, 0.4) turned 20 degrees and grown 1.2 halfway
            float farthest = 0f;
            float turned = 0f;
            // The largest x and z angle seen over 120 frames. The ranges below allow for frames
            // that miss the exact halfway point, where the key point has x 0.6 and angle 20.
            for (int frame = 0; frame < 120; frame++)
            {
                farthest = Mathf.Max(farthest, image.localPosition.x);
                turned = Mathf.Max(turned, image.localEulerAngles.z);
                BootedGame.Frames(1);
            }
            Assert.InRange(farthest, 0.55f, 0.6f);
            Assert.InRange(turned, 18f, 20f);
            // Below its farthest point again: the image moves on rather than stopping at the
            // halfway key.
            Assert.True(image.localPosition.x < farthest);

            // A skeleton and a state exist only if the JSON and atlas text were read.
            SkeletonAnimation banner = BootedGame.FindByName("SA: banner").GetComponentsInChildren<SkeletonAnimation>()[0];
            Assert.NotNull(banner.Skeleton);
            Assert.NotNull(banner.AnimationState);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
