/*
 * Chooses which camera of an entity's mesh animator to show from its steering heading, for
 * entities with both components. It acts only on initialized animators for which isActiveDeeply is
 * true and that have a heading. Absolute headings map straight to a sector. Relative headings keep
 * the current camera while the heading, or the heading moved by MIDDLE_DELTA either way, still
 * maps to it, so a heading on a sector border does not switch cameras back and forth.
 */
using Application;
using EditorEvents;
using Game;
using ni.animation.mesh;

namespace Gameplay
{
    public class CameraSwitchSystem : DynamicSystem
    {
        private const float MIDDLE_DELTA = 0.05f;
		
        public CameraSwitchSystem() : base(Game2.Tweener.All(typeof(SteeringHeading), typeof(MeshAnimatorComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            var _skeleton = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (_skeleton.isInitialized)
            {
                MeshAnimator _animator = _skeleton.MeshAnimator;
                if (_animator != null && _animator.isActiveDeeply())
                {
                    var _orientation = entity.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
                    if (_orientation != null)
                    {
                        int camerasCount = _animator.getCamerasCount();
                        int cameraIndex;
                        if (_orientation.IsRelative)
                        {
                            cameraIndex = SteeringHeading.HeadingToSectorIndex(_orientation.LastHeading, camerasCount);
                            int currentCameraIndex = _animator.getCameraIndex();
                            if (currentCameraIndex == cameraIndex)
                            {
                                return;
                            }

                            // Example with 8 cameras: a heading just past the border into sector 3
                            // while camera 2 shows still maps to 2 after subtracting 0.05, so
                            // nothing changes until the heading is more than 0.05 inside sector 3.
                            int cameraIndexPlus = SteeringHeading.HeadingToSectorIndex(_orientation.LastHeading + MIDDLE_DELTA, camerasCount);
                            if (currentCameraIndex == cameraIndexPlus)
                            {
                                return;
                            }
							
                            int cameraIndexMinus = SteeringHeading.HeadingToSectorIndex(_orientation.LastHeading - MIDDLE_DELTA, camerasCount);
                            if (currentCameraIndex == cameraIndexMinus)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Absolute headings get no tolerance and switch as soon as the sector
                            // changes.
                            cameraIndex = _orientation.GetSectorIndex(camerasCount);
                        }
                        _animator.setCameraIndex(cameraIndex);
                    }
                }
            }
        }
    }
}
