/*
 * Loads the base game data, registers a set of integer variables with a default of 0, then reads a
 * config file that lists further descriptor files. Each "roles" entry in those files is patched in
 * place with data from the matching shop item before it is unserialized into a
 * GameObjectDescriptor. The descriptor is then registered and mapped to its full file path.
 * Patching adds cost and work time to the actorWork entry inside the featuresMenu feature, and
 * adds profile or extra-mode conditions to the menu and descriptionUpdate features. Because
 * unSerialize reads the patched JSON, patching has to come first.
 */
using System.Collections.Generic;
using Application;
using ni.core;
using ni.serialization;
using ni.utils.str;
using ni.game.logic;

namespace taltedex
{
	public class TaltedexGameDataModel : DataModel
	{
		private static readonly Str str_pathToOlympicDescriptors = Str.create("Config/olympicDescriptors");
		/// <summary>
		/// Names that end in "_se". Outside the collector's edition, applyShopItemData rebuilds the
		/// shop key for these names instead of using the usual name_level form.
		/// </summary>
		public static List<Str> mySEOlympBuildingNames = new List<Str>(){ Str.create("questbuilding1_0_se"), Str.create("questbuilding1_1_se"), Str.create("questbuilding6_0_se") };
		/// <summary>
		/// These are compared with the computed shop key, not the raw name. For example, name
		/// "questbuilding1" with sequence work2 gives level 2 and key "questbuilding1_3", which
		/// matches.
		/// </summary>
		public static List<Str> myCEExclusiveOlympBuildingNames = new List<Str>(){ Str.create("questbuilding1_3"), Str.create("questbuilding6_2") };
		public static readonly Str str_descriptionUpdate = Str.create("descriptionUpdate");

		public override void loadFromFiles()
		{
			base.loadFromFiles();

			// lastLevelNum, gameplayModeIndex and extraModeFlag are registered on GameplayLogic,
			// and the others on MainLogic. All of them start at 0.
			Game2.GameplayLogic.addVariableInt(SystemStrings.str_lastLevelNum, Str.Empty, 0, "");
			Game2.MainLogic.addVariableInt(SystemStrings.str_lastLevelStars, Str.Empty, 0, "");
			Game2.MainLogic.addVariableInt(SystemStrings.str_lastLevelTime, Str.Empty, 0, "");
			Game2.MainLogic.addVariableInt(SystemStrings.str_lastLevelBestTime, Str.Empty, 0, "");

			Game2.GameplayLogic.addVariableInt(SystemStrings.str_gameplayModeIndex, Str.Empty, 0, "");
			Game2.GameplayLogic.addVariableInt(SystemStrings.str_extraModeFlag, Str.Empty, 0, "");
			Game2.MainLogic.addVariableInt(TaltedexStrings.str_lastShopPoints, Str.Empty, 0, "");

			// If the config file yields no serializer or has no "gameObjectsDescriptors" array, no
			// extra descriptors are loaded and nothing is reported. Entries with an empty "file"
			// are skipped in loadOlympicDescriptor.
			JsonSerializer olympicDescriptorsSerializer = JsonSerializer.createFromTextFile(str_pathToOlympicDescriptors, false);
			if (olympicDescriptorsSerializer != null)
			{
				JsonSerializer.Array olympDescriptorsArray = olympicDescriptorsSerializer.getArray("gameObjectsDescriptors");
				if (olympDescriptorsArray != null)
				{
					for (int i = 0; i < olympDescriptorsArray.size(); i++)
					{
						JsonSerializer descriptorCollSerializer = olympDescriptorsArray.getItem(i);
						loadOlympicDescriptor(descriptorCollSerializer.getString("file", ""));
					}
				}
			}
		}

		private void loadOlympicDescriptor(string file)
		{
			if (string.IsNullOrEmpty(file))
				return;

			// The file is read through descriptorsPath, but the map below records
			// descriptorsFullPath plus the same file name.
			JsonSerializer descriptorCollSerializer = JsonSerializer.createFromTextFile(Str.create(DataModel.descriptorsPath + file), false);
			JsonSerializer.Array descriptorsArray = descriptorCollSerializer.getArray("roles");
			if (descriptorsArray != null)
			{
				for (int j = 0; j < descriptorsArray.size(); j++)
				{
					JsonSerializer child = descriptorsArray.getItem(j);
					// This runs before unSerialize so that the added cost, workTime and conditions
					// end up in the registered descriptor.
					applyShopItemData(child);

					GameObjectDescriptor descriptor = new GameObjectDescriptor();
					descriptor.unSerialize(child);
					Game2.Descriptors.registerDescriptor(descriptor);
					myGameObjectDescriptorFileMap.put(descriptor, DataModel.descriptorsFullPath + file);
				}
			}
		}

		private void applyShopItemData(JsonSerializer child)
		{
			// Sequence work2 gives level 2 and key "name_3". Any unrecognised sequence gives level
			// 4 and key "name_5".
			int level = getBuildingLevel(child.getStr("sequence"));
			Str shopItemName = child.getStr("name");
			Str itemKey = Str.create(shopItemName.String + "_" + (level + 1));

			if (!Configuration.GetCollectorsEdition() && mySEOlympBuildingNames.Contains(shopItemName))
				itemKey = Str.create(shopItemName.String.Remove(shopItemName.String.Length - 4) + child.getInt("nextLevelValue", 0));

			// When no shop item matches the key, the entry is left unpatched and loads as written
			// in the file.
			ShopItem item = ShopManager.getShopItem(itemKey);
			if (item != null)
			{
				JsonSerializer descriptorChild = getActorWorkFeature(child);
				if(descriptorChild != null)
				{
					// The cost is written as "faithingods=<cost>". The shop time is multiplied by
					// 1000, so a myTime of 5 gives a workTime of 5000.
					descriptorChild.add("cost", "faithingods=" + item.myCost);
					descriptorChild.add("workTime", item.myTime * 1000);
				}
				if(!Str.isNullOrEmpty(item.myConditions))
				{
					JsonSerializer menuFeatureChild = getFeaturesMenuFeature(child);
					if(menuFeatureChild != null)
					{
						JsonSerializer.Array conditionsArray = menuFeatureChild.getArray("conditions");
						// The same profile condition is appended to the featuresMenu conditions
						// and, below, to the descriptionUpdate conditions.
						conditionsArray.addItem(getCheckProfileCondition(item.myConditions));
					}
					JsonSerializer descriptionFeatureChild = getDescriptionUpdateFeature(child);
					if(descriptionFeatureChild != null)
					{
						JsonSerializer.Array conditionsArray = descriptionFeatureChild.getArray("conditions");
						conditionsArray.addItem(getCheckProfileCondition(item.myConditions));
					}
				}
				if(myCEExclusiveOlympBuildingNames.Contains(itemKey))
				{
					JsonSerializer menuFeatureChild = getFeaturesMenuFeature(child);
					if(menuFeatureChild != null)
					{
						JsonSerializer.Array conditionsArray = menuFeatureChild.getArray("conditions");
						// The entry is flagged onlyInExtraMode and also given an
						// extraModeAvailable condition.
						menuFeatureChild.add("onlyInExtraMode", true);
						conditionsArray.addItem(getExtraModeAvailableCondition());
					}
				}
			}
		}

		/// <summary>
		/// The condition text is split on '='. For example, "stage=3" gives variable "stage" and
		/// value "3". No call here passes isRevert, so it is always false.
		/// </summary>
		private JsonSerializer getCheckProfileCondition(Str conditionStr, bool isRevert = false)
		{
			JsonSerializer child = new JsonSerializer();
			child.add("type", "checkProfile");
			child.add("gameModePrefix", true);
			Str[] condition = conditionStr.split('=');
			child.add("variable", condition[0]);
			child.add("value", condition[1]);
			child.add("revert", isRevert);
			return child;
		}

		private JsonSerializer getExtraModeAvailableCondition()
		{
			JsonSerializer child = new JsonSerializer();
			child.add("type", SystemStrings.str_extraModeAvailable);
			return child;
		}
		
		/// <summary>
		/// Returns the first entry in "features" named descriptionUpdate. It returns null when
		/// there is no such entry or no array.
		/// </summary>
		private JsonSerializer getDescriptionUpdateFeature(JsonSerializer child)
		{
			JsonSerializer.Array featuresMenuArray = child.getArray("features");
			if(featuresMenuArray != null)
			{
				for (int i = 0; i < featuresMenuArray.size(); i++)
				{
					JsonSerializer feature = featuresMenuArray.getItem(i);
					if (feature.getStr("name") == str_descriptionUpdate)
					{
						return feature;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Scans "features" the same way, returning the first entry whose name is featuresMenu, or
		/// null.
		/// </summary>
		private JsonSerializer getFeaturesMenuFeature(JsonSerializer child)
		{
			JsonSerializer.Array featuresMenuArray = child.getArray("features");
			if(featuresMenuArray != null)
			{
				for (int i = 0; i < featuresMenuArray.size(); i++)
				{
					JsonSerializer feature = featuresMenuArray.getItem(i);
					if (feature.getStr("name") == SystemStrings.str_featuresMenu)
					{
						return feature;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Looks one level deeper, inside the featuresMenu feature's "featuresInMenu" array, for
		/// the first entry named actorWork.
		/// </summary>
		private JsonSerializer getActorWorkFeature(JsonSerializer child)
		{
			JsonSerializer featuresMenuChild = getFeaturesMenuFeature(child);
			if (featuresMenuChild != null)
			{
				JsonSerializer.Array workFeaturesArray = featuresMenuChild.getArray("featuresInMenu");
				for (int i = 0; i < workFeaturesArray.size(); i++)
				{
					JsonSerializer workFeature = workFeaturesArray.getItem(i);
					if (workFeature.getStr("name") == SystemStrings.str_actorWork)
					{
						return workFeature;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// work0 to work3 map to 0 to 3. Any other value falls through to 4.
		/// </summary>
		private int getBuildingLevel(Str sequence)
		{
			if (sequence == SystemStrings.str_work0)
				return 0;
			if (sequence == SystemStrings.str_work1)
				return 1;
			if (sequence == SystemStrings.str_work2)
				return 2;
			if (sequence == SystemStrings.str_work3)
				return 3;

			return 4;
		}
	}
}
