/*
 * Holds shared Str constants used as keys, names and a window path. Each one is created once when
 * the class is initialised and is read-only after that. Most values match their field names, but a
 * few do not, so code that compares against a field matches that field's stored text, not its
 * name. Only str_lastShopPoints is used in the code shown here.
 */
using ni.utils.str;

namespace taltedex
{
	public static class TaltedexStrings
	{
		/// <summary>
		/// The shop cost string in applyShopItemData is written as the literal "faithingods=".
		/// Changing this value does not change that literal.
		/// </summary>
		public static readonly Str str_faithingods = Str.create("faithingods");
		public static readonly Str str_deltafaithingods = Str.create("deltafaithingods");
		public static readonly Str str_removeBlockersBoosterItem = Str.create("removeBlockersBoosterItem");
		/// <summary>
		/// This value is a resource path rather than a key, and it has no file extension.
		/// </summary>
		public static readonly Str str_LevelFaithInGodsPanelPath = Str.create("Data/Windows/LevelFaithInGodsPanel");
		public static readonly Str str_herobase = Str.create("herobase");
		public static readonly Str str_newbie = Str.create("newbie");
		public static readonly Str str_expert = Str.create("expert");

		public static readonly Str str_relax = Str.create("relax");
		/// <summary>
		/// This camelCase value is a different string from the dotted "booster.upgrade.production"
		/// further down.
		/// </summary>
		public static readonly Str str_boosterUpgradeProduction = Str.create("boosterUpgradeProduction");
		/// <summary>
		/// The field is named mainbase, but the stored text is "workerbase", so comparisons with it
		/// match "workerbase".
		/// </summary>
		public static readonly Str str_mainbase = Str.create("workerbase");
		public static readonly Str str_item = Str.create("item");
		public static readonly Str str_building = Str.create("building");
		public static readonly Str str_sculpture = Str.create("sculpture");

		/// <summary>
		/// loadFromFiles registers this as an integer variable on MainLogic with a default of 0.
		/// </summary>
		public static readonly Str str_lastShopPoints = Str.create("lastShopPoints");
		public static readonly Str str_gold = Str.create("gold");
		public static readonly Str str_food = Str.create("food");
		public static readonly Str str_weapon = Str.create("weapon");
		public static readonly Str str_wood = Str.create("wood");
		public static readonly Str str_money = Str.create("money");
		public static readonly Str str_bone = Str.create("bone");
		public static readonly Str str_fuel = Str.create("fuel");
		public static readonly Str str_stone = Str.create("stone");
		public static readonly Str str_people = Str.create("people");
		public static readonly Str str_favor = Str.create("favor");
		/// <summary>
		/// These keys are wrapped in percent signs, unlike the plain keys, so anything matching
		/// them must include the percent signs.
		/// </summary>
		public static readonly Str str_secondsKey = Str.create("%seconds%");
		public static readonly Str str_sourcesico4 = Str.create("sourcesico4");
		public static readonly Str str_buildingplace = Str.create("buildingplace");
		public static readonly Str str_arrivedActorsCount = Str.create("arrivedActorsCount");
		public static readonly Str str_achievementslights = Str.create("achievementslights");
		public static readonly Str str_boneProduction = Str.create("boneProduction");
		public static readonly Str str_fuelProduction = Str.create("fuelProduction");
		public static readonly Str str_moneyProduction = Str.create("moneyProduction");
		public static readonly Str str_woodProduction = Str.create("woodProduction");
		public static readonly Str str_foodProduction = Str.create("foodProduction");
		public static readonly Str str_gatherItem = Str.create("gatherItem");

		public static readonly Str str_luggage = Str.create("luggage");
		public static readonly Str str_canGoHome = Str.create("canGoHome");
		/// <summary>
		/// getBuildingLevel checks only work0 to work3, so a "work8" sequence gets level 4 like any
		/// other unrecognised value.
		/// </summary>
		public static readonly Str str_work8 = Str.create("work8");
		public static readonly Str str_sandwirl = Str.create("sandwirl");
		public static readonly Str str_taskTemplateKey = Str.create("%taskTemplate%");

		/// <summary>
		/// questbuilding1_3 and questbuilding6_2 have the same text as the entries in
		/// myCEExclusiveOlympBuildingNames. None of these values has the "_se" suffix used in
		/// mySEOlympBuildingNames.
		/// </summary>
		public static readonly Str str_questbuilding1_1 = Str.create("questbuilding1_1");
		public static readonly Str str_questbuilding1_2 = Str.create("questbuilding1_2");
		public static readonly Str str_questbuilding1_3 = Str.create("questbuilding1_3");
		public static readonly Str str_questbuilding2_1 = Str.create("questbuilding2_1");
		public static readonly Str str_questbuilding2_2 = Str.create("questbuilding2_2");
		public static readonly Str str_questbuilding2_3 = Str.create("questbuilding2_3");
		public static readonly Str str_questbuilding3_1 = Str.create("questbuilding3_1");
		public static readonly Str str_questbuilding3_2 = Str.create("questbuilding3_2");
		public static readonly Str str_questbuilding4_1 = Str.create("questbuilding4_1");
		public static readonly Str str_questbuilding4_2 = Str.create("questbuilding4_2");
		public static readonly Str str_questbuilding5_1 = Str.create("questbuilding5_1");
		public static readonly Str str_questbuilding5_2 = Str.create("questbuilding5_2");
		public static readonly Str str_questbuilding5_3 = Str.create("questbuilding5_3");
		public static readonly Str str_questbuilding6_1 = Str.create("questbuilding6_1");
		public static readonly Str str_questbuilding6_2 = Str.create("questbuilding6_2");
		public static readonly Str str_questbuilding7_1 = Str.create("questbuilding7_1");
		public static readonly Str str_questbuilding7_2 = Str.create("questbuilding7_2");
		public static readonly Str str_questbuilding7_3 = Str.create("questbuilding7_3");
		public static readonly Str str_questbuilding7_4 = Str.create("questbuilding7_4");
		public static readonly Str str_questbuilding8_1 = Str.create("questbuilding8_1");
		public static readonly Str str_altarzevs0 = Str.create("altarzevs0");
		public static readonly Str str_altardemetra0 = Str.create("altardemetra0");
		public static readonly Str str_altareol0 = Str.create("altareol0");
		public static readonly Str str_altarposeidon0 = Str.create("altarposeidon0");
		public static readonly Str str_goodtemple = Str.create("goodtemple");
		public static readonly Str str_ares = Str.create("ares");
		public static readonly Str str_aresbase1 = Str.create("aresbase1");

		public static readonly Str str_shoolartemida1 = Str.create("shoolartemida1");
		public static readonly Str str_shoolappolo1 = Str.create("shoolappolo1");

		public static readonly Str str_olivegrove1 = Str.create("olivegrove1");
		public static readonly Str str_olivegrove2 = Str.create("olivegrove2");

		public static readonly Str str_particlestar = Str.create("particlestar");
		public static readonly Str str_armageddonfire = Str.create("armageddonfire");
		public static readonly Str str_hailfall = Str.create("hailfall");
		public static readonly Str str_hailfallboom = Str.create("hailfallboom");

		public static readonly Str str_armageddon = Str.create("armageddon");
		public static readonly Str str_armageddonboom = Str.create("armageddonboom");
		public static readonly Str str_armageddonTween = Str.create("armageddonTween");

		public static readonly Str str_thickfog = Str.create("thickfog");
		
		public static readonly Str str_zeus = Str.create("zeus");
		public static readonly Str str_nioba = Str.create("nioba");

		public static readonly Str str_taltedex = Str.create("taltedex");

		/// <summary>
		/// The field name says Var, but the stored text is "hiddenObjectsCount".
		/// </summary>
		public static readonly Str str_hiddenObjectVar = Str.create("hiddenObjectsCount");

		/// <summary>
		/// Booster keys are dotted and lowercase. The worker runspeed and jobspeed keys are
		/// separate strings from the plain runspeed and jobspeed keys.
		/// </summary>
		public static readonly Str str_booster_gather = Str.create("booster.gather");
		public static readonly Str str_booster_remove_blockers = Str.create("booster.remove.blockers");
		public static readonly Str str_booster_upgrade_production = Str.create("booster.upgrade.production");
		public static readonly Str str_booster_runspeed = Str.create("booster.runspeed");
		public static readonly Str str_booster_jobspeed = Str.create("booster.jobspeed");
		public static readonly Str str_booster_produce = Str.create("booster.produce");
		public static readonly Str str_booster_productionspeed = Str.create("booster.productionspeed");
		public static readonly Str str_booster_worker_runspeed = Str.create("booster.worker.runspeed");
		public static readonly Str str_booster_worker_jobspeed = Str.create("booster.worker.jobspeed");
		public static readonly Str str_booster_worker_add = Str.create("booster.worker.add");
	}
}
