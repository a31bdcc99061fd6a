/*
 * Attaches labels to an entity and keeps a static index from each label to the entities carrying
 * it. AddLabel and RemoveLabel update both the entity's list and the index. Reset takes the entity
 * out of every index list before clearing. Labels persist as one semicolon-joined string. Loading
 * re-adds each label, then copies the scale for the entity's type from the object selector
 * registry.
 */
namespace Gameplay
{
	using Game;
	using ni.serialization;
	using ni.game.logic;
	using System.Collections.Generic;
	using App.Trees;
	using ni.utils.str;
	using Callbacks;
	using EditorEvents;
	
	public class LabelComponent : ComponentKey
	{
		public Callback onChanged;
		
		public override void Reset()
		{
			scaleX = 1f;
			scaleY = 1f;
			if(labels.Count > 0)
			{
				RemoveFromLabels((GameEntity)base.C().E());
			}
			labels.Clear();
		}
		
		private static readonly KeyValueMap<Str, List<GameEntity>> entitiesByLabel = new KeyValueMap<Str, List<GameEntity>>();
		
		public readonly List<Str> labels = new List<Str>();
		
		private float scaleX = 1f;
		
		private float scaleY = 1f;
		
		/// <summary>
		/// A miss creates and stores an empty list, so even a read of an unknown label leaves an
		/// entry in the index.
		/// </summary>
		public static List<GameEntity> GetEntitiesForLabel(Str _data)
		{
			List<GameEntity> element = entitiesByLabel.B(_data);
			if(element == null)
			{
				element = new List<GameEntity>();
				entitiesByLabel.A(_data, element);
			}
			return element;
		}
		
		public void AddLabel(Str newData)
		{
			// Null or empty labels and duplicates are ignored, which keeps repeats out of the
			// index lists.
			if(!Str.isNullOrEmpty(newData) && !labels.Contains(newData))
			{
				GetEntitiesForLabel(newData).Add((GameEntity)base.C().E());
				labels.Add(newData);
			}
		}
		
		public void RemoveLabel(Str label)
		{
			if(!Str.isNullOrEmpty(label) && labels.Contains(label))
			{
				GetEntitiesForLabel(label).Remove((GameEntity)base.C().E());
				labels.Remove(label);
			}
		}
		
		public static EntityHandle GetFirstEntity(Str _data)
		{
			List<GameEntity> sLabelComponents = GetEntitiesForLabel(_data);
			if(sLabelComponents.Count == 0)
			{
				return null;
			}
			return sLabelComponents[0];
		}
		
		public float GetScaleX()
		{
			return this.scaleX;
		}
		
		public float GetScaleY()
		{
			return scaleY;
		}
		
		public void SetScaleX(float value)
		{
			this.scaleX = value;
			if(this.onChanged != null)
			{
				this.onChanged();
			}
		}
		
		public void SetScaleY(float value)
		{
			this.scaleY = value;
			if(this.onChanged != null)
			{
				this.onChanged();
			}
		}
		
		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			string s = string.Empty;
			// Example: labels a, b and c become "a;b;c", with no trailing separator. No labels
			// means no key is written.
			for(int i = 0; i < labels.Count; i++)
			{
				if(i == labels.Count - 1)
				{
					s += labels[i].String;
				}
				else
				{
					s = s + labels[i].String + ";";
				}
			}
			if(!string.IsNullOrEmpty(s))
			{
				json.add("labelComponentData", s);
			}
		}
		
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			Str s = json.getStr("labelComponentData");
			Str[] labelDataList = s.split(new char[]{';'});
			foreach(Str str in labelDataList)
			{
				if(!Str.isNullOrEmpty(str))
				{
					this.AddLabel(str);
				}
			}
			ApplyScaleFromSelector((GameEntity)base.C().E());
		}
		
		/// <summary>
		/// The index is checked by reference identity, not the entity's own labels list.
		/// </summary>
		public static bool HasLabel(GameEntity entity, Str label)
		{
			List<GameEntity> labelList = GetEntitiesForLabel(label);
			for(int i = 0; i < labelList.Count; i++)
			{
				if((object)entity == (object)labelList[i])
				{
					return true;
				}
			}
			return false;
		}
		
		public static void RemoveFromLabels(GameEntity entity)
		{
			LabelComponent element = entity.a<LabelComponent>(LabelComponent.TypeId);
			if(element != null)
			{
				List<Str> components = element.labels;
				for(int i = 0; i < components.Count; i++)
				{
					GetEntitiesForLabel(components[i]).Remove((GameEntity)entity.E());
				}
			}
		}
		
		/// <summary>
		/// The scale comes from the selector registry entry for the entity's TypeName. Each setter
		/// fires onChanged, so listeners are called twice.
		/// </summary>
		public static void ApplyScaleFromSelector(GameEntity entity)
		{
			ObjectSelectorRegistryItem reg = ObjectSelector.getObjectSelectorRegistryItem(entity.a<NameComponent>(NameComponent.TypeId).TypeName);
			LabelComponent labelData = entity.a<LabelComponent>(LabelComponent.TypeId);
			labelData.SetScaleX(reg.ScaleX);
			labelData.SetScaleY(reg.ScaleY);
		}
		
		public readonly static int TypeId = TypeRegistry.A(typeof(LabelComponent)).A();
	}
}
