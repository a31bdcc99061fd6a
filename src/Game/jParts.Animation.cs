/*
 * Builds animation key frames from an entity's current state and attaches them to sequences.
 * CaptureKeyFrame records the part, transform values, colour values, and play/stop and visibility
 * commands into a key frame. AddKeyFrameToSequence stores that frame on a sequence, or on each
 * sequence in its myCameras list. SetVisibleCommand replaces the visibility command of a captured
 * frame.
 */
using App.Trees;
using Behaviours;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.utils.str;
using UnityEngine;

namespace Game
{
    public static class KeyFrameHelper
    {
        public static void AddKeyFrameToSequence(ni.animation.mesh.KeyFrame keyFrame, ni.animation.mesh.Sequence sequence)
        {
            // A sequence with a myCameras list receives nothing itself. The frame goes recursively
            // to each non-null sequence in that list, so one call can hand the same KeyFrame
            // instance to several sequences.
            if (sequence.myCameras != null)
            {
                for (int i = 0; i < sequence.myCameras.A(); i++)
                {
                    if (sequence.myCameras.b(i) != null)
                    {
                        AddKeyFrameToSequence(keyFrame, sequence.myCameras.b(i));
                    }
                }

                return;
            }

            // The list is created on first use, so a sequence that has never had frames can still
            // take one.
            if (sequence.myKeyFrames == null)
            {
                sequence.myKeyFrames = new IndexedList<ni.animation.mesh.KeyFrame>(8);
            }

            sequence.myKeyFrames.b(keyFrame);
        }

        public static KeyFrame CaptureKeyFrame(KeyFrame keyFrame, Str partName, EntityHandle entity, int frame = 0)
        {
            // The transform component is used without a null check, so the entity has to yield
            // one; its Target becomes the key frame's part.
            var transformComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            var part = transformComponent.Target;
            keyFrame.myPart = part;
            keyFrame.myPartName = partName;
            var meshAnimatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

            // Without a MeshAnimatorComponent, myFrame, mySequence and myCamera keep whatever the
            // passed key frame already held, and the frame argument is ignored.
            if (meshAnimatorComponent != null)
            {
                var animator = meshAnimatorComponent.MeshAnimator;
                keyFrame.myFrame = frame;
                keyFrame.mySequence = animator.getCurrentSequenceName(false);
                keyFrame.myCamera = animator.getCameraIndex();
            }

            var transformParameter = new KeyParameter.TransformParameter();
            transformParameter.X = transformComponent.PosX;
            transformParameter.Y = transformComponent.PosY;
            transformParameter.Z = transformComponent.PosZ;
            transformParameter.ScaleX = transformComponent.GetScaleX();
            transformParameter.ScaleY = transformComponent.GetScaleY();
            transformParameter.Angle = transformComponent.GetAngle();
            transformParameter.XZAngle = transformComponent.GetXzAngle();
            keyFrame.addTweenParameters(transformParameter);
            var hsba = part.rendererHolder.getHSBA();
            var rgbt = part.rendererHolder.getRGBT();
            var colorParameter = new KeyParameter.ColorParameter();
            colorParameter.Hue = hsba.x;
            // Saturation and brightness are scaled by 100, while hue and alpha are kept as they
            // are. An HSBA of (0.2, 0.5, 0.8, 1) stores hue 0.2, saturation 50, brightness 80 and
            // alpha 1.
            colorParameter.Saturation = hsba.y * 100f;
            colorParameter.Brightness = hsba.z * 100f;
            colorParameter.Alpha = hsba.w;
            colorParameter.RedTint = rgbt.x;
            colorParameter.GreenTint = rgbt.y;
            colorParameter.BlueTint = rgbt.z;
            colorParameter.Tint = rgbt.w;
            keyFrame.addTweenParameters(colorParameter);
            // A fresh command list replaces any earlier one, so capturing into an existing key
            // frame drops its old commands.
            keyFrame.myCommands = new IndexedList<KeyFrameCommand>(8);
            var animationComponent = entity.a<AnimationComponent>(AnimationComponent.TypeId);

            // A PlayCommand or StopCommand, chosen by IsReady, is added only when the entity
            // yields an AnimationComponent. A VisibleCommand is always added.
            if (animationComponent != null)
            {
                if (animationComponent.IsReady())
                {
                    keyFrame.myCommands.b(new PlayCommand());
                }
                else
                {
                    keyFrame.myCommands.b(new StopCommand());
                }
            }

            if (part.Visible)
            {
                keyFrame.myCommands.b(new VisibleCommand(true));
            }
            else
            {
                keyFrame.myCommands.b(new VisibleCommand(false));
            }

            return keyFrame;
        }

        public static KeyFrame CaptureNewKeyFrame(Str partName, EntityHandle entity, int frame = 0)
        {
            return CaptureKeyFrame(new KeyFrame(), partName, entity, frame);
        }

        /// <summary>
        /// Needs the non-null myCommands that CaptureKeyFrame sets. The scan compares exact types,
        /// so a subclass of VisibleCommand does not match. It stops after calling A on the first
        /// match, then passes a new VisibleCommand for visible to b.
        /// </summary>
        public static void SetVisibleCommand(KeyFrame keyFrame, bool visible)
        {
            for (var i = 0; i < keyFrame.myCommands.A(); i++)
            {
                if (keyFrame.myCommands.b(i).GetType() == typeof(VisibleCommand))
                {
                    keyFrame.myCommands.A(i);
                    break;
                }
            }

            if (visible)
            {
                keyFrame.myCommands.b(new VisibleCommand(true));
            }
            else
            {
                keyFrame.myCommands.b(new VisibleCommand(false));
            }
        }
    }
}
