/*
 * Stores tags as one semicolon-separated string and, when loading, splits it into Str keys that
 * HasTag searches. FindByTag walks the handles Game2.Tweener yields for MeshAnimatorComponent and
 * TagComponent and returns the first entity whose tags include the given one, or null.
 */
using System;
using System.Linq;
using ni.serialization;
using ni.utils.str;
using App.Trees;
using Application;
using Gameplay;
using EditorEvents;
using Game;

namespace Behaviours
{
	public class TagComponent : ComponentKey
	{
		public static readonly int TagComponentTypeId = TypeRegistry.A(typeof(TagComponent)).A();

		public string Tags = string.Empty;

		private Str[] tagKeys;

		public override void A()
		{
			Tags = string.Empty;
		}

		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			if (!string.IsNullOrEmpty(Tags))
			{
				json.add("tags", Tags);
			}
		}

		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			Tags = json.getString("tags", "");
			// "a;b" gives two keys, "a;;b" gives three including an empty one, and an empty string
			// gives one empty key. tagKeys is built only here, so assigning Tags directly does not
			// change what HasTag sees.
			string[] parts = Tags.Split(';');
			if (parts.Length != 0)
			{
				tagKeys = new Str[parts.Length];
				for (int i = 0; i < parts.Length; i++)
				{
					tagKeys[i] = Str.create(parts[i]);
				}
			}
		}

		/// <summary>
		/// Returns false until unSerialize has built the keys; matching uses Str's default
		/// equality.
		/// </summary>
		public bool HasTag(Str tag)
		{
			if (tagKeys != null && Enumerable.Contains(tagKeys, tag))
			{
				return true;
			}
			return false;
		}

		public static EntityHandle FindByTag(Str tag)
		{
			ReadOnlyList<EntityHandle> handles = Game2.Tweener.a(Game2.Tweener.A(typeof(MeshAnimatorComponent), typeof(TagComponent)).a());
			for (int i = 0; i < handles.A(); i++)
			{
				GameEntity entity = (GameEntity)(object)handles.b(i).E();
				if (entity.a<TagComponent>(TagComponentTypeId).HasTag(tag))
				{
					return entity;
				}
			}
			return null;
		}
	}
}
