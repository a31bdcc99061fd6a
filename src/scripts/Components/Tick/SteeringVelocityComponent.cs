/*
 * Holds a heading, -1 until it is set, and converts between it and numbered equal sectors of a
 * full turn in radians. IsRelative takes the flag passed to SetHeadingFromDirection; every other
 * setter clears it.
 */
using System;
using UnityEngine;
using EditorEvents;
using Game;
using ni.ai.steering;

namespace Gameplay
{
	public class SteeringHeading : ComponentKey
	{
		public static readonly int SteeringHeadingTypeId = TypeRegistry.A(typeof(SteeringHeading)).A();

		private float heading = -1;

		public float LastHeading = -1;

		public bool IsRelative;

		public override void A()
		{
			heading = -1f;
			LastHeading = -1f;
			IsRelative = false;
		}

		public void SetHeadingFromIndex(int index, int sectorCount)
		{
			heading = SectorIndexToHeading(index, sectorCount);
			IsRelative = false;
		}

		public void SetHeadingFromDirection(Vector3 direction, bool relative = false)
		{
			heading = SteeringVelocityUtils.vectorToOrientation(direction);
			IsRelative = relative;
		}

		public void SetHeading(float value)
		{
			heading = value;
			IsRelative = false;
		}

		public float GetHeading()
		{
			return heading;
		}

		/// <summary>
		/// The heading points from `from` toward `to`.
		/// </summary>
		public void SetHeadingBetween(Vector3 to, Vector3 from)
		{
			Vector3 direction = to - from;
			heading = SteeringVelocityUtils.vectorToOrientation(direction);
			IsRelative = false;
		}

		public int GetSectorIndex(int sectorCount)
		{
			return HeadingToSectorIndex(heading, sectorCount);
		}

		/// <summary>
		/// Sectors are centred on multiples of the sector size. With 4 sectors: angle 0 becomes
		/// 7π/4, giving 3 + 1 = 4, which wraps to 0; angle π/2 becomes π/4, giving 0 + 1 = 1.
		/// </summary>
		public static int HeadingToSectorIndex(float angle, int sectorCount)
		{
			float sectorSize = ((float)Math.PI * 2f) / (float)sectorCount;
			float halfSector = sectorSize / 2f;
			angle -= halfSector;
			if (angle < 0f)
			{
				angle += (float)Math.PI * 2f;
			}
			int index = (int)(angle / sectorSize) + 1;
			if (index == sectorCount)
			{
				index = 0;
			}
			return index;
		}

		public static float SectorIndexToHeading(int index, int sectorCount)
		{
			return ((float)Math.PI * 2f) / (float)sectorCount * (float)index;
		}
	}
}
