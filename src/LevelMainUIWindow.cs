/*
 * Builds the level's main HUD. onCreated creates the status, tasks, craft, booster-progress and
 * faith panels from layout files as children, plus a level-info popup that is parked and hidden at
 * once. initialize then places and fills those panels once the current level object is known.
 * showUI toggles every panel together, and screen-resolution events re-run the same placement
 * while the window is alive and active. Other UI code, such as the menu popup and its buttons,
 * reaches the info popup through TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.
 */
namespace taltedex.ui
{
    using App.Events;
    using Application;
    using ni.camera;
    using ni.game.based;
    using ni.game.based.ui;
    using ni.game.logic;
    using ni.game.logic.workqueue;
    using ni.ui;
    using ni.utils.str;
    using UnityEngine;

    public class LevelMainUIWindow : LevelUIBase
    {
        /// <summary>
        /// Head icon that getIconNameByActorRole returns for every role other than worker.
        /// </summary>
        static readonly Str str_baseheadico7 = Str.create("baseheadico7");

        static readonly Str str_LevelStatusPanelPath = Str.create("Data/Windows/LevelStatusPanel");
        static readonly Str str_LevelTasksPanelPath = Str.create("Data/Windows/LevelTasksPanel");
        static readonly Str str_LevelCraftPanelPath = Str.create("Data/Windows/LevelCraftPanel");
        static readonly Str str_LevelBoosterProgressPanelPath = Str.create("Data/Windows/LevelBoosterProgressPanel");

        LevelStatusPanel myLevelStatusPanel;
        LevelTasksPanel myLevelTasksPanel;
        LevelCraftPanel myLevelCraftPanel;
        LevelBoosterProgressPanel myLevelBoosterProgressPanel;
        /// <summary>
        /// Public and created in onCreated, so callers outside this class may rely on it being set
        /// after creation.
        /// </summary>
        public FaithInGodsPanel myLevelFaithInGodsPanel;
        public LevelInfoPopup myTaltedexLevelInfoPopup;

        TaltedexLevel myTaltedexLevelObject;

        public override void initialize()
        {
            base.initialize();

            // The cast gives null when the level object is not a TaltedexLevel; the level-number
            // text and the whole tasks-panel setup below are then skipped.
            myTaltedexLevelObject = LevelObject.getLevelObject() as TaltedexLevel;

            if (myLevelFaithInGodsPanel != null)
                myLevelFaithInGodsPanel.setPosition();

            if (myLevelStatusPanel != null)
            {
                myLevelStatusPanel.initialize();

                // Without a TaltedexLevel the status panel keeps whatever number text its layout
                // file holds.
                if (myTaltedexLevelObject != null)
                    myLevelStatusPanel.setLevelNumberText(EELevelObject.getLevelTitle(myTaltedexLevelObject.getLevelNum()).ToString(), false);

                myLevelStatusPanel.setPosition();
            }

            // The craft and booster panels are only positioned here, because onCreated already
            // initialized them.
            setLevelCraftPanelPosition();
            setLevelBoosterProgressPanelPosition();

            // The tasks panel is sized and positioned before its own initialize runs, and it is
            // left untouched on non-Taltedex levels.
            if ((myTaltedexLevelObject != null) && (myLevelTasksPanel != null))
            {
                myLevelTasksPanel.setPanelPositionAndSize();
                myLevelTasksPanel.initialize();
            }

            // Seeds the base class's worker display with the current count of workers at base.
            updateActorsAtBaseInfo(SystemStrings.str_worker, UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker));
        }


        /// <summary>
        /// Worker gets str_baseheadico1 from the base class; any other role, including an unknown
        /// one, falls through to str_baseheadico7.
        /// </summary>
        protected override Str getIconNameByActorRole(Str role)
        {
            if (role == SystemStrings.str_worker)
            {
                return str_baseheadico1;
            }

            return str_baseheadico7;
        }

        protected override void onCreated()
        {
            base.onCreated();

            //myLevelStatusPanel
            myLevelStatusPanel = Game2.Windows.createAsControl<LevelStatusPanel>("LevelStatusPanel");
            myLevelStatusPanel.loadFromFile(str_LevelStatusPanelPath);
            // Each panel is attached with a z offset of -0.05 relative to this window; the status
            // and tasks panels are initialized later in initialize.
            addChild(myLevelStatusPanel, new Vector3(0.0f, 0.0f, -0.05f));

            //myLevelTasksPanel
            myLevelTasksPanel = Game2.Windows.createAsControl<LevelTasksPanel>("LevelTasksPanel");
            myLevelTasksPanel.loadFromFile(str_LevelTasksPanelPath);
            addChild(myLevelTasksPanel, new Vector3(0.0f, 0.0f, -0.05f));

            //LevelCraftPanel
            myLevelCraftPanel = Game2.Windows.createAsControl<LevelCraftPanel>("LevelCraftPanel");
            myLevelCraftPanel.loadFromFile(str_LevelCraftPanelPath);
            // Hoverable icons are enabled before the panel is attached and initialized.
            myLevelCraftPanel.isHoverableIcons = true;
            addChild(myLevelCraftPanel, new Vector3(0.0f, 0.0f, -0.05f));
            myLevelCraftPanel.initialize();
            myLevelCraftPanel.gameObject.name = "LevelCraftPanel";

            //LevelBoosterProgressPanel
            myLevelBoosterProgressPanel = Game2.Windows.createAsControl<LevelBoosterProgressPanel>("LevelBoosterProgressPanel");
            myLevelBoosterProgressPanel.loadFromFile(str_LevelBoosterProgressPanelPath);
            addChild(myLevelBoosterProgressPanel, new Vector3(0.0f, 0.0f, -0.05f));
            myLevelBoosterProgressPanel.initialize();

            myLevelFaithInGodsPanel = Game2.Windows.createAsControl<FaithInGodsPanel>("LevelFaithInGodsPanel");
            myLevelFaithInGodsPanel.loadFromFile(TaltedexStrings.str_LevelFaithInGodsPanelPath);
            addChild(myLevelFaithInGodsPanel, new Vector3(0.0f, 0.0f, -0.05f));
            myLevelFaithInGodsPanel.initListeners();

            // The popup is created by the boot manager, not as a child of this window, and starts
            // hidden; menu buttons show it on hover.
            myTaltedexLevelInfoPopup = Game2.GetBootManager().createLevelInfoPopup();
            Game2.ParkObject(myTaltedexLevelInfoPopup);
            myTaltedexLevelInfoPopup.hideNow();
        }
        public override void showUI(bool isShow)
        {
            base.showUI(isShow);

            if (myLevelStatusPanel != null)
                myLevelStatusPanel.setActive(isShow);

            if (myLevelTasksPanel != null)
                myLevelTasksPanel.setActive(isShow);

            if (myLevelCraftPanel != null)
                myLevelCraftPanel.setActive(isShow);

            if (myLevelBoosterProgressPanel != null)
                myLevelBoosterProgressPanel.setActive(isShow);

            if (myLevelFaithInGodsPanel != null)
                myLevelFaithInGodsPanel.setActive(isShow);

            // Hiding the UI also closes the popup, but showing the UI does not reopen it.
            if ((!isShow) && (myTaltedexLevelInfoPopup != null))
                myTaltedexLevelInfoPopup.hidePopup(true, -1);
        }

        void setLevelCraftPanelPosition()
        {
            if (myLevelCraftPanel != null)
            {
                Vector3 pos = myLevelCraftPanel.gameObject.transform.localPosition;
                // Keeps the current z and sets x to CameraUtils.getMaxX() with y 0, so the craft
                // panel follows the camera's extent after a resize.
                myLevelCraftPanel.gameObject.transform.localPosition = new Vector3(CameraUtils.getMaxX(), 0.0f, pos.z);
            }
        }

        void setLevelBoosterProgressPanelPosition()
        {
            if (myLevelBoosterProgressPanel != null)
            {
                Vector3 pos = myLevelBoosterProgressPanel.gameObject.transform.localPosition;
                // Same placement as the craft panel but at CameraUtils.getMinX().
                myLevelBoosterProgressPanel.gameObject.transform.localPosition = new Vector3(CameraUtils.getMinX(), 0.0f, pos.z);
            }
        }

        protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
        {
            // While the window is dead or inactive even the base handler is skipped; the tasks
            // panel is not repositioned on resize.
            if ((isAlive() == true) && (isActiveDeeply() == true))
            {
                base.onChangeScreenSize(evt);

                if (myLevelStatusPanel != null)
                    myLevelStatusPanel.setPosition();

                setLevelCraftPanelPosition();
                setLevelBoosterProgressPanelPosition();

                if (myLevelFaithInGodsPanel != null)
                    myLevelFaithInGodsPanel.setPosition();
            }

        }
    }
}
