/*
 * Manages dots, positioned markers keyed by a long id, in two layers. LoadAll fills the static
 * registries from a type config and an index of per-dot JSON files. Global dots are held by id, by
 * owner and in one flat list, and local dots by id in a separate map. Each entity's component
 * keeps its own dot list and saves only the dots that differ from their global copy. Create, save
 * and delete write one file per dot and then rebuild the index from the folder.
 */
namespace Gameplay
{
	using Game;
	using App.Trees;
	using System.Collections.Generic;
	using Callbacks;
	using ni.game.spots;
	using Application;
	using ni.serialization;
	using System;
	using ni.game.logic;
	using ni.utils.str;
	using UnityEngine;
	using System.IO;
	using ni.game;
	using Behaviours;
	using EditorEvents;
	
	public class DotManager : ComponentKey
	{
		/// <summary>
		/// Only per-component state is touched; the static registries shared by all components keep
		/// their contents.
		/// </summary>
		public override void Reset()
		{
			this.dots.b();
			this.dotIds.Clear();
		}
		
		public ReadOnlyList<Dot> GetDots()
		{
			return this.dots;
		}
		
		public override void Initialize()
		{
		}
		
		public static List<Str> DotTypes()
		{
			return dotTypes;
		}
		
		/// <summary>
		/// Stops at the first dot for which the predicate returns false. Local dots are never
		/// visited, because RegisterLocalDot does not touch allDots.
		/// </summary>
		public static void ForEachDot(DotPredicate predicate)
		{
			for(int i = 0; i < allDots.A(); i++)
			{
				Dot dot = allDots.b(i);
				if(!predicate(dot))
				{
					return;
				}
			}
		}
		
		public static ReadOnlyList<Dot> GetDotsByOwner(Str owner)
		{
			return dotsByOwner.B(owner);
		}
		
		/// <summary>
		/// If either config fails to load (null), that stage is skipped and nothing is thrown.
		/// Files flagged deleted are skipped, so a deletion persists as a flagged file rather than
		/// a missing one. Missing fields default to position 0, visible true and angle 270.
		/// </summary>
		public static void LoadAll()
		{
			dotTypes.Clear();
			allDots.b();
			globalDots.A();
			dotsByOwner.A();
			localDots.A();
			JsonSerializer json = JsonSerializer.createFromTextFile(DotTypesConfig, false);
			if(json != null)
			{
				JsonSerializer.Array types = json.getArray("dotTypes");
				for(int i = 0; i < types.size(); i++)
				{
					Str type = types.getItem(i).getStr("type");
					dotTypes.Add(type);
				}
			}
			json = JsonSerializer.createFromTextFile(DotIndexConfig, false);
			if(json != null)
			{
				JsonSerializer.Array paths = json.getArray("allDots");
				for(int i = 0; i < paths.size(); i++)
				{
					JsonSerializer dotJson = JsonSerializer.createFromTextFile(paths.getItem(i).getStr("path"), false);
					if(dotJson != null && !dotJson.getBool("deleted", false))
					{
						long id = dotJson.getLong("id", 0);
						Dot dot = new Dot();
						dot.myId = id;
						dot.myData = dotJson.getStr("data");
						dot.myOwner = dotJson.getStr("owner");
						dot.myPosition = new Vector3(dotJson.getFloat("x", 0), dotJson.getFloat("y", 0), dotJson.getFloat("z", 0));
						dot.myIsVisibleInEditor = dotJson.getBool("isVisibleInEditor", true);
						dot.myIsLockMovingInEditor = dotJson.getBool("lockMovingInEditor", false);
						dot.myAngle = dotJson.getInt("angle", 270);
						// The localDot flag picks the registry: local dots go only into localDots,
						// and other dots go into the id map, the owner map and the flat list.
						dot.myIsLocalDot = dotJson.getBool("localDot", false);
						if(dot.myIsLocalDot)
						{
							DotManager.RegisterLocalDot(dot);
						}
						else
						{
							DotManager.RegisterGlobalDot(dot);
						}
					}
				}
			}
		}
		
		private static void RegisterGlobalDot(Dot dot)
		{
			allDots.b(dot);
			globalDots.A(dot.myId, dot);
			// An owner's list is created when that owner's first dot is registered.
			IndexedList<Dot> ownerDots = dotsByOwner.B(dot.myOwner);
			if(ownerDots == null)
			{
				ownerDots = new IndexedList<Dot>(8);
				dotsByOwner.A(dot.myOwner, ownerDots);
			}
			ownerDots.b(dot);
		}
		
		private static void RegisterLocalDot(Dot dot)
		{
			localDots.A(dot.myId, dot);
		}
		
		/// <summary>
		/// Visibility and localDot are written only when they are not at their defaults, while
		/// lockMovingInEditor and angle are always written. With deleted true the file is kept but
		/// flagged, and LoadAll then skips it. The index is rebuilt afterwards so that a new file
		/// is listed. Example: id 42 is written to Assets/Resources/Common/Config/dots/42.txt.
		/// </summary>
		public static void SaveDot(Dot dot, bool deleted)
		{
			JsonSerializer json = new JsonSerializer();
			json.add("id", dot.myId);
			json.add("data", dot.myData.String);
			json.add("owner", dot.myOwner.String);
			json.add("x", dot.myPosition.x);
			json.add("y", dot.myPosition.y);
			json.add("z", dot.myPosition.z);
			if(!dot.myIsVisibleInEditor)
			{
				json.add("isVisibleInEditor", false);
			}
			json.add("lockMovingInEditor", dot.myIsLockMovingInEditor);
			json.add("angle", dot.myAngle);
			if(dot.myIsLocalDot)
			{
				json.add("localDot", true);
			}
			if(deleted)
			{
				json.add("deleted", true);
			}
			TextFile file = new TextFile(dotsFolder + dot.myId + ".txt");
			file.WriteAll(json.serialize());
			SaveDotIndex();
		}
		
		public static void SaveDotTypes()
		{
			JsonSerializer json = new JsonSerializer();
			JsonSerializer.Array types = json.addArray("dotTypes", null);
			foreach(Str s in dotTypes)
			{
				JsonSerializer item = types.addItem();
				item.add("type", s.String);
			}
			TextFile file = new TextFile("Assets/Resources/Common/Config/dotsConfig.txt");
			file.WriteAll(json.serialize());
		}
		
		/// <summary>
		/// Only position and angle are compared. A dot with no global counterpart, such as a local
		/// one, counts as unmodified.
		/// </summary>
		public static bool IsModified(Dot updatedDot)
		{
			Dot savedDot = DotManager.GetDotById(updatedDot.myId);
			if(savedDot != null)
			{
				if(updatedDot.myPosition != savedDot.myPosition || !(updatedDot.myAngle == savedDot.myAngle))
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool Exists(Dot dot)
		{
			return DotManager.GetDotById(dot.myId) != null;
		}
		
		public static Dot GetDotById(long id)
		{
			return globalDots.B(id);
		}
		
		public static Dot GetLocalDotById(long id)
		{
			return localDots.B(id);
		}
		
		/// <summary>
		/// What is registered and saved is source.clone() with the local flag forced off, not
		/// source itself.
		/// </summary>
		public static void CreateGlobalDot(Dot source)
		{
			Dot dot = source.clone();
			dot.myIsLocalDot = false;
			DotManager.RegisterGlobalDot(dot);
			DotManager.SaveDot(dot, false);
		}
		
		public static void CreateLocalDot(Dot source)
		{
			Dot dot = source.clone();
			dot.myIsLocalDot = true;
			DotManager.RegisterLocalDot(dot);
			DotManager.SaveDot(dot, false);
		}
		
		/// <summary>
		/// Owner-list entries are matched by reference identity, and flat-list entries by id. Each
		/// id match is saved with deleted true. Both loops run from the last index down.
		/// </summary>
		public static void DeleteDot(Dot dot)
		{
			globalDots.b(dot.myId);
			IndexedList<Dot> ownerDots = dotsByOwner.B(dot.myOwner);
			if(ownerDots != null)
			{
				for(int i = ownerDots.A() - 1; i >= 0; i--)
				{
					if((object)ownerDots.b(i) == (object)dot)
					{
						ownerDots.A(i);
					}
				}
			}
			for(int i = allDots.A() - 1; i >= 0; i--)
			{
				if(dot.myId == allDots.b(i).myId)
				{
					DotManager.SaveDot(allDots.A(i), true);
				}
			}
		}
		
		/// <summary>
		/// A file is rewritten as deleted only when the dot itself carries the local flag.
		/// </summary>
		public static void DeleteLocalDot(Dot dot)
		{
			localDots.b(dot.myId);
			if(dot.myIsLocalDot)
			{
				DotManager.SaveDot(dot, true);
			}
		}
		
		/// <summary>
		/// Null or empty data does nothing. Data is compared by reference, so only the same Str
		/// instance matches, as in every data lookup here. The target list is scanned from its end
		/// first, then the source list in order.
		/// </summary>
		public static void MoveDotsByData(EntityHandle source, EntityHandle target, Str data)
		{
			if(!Str.isNullOrEmpty(data))
			{
				DotManager element = source.a<DotManager>(DotManager.TypeId);
				IndexedList<Dot> checkList = target.a<DotManager>(DotManager.TypeId).dots;
				for(int i = checkList.A() - 1; i >= 0; i--)
				{
					if((object)checkList.b(i).myData == (object)data)
					{
						checkList.A(i);
					}
				}
				IndexedList<Dot> sourceDots = element.dots;
				for(int i = 0; i < sourceDots.A(); i++)
				{
					Dot dot = sourceDots.b(i);
					if((object)dot.myData == (object)data)
					{
						checkList.b(dot);
					}
				}
			}
		}
		
		/// <summary>
		/// Dots at their default position never match, so this returns null when only those carry
		/// the data.
		/// </summary>
		public Dot FindFirstByData(Str data)
		{
			ReadOnlyList<Dot> dots = this.GetDots();
			for(int i = 0; i < dots.A(); i++)
			{
				Dot d = dots.b(i);
				if((object)d.myData == (object)data && !d.isDefaultPosition)
				{
					return d;
				}
			}
			return null;
		}
		
		public static Dot GetDotByData(EntityHandle entity, Str data)
		{
			if(!Str.isNullOrEmpty(data))
			{
				DotManager element = entity.a<DotManager>(DotManager.TypeId);
				if(element != null)
				{
					return element.FindFirstByData(data);
				}
			}
			return null;
		}
		
		public void CollectByData(Str data, IndexedList<Dot> result)
		{
			ReadOnlyList<Dot> kResult = this.GetDots();
			for(int i = 0; i < kResult.A(); i++)
			{
				Dot d = kResult.b(i);
				if((object)d.myData == (object)data && !d.isDefaultPosition)
				{
					result.b(d);
				}
			}
		}
		
		/// <summary>
		/// Uses the same filter as FindFirstByData. Matches are appended, and result is not cleared
		/// first.
		/// </summary>
		public void CollectByData(Str data, List<Dot> result)
		{
			ReadOnlyList<Dot> kResult = this.GetDots();
			for(int i = 0; i < kResult.A(); i++)
			{
				Dot d = kResult.b(i);
				if((object)d.myData == (object)data && !d.isDefaultPosition)
				{
					result.Add(d);
				}
			}
		}
		
		/// <summary>
		/// dotData is used as an owner key into the global registry. RemoveDot receives a clone
		/// rather than the registered object.
		/// </summary>
		public void RemoveAllByData(Str dotData)
		{
			ReadOnlyList<Dot> kResult = DotManager.GetDotsByOwner(dotData);
			if(kResult != null)
			{
				for(int i = 0; i < kResult.A(); i++)
				{
					this.RemoveDot(kResult.b(i).clone());
				}
			}
		}
		
		/// <summary>
		/// A global dot with the same id is first deleted, with its flat-list entries saved as
		/// deleted. A local dot is first dropped from localDots.
		/// </summary>
		public void AddDot(Dot dot)
		{
			if(DotManager.Exists(dot))
			{
				DotManager.DeleteDot(dot);
			}
			if(dot.myIsLocalDot)
			{
				DotManager.DeleteLocalDot(dot);
			}
			dots.A(dot);
		}
		
		private readonly IndexedList<Dot> dots = new IndexedList<Dot>(8);
		
		private readonly HashSet<long> dotIds = new HashSet<long>();
		
		public void RemoveId(long dotId)
		{
			dotIds.Remove(dotId);
		}
		
		public void AddId(long dotId)
		{
			dotIds.Add(dotId);
		}
		
		public bool ContainsId(long dotId)
		{
			return dotIds.Contains(dotId);
		}
		
		public Dot FindByData(Str data)
		{
			for(int i = 0; i < dots.A(); i++)
			{
				if((object)this.dots.b(i).myData == (object)data && !this.dots.b(i).isDefaultPosition)
				{
					return this.dots.b(i);
				}
			}
			return null;
		}
		
		public void RemoveDot(Dot dot)
		{
			this.dots.b(dot);
		}
		
		public List<Dot> CollectDots(List<Dot> result)
		{
			return this.dots.A(result);
		}
		
		public Dot FindById(long id)
		{
			for(int i = 0; i < dots.A(); i++)
			{
				if(this.dots.b(i).myId == id)
				{
					return this.dots.b(i);
				}
			}
			return null;
		}
		
		/// <summary>
		/// A dot is written when it has no global copy, or when its position or angle differ from
		/// that copy. The "dots" array is created on the first such dot, so an unchanged component
		/// writes no key. Owner is not written, because unSerialize takes it from the JSON "name".
		/// </summary>
		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			if(this.GetDots().A() > 0)
			{
				JsonSerializer.Array dotsArray = null;
				for(int i = 0; i < this.GetDots().A(); i++)
				{
					Dot dot = this.GetDots().b(i);
					Dot savedDot = DotManager.GetDotById(dot.myId);
					if(savedDot == null || !(dot.myPosition == savedDot.myPosition) || dot.myAngle != savedDot.myAngle)
					{
						if(dotsArray == null)
						{
							dotsArray = json.addArray("dots", null);
						}
						JsonSerializer item = dotsArray.addItem();
						item.add("id", dot.myId);
						item.add("data", dot.myData.String);
						item.add("x", dot.myPosition.x);
						item.add("y", dot.myPosition.y);
						item.add("z", dot.myPosition.z);
						item.add("angle", dot.myAngle);
						if(!dot.myIsVisibleInEditor)
						{
							item.add("isVisibleInEditor", dot.myIsVisibleInEditor);
						}
						if(dot.myIsLocalDot)
						{
							item.add("localDot", true);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Each entry with a non-negative id is looked up in this component's list first, then in
		/// localDots. A local hit takes its data, owner and visibility from the entry and is passed
		/// to RemoveDot. An id found in neither place is logged to the error window logger. A dot
		/// that is found gets its position, and its angle (default 270), from the entry.
		/// </summary>
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			Str name = json.getStr("name");
			JsonSerializer.Array dotsArray = json.getArray("dots");
			if(dotsArray != null)
			{
				for(int i = 0; i < dotsArray.size(); i++)
				{
					JsonSerializer item = dotsArray.getItem(i);
					long id = item.getLong("id", -1);
					if(id >= 0)
					{
						Dot dot = this.FindById(id);
						if(dot == null)
						{
							dot = DotManager.GetLocalDotById(id);
							if(dot != null)
							{
								dot.myData = item.getStr("data");
								dot.myOwner = name;
								dot.myIsVisibleInEditor = item.getBool("isVisibleInEditor", true);
								this.RemoveDot(dot);
							}
						}
						if(dot == null)
						{
							var logger = Game2.GetWindowLogger(LogCategories.Error);
							if(logger != null)
							{
								logger.A("red", "Found dot with unknown id: " + id, System.Array.Empty<object>());
							}
						}
						else
						{
							float x = item.getFloat("x", 0);
							float y = item.getFloat("y", 0);
							float z = item.getFloat("z", 0);
							dot.myPosition = new Vector3(x, y, z);
							dot.myAngle = item.getInt("angle", 270);
						}
					}
				}
			}
		}
		
		public static bool HasDataFor(EntityHandle entity, Str data)
		{
			return DotManager.GetDotByData(entity, data) != null;
		}
		
		/// <summary>
		/// With no matching dot this returns the entity's own position, and with no transform it
		/// returns zero.
		/// </summary>
		public static Vector3 GetDotPosition(EntityHandle entity, Str data = null)
		{
			Dot dot = DotManager.GetDotByData(entity, data);
			TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if(transform == null)
			{
				return Vector3.zero;
			}
			if(dot != null)
			{
				return DotManager.ComputeWorldPosition(entity, dot, transform, false);
			}
			return transform.GetPosition();
		}
		
		/// <summary>
		/// The dot offset is scaled by the transform, added to the entity position and pushed back
		/// 0.001 in z. The result is then rotated about the entity position by the transform angle
		/// in degrees. ignoreMirroring makes negative scales positive. Example: position (10,0),
		/// scale 1, angle 90, dot (2,0) gives scaled (12,0), cos 0 and sin 1, so x = 10 and y = 2.
		/// </summary>
		public static Vector3 ComputeWorldPosition(EntityHandle entity, Dot dot, TransformComponent transform = null, bool ignoreMirroring = false)
		{
			if(transform == null)
			{
				transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			}
			if(dot != null)
			{
				float scaleX = transform.GetScaleX();
				float scaleY = transform.GetScaleY();
				if(scaleX < 0f && ignoreMirroring)
				{
					scaleX = -scaleX;
				}
				if(scaleY < 0f && ignoreMirroring)
				{
					scaleY = -scaleY;
				}
				Vector3 scaled = new Vector3(transform.PosX + scaleX * dot.myPosition.x, transform.PosY + scaleY * dot.myPosition.y, transform.PosZ + dot.myPosition.z - 0.001f);
				float radians = transform.GetAngle() * 0.017453292f;
				float cos = Mathf.Cos(radians);
				float sin = Mathf.Sin(radians);
				float x = transform.PosX + (scaled.x - transform.PosX) * cos + (transform.PosY - scaled.y) * sin;
				float y = transform.PosY + (scaled.x - transform.PosX) * sin + (scaled.y - transform.PosY) * cos;
				return new Vector3(x, y, scaled.z);
			}
			return transform.GetPosition();
		}
		
		/// <summary>
		/// The small selector is preferred and the big one is the fallback; null if neither exists.
		/// </summary>
		public static Dot FindSelectorDot(EntityHandle entity)
		{
			Dot dot = DotManager.GetDotByData(entity, SystemStrings.str_smallSelector);
			if(dot == null)
			{
				dot = DotManager.GetDotByData(entity, SystemStrings.str_bigSelector);
			}
			return dot;
		}
		
		/// <summary>
		/// The index lists every .txt file under the dots folder, subfolders included, so it
		/// follows disk contents, deleted-flagged files too, rather than the registries. Any index
		/// at the older Assets/Resources location is deleted first.
		/// </summary>
		public static void SaveDotIndex()
		{
			JsonSerializer json = new JsonSerializer();
			JsonSerializer.Array paths = json.addArray("allDots", null);
			string oldIndexPath = "Assets/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";
			if(File.Exists(oldIndexPath))
			{
				File.Delete(oldIndexPath);
			}
			string indexPath = "Assets/DontCommit/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";
			string folder = "Assets/Resources/Common/Config/dots/";
			if(Directory.Exists(folder))
			{
				foreach(string path in Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories))
				{
					paths.addItem().add("path", "Config/dots/" + PathUtils.B(path));
				}
			}
			TextFile file = new TextFile(indexPath);
			file.WriteAll(json.serialize());
		}
		
		public readonly static int TypeId = TypeRegistry.A(typeof(DotManager)).A();
		
		private static readonly KeyValueMap<long, Dot> localDots = new KeyValueMap<long, Dot>();
		
		private static readonly KeyValueMap<long, Dot> globalDots = new KeyValueMap<long, Dot>();
		
		private static readonly KeyValueMap<Str, IndexedList<Dot>> dotsByOwner = new KeyValueMap<Str, IndexedList<Dot>>();
		
		private static readonly IndexedList<Dot> allDots = new IndexedList<Dot>(8);
		
		private static readonly List<Str> dotTypes = new List<Str>();
		
		private static readonly Str DotTypesConfig = Str.create("Config/dotsConfig");
		
		private static readonly Str DotIndexConfig = Str.create("Config/do_not_commit_me_dotsConfig");
		
		private static string dotsFolder = "Assets/Resources/Common/Config/dots/";
	}
}
