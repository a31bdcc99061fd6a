using System;
using System.Collections.Generic;
using ni.game.spots;
using Callbacks;
using UnityEngine;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class SpotPath : ComponentKey
	{
		/// <summary>
		/// Cleared, with Index set back to 0, by A() and ResetSpotState.
		/// </summary>
		public readonly List<Vector3> waypoints = new List<Vector3>();

		public static readonly int SpotPathTypeId = TypeRegistry.A(typeof(SpotPath)).A();

		private SpotNode currentSpotNode;

		public bool IsActive;

		public int Index;

		public BoolDelegate Link;

		public Callback Group;

		public SpotNode CurrentSpotNode
		{
			get
			{
				return currentSpotNode;
			}
			set
			{
				// Terminator nodes are rejected with StateException. The setter cannot take null,
				// so A() clears the field directly.
				if (value.isTerminator())
				{
					throw new StateException("SpotNode must be not terminator");
				}
				currentSpotNode = value;
			}
		}

		public override void A()
		{
			Link = null;
			Group = null;
			currentSpotNode = null;
			IsActive = false;
			Index = 0;
			waypoints.Clear();
		}

		public override void b()
		{
		}

		/// <summary>
		/// Clears the path before a new one is set (the same reset as A()).
		/// </summary>
		public void ResetSpotState()
		{
			A();
		}
	}

	/// <summary>
	/// The method forms in which callers also use SpotPath.CurrentSpotNode: no argument reads, one argument sets.
	/// </summary>
	public static class SpotPathExtensions
	{
		public static SpotNode CurrentSpotNode(this SpotPath path)
		{
			return path.CurrentSpotNode;
		}

		public static void CurrentSpotNode(this SpotPath path, SpotNode node)
		{
			path.CurrentSpotNode = node;
		}
	}
}
