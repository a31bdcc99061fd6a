using UnityEngine;

namespace ni.ai.steering
{
    /// <summary>
    /// Heading helpers for steering. A heading is in radians counterclockwise from +x, in [0, 2pi)
    /// (as EntityUtils.setOrientation; SteeringHeading maps it to camera sectors, camera i facing i * 2pi / cameras).
    /// </summary>
    public static class SteeringVelocityUtils
    {
        /// <summary>The heading of a direction in the x/y plane; 0 for a zero vector.</summary>
        public static float vectorToOrientation(Vector3 direction)
        {
            float heading = Mathf.Atan2(direction.y, direction.x);
            if (heading < 0f)
            {
                heading += Mathf.PI * 2f;
            }
            return heading;
        }
    }
}
