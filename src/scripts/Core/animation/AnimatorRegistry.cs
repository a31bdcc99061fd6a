/*
 * Keeps static, in-memory registries shared by every caller: animation object descriptions read
 * from JSON atlas files, and an editable config of per-object categories, per-sequence frame rates
 * and category suppression flags. _sys_loadObjectsData reads CATEGORIES, so loadRegistry must run
 * before object loading for suppression to take effect. Object loading reads each atlas index,
 * registers objects and links base objects. It then groups objects by category and attaches name
 * parts to their main objects. The create methods build animators from the stored JSON by name and
 * fall back to an error animator when an object is missing or fails to deserialize.
 */
using System;
using System.Collections.Generic;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using Game;
using Gameplay;
using App.Trees;
using ni.animation.mesh;
using UnityEngine;

namespace ni.animation
{
	//<summary>Регистр анимаций</summary>
	public static class AnimatorRegistry
	{
		//Список анимаций
		private static readonly Dictionary<Str, JsonSerializer> myObjects = new Dictionary<Str, JsonSerializer>();
		/// <summary>
		/// Names registered from the index file being read now. It is cleared at the start of each
		/// index, so a repeat within one index replaces the earlier entry, while a name from an
		/// earlier index is kept.
		/// </summary>
		private static readonly HashSet<Str> myDuplicateCheckMap = new HashSet<Str>();


		/// <summary>
		/// Category name to the list of object names in it; setCategory fills it and the category
		/// queries read it.
		/// </summary>
		private static readonly KeyValueMap<string, List<Str>> myCategoriesMap = new KeyValueMap<string, List<Str>>();
		private static readonly Str strStubAnimatorName = Str.create("TechnicalStub");

		/// <summary>
		/// Количество кадров воспроизводимых за секунду
		/// </summary>
		public const int DefaultFPS = 30;

		/// <summary>
		/// Frame rates keyed "animator/sequence".
		/// </summary>
		private static readonly Dictionary<string, int> FPS_REGISTRY = new Dictionary<string, int>();
		/// <summary>
		/// Object name to a category that overrides the one in the object's JSON.
		/// </summary>
		private static readonly Dictionary<string, string> CATEGORY_REGISTRY = new Dictionary<string, string>();
		/// <summary>
		/// Category name to its suppress flag.
		/// </summary>
		private static readonly Dictionary<string, bool> CATEGORIES = new Dictionary<string, bool>();

		private static readonly Str strConfigMeshAnimatorRegistry = Str.create("Config/meshAnimatorRegistry");
		private static readonly Str strAnimationMeshAnimator = Str.create("Animation/meshAnimator");
		private static readonly Str strEngineAnimationMeshAnimator = Str.create("Animation/engineMeshAnimator");

		public static readonly Str str_new = Str.create("new");
		public static readonly Str str_del = Str.create("del");

		public static List<Str> getTypesForCategory(string category)
		{
			return myCategoriesMap.B(category);
		}

		/// <summary>The object's category: the one given in the registry, else the one in its data.</summary>
		public static string getCategory(Str objectName)
		{
			// The registry entry wins. The object's own "category" field is read only when the
			// registry has none, and the result is empty when neither has one.
			string category = getObjectCategoryFromRegistry(objectName);
			JsonSerializer json;
			if (category.Length == 0 && myObjects.TryGetValue(objectName, out json))
			{
				category = json.getString("category", "");
			}
			return category;
		}

		/// <summary>Every category known (of the registry and of the objects), sorted.</summary>
		public static List<string> getCategories()
		{
			// Starts with every category from the config, then adds those that objects use.
			// Ordinal sort makes the order independent of culture.
			List<string> result = new List<string>(CATEGORIES.Keys);
			foreach (var category in myCategoriesMap)
			{
				if (!result.Contains(category.Key))
				{
					result.Add(category.Key);
				}
			}
			result.Sort(StringComparer.Ordinal);
			return result;
		}

		/// <summary>The categories that have objects, but for those the registry suppresses, sorted.</summary>
		public static List<string> getNotEmptyCategories()
		{
			List<string> result = new List<string>();
			foreach (var category in myCategoriesMap)
			{
				bool suppressed;
				// A category with no objects is left out, and so is one whose suppress flag is
				// true. A category missing from CATEGORIES counts as not suppressed.
				if (category.Value.Count > 0 && !(CATEGORIES.TryGetValue(category.Key, out suppressed) && suppressed))
				{
					result.Add(category.Key);
				}
			}
			result.Sort(StringComparer.Ordinal);
			return result;
		}

		/// <summary>The names of the objects whose name contains the text.</summary>
		public static List<Str> getObjectsWithNameContains(string text)
		{
			List<Str> result = new List<Str>();
			foreach (Str name in myObjects.Keys)
			{
				// Case-sensitive ordinal substring match on the registered name; an empty text
				// matches every object.
				if (name.String.Contains(text))
				{
					result.Add(name);
				}
			}
			return result;
		}

		//<summary>Создает анимацию определенного типа из json</summary>
		public static TAnimator createFromJson<TAnimator>(JsonSerializer json, bool gameplayTime, Str name = null, Type type = null, bool asPart = false) where TAnimator : BaseObject, ISpotUpdater
		{
			return _createFromJson<TAnimator>(json, gameplayTime, name, type, asPart);
		}

		//<summary>Создает анимацию определенного типа из json</summary>
		public static BaseObject createFromJson(JsonSerializer json, bool gameplayTime, Str name = null, bool asPart = false)
		{
			// A missing "format" is treated as meshAnimator. Each known format maps to one
			// animator class, and any other value throws.
			String format = json.getString("format", "meshAnimator");
			if (format == "meshAnimator")
			{
				return _createFromJson<MeshAnimator>(json, gameplayTime, name, null, asPart);
			}
			if (format == "splineAnimator")
			{
				return _createFromJson<SplineAnimator>(json, gameplayTime, name, null, asPart);
			}
			if (format == "spineAnimator")
			{
				return _createFromJson<SpineAnimator>(json, gameplayTime, name, null, asPart);
			}
			throw new ValidationException("Illegal animator format: " + format);
		}

		private static TAnimator _createFromJson<TAnimator>(JsonSerializer json, bool gameplayTime, Str name = null, Type type = null, bool asPart = false) where TAnimator : BaseObject, ISpotUpdater
		{
			var result = BaseObject.createObject<TAnimator>(type, false);
			((ISpotUpdater)result).B().B(gameplayTime);
			// An explicit name overrides the "name" field of the JSON, so the registry key names
			// the instance.
			if (!Str.isNullOrEmpty(name))
			{
				result.setName(name);
			}
			else
			{
				result.setName(json.getStr("name"));
			}
			result.getEntity().a<NameComponent>(NameComponent.TypeId).DisplayName(result.getName());
			result.myIsPart = asPart;

			// If unSerialize throws, the animator built so far is not returned. An error animator
			// with an empty name is returned in its place, and explicitOnCreated is not called.
			try
			{
				result.unSerialize(json);
			}
			catch (System.Exception)
			{
				return MeshAnimator.createErrorAnimator<TAnimator>(Str.Empty);
			}
			result.explicitOnCreated();
			return result;
		}

		//<summary>Загружает содержимое указанного объекта анимации в json формате</summary>
		public static JsonSerializer getJson(Str objectName)
		{
			JsonSerializer jsonData;
			// Returns null for an unknown name.
			myObjects.TryGetValue(objectName, out jsonData);
			return jsonData;
		}

		/// <summary>
		/// Finds a sequence by its "name" in the object's "sequences" array. Returns the first
		/// match, or null when the array is missing or nothing matches.
		/// </summary>
		public static JsonSerializer getSequenceSerializer(JsonSerializer serializer, Str sequenceName)
		{
			JsonSerializer.Array sequences = serializer.getArray("sequences");
			if (sequences != null)
			{
				for (int i = 0; i < sequences.size(); i++)
				{
					JsonSerializer sequenceData = sequences.getItem(i);
					var sequence_name = sequenceData.getStr("name");
					if (sequenceName == sequence_name)
					{
						return sequenceData;
					}
				}
			}
			return null;
		}

		public static Frame readFrame(JsonSerializer.Array framesData, int frameIndex)
		{
			JsonSerializer frameData = framesData.getItem(frameIndex);
			// Missing keys read as 0; "r" equal to 1 marks the frame as rotated.
			Frame frame = new Frame
			{
				myPivot = new Vector2(frameData.getFloatRounded2("px", 0), frameData.getFloatRounded2("py", 0)),
				mySize = new Vector2(frameData.getFloat("w", 0), frameData.getFloat("h", 0)),
				myUV = new Vector2(frameData.getFloat("u", 0), frameData.getFloat("v", 0)),
				myUVSize = new Vector2(frameData.getFloat("cu", 0), frameData.getFloat("cv", 0)),
				mySrcSize = new Vector2(frameData.getFloat("sw", 0), frameData.getFloat("sh", 0)),
				mySrcPos = new Vector2(frameData.getFloat("sx", 0), frameData.getFloat("sy", 0)),
				myRotated = frameData.getInt("r", 0) == 1,
			};
			prepareFrameData(frame);
			return frame;
		}

		/// <summary>
		/// Builds a quad whose origin sits at the pivot. For example, pivot (10,20) and size
		/// (50,40) give corners (-10,-20), (-10,20), (40,20), (40,-20), in that order.
		/// </summary>
		private static void prepareFrameData(Frame frame)
		{
			var w = frame.mySize.x;
			var h = frame.mySize.y;
			var posX = -frame.myPivot.x;
			var posY = -frame.myPivot.y;
			frame.vertices = new Vector3[4];
			frame.uv = new Vector2[4];
			frame.vertices[0] = new Vector3(posX, posY, 0f);
			frame.vertices[1] = new Vector3(posX, posY + h, 0f);
			frame.vertices[2] = new Vector3(posX + w, posY + h, 0f);
			frame.vertices[3] = new Vector3(posX + w, posY, 0f);
			// Both branches use the same four UV corners from u, v, cu and cv. The rotated branch
			// gives each vertex the corner the next vertex gets unrotated, so vertex 3 gets (u,v)
			// in place of vertex 0, which turns the sampled image a quarter turn on the quad.
			if (frame.myRotated)
			{
				var uvX0 = frame.myUV.y;
				var uvX1 = frame.myUV.y + frame.myUVSize.y;
				var uvY0 = frame.myUV.x;
				var uvY1 = frame.myUV.x + frame.myUVSize.x;
				frame.uv[3] = new Vector2(uvY0, uvX0);
				frame.uv[0] = new Vector2(uvY0, uvX1);
				frame.uv[1] = new Vector2(uvY1, uvX1);
				frame.uv[2] = new Vector2(uvY1, uvX0);

			}
			else
			{
				var uvX0 = frame.myUV.y;
				var uvX1 = frame.myUV.y + frame.myUVSize.y;
				var uvY0 = frame.myUV.x;
				var uvY1 = frame.myUV.x + frame.myUVSize.x;
				frame.uv[0] = new Vector2(uvY0, uvX0);
				frame.uv[1] = new Vector2(uvY0, uvX1);
				frame.uv[2] = new Vector2(uvY1, uvX1);
				frame.uv[3] = new Vector2(uvY1, uvX0);
			}
		}

		/// <summary>
		/// Without a sequence name the object only has to be registered. With one, the object must
		/// also have a sequence of that name, and a missing "sequences" array gives false.
		/// </summary>
		public static bool isObjectExists(Str objectName, Str sequenceName = null)
		{
			JsonSerializer json;
			myObjects.TryGetValue(objectName, out json);
			if (json != null)
			{
				if (!Str.isNullOrEmpty(sequenceName))
				{
					JsonSerializer.Array sequences = json.getArray("sequences");
					if (sequences != null)
					{
						for (int i = 0; i < sequences.size(); i++)
						{
							JsonSerializer serializer = sequences.getItem(i);
							var sequence_name = serializer.getStr("name");
							if (sequenceName == sequence_name)
							{
								return true;
							}
						}
					}
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		//<summary>Создает анимацию по объявленному имени ресурса</summary>
		public static BaseObject createFromResource(Str objectName, bool gameplayTime = false, bool safe = false, bool asPart = false)
		{
			JsonSerializer json;
			myObjects.TryGetValue(objectName, out json);

			// With safe set, absence is reported as null. Otherwise an error animator named after
			// the missing object is returned.
			if (json == null)
			{
				if (safe)
				{
					return null;
				}
				return MeshAnimator.createErrorAnimator(objectName);
			}

			return createFromJson(json, gameplayTime, objectName, asPart);
		}

		//<summary>Создает анимацию по объявленному имени ресурса</summary>
		public static TAnimator createFromResource<TAnimator>(Str objectName, bool gameplayTime = false, bool safe = false, Type type = null, bool asPart = false) where TAnimator : BaseObject, ISpotUpdater
		{
			JsonSerializer json;
			myObjects.TryGetValue(objectName, out json);

			// Same as the non-generic overload, except that safe returns default(TAnimator), which
			// is null for these class types.
			if (json == null)
			{
				if (safe)
				{
					return default(TAnimator);
				}
				return MeshAnimator.createErrorAnimator<TAnimator>(objectName);
			}

			return createFromJson<TAnimator>(json, gameplayTime, objectName, type, asPart);
		}

		public static void setFPSToRegistry(string animatorName, string sequenceName, int FPS = 30)
		{
			// The key joins the two names with a slash. For example, ("Hero", "run", 24) stores
			// "Hero/run" = 24, and an existing entry is overwritten.
			string fullName = animatorName + "/" + sequenceName;
			if (FPS_REGISTRY.ContainsKey(fullName))
			{
				FPS_REGISTRY[fullName] = FPS;
			}
			else
			{
				FPS_REGISTRY.Add(animatorName + "/" + sequenceName, FPS);
			}
		}

		public static int getFPSFromRegistry(string animatorName, string sequenceName)
		{
			string fullName = animatorName + "/" + sequenceName;
			int result;
			if (FPS_REGISTRY.TryGetValue(fullName, out result))
			{
				return result;
			}
			// -1 means no entry. This includes entries at the default FPS, which saveRegistry
			// leaves out of the file.
			return -1;
		}

		public static void setObjectCategoryToRegistry(string animatorName, string category)
		{
			if (CATEGORY_REGISTRY.ContainsKey(animatorName))
			{
				CATEGORY_REGISTRY[animatorName] = category;
			}
			else
			{
				CATEGORY_REGISTRY.Add(animatorName, category);
			}
		}

		public static void removeObjectCategoryFromRegistry(string animatorName)
		{
			// Removing an absent name does nothing.
			if (CATEGORY_REGISTRY.ContainsKey(animatorName))
			{
				CATEGORY_REGISTRY.Remove(animatorName);
			}
		}

		private static string getObjectCategoryFromRegistry(Str animatorName)
		{
			string result;
			// The lookup uses the plain string of the Str, the same key that
			// setObjectCategoryToRegistry stores.
			if (CATEGORY_REGISTRY.TryGetValue(animatorName.String, out result))
			{
				return result;
			}
			return string.Empty;
		}

		/// <summary>
		/// Clears only the config registries; loaded objects and the category-to-objects map stay.
		/// </summary>
		public static void clearRegistry()
		{
			FPS_REGISTRY.Clear();
			CATEGORY_REGISTRY.Clear();
			CATEGORIES.Clear();
		}

		public static void loadRegistry()
		{
			// Cleared first, so a missing config file leaves all three registries empty.
			clearRegistry();

			JsonSerializer serializer = JsonSerializer.createFromTextFile(strConfigMeshAnimatorRegistry, false);
			if (serializer == null)
			{
				return;
			}

			JsonSerializer.Array categoryRegistry = serializer.getArray("categoryRegistry");
			// The first entry for a name wins; later duplicates are ignored.
			for (int i = 0; i < categoryRegistry.size(); i++)
			{
				string name = categoryRegistry.getItem(i).getString("name", "");
				string category = categoryRegistry.getItem(i).getString("category", "");
				if (!CATEGORY_REGISTRY.ContainsKey(name))
				{
					CATEGORY_REGISTRY.Add(name, category);
				}
			}
			// Every category named by an object entry gets a flag, set to not suppressed unless
			// the "categories" array below says otherwise.
			foreach (String category in CATEGORY_REGISTRY.Values)
			{
				if (!CATEGORIES.ContainsKey(category))
				{
					CATEGORIES.Add(category, false);
				}
			}

			// Flags here override the defaults set above and may add categories that no object
			// entry names.
			JsonSerializer.Array categories = serializer.getArray("categories");
			for (int i = 0; i < categories.size(); i++)
			{
				string name = categories.getItem(i).getString("name", "");
				bool suppress = categories.getItem(i).getBool("suppress", false);
				if (CATEGORIES.ContainsKey(name))
				{
					CATEGORIES[name] = suppress;
				}
				else
				{
					CATEGORIES.Add(name, suppress);
				}
			}

			// Keys are stored as written, in the "animator/sequence" form used by
			// setFPSToRegistry.
			JsonSerializer.Array FPSRegistry = serializer.getArray("FPSRegistry");
			for (int i = 0; i < FPSRegistry.size(); i++)
			{
				string name = FPSRegistry.getItem(i).getString("key", "");
				int FPS = FPSRegistry.getItem(i).getInt("fps", 0);
				FPS_REGISTRY.Add(name, FPS);
			}
		}

		/// <summary>
		/// Writes the same three arrays that loadRegistry reads.
		/// </summary>
		public static void saveRegistry()
		{
			JsonSerializer json = new JsonSerializer();
			JsonSerializer.Array categories = json.addArray("categories", null);
			foreach (var cat in CATEGORIES)
			{
				JsonSerializer category = categories.addItem();
				category.add("name", cat.Key);
				// Only true flags are written, since loadRegistry reads a missing flag as false.
				if (cat.Value)
				{
					category.add("suppress", cat.Value);
				}
			}
			JsonSerializer.Array categoryRegistry = json.addArray("categoryRegistry", null);
			foreach (var objCat in CATEGORY_REGISTRY)
			{
				JsonSerializer category = categoryRegistry.addItem();
				category.add("name", objCat.Key);
				category.add("category", objCat.Value);
			}
			JsonSerializer.Array FPSRegistry = json.addArray("FPSRegistry", null);
			foreach (var FPS in FPS_REGISTRY)
			{
				// Entries at the default rate are omitted, so after a reload getFPSFromRegistry
				// returns -1 for them.
				if (FPS.Value != DefaultFPS)
				{
					JsonSerializer item = FPSRegistry.addItem();
					item.add("key", FPS.Key);
					item.add("fps", FPS.Value);
				}
			}
			var f = new TextFile("Assets/Resources/Common/Config/meshAnimatorRegistry.txt");
			f.WriteAll(json.serialize());
		}

		/// <summary>
		/// Links an object to the JSON it inherits from by storing that JSON under "baseJson". An
		/// object that is already linked is left alone, and so is one with a missing base.
		/// </summary>
		private static void processBaseJson(JsonSerializer itemJson, JsonSerializer jsonOfBase)
		{
			if (itemJson.getObject("baseJson") != null)
			{
				return;
			}
			var itemJsonName = itemJson.getStr("name");
			if (jsonOfBase == null)
			{
				return;
			}
			var doubleBase = jsonOfBase.getObject("baseJson");
			// If the base already inherits from an object with the item's own name, the item links
			// straight to that older JSON.
			if (doubleBase != null && doubleBase.getStr("name") == itemJsonName)
			{
				jsonOfBase = doubleBase;
			}
			// An object is never made its own base.
			if (itemJson != jsonOfBase)
			{
				itemJson.addObject("baseJson", jsonOfBase);
			}
		}

		/// <summary>
		/// The registry category wins over the JSON "category", and an object with neither lands in
		/// the empty-named category. Its name is added once, even if setCategory runs again.
		/// </summary>
		private static void setCategory(Str objectName, JsonSerializer json)
		{
			string category_str;
			if (!CATEGORY_REGISTRY.TryGetValue(objectName.String, out category_str))
			{
				category_str = json.getString("category", "");
			}
			List<Str> categoryList = myCategoriesMap.B(category_str);
			// A new list is created the first time a category is met.
			if (categoryList == null)
			{
				categoryList = new List<Str>();
				myCategoriesMap.A(category_str, categoryList);
			}
			if (categoryList.IndexOf(objectName) == -1)
			{
				categoryList.Add(objectName);
			}
		}

		/// <summary>
		/// Covers every registered object. Names are only added to category lists, never removed
		/// from one.
		/// </summary>
		public static void setCategories()
		{
			foreach (var item in myObjects)
			{
				setCategory(item.Key, item.Value);
			}
		}

		/// <summary>
		/// Reads one atlas description, its "animations" and "objects" arrays, and stamps each
		/// entry with its atlas and format before registering it.
		/// </summary>
		private static void loadObjectsData(JsonSerializer json, String resPath, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess)
		{
			// Анимации
			JsonSerializer.Array animation = json.getArray("animations");
			if (animation != null)
			{
				for (var i = 0; i < animation.size(); i++)
				{
					JsonSerializer objectJson = animation.getItem(i);
					Str objectName = objectJson.getStr("name");

					// Animation entries take the atlas path of the index and always fall in the
					// "splineAnimator" category. They replace any earlier entry with the same
					// name.
					objectJson.add("atlas", resPath);
					objectJson.add("format", json.getString("format", ""));
					objectJson.add("category", "splineAnimator");

					myObjects[objectName] = objectJson;
					myDuplicateCheckMap.Add(objectName);
				}
			}

			// Объекты
			JsonSerializer.Array animatorObjects = json.getArray("objects");
			if (animatorObjects != null)
			{
				for (int i = 0; i < animatorObjects.size(); i++)
				{
					JsonSerializer objectJson = animatorObjects.getItem(i);
					Str objectName = objectJson.getStr("name");




					Str baseObjectName = objectJson.getStr("base");

					#region Support of component's property inheritance

					// An object with a base is queued for postProcessObjectsData. If its base is
					// itself, it takes the JSON already registered under that name as its base,
					// and that entry is removed so the override is registered below as new.
					if (!Str.isNullOrEmpty(baseObjectName))
					{
						objectsPostProcess.Add(objectJson);
						if (objectName == baseObjectName)
						{
							JsonSerializer baseJson;
							myObjects.TryGetValue(baseObjectName, out baseJson);
							processBaseJson(objectJson, baseJson);
							myObjects.Remove(baseObjectName);
							myDuplicateCheckMap.Remove(baseObjectName);
						}
					}

					#endregion

					// A composite object gets a fixed transparent texture in place of the index
					// atlas.
					if (objectJson.getBool("composite", false))
					{
						// композитным объектам не нужен атлас
						objectJson.add("atlas", "Textures/utils/fullTransparent");
					}
					else
					{
						objectJson.add("atlas", json.getString("atlas", ""));
					}
					objectJson.add("format", json.getString("format", ""));
					// A single part "Ico" or "Small" counts as no parts, so such an object is
					// registered as a whole.
					String[] parts = StringUtils.splitByCapitals(objectName.String);
					if (parts.Length == 1)
					{
						if (parts[0] == "Ico" || parts[0] == "Small")
						{
							parts = new string[0];
						}
					}
					// Each part adds the same JSON to objectsParts and its part text to nameParts,
					// keeping the two lists index-aligned for _sys_loadObjectsData. Objects with
					// parts are not registered here.
					if (parts.Length != 0)
					{
						for (int j = 0; j < parts.Length; j++)
						{
							string textStr = parts[j];
							objectsParts.Add(objectJson);
							nameParts.Add(textStr);
						}
					}
					else
					{
						// A repeat within the same index replaces the earlier entry, while a name
						// from an earlier index is kept. The category comes from the "t" field in
						// both cases.
						if (myDuplicateCheckMap.Contains(objectName))
						{
							myObjects[objectName] = objectJson;
							objectJson.add("category", objectJson.getString("t", ""));
						}
						if (!myObjects.ContainsKey(objectName))
						{
							myDuplicateCheckMap.Add(objectName);
							myObjects.Add(objectName, objectJson);
							objectJson.add("category", objectJson.getString("t", ""));
						}
					}
				}
			}
			// Runs over every registered object, not only those of this atlas. An object that
			// already has both sequences is left unchanged.
			foreach (var myObject in myObjects)
			{
				createOneFrameSequence(myObject.Value);
			}
		}

		/// <summary>
		/// The two flags start true and are cleared when their sequence is found, so afterwards
		/// true means that sequence must be added. The loop stops early once both are found, and an
		/// object without a "sequences" array gets neither.
		/// </summary>
		private static void createOneFrameSequence(JsonSerializer objSerializer)
		{
			// Создаем последовательности new и del
			//Если последовательностей new и del нет, то создаем их
			JsonSerializer.Array sequencesData = objSerializer.getArray("sequences");
			if (sequencesData != null)
			{
				bool isSeqNewExists = true;
				bool isSeqDelExists = true;
				for (var j = 0; (isSeqNewExists || isSeqDelExists) && j < sequencesData.size(); j++)
				{
					var sequence_name = sequencesData.getItem(j).getStr("name");
					if (str_new == sequence_name)
					{
						isSeqNewExists = false;
					}
					if (str_del == sequence_name)
					{
						isSeqDelExists = false;
					}
				}
				if (isSeqNewExists)
				{
					createFrame(sequencesData, str_new);
				}
				if (isSeqDelExists)
				{
					createFrame(sequencesData, str_del);
				}
			}
		}

		/// <summary>
		/// Appends a placeholder sequence at DefaultFPS with one frame: size 1x1, pivot 0.5 and a
		/// zero UV rect.
		/// </summary>
		private static void createFrame(JsonSerializer.Array sequencesData, Str sequenceName)
		{
			JsonSerializer sequenceData = sequencesData.addItem();
			sequenceData.add("name", sequenceName.String);
			sequenceData.add("fps", DefaultFPS);
			JsonSerializer.Array frames = sequenceData.addArray("frames", null);
			JsonSerializer frame = frames.addItem();
			frame.add("px", 0.5);
			frame.add("py", 0.5);
			frame.add("r", 0);
			frame.add("u", 0);
			frame.add("v", 0);
			frame.add("cu", 0);
			frame.add("cv", 0);
			frame.add("w", 1);
			frame.add("h", 1);
		}

		/// <summary>
		/// Iterates from last to first. processBaseJson ignores items that are already linked or
		/// whose base is not registered, so a repeated pass changes nothing for them. The loop
		/// repeats only while a pass changes the list's count.
		/// </summary>
		public static void postProcessObjectsData(List<JsonSerializer> objectsPostProcess)
		{
			int count;
			do
			{
				count = objectsPostProcess.Count;
				for (int i = objectsPostProcess.Count - 1; i >= 0; i--)
				{
					JsonSerializer itemJson = objectsPostProcess[i];
					Str baseObjectName = itemJson.getStr("base");
					JsonSerializer jsonOfBase;

					myObjects.TryGetValue(baseObjectName, out jsonOfBase);

					if (jsonOfBase != null)
					{
						processBaseJson(itemJson, jsonOfBase);
					}
				}
			}
			while (count != objectsPostProcess.Count && objectsPostProcess.Count != 0);
		}


		/// <summary>
		/// With engineOnly set, only the engine index at a fixed asset path is read. Otherwise the
		/// game index and then the engine index are read for the locale.
		/// </summary>
		private static void loadObjectsData(Str locale, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess, bool engineOnly)
		{
			if (engineOnly)
			{
				_sys_loadEngineObjectsData(Str.create("Assets/Engine/Resources/Common/Animation/engineMeshAnimator.txt"), objectsParts, nameParts, objectsPostProcess);
			}
			else
			{
				_loadObjectsData(strAnimationMeshAnimator, locale, objectsParts, nameParts, objectsPostProcess);
				_loadObjectsData(strEngineAnimationMeshAnimator, locale, objectsParts, nameParts, objectsPostProcess);
			}
		}


		/// <summary>
		/// Clears the duplicate check so repeats are tracked only within this index. Each atlas
		/// listed under "atlases" is read from its path plus "MA.txt" under the engine Common
		/// folder, and an atlas that fails to load is skipped.
		/// </summary>
		public static void _sys_loadEngineObjectsData(Str meshAnimatorTxt, List<JsonSerializer> objectsParts, List<String> nameParts, List<JsonSerializer> objectsPostProcess)
		{
			myDuplicateCheckMap.Clear();
			JsonSerializer meshAnimator = JsonSerializer.create(meshAnimatorTxt.String, false);
			if (meshAnimator != null)
			{
				JsonSerializer.Array resAtlases = meshAnimator.getArray("atlases");
				for (int i = 0; i < resAtlases.size(); i++)
				{
					String atlasPath = resAtlases.getItem(i).getString("path", "");
					var atlasResources = JsonSerializer.create("Assets/Engine/Resources/Common/" + atlasPath + "MA.txt", false);
					if (atlasResources != null)
					{
						loadObjectsData(atlasResources, atlasPath, objectsParts, nameParts, objectsPostProcess);
					}
				}
			}

		}


		/// <summary>
		/// Same flow as the engine loader, but reads the index and each atlas ("path" + "MA")
		/// through the locale's text files.
		/// </summary>
		private static void _loadObjectsData(Str meshAnimatorTxt, Str locale, List<JsonSerializer> objectsParts, List<string> nameParts, List<JsonSerializer> objectsPostProcess)
		{
			myDuplicateCheckMap.Clear();
			JsonSerializer meshAnimator = JsonSerializer.createFromTextFile(locale, meshAnimatorTxt, false);
			if (meshAnimator != null)
			{
				JsonSerializer.Array resAtlases = meshAnimator.getArray("atlases");
				for (int i = 0; i < resAtlases.size(); i++)
				{
					String atlasPath = resAtlases.getItem(i).getString("path", "");
					var atlasResources = JsonSerializer.createFromTextFile(locale, Str.create(atlasPath + "MA"), false);
					if (atlasResources != null)
					{
						loadObjectsData(atlasResources, atlasPath, objectsParts, nameParts, objectsPostProcess);
					}
				}
			}
		}

		/// <summary>
		/// Adds or replaces an object at run time; registerAs overrides the name in the JSON.
		/// </summary>
		public static void registerNewObject(JsonSerializer newObject, Str registerAs = null, bool importProcess = false)
		{
			Str name = newObject.getStr("name");

			if (registerAs != null)
			{
				name = registerAs;
			}

			JsonSerializer oldJson;
			myObjects.TryGetValue(name, out oldJson);

			#region Support of component's property inheritance

			// Outside import, replacing an object keeps the old atlas and links the new JSON to
			// the first loaded version: the old one's baseJson if it has one, else the old JSON
			// itself. For example, registering X twice makes both later versions inherit from the
			// original X.
			if (oldJson != null && !importProcess)
			{
				var cp = oldJson.getObject("baseJson");
				if (cp == null)
				{
					cp = oldJson;
					newObject.add("atlas", oldJson.getString("atlas", ""));
				}
				else
				{
					newObject.add("atlas", oldJson.getString("atlas", ""));
				}
				newObject.addObject("baseJson", cp);
			}

			#endregion

			// The name is added to its category list, not moved from a previous one.
			myObjects[name] = newObject;
			setCategory(name, newObject);
		}

		/// <summary>
		/// Clears the loaded objects; the config registries remain.
		/// </summary>
		public static void clearObjectsData()
		{
			myCategoriesMap.A();
			myObjects.Clear();
		}



		/// <summary>
		/// The order matters. Config categories are seeded first, then the locale and "Common" sets
		/// are loaded. Base links are resolved once all objects exist, then categories are
		/// assigned, and last the name parts are attached to their main objects.
		/// </summary>
		public static void _sys_loadObjectsData(bool engineOnly)
		{
			// Each non-suppressed config category is passed with an empty list to myCategoriesMap,
			// so it is present even when no object falls in it.
			foreach (var category in CATEGORIES)
			{
				if (!category.Value)
				{
					myCategoriesMap.A(category.Key, new List<Str>());
				}
			}

			// objectsData collects the part JSONs and objectsParts the matching part texts, index
			// for index.
			var objectsData = new List<JsonSerializer>();
			var objectsPostProcess = new List<JsonSerializer>();
			var objectsParts = new List<String>();
			loadObjectsData(global::Application.Game2.LocaleSource.a().A(), objectsData, objectsParts, objectsPostProcess, engineOnly);
			loadObjectsData(Str.create("Common"), objectsData, objectsParts, objectsPostProcess, engineOnly);
			postProcessObjectsData(objectsPostProcess);
			setCategories();
			for (int i = 0; i < objectsData.Count; i++)
			{
				JsonSerializer item = objectsData[i];
				String partName = (String)item.getString("name", "");
				// The main name is the text up to the index that indexOfCapitalLetter returns. The
				// part JSON is attached to the main object under the part text, and parts whose
				// main object is not registered are dropped.
				int index = StringUtils.indexOfCapitalLetter(partName, 0);
				Str nameMain = Str.create(partName.Substring(0, index));
				JsonSerializer jsonOfMain;
				myObjects.TryGetValue(nameMain, out jsonOfMain);
				if (jsonOfMain != null)
				{
					jsonOfMain.addObject(objectsParts[i], item);
				}
			}
		}

		/// <summary>
		/// Reloads the objects in full; the config registries are not reloaded here.
		/// </summary>
		public static void loadObjectsData()
		{
			clearObjectsData();
			_sys_loadObjectsData(false);
		}
	}
}
