/*
 * Keeps an entity's tweens. Tweens added with a key sit in a tree sorted by label, one per label;
 * tweens added without a key go into a list. Replacing a keyed tween, destroyTween and A() all
 * call Start and destroy on each tween they drop: A() passes true, the others pass false. Lookups
 * reuse one static LookupTween that carries only a label, which is all the comparer reads.
 */
using System.Collections;
using System.Collections.Generic;
using App.Trees;
using EditorEvents;
using Game;
using ni.utils.str;
using Application;

namespace Behaviours
{
	public class TweenManager : ComponentKey
	{
		public static readonly int TweenManagerTypeId = TypeRegistry.A(typeof(TweenManager)).A();

		/// <summary>
		/// Compares labels with Str.CompareTo; null labels sort after all non-null labels, and two
		/// nulls are equal.
		/// </summary>
		private class TweenKeyComparer : IComparer
		{
			public int Compare(object first, object second)
			{
				Str firstLabel = ((ITween)first).GetValue();
				Str secondLabel = ((ITween)second).GetValue();
				if (firstLabel == null && secondLabel == null)
				{
					return 0;
				}
				if (firstLabel == null)
				{
					return 1;
				}
				if (secondLabel == null)
				{
					return -1;
				}
				return firstLabel.CompareTo(secondLabel);
			}
		}

		/// <summary>
		/// A placeholder tween whose members do nothing; it exists only to carry a label into
		/// FindNode.
		/// </summary>
		private class LookupTween : ITween
		{
			private Str label;

			public ITween ContinueWith(bool value)
			{
				return null;
			}

			public bool IsCompleted()
			{
				return false;
			}

			public void SetDuration(float duration)
			{
			}

			public void SetOnCompleted(TweenCallback callback)
			{
			}

			public ITween Append(float duration, object target, EasingFunction easing, TweenValueHandler handler)
			{
				return null;
			}

			public void destroy(bool suppressCompletedDelegate = false)
			{
			}

			public void Start(bool value = false)
			{
			}

			public void update(bool suppressCompletedDelegate = false)
			{
			}

			public float GetOvershoot()
			{
				return 0f;
			}

			public bool IsRunning()
			{
				return false;
			}

			public void Restart()
			{
			}

			public void SetLabel(Str value)
			{
				label = value;
			}

			public Str GetValue()
			{
				return label;
			}
		}

		private readonly static TweenKeyComparer keyComparer = new TweenKeyComparer();

		private readonly static LookupTween lookupTween = new LookupTween();

		private readonly SortedObjectTree namedTweens = new SortedObjectTree(keyComparer);

		private readonly List<ITween> unnamedTweens = new List<ITween>();

		public override void A()
		{
			int i;
			for (i = 0; i < unnamedTweens.Count; i++)
			{
				ITween tween = unnamedTweens[i];
				tween.Start(true);
				tween.destroy(true);
			}
			// The loop ends only when MaxNode returns null, so every pass must remove the node it
			// took.
			for (TreeNode node = namedTweens.MaxNode(); node != null; node = namedTweens.MaxNode())
			{
				ITween namedTween = (ITween)node.Value;
				namedTween.Start(true);
				namedTween.destroy(true);
				namedTweens.Remove(node);
			}
			namedTweens.Clear();
			unnamedTweens.Clear();
		}

		public override void b()
		{
		}

		/// <summary>
		/// A null key appends to the list with no check for duplicates. An existing node keeps its
		/// place when its value is replaced, because the new tween has the same label.
		/// </summary>
		public void AddTween(Str key, ITween tween)
		{
			if (key == null)
			{
				unnamedTweens.Add(tween);
				return;
			}
			tween.SetLabel(key);
			TreeNode node = namedTweens.FindNode(tween);
			if (node != null)
			{
				ITween previous = (ITween)node.Value;
				previous.Start(false);
				previous.destroy(false);
				node.Value = tween;
			}
			else
			{
				namedTweens.Add(tween);
			}
		}

		/// <summary>
		/// Returns null when no tween has this label.
		/// </summary>
		public ITween FindTween(Str key)
		{
			lookupTween.SetLabel(key);
			TreeNode node = namedTweens.FindNode(lookupTween);
			if (node != null)
			{
				return (ITween)node.Value;
			}
			return null;
		}

		public void destroyTween(Str key)
		{
			lookupTween.SetLabel(key);
			TreeNode node = namedTweens.FindNode(lookupTween);
			if (node != null)
			{
				ITween tween = (ITween)node.Value;
				tween.Start(false);
				tween.destroy(false);
				namedTweens.Remove(node);
			}
		}
	}
}
