/*
 * Stores an entity's display name, name key, locale, type name and decor flag. A static index maps
 * each name key to its entities. SetNameKey moves the entity between index lists when the key
 * object changes. Reset, Release and Remove take it out under its current key before restoring
 * defaults. Changing IsDecor notifies the level object, while unSerialize sets the field directly,
 * so loading sends no notice.
 */
namespace Gameplay
{
	using ni.serialization;
	using ni.utils.str;
	using EditorEvents;
	using Game;
	using App.Trees;
	using System.Collections.Generic;
	using ni.game.based;
	using ni.game.logic;
	using Application;
	using ni.game.gameresources.events;
	
	public class NameComponent : ComponentKey
	{
		private Str displayName = Str.Empty;
		
		private Str nameKey = Str.Empty;
		
		private Str locale = Str.Empty;
		
		private Str typeName = DefaultTypeName;
		
		private static readonly KeyValueMap<Str, List<GameEntity>> entitiesByName = new KeyValueMap<Str, List<GameEntity>>();
		
		public readonly static int TypeId = TypeRegistry.A(typeof(NameComponent)).A();
		
		private static readonly Str DefaultTypeName = Str.create("newObject");
		
		private bool isDecor;
		
		public bool isDecorLocked;
		
		public override void Reset()
		{
			UnregisterEntity(nameKey, (GameEntity)base.C().E());
			this.displayName = Str.Empty;
			this.nameKey = Str.Empty;
			this.locale = Str.Empty;
			this.typeName = DefaultTypeName;
			this.isDecor = false;
			isDecorLocked = false;
		}
		
		public void Release()
		{
			Reset();
		}
		
		public void Remove()
		{
			Reset();
		}
		
		public bool IsDecor
		{
			get
			{
				return isDecor;
			}
			set
			{
				// The level object is notified only on a real change, so assigning the current
				// value has no side effect.
				bool changed = isDecor != value;
				this.isDecor = value;
				if(changed)
				{
					((EELevelObject)LevelObject.getLevelObject()).changeIsDecorFlag((GameEntity)base.C().E());
				}
			}
		}
		
		public Str NameKey
		{
			get
			{
				return this.nameKey;
			}
		}
		
		public Str DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}
		
		public Str Locale
		{
			get
			{
				return this.locale;
			}
			set
			{
				this.locale = value;
			}
		}
		
		public Str TypeName
		{
			get
			{
				return this.typeName;
			}
			set
			{
				this.typeName = value;
			}
		}
		
		/// <summary>
		/// Example: action "click" with type "door" and key "d1" fires "click:EntityWithType_door",
		/// then "click:EntityWithName_d1". An empty part skips its event.
		/// </summary>
		public void FireActionEvents(string action)
		{
			Str type = this.TypeName;
			if(!Str.isNullOrEmpty(type))
			{
				Game2.Events.fireEvent(new ActionEvent(action + ":EntityWithType_" + type));
			}
			Str key = this.NameKey;
			if(!Str.isNullOrEmpty(key))
			{
				Game2.Events.fireEvent(new ActionEvent(action + ":EntityWithName_" + key));
			}
		}
		
		/// <summary>
		/// An unknown name gets an empty list stored and returned. Callers add to or remove from
		/// that list directly, as SetNameKey does.
		/// </summary>
		public static List<GameEntity> GetEntitiesByName(Str name)
		{
			if(name == null)
			{
				throw new ValidationException("name cannot be null");
			}
			List<GameEntity> entityList = entitiesByName.B(name);
			if(entityList == null)
			{
				entityList = new List<GameEntity>();
				entitiesByName.A(name, entityList);
			}
			return entityList;
		}
		
		public void SetNameKey(Str value)
		{
			// Keys are compared by reference, so an equal-text but different Str instance still
			// re-registers. An empty old key is not removed from the index, but an empty new key
			// is added.
			if((object)value != (object)this.nameKey)
			{
				GameEntity entityHolder = (GameEntity)base.C().E();
				if(!Str.isNullOrEmpty(this.nameKey))
				{
					GetEntitiesByName(nameKey).Remove(entityHolder);
				}
				this.nameKey = value;
				GetEntitiesByName(this.nameKey).Add(entityHolder);
			}
		}
		
		/// <summary>
		/// Only non-empty strings and a true decor flag are written. TypeName is not saved here.
		/// </summary>
		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			if(!Str.isNullOrEmpty(this.DisplayName))
			{
				json.add("name", this.DisplayName.String);
			}
			if(!Str.isNullOrEmpty(this.NameKey))
			{
				json.add("nameComponentData", this.NameKey.String);
			}
			if(!Str.isNullOrEmpty(this.Locale))
			{
				json.add("name.locale", this.Locale.String);
			}
			if(this.isDecor)
			{
				json.add("isDecor", this.isDecor);
			}
		}
		
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			this.DisplayName = json.getStr("name");
			this.SetNameKey(json.getStr("nameComponentData"));
			this.Locale = json.getStr("name.locale");
			this.isDecor = json.getBool("isDecor", false);
		}
		
		public static List<GameEntity> FindEntitiesByName(Str _name)
		{
			return NameComponent.GetEntitiesByName(_name);
		}
		
		public static GameEntity FindFirstEntity(Str _name)
		{
			List<GameEntity> objList = NameComponent.GetEntitiesByName(_name);
			if(objList.Count == 0)
			{
				return null;
			}
			return objList[0];
		}
		
		public static void UnregisterEntity(Str name, GameEntity entity)
		{
			GetEntitiesByName(name).Remove(entity);
		}
	}

	/// <summary>
	/// The method forms in which callers also use NameComponent's properties: no argument reads, one argument sets.
	/// </summary>
	public static class NameComponentExtensions
	{
		public static bool IsDecor(this NameComponent component)
		{
			return component.IsDecor;
		}

		public static void IsDecor(this NameComponent component, bool isDecor)
		{
			component.IsDecor = isDecor;
		}

		public static Str NameKey(this NameComponent component)
		{
			return component.NameKey;
		}

		public static Str DisplayName(this NameComponent component)
		{
			return component.DisplayName;
		}

		public static void DisplayName(this NameComponent component, Str displayName)
		{
			component.DisplayName = displayName;
		}

		public static void Locale(this NameComponent component, Str locale)
		{
			component.Locale = locale;
		}

		public static Str TypeName(this NameComponent component)
		{
			return component.TypeName;
		}

		public static void TypeName(this NameComponent component, Str typeName)
		{
			component.TypeName = typeName;
		}
	}
}
