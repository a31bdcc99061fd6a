/*
 * Loads a fixed set of named settings from a JSON text file once, on first use of the class, and
 * keeps them two ways: as one typed static field per setting, and as entries in four maps split by
 * value type. The static constructor builds the maps and the serializer and then runs
 * LoadSettings. LoadSettings reads each key through ReadInt, ReadFloat, ReadBool or ReadString and
 * then passes the same value, under the same key, to the map for that type. The per-setting
 * getters return the fields, while GetInt, GetFloat, GetBool and GetString reach the maps by key
 * name.
 */
using App.Trees;
using ni.serialization;
using ni.utils.json;
using ni.utils.math;
using ni.utils.str;

namespace Application
{
    /// <summary>
    /// All state is static, so the whole program shares one set of values; the first touch of any
    /// member runs the static constructor, which reads the file before that member is used.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// The order is required: LoadSettings passes values to the four maps and reads through the
        /// serializer, so both must exist before it runs. An exception thrown here, for example by
        /// ReadBool, surfaces as a TypeInitializationException, and after that the class cannot be
        /// used at all.
        /// </summary>
        static Configuration()
        {
            // The path is kept exactly as written here and handed straight to the serializer
            // below; nothing in this class adds an extension or a base folder to it.
            Configuration.configPath = Str.create("Config/sysConfig");
            // The maps are created only here and their fields are readonly, so later LoadSettings
            // calls reuse these same map objects rather than replacing them.
            Configuration.intValues = new KeyValueMap <Str, int>();
            Configuration.floatValues = new KeyValueMap <Str, float>();
            Configuration.boolValues = new KeyValueMap <Str, bool>();
            Configuration.stringValues = new KeyValueMap <Str, Str>();
            // The serializer is built once, here; LoadSettings, including any later public call to
            // it, reads through this same object and never opens the path again itself.
            Configuration.serializer = JsonSerializer.createFromTextFile(Configuration.configPath, true);
            // Runs last because it needs the serializer and all four maps assigned above.
            Configuration.LoadSettings();
        }

        /// <summary>
        /// Each setting takes two steps: a typed read into its field, then the same value is passed
        /// with its key to the map for that type. The key string appears twice per setting and the
        /// two copies must stay identical, or the field and the map entry would be tied to
        /// different names. A later call does not create a new serializer. If one read throws part
        /// way through, the fields above it already hold new values and those below keep their old
        /// ones.
        /// </summary>
        public static void LoadSettings()
        {
            // A missing key or a null Value gives null here, so this field and its map entry can
            // be null.
            Configuration.bigSelectorMAName = Configuration.ReadString("BigSelectorMAName");
            Configuration.stringValues.a(Str.create("BigSelectorMAName"), Configuration.bigSelectorMAName);
            // ReadBool is the one reader that can throw on a present but unparsable value; "True"
            // is accepted, while "yes" or "1" raise a FormatException and stop the rest of
            // LoadSettings.
            Configuration.debugMode = Configuration.ReadBool("DebugMode");
            Configuration.boolValues.a(Str.create("DebugMode"), Configuration.debugMode);
            // Worked case: a Value of "0.5" is handed to NIMathUtils.TryParse, and the float that
            // call writes out is what lands in both the field and floatValues.
            Configuration.oneStarTimeRatio = Configuration.ReadFloat("OneStarTimeRatio");
            Configuration.floatValues.a(Str.create("OneStarTimeRatio"), Configuration.oneStarTimeRatio);
            // This key starts with a lower-case letter, so GetInt must be given
            // "menuButtonInfoPopupShowTimeout" as written here, not the getter's capitalised
            // spelling.
            Configuration.menuButtonInfoPopupShowTimeout = Configuration.ReadInt("menuButtonInfoPopupShowTimeout");
            Configuration.intValues.a(Str.create("menuButtonInfoPopupShowTimeout"), Configuration.menuButtonInfoPopupShowTimeout);
            Configuration.fastRunLevelNumber = Configuration.ReadInt("FastRunLevelNumber");
            Configuration.intValues.a(Str.create("FastRunLevelNumber"), Configuration.fastRunLevelNumber);
            Configuration.resourceBalancePanelAmountStep = Configuration.ReadInt("ResourceBalancePanelAmountStep");
            Configuration.intValues.a(Str.create("ResourceBalancePanelAmountStep"), Configuration.resourceBalancePanelAmountStep);
            Configuration.borderBottomUpResName = Configuration.ReadString("BorderBottomUpResName");
            Configuration.stringValues.a(Str.create("BorderBottomUpResName"), Configuration.borderBottomUpResName);
            Configuration.niDropDownListSelectOnScroll = Configuration.ReadBool("NIDropDownListSelectOnScroll");
            Configuration.boolValues.a(Str.create("NIDropDownListSelectOnScroll"), Configuration.niDropDownListSelectOnScroll);
            // The OSX saturation is read on its own key next to "MainCameraSaturation"; nothing in
            // this method picks one by platform, so both are loaded every time.
            Configuration.mainCameraSaturationOsx = Configuration.ReadFloat("MainCameraSaturation_OSX");
            Configuration.floatValues.a(Str.create("MainCameraSaturation_OSX"), Configuration.mainCameraSaturationOsx);
            Configuration.runtimeLogging = Configuration.ReadBool("RuntimeLogging");
            Configuration.boolValues.a(Str.create("RuntimeLogging"), Configuration.runtimeLogging);
            Configuration.localizationDocName = Configuration.ReadString("LocalizationDocName");
            Configuration.stringValues.a(Str.create("LocalizationDocName"), Configuration.localizationDocName);
            // The three levelInfoPopup timing keys and levelInfoPopupOffsetY all use lower-case
            // leading letters, so lookups by key name must match that casing.
            Configuration.levelInfoPopupHideTimeout = Configuration.ReadInt("levelInfoPopupHideTimeout");
            Configuration.intValues.a(Str.create("levelInfoPopupHideTimeout"), Configuration.levelInfoPopupHideTimeout);
            Configuration.infoWindowPath = Configuration.ReadString("InfoWindowPath");
            Configuration.stringValues.a(Str.create("InfoWindowPath"), Configuration.infoWindowPath);
            Configuration.requirementDocURL = Configuration.ReadString("RequirementDocURL");
            Configuration.stringValues.a(Str.create("RequirementDocURL"), Configuration.requirementDocURL);
            Configuration.tutorialArrowResourceName = Configuration.ReadString("TutorialArrowResourceName");
            Configuration.stringValues.a(Str.create("TutorialArrowResourceName"), Configuration.tutorialArrowResourceName);
            // The key "comment" is treated like any other setting: it is read as a string and
            // exposed through GetComment and GetString("comment").
            Configuration.comment = Configuration.ReadString("comment");
            Configuration.stringValues.a(Str.create("comment"), Configuration.comment);
            // Four save-path keys exist (SE and CE, each for Windows and OSX); all four are read
            // unconditionally and the choice between them is left to callers.
            Configuration.savesPathSEWindows = Configuration.ReadString("SavesPathSE_Windows");
            Configuration.stringValues.a(Str.create("SavesPathSE_Windows"), Configuration.savesPathSEWindows);
            Configuration.showLogger = Configuration.ReadBool("ShowLogger");
            Configuration.boolValues.a(Str.create("ShowLogger"), Configuration.showLogger);
            Configuration.soundsRegistryDocName = Configuration.ReadString("SoundsRegistryDocName");
            Configuration.stringValues.a(Str.create("SoundsRegistryDocName"), Configuration.soundsRegistryDocName);
            Configuration.borderTopUpResName = Configuration.ReadString("BorderTopUpResName");
            Configuration.stringValues.a(Str.create("BorderTopUpResName"), Configuration.borderTopUpResName);
            Configuration.achievesAllowed = Configuration.ReadBool("AchievesAllowed");
            Configuration.boolValues.a(Str.create("AchievesAllowed"), Configuration.achievesAllowed);
            Configuration.threeStarsLevelTimeMul = Configuration.ReadInt("ThreeStarsLevelTimeMul");
            Configuration.intValues.a(Str.create("ThreeStarsLevelTimeMul"), Configuration.threeStarsLevelTimeMul);
            Configuration.hoverColorOffsetRed = Configuration.ReadFloat("HoverColorOffsetRed");
            Configuration.floatValues.a(Str.create("HoverColorOffsetRed"), Configuration.hoverColorOffsetRed);
            Configuration.defaultButtonHoverSound = Configuration.ReadString("DefaultButtonHoverSound");
            Configuration.stringValues.a(Str.create("DefaultButtonHoverSound"), Configuration.defaultButtonHoverSound);
            Configuration.startLevel = Configuration.ReadString("startLevel");
            Configuration.stringValues.a(Str.create("startLevel"), Configuration.startLevel);
            Configuration.sourceFolder = Configuration.ReadString("SourceFolder");
            Configuration.stringValues.a(Str.create("SourceFolder"), Configuration.sourceFolder);
            // This key and "CollectorsEdition" further down are read independently; deciding which
            // start level applies is left to callers.
            Configuration.startLevelCollectorsEdition = Configuration.ReadString("startLevelCollectorsEdition");
            Configuration.stringValues.a(Str.create("startLevelCollectorsEdition"), Configuration.startLevelCollectorsEdition);
            Configuration.playSound = Configuration.ReadBool("PlaySound");
            Configuration.boolValues.a(Str.create("PlaySound"), Configuration.playSound);
            Configuration.maxPlayerProfilesNumber = Configuration.ReadInt("MaxPlayerProfilesNumber");
            Configuration.intValues.a(Str.create("MaxPlayerProfilesNumber"), Configuration.maxPlayerProfilesNumber);
            Configuration.savesPathCEWindows = Configuration.ReadString("SavesPathCE_Windows");
            Configuration.stringValues.a(Str.create("SavesPathCE_Windows"), Configuration.savesPathCEWindows);
            Configuration.maxPlayerNameLength = Configuration.ReadInt("MaxPlayerNameLength");
            Configuration.intValues.a(Str.create("MaxPlayerNameLength"), Configuration.maxPlayerNameLength);
            Configuration.menuButtonInfoPopupHideTimeout = Configuration.ReadInt("menuButtonInfoPopupHideTimeout");
            Configuration.intValues.a(Str.create("menuButtonInfoPopupHideTimeout"), Configuration.menuButtonInfoPopupHideTimeout);
            Configuration.showSplash2 = Configuration.ReadBool("ShowSplash2");
            Configuration.boolValues.a(Str.create("ShowSplash2"), Configuration.showSplash2);
            Configuration.savesPathCEOsx = Configuration.ReadString("SavesPathCE_OSX");
            Configuration.stringValues.a(Str.create("SavesPathCE_OSX"), Configuration.savesPathCEOsx);
            Configuration.testLevelsNumber = Configuration.ReadInt("TestLevelsNumber");
            Configuration.intValues.a(Str.create("TestLevelsNumber"), Configuration.testLevelsNumber);
            Configuration.showSplash3 = Configuration.ReadBool("ShowSplash3");
            Configuration.boolValues.a(Str.create("ShowSplash3"), Configuration.showSplash3);
            Configuration.showHints = Configuration.ReadBool("ShowHints");
            Configuration.boolValues.a(Str.create("ShowHints"), Configuration.showHints);
            Configuration.configDocName = Configuration.ReadString("ConfigDocName");
            Configuration.stringValues.a(Str.create("ConfigDocName"), Configuration.configDocName);
            Configuration.showSplash1 = Configuration.ReadBool("ShowSplash1");
            Configuration.boolValues.a(Str.create("ShowSplash1"), Configuration.showSplash1);
            Configuration.soundsDocURL = Configuration.ReadString("SoundsDocURL");
            Configuration.stringValues.a(Str.create("SoundsDocURL"), Configuration.soundsDocURL);
            // Read as a bool, so a missing key gives false and an unparsable text throws, as with
            // every ReadBool key.
            Configuration.collectorsEdition = Configuration.ReadBool("CollectorsEdition");
            Configuration.boolValues.a(Str.create("CollectorsEdition"), Configuration.collectorsEdition);
            // Lightness and saturation for darkening are read as floats, but DarkenHSLAHue further
            // down is read with ReadInt, so its getter and GetInt return a whole number.
            Configuration.darkenHSLALightness = Configuration.ReadFloat("DarkenHSLALightness");
            Configuration.floatValues.a(Str.create("DarkenHSLALightness"), Configuration.darkenHSLALightness);
            Configuration.configDocURL = Configuration.ReadString("ConfigDocURL");
            Configuration.stringValues.a(Str.create("ConfigDocURL"), Configuration.configDocURL);
            Configuration.borderResName = Configuration.ReadString("BorderResName");
            Configuration.stringValues.a(Str.create("BorderResName"), Configuration.borderResName);
            Configuration.smallSelectorMAName = Configuration.ReadString("SmallSelectorMAName");
            Configuration.stringValues.a(Str.create("SmallSelectorMAName"), Configuration.smallSelectorMAName);
            Configuration.showSplash4 = Configuration.ReadBool("ShowSplash4");
            Configuration.boolValues.a(Str.create("ShowSplash4"), Configuration.showSplash4);
            Configuration.cameraStretch = Configuration.ReadBool("CameraStretch");
            Configuration.boolValues.a(Str.create("CameraStretch"), Configuration.cameraStretch);
            // Read as an int; an absent key yields 0 through ReadInt.
            Configuration.vSyncCount = Configuration.ReadInt("vSyncCount");
            Configuration.intValues.a(Str.create("vSyncCount"), Configuration.vSyncCount);
            Configuration.debugTechnicalUISprite = Configuration.ReadString("debugTechnicalUISprite");
            Configuration.stringValues.a(Str.create("debugTechnicalUISprite"), Configuration.debugTechnicalUISprite);
            Configuration.locale = Configuration.ReadString("Locale");
            Configuration.stringValues.a(Str.create("Locale"), Configuration.locale);
            // The two create-player window paths are separate keys with suffixes 0 and 1; each can
            // be null on its own if missing.
            Configuration.createPlayerWindowPath0 = Configuration.ReadString("CreatePlayerWindowPath0");
            Configuration.stringValues.a(Str.create("CreatePlayerWindowPath0"), Configuration.createPlayerWindowPath0);
            Configuration.checkMarkScale = Configuration.ReadInt("CheckMarkScale");
            Configuration.intValues.a(Str.create("CheckMarkScale"), Configuration.checkMarkScale);
            Configuration.useDigitGrouping = Configuration.ReadBool("UseDigitGrouping");
            Configuration.boolValues.a(Str.create("UseDigitGrouping"), Configuration.useDigitGrouping);
            Configuration.deletePlayerWindowPath = Configuration.ReadString("DeletePlayerWindowPath");
            Configuration.stringValues.a(Str.create("DeletePlayerWindowPath"), Configuration.deletePlayerWindowPath);
            Configuration.createPlayerWindowPath1 = Configuration.ReadString("CreatePlayerWindowPath1");
            Configuration.stringValues.a(Str.create("CreatePlayerWindowPath1"), Configuration.createPlayerWindowPath1);
            Configuration.defaultButtonClickSound = Configuration.ReadString("DefaultButtonClickSound");
            Configuration.stringValues.a(Str.create("DefaultButtonClickSound"), Configuration.defaultButtonClickSound);
            // The three hover colour offsets (red, blue, green) are floats, each defaulting to 0
            // when absent.
            Configuration.hoverColorOffsetBlue = Configuration.ReadFloat("HoverColorOffsetBlue");
            Configuration.floatValues.a(Str.create("HoverColorOffsetBlue"), Configuration.hoverColorOffsetBlue);
            Configuration.levelInfoPopupOffsetY = Configuration.ReadInt("levelInfoPopupOffsetY");
            Configuration.intValues.a(Str.create("levelInfoPopupOffsetY"), Configuration.levelInfoPopupOffsetY);
            Configuration.extraLevelsNumber = Configuration.ReadInt("ExtraLevelsNumber");
            Configuration.intValues.a(Str.create("ExtraLevelsNumber"), Configuration.extraLevelsNumber);
            Configuration.smallSelectorScaleX = Configuration.ReadInt("SmallSelectorScaleX");
            Configuration.intValues.a(Str.create("SmallSelectorScaleX"), Configuration.smallSelectorScaleX);
            Configuration.localizationDocURL = Configuration.ReadString("LocalizationDocURL");
            Configuration.stringValues.a(Str.create("LocalizationDocURL"), Configuration.localizationDocURL);
            Configuration.smallSelectorScaleY = Configuration.ReadInt("SmallSelectorScaleY");
            Configuration.intValues.a(Str.create("SmallSelectorScaleY"), Configuration.smallSelectorScaleY);
            // Missing "CheatMode" yields false, because ReadBool returns false when the node or
            // its Value is null.
            Configuration.cheatMode = Configuration.ReadBool("CheatMode");
            Configuration.boolValues.a(Str.create("CheatMode"), Configuration.cheatMode);
            Configuration.splashTimeout = Configuration.ReadInt("SplashTimeout");
            Configuration.intValues.a(Str.create("SplashTimeout"), Configuration.splashTimeout);
            Configuration.playMusic = Configuration.ReadBool("PlayMusic");
            Configuration.boolValues.a(Str.create("PlayMusic"), Configuration.playMusic);
            Configuration.defaultCheckboxHoverSound = Configuration.ReadString("DefaultCheckboxHoverSound");
            Configuration.stringValues.a(Str.create("DefaultCheckboxHoverSound"), Configuration.defaultCheckboxHoverSound);
            Configuration.supportRatio21x9 = Configuration.ReadBool("SupportRatio21x9");
            Configuration.boolValues.a(Str.create("SupportRatio21x9"), Configuration.supportRatio21x9);
            Configuration.targetFrameRate = Configuration.ReadInt("TargetFrameRate");
            Configuration.intValues.a(Str.create("TargetFrameRate"), Configuration.targetFrameRate);
            Configuration.allowDarken = Configuration.ReadBool("AllowDarken");
            Configuration.boolValues.a(Str.create("AllowDarken"), Configuration.allowDarken);
            Configuration.twoStarsTimeRatio = Configuration.ReadFloat("TwoStarsTimeRatio");
            Configuration.floatValues.a(Str.create("TwoStarsTimeRatio"), Configuration.twoStarsTimeRatio);
            Configuration.adjustCamera = Configuration.ReadBool("AdjustCamera");
            Configuration.boolValues.a(Str.create("AdjustCamera"), Configuration.adjustCamera);
            Configuration.copyrightLocalizationKey = Configuration.ReadString("CopyrightLocalizationKey");
            Configuration.stringValues.a(Str.create("CopyrightLocalizationKey"), Configuration.copyrightLocalizationKey);
            Configuration.mainCameraSaturation = Configuration.ReadFloat("MainCameraSaturation");
            Configuration.floatValues.a(Str.create("MainCameraSaturation"), Configuration.mainCameraSaturation);
            // Stored as text only; this class does not resolve the class name it holds.
            Configuration.bootManagerClass = Configuration.ReadString("bootManagerClass");
            Configuration.stringValues.a(Str.create("bootManagerClass"), Configuration.bootManagerClass);
            Configuration.hoverColorOffsetGreen = Configuration.ReadFloat("HoverColorOffsetGreen");
            Configuration.floatValues.a(Str.create("HoverColorOffsetGreen"), Configuration.hoverColorOffsetGreen);
            // The key is spelled "useLocalizationXML" while the field and getter end in "Xml";
            // GetBool must be called with the key spelling used here.
            Configuration.useLocalizationXml = Configuration.ReadBool("useLocalizationXML");
            Configuration.boolValues.a(Str.create("useLocalizationXML"), Configuration.useLocalizationXml);
            // Unlike the hover offsets, the multiplier is read with ReadString, so it is stored as
            // text and is only reachable through GetString, not GetFloat.
            Configuration.hoverColorMultiplier = Configuration.ReadString("HoverColorMultiplier");
            Configuration.stringValues.a(Str.create("HoverColorMultiplier"), Configuration.hoverColorMultiplier);
            Configuration.showLevelGrid = Configuration.ReadBool("ShowLevelGrid");
            Configuration.boolValues.a(Str.create("ShowLevelGrid"), Configuration.showLevelGrid);
            Configuration.showFps = Configuration.ReadBool("ShowFPS");
            Configuration.boolValues.a(Str.create("ShowFPS"), Configuration.showFps);
            Configuration.levelInfoPopupShowTimeout = Configuration.ReadInt("levelInfoPopupShowTimeout");
            Configuration.intValues.a(Str.create("levelInfoPopupShowTimeout"), Configuration.levelInfoPopupShowTimeout);
            Configuration.confirmationWindowPath = Configuration.ReadString("ConfirmationWindowPath");
            Configuration.stringValues.a(Str.create("ConfirmationWindowPath"), Configuration.confirmationWindowPath);
            // LayersNumber, LevelsNumber, ExtraLevelsNumber and TestLevelsNumber are four separate
            // int keys read with ReadInt; none is derived from another here.
            Configuration.layersNumber = Configuration.ReadInt("LayersNumber");
            Configuration.intValues.a(Str.create("LayersNumber"), Configuration.layersNumber);
            Configuration.dialogClickDelay = Configuration.ReadInt("DialogClickDelay");
            Configuration.intValues.a(Str.create("DialogClickDelay"), Configuration.dialogClickDelay);
            Configuration.tutorialWindowClass = Configuration.ReadString("TutorialWindowClass");
            Configuration.stringValues.a(Str.create("TutorialWindowClass"), Configuration.tutorialWindowClass);
            Configuration.levelInfoPopupUpdateTime = Configuration.ReadInt("levelInfoPopupUpdateTime");
            Configuration.intValues.a(Str.create("levelInfoPopupUpdateTime"), Configuration.levelInfoPopupUpdateTime);
            Configuration.dropDownListMeshSelectOnScroll = Configuration.ReadBool("DropDownListMeshSelectOnScroll");
            Configuration.boolValues.a(Str.create("DropDownListMeshSelectOnScroll"), Configuration.dropDownListMeshSelectOnScroll);
            Configuration.defaultCheckboxClickSound = Configuration.ReadString("DefaultCheckboxClickSound");
            Configuration.stringValues.a(Str.create("DefaultCheckboxClickSound"), Configuration.defaultCheckboxClickSound);
            Configuration.darkenHSLASaturation = Configuration.ReadFloat("DarkenHSLASaturation");
            Configuration.floatValues.a(Str.create("DarkenHSLASaturation"), Configuration.darkenHSLASaturation);
            Configuration.levelsNumber = Configuration.ReadInt("LevelsNumber");
            Configuration.intValues.a(Str.create("LevelsNumber"), Configuration.levelsNumber);
            Configuration.meshAnimatorShader = Configuration.ReadString("MeshAnimatorShader");
            Configuration.stringValues.a(Str.create("MeshAnimatorShader"), Configuration.meshAnimatorShader);
            Configuration.autoGeneratedCodeDestination = Configuration.ReadString("AutoGeneratedCodeDestination");
            Configuration.stringValues.a(Str.create("AutoGeneratedCodeDestination"), Configuration.autoGeneratedCodeDestination);
            // Read with ReadInt although its companion lightness and saturation keys use
            // ReadFloat, so this value lives in intValues.
            Configuration.darkenHSLAHue = Configuration.ReadInt("DarkenHSLAHue");
            Configuration.intValues.a(Str.create("DarkenHSLAHue"), Configuration.darkenHSLAHue);
            // Last pair. Apart from the point at which a ReadBool exception would stop the method,
            // the order of pairs has no effect, since each read depends only on its own key.
            Configuration.savesPathSEOsx = Configuration.ReadString("SavesPathSE_OSX");
            Configuration.stringValues.a(Str.create("SavesPathSE_OSX"), Configuration.savesPathSEOsx);
        }

        /// <summary>
        /// Each getter returns the field set by the most recent LoadSettings run; none reads the
        /// file. Str getters like this one return null when the key was absent or had a null Value.
        /// </summary>
        public static Str GetBigSelectorMAName()
        {
            return Configuration.bigSelectorMAName;
        }

        /// <summary>
        /// Bool getters return false for an absent key, the default ReadBool applies.
        /// </summary>
        public static bool GetDebugMode()
        {
            return Configuration.debugMode;
        }

        /// <summary>
        /// Float getters return 0 for an absent key, the default ReadFloat applies.
        /// </summary>
        public static float GetOneStarTimeRatio()
        {
            return Configuration.oneStarTimeRatio;
        }

        /// <summary>
        /// Int getters return 0 for an absent key, the default ReadInt applies.
        /// </summary>
        public static int GetMenuButtonInfoPopupShowTimeout()
        {
            return Configuration.menuButtonInfoPopupShowTimeout;
        }

        public static int GetFastRunLevelNumber()
        {
            return Configuration.fastRunLevelNumber;
        }

        public static int GetResourceBalancePanelAmountStep()
        {
            return Configuration.resourceBalancePanelAmountStep;
        }

        public static Str GetBorderBottomUpResName()
        {
            return Configuration.borderBottomUpResName;
        }

        public static bool GetNIDropDownListSelectOnScroll()
        {
            return Configuration.niDropDownListSelectOnScroll;
        }

        public static float GetMainCameraSaturationOsx()
        {
            return Configuration.mainCameraSaturationOsx;
        }

        public static bool GetRuntimeLogging()
        {
            return Configuration.runtimeLogging;
        }

        public static Str GetLocalizationDocName()
        {
            return Configuration.localizationDocName;
        }

        public static int GetLevelInfoPopupHideTimeout()
        {
            return Configuration.levelInfoPopupHideTimeout;
        }

        public static Str GetInfoWindowPath()
        {
            return Configuration.infoWindowPath;
        }

        public static Str GetRequirementDocURL()
        {
            return Configuration.requirementDocURL;
        }

        public static Str GetTutorialArrowResourceName()
        {
            return Configuration.tutorialArrowResourceName;
        }

        public static Str GetComment()
        {
            return Configuration.comment;
        }

        /// <summary>
        /// One of four save-path getters; callers choose among SE/CE and Windows/OSX themselves.
        /// </summary>
        public static Str GetSavesPathSEWindows()
        {
            return Configuration.savesPathSEWindows;
        }

        public static bool GetShowLogger()
        {
            return Configuration.showLogger;
        }

        public static Str GetSoundsRegistryDocName()
        {
            return Configuration.soundsRegistryDocName;
        }

        public static Str GetBorderTopUpResName()
        {
            return Configuration.borderTopUpResName;
        }

        public static bool GetAchievesAllowed()
        {
            return Configuration.achievesAllowed;
        }

        public static int GetThreeStarsLevelTimeMul()
        {
            return Configuration.threeStarsLevelTimeMul;
        }

        public static float GetHoverColorOffsetRed()
        {
            return Configuration.hoverColorOffsetRed;
        }

        public static Str GetDefaultButtonHoverSound()
        {
            return Configuration.defaultButtonHoverSound;
        }

        public static Str GetStartLevel()
        {
            return Configuration.startLevel;
        }

        public static Str GetSourceFolder()
        {
            return Configuration.sourceFolder;
        }

        /// <summary>
        /// Returns the collectors-edition start level independently of GetCollectorsEdition;
        /// combining the two is left to callers.
        /// </summary>
        public static Str GetStartLevelCollectorsEdition()
        {
            return Configuration.startLevelCollectorsEdition;
        }

        public static bool GetPlaySound()
        {
            return Configuration.playSound;
        }

        public static int GetMaxPlayerProfilesNumber()
        {
            return Configuration.maxPlayerProfilesNumber;
        }

        public static Str GetSavesPathCEWindows()
        {
            return Configuration.savesPathCEWindows;
        }

        public static int GetMaxPlayerNameLength()
        {
            return Configuration.maxPlayerNameLength;
        }

        public static int GetMenuButtonInfoPopupHideTimeout()
        {
            return Configuration.menuButtonInfoPopupHideTimeout;
        }

        public static bool GetShowSplash2()
        {
            return Configuration.showSplash2;
        }

        public static Str GetSavesPathCEOsx()
        {
            return Configuration.savesPathCEOsx;
        }

        public static int GetTestLevelsNumber()
        {
            return Configuration.testLevelsNumber;
        }

        public static bool GetShowSplash3()
        {
            return Configuration.showSplash3;
        }

        public static bool GetShowHints()
        {
            return Configuration.showHints;
        }

        public static Str GetConfigDocName()
        {
            return Configuration.configDocName;
        }

        public static bool GetShowSplash1()
        {
            return Configuration.showSplash1;
        }

        public static Str GetSoundsDocURL()
        {
            return Configuration.soundsDocURL;
        }

        /// <summary>
        /// Returns false unless the file held a Value that bool.Parse accepts as true.
        /// </summary>
        public static bool GetCollectorsEdition()
        {
            return Configuration.collectorsEdition;
        }

        public static float GetDarkenHSLALightness()
        {
            return Configuration.darkenHSLALightness;
        }

        public static Str GetConfigDocURL()
        {
            return Configuration.configDocURL;
        }

        public static Str GetBorderResName()
        {
            return Configuration.borderResName;
        }

        public static Str GetSmallSelectorMAName()
        {
            return Configuration.smallSelectorMAName;
        }

        public static bool GetShowSplash4()
        {
            return Configuration.showSplash4;
        }

        public static bool GetCameraStretch()
        {
            return Configuration.cameraStretch;
        }

        /// <summary>
        /// Returns the int read from "vSyncCount"; the value is only loaded here and applied
        /// elsewhere, if at all.
        /// </summary>
        public static int GetVSyncCount()
        {
            return Configuration.vSyncCount;
        }

        public static Str GetDebugTechnicalUISprite()
        {
            return Configuration.debugTechnicalUISprite;
        }

        public static Str GetLocale()
        {
            return Configuration.locale;
        }

        public static Str GetCreatePlayerWindowPath0()
        {
            return Configuration.createPlayerWindowPath0;
        }

        public static int GetCheckMarkScale()
        {
            return Configuration.checkMarkScale;
        }

        public static bool GetUseDigitGrouping()
        {
            return Configuration.useDigitGrouping;
        }

        public static Str GetDeletePlayerWindowPath()
        {
            return Configuration.deletePlayerWindowPath;
        }

        public static Str GetCreatePlayerWindowPath1()
        {
            return Configuration.createPlayerWindowPath1;
        }

        public static Str GetDefaultButtonClickSound()
        {
            return Configuration.defaultButtonClickSound;
        }

        public static float GetHoverColorOffsetBlue()
        {
            return Configuration.hoverColorOffsetBlue;
        }

        public static int GetLevelInfoPopupOffsetY()
        {
            return Configuration.levelInfoPopupOffsetY;
        }

        public static int GetExtraLevelsNumber()
        {
            return Configuration.extraLevelsNumber;
        }

        public static int GetSmallSelectorScaleX()
        {
            return Configuration.smallSelectorScaleX;
        }

        public static Str GetLocalizationDocURL()
        {
            return Configuration.localizationDocURL;
        }

        public static int GetSmallSelectorScaleY()
        {
            return Configuration.smallSelectorScaleY;
        }

        public static bool GetCheatMode()
        {
            return Configuration.cheatMode;
        }

        public static int GetSplashTimeout()
        {
            return Configuration.splashTimeout;
        }

        public static bool GetPlayMusic()
        {
            return Configuration.playMusic;
        }

        public static Str GetDefaultCheckboxHoverSound()
        {
            return Configuration.defaultCheckboxHoverSound;
        }

        public static bool GetSupportRatio21x9()
        {
            return Configuration.supportRatio21x9;
        }

        /// <summary>
        /// Returns 0 when "TargetFrameRate" is absent. Worked case: a Value of "60" passes through
        /// NIMathUtils.TryParse, and the number it writes out is returned here.
        /// </summary>
        public static int GetTargetFrameRate()
        {
            return Configuration.targetFrameRate;
        }

        public static bool GetAllowDarken()
        {
            return Configuration.allowDarken;
        }

        public static float GetTwoStarsTimeRatio()
        {
            return Configuration.twoStarsTimeRatio;
        }

        public static bool GetAdjustCamera()
        {
            return Configuration.adjustCamera;
        }

        public static Str GetCopyrightLocalizationKey()
        {
            return Configuration.copyrightLocalizationKey;
        }

        public static float GetMainCameraSaturation()
        {
            return Configuration.mainCameraSaturation;
        }

        public static Str GetBootManagerClass()
        {
            return Configuration.bootManagerClass;
        }

        public static float GetHoverColorOffsetGreen()
        {
            return Configuration.hoverColorOffsetGreen;
        }

        /// <summary>
        /// Backed by the key "useLocalizationXML"; this getter's name differs in casing from that
        /// key.
        /// </summary>
        public static bool GetUseLocalizationXml()
        {
            return Configuration.useLocalizationXml;
        }

        /// <summary>
        /// Returns text, not a number; any conversion is up to the caller.
        /// </summary>
        public static Str GetHoverColorMultiplier()
        {
            return Configuration.hoverColorMultiplier;
        }

        public static bool GetShowLevelGrid()
        {
            return Configuration.showLevelGrid;
        }

        public static bool GetShowFps()
        {
            return Configuration.showFps;
        }

        public static int GetLevelInfoPopupShowTimeout()
        {
            return Configuration.levelInfoPopupShowTimeout;
        }

        public static Str GetConfirmationWindowPath()
        {
            return Configuration.confirmationWindowPath;
        }

        public static int GetLayersNumber()
        {
            return Configuration.layersNumber;
        }

        public static int GetDialogClickDelay()
        {
            return Configuration.dialogClickDelay;
        }

        public static Str GetTutorialWindowClass()
        {
            return Configuration.tutorialWindowClass;
        }

        public static int GetLevelInfoPopupUpdateTime()
        {
            return Configuration.levelInfoPopupUpdateTime;
        }

        public static bool GetDropDownListMeshSelectOnScroll()
        {
            return Configuration.dropDownListMeshSelectOnScroll;
        }

        public static Str GetDefaultCheckboxClickSound()
        {
            return Configuration.defaultCheckboxClickSound;
        }

        public static float GetDarkenHSLASaturation()
        {
            return Configuration.darkenHSLASaturation;
        }

        public static int GetLevelsNumber()
        {
            return Configuration.levelsNumber;
        }

        public static Str GetMeshAnimatorShader()
        {
            return Configuration.meshAnimatorShader;
        }

        public static Str GetAutoGeneratedCodeDestination()
        {
            return Configuration.autoGeneratedCodeDestination;
        }

        /// <summary>
        /// Returns an int even though the other darken HSLA values are floats.
        /// </summary>
        public static int GetDarkenHSLAHue()
        {
            return Configuration.darkenHSLAHue;
        }

        /// <summary>
        /// Last of the typed getters; like the other Str getters it can return null.
        /// </summary>
        public static Str GetSavesPathSEOsx()
        {
            return Configuration.savesPathSEOsx;
        }

        /// <summary>
        /// Shared pattern for all four readers: look up the node by key, use a fixed default (0,
        /// 0f, false or null) when the node or its Value is null, else convert the Value string.
        /// </summary>
        private static int ReadInt(string key)
        {
            JSONNode jSONNode = Configuration.serializer.getJSONNode(key);
            int result;
            // Covers both an absent node and a node whose Value is null; either way the setting
            // becomes 0.
            if(jSONNode == null || jSONNode.Value == null)
            {
                result = 0;
            }
            else
            {
                int num;
                // The number is whatever NIMathUtils.TryParse writes to num; this method returns
                // that value directly.
                NIMathUtils.TryParse(jSONNode.Value, out num);
                result = num;
            }
            return result;
        }

        /// <summary>
        /// Same shape as ReadInt, but with a float result and a 0f default.
        /// </summary>
        private static float ReadFloat(string key)
        {
            JSONNode jSONNode = Configuration.serializer.getJSONNode(key);
            float result;
            if(jSONNode == null || jSONNode.Value == null)
            {
                result = 0f;
            }
            else
            {
                float num;
                // The float overload of NIMathUtils.TryParse fills num, and that value is
                // returned.
                NIMathUtils.TryParse(jSONNode.Value, out num);
                result = num;
            }
            return result;
        }

        /// <summary>
        /// Unlike ReadInt and ReadFloat, a present Value here goes to bool.Parse, which throws
        /// rather than defaulting when the text is not a boolean literal.
        /// </summary>
        private static bool ReadBool(string key)
        {
            JSONNode jSONNode = Configuration.serializer.getJSONNode(key);
            bool result;
            if(jSONNode == null || jSONNode.Value == null)
            {
                result = false;
            }
            else
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Worked cases: "TRUE" becomes "true" and parses to true; "0" throws a
                // FormatException, which propagates out of LoadSettings.
                result = bool.Parse(jSONNode.Value.ToLower());
            }
            return result;
        }

        /// <summary>
        /// The only reader whose default is null, so callers of Str getters must handle a null
        /// result.
        /// </summary>
        private static Str ReadString(string key)
        {
            JSONNode jSONNode = Configuration.serializer.getJSONNode(key);
            Str result;
            if(jSONNode == null || jSONNode.Value == null)
            {
                result = null;
            }
            else
            {
                // A present Value, including an empty one, is wrapped with Str.create; only a null
                // node or null Value gives null.
                result = Str.create(jSONNode.Value);
            }
            return result;
        }

        /// <summary>
        /// Convenience overload: wraps the plain string in a Str and delegates to GetIntByKey.
        /// </summary>
        public static int GetInt(string key)
        {
            return Configuration.GetIntByKey(Str.create(key));
        }

        /// <summary>
        /// Looks only in intValues, which receives only keys that LoadSettings read with ReadInt. A
        /// key such as "DarkenHSLALightness" is sent to floatValues instead, so it belongs with
        /// GetFloat.
        /// </summary>
        public static int GetIntByKey(Str key)
        {
            return Configuration.intValues.B(key);
        }

        /// <summary>
        /// Wraps the key with Str.create and delegates to GetFloatByKey.
        /// </summary>
        public static float GetFloat(string key)
        {
            return Configuration.GetFloatByKey(Str.create(key));
        }

        /// <summary>
        /// Consults only floatValues, which holds the keys read with ReadFloat.
        /// </summary>
        public static float GetFloatByKey(Str key)
        {
            return Configuration.floatValues.B(key);
        }

        /// <summary>
        /// Wraps the key with Str.create and delegates to GetBoolByKey.
        /// </summary>
        public static bool GetBool(string key)
        {
            return Configuration.GetBoolByKey(Str.create(key));
        }

        /// <summary>
        /// Consults only boolValues, which holds the keys read with ReadBool.
        /// </summary>
        public static bool GetBoolByKey(Str key)
        {
            return Configuration.boolValues.B(key);
        }

        /// <summary>
        /// Wraps the key with Str.create and delegates to GetStringByKey.
        /// </summary>
        public static Str GetString(string key)
        {
            return Configuration.GetStringByKey(Str.create(key));
        }

        /// <summary>
        /// Consults only stringValues. Keys read as strings can carry a null value, so a result
        /// from this map may be null.
        /// </summary>
        public static Str GetStringByKey(Str key)
        {
            return Configuration.stringValues.B(key);
        }

        /// <summary>
        /// Set once in the static constructor and used only to build the serializer.
        /// </summary>
        private static readonly Str configPath;

        /// <summary>
        /// Assigned only in the static constructor in this class, yet not readonly; every read in
        /// ReadInt, ReadFloat, ReadBool and ReadString goes through it.
        /// </summary>
        private static JsonSerializer serializer;

        /// <summary>
        /// Holds every setting read with ReadInt, keyed by the exact strings used in LoadSettings;
        /// read by GetIntByKey.
        /// </summary>
        private static readonly KeyValueMap <Str, int> intValues;

        /// <summary>
        /// Holds the settings read with ReadFloat; read by GetFloatByKey.
        /// </summary>
        private static readonly KeyValueMap <Str, float> floatValues;

        /// <summary>
        /// Holds the settings read with ReadBool; read by GetBoolByKey.
        /// </summary>
        private static readonly KeyValueMap <Str, bool> boolValues;

        /// <summary>
        /// Holds the settings read with ReadString, whose values can be null; read by
        /// GetStringByKey.
        /// </summary>
        private static readonly KeyValueMap <Str, Str> stringValues;

        /// <summary>
        /// From here on, each field caches one setting and is written only by LoadSettings; its
        /// typed getter returns it unchanged.
        /// </summary>
        private static Str bigSelectorMAName;

        private static bool debugMode;

        private static float oneStarTimeRatio;

        private static int menuButtonInfoPopupShowTimeout;

        private static int fastRunLevelNumber;

        private static int resourceBalancePanelAmountStep;

        private static Str borderBottomUpResName;

        private static bool niDropDownListSelectOnScroll;

        private static float mainCameraSaturationOsx;

        private static bool runtimeLogging;

        private static Str localizationDocName;

        private static int levelInfoPopupHideTimeout;

        private static Str infoWindowPath;

        private static Str requirementDocURL;

        private static Str tutorialArrowResourceName;

        private static Str comment;

        private static Str savesPathSEWindows;

        private static bool showLogger;

        private static Str soundsRegistryDocName;

        private static Str borderTopUpResName;

        private static bool achievesAllowed;

        /// <summary>
        /// Stored as an int, not a float like the one- and two-star ratios.
        /// </summary>
        private static int threeStarsLevelTimeMul;

        private static float hoverColorOffsetRed;

        private static Str defaultButtonHoverSound;

        private static Str startLevel;

        private static Str sourceFolder;

        private static Str startLevelCollectorsEdition;

        private static bool playSound;

        private static int maxPlayerProfilesNumber;

        private static Str savesPathCEWindows;

        private static int maxPlayerNameLength;

        private static int menuButtonInfoPopupHideTimeout;

        private static bool showSplash2;

        private static Str savesPathCEOsx;

        private static int testLevelsNumber;

        private static bool showSplash3;

        private static bool showHints;

        private static Str configDocName;

        private static bool showSplash1;

        private static Str soundsDocURL;

        /// <summary>
        /// Gives false when absent; it is not linked in this class to startLevelCollectorsEdition
        /// or the CE save paths.
        /// </summary>
        private static bool collectorsEdition;

        private static float darkenHSLALightness;

        private static Str configDocURL;

        private static Str borderResName;

        private static Str smallSelectorMAName;

        private static bool showSplash4;

        private static bool cameraStretch;

        private static int vSyncCount;

        private static Str debugTechnicalUISprite;

        private static Str locale;

        private static Str createPlayerWindowPath0;

        private static int checkMarkScale;

        private static bool useDigitGrouping;

        private static Str deletePlayerWindowPath;

        private static Str createPlayerWindowPath1;

        private static Str defaultButtonClickSound;

        private static float hoverColorOffsetBlue;

        private static int levelInfoPopupOffsetY;

        private static int extraLevelsNumber;

        private static int smallSelectorScaleX;

        private static Str localizationDocURL;

        private static int smallSelectorScaleY;

        private static bool cheatMode;

        /// <summary>
        /// Int, defaulting to 0 when the key is absent.
        /// </summary>
        private static int splashTimeout;

        private static bool playMusic;

        private static Str defaultCheckboxHoverSound;

        private static bool supportRatio21x9;

        private static int targetFrameRate;

        private static bool allowDarken;

        private static float twoStarsTimeRatio;

        private static bool adjustCamera;

        private static Str copyrightLocalizationKey;

        private static float mainCameraSaturation;

        private static Str bootManagerClass;

        private static float hoverColorOffsetGreen;

        private static bool useLocalizationXml;

        /// <summary>
        /// Kept as a Str, unlike the float hover colour offsets.
        /// </summary>
        private static Str hoverColorMultiplier;

        private static bool showLevelGrid;

        private static bool showFps;

        private static int levelInfoPopupShowTimeout;

        private static Str confirmationWindowPath;

        private static int layersNumber;

        private static int dialogClickDelay;

        private static Str tutorialWindowClass;

        private static int levelInfoPopupUpdateTime;

        private static bool dropDownListMeshSelectOnScroll;

        private static Str defaultCheckboxClickSound;

        private static float darkenHSLASaturation;

        private static int levelsNumber;

        private static Str meshAnimatorShader;

        private static Str autoGeneratedCodeDestination;

        /// <summary>
        /// Int-typed, unlike the float darken lightness and saturation fields.
        /// </summary>
        private static int darkenHSLAHue;

        /// <summary>
        /// Written last in LoadSettings, so a ReadBool exception anywhere above leaves it unchanged
        /// on that run.
        /// </summary>
        private static Str savesPathSEOsx;
    }
}
