/*
 * Map-screen window that treats the sum of building levels as upgrade progress and shows it as a
 * percentage text and a progress bar. onCreated reads the current sum and sizes one bar step as
 * the bar's part-2 width divided by the edition's upgrade total. It then draws the bar without
 * animation. increaseByOne advances the count and animates only the newest step. Each update then
 * checks for completion. On reaching the total, fireworks, an achievement and a per-mode persisted
 * flag are triggered once.
 */
using System.Collections.Generic;
using Application;
using App.Events;
using Callbacks;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;

namespace taltedex.ui

{

public class OlympicVillageUIWindow : LevelUIBase
{
    private static readonly Str str_upgradesMadeKey = Str.create("%upgrades_made%");
    private static readonly Str str_olympicProgressBarTween = Str.create("OlympicVillageProgressbarTween");

    private static List<CalcVarBase> _myQuestBuildingsVarsList;


    /// <summary>
    /// Upgrade totals that count as 100%. onCreated picks totalCountCE when
    /// Configuration.GetCollectorsEdition() is true, otherwise totalCountSE.
    /// </summary>
    private const int totalCountCE = 19;
    private const int totalCountSE = 17;

    private FaithInGodsPanel            myFaithInGodsPanel;
    private Multiline                   myButtonsBack0;
    private TextObjectTMP               myInfoText;
    private TextObjectTMP               myOpenItemsCountText;
    private Multiline                   myOpenItemsProgressbar;
    private ITween                      myOpenItemsProgressbarTween;
    /// <summary>
    /// Stays -1 until onCreated reads the real sum from TaltedexBootManager.
    /// </summary>
    private int                         myCurrentLevels                 = -1;
    private float                       myOneLevelProgressBarChange;
    private float                       myMaxProgressbarPart2Width;
    private int                         myMaxAvailableUpgradesAmount;

    protected override void onCreated()
    {
        base.onCreated();

        myButtonsBack0 = getChildByName<Multiline>("ButtonsBack0");
        myInfoText = getChildByName<TextObjectTMP>("InfoText");
        myOpenItemsCountText = getChildByName<TextObjectTMP>("OpenItemsCountText");
        myOpenItemsProgressbar = getChildByName<Multiline>("olympusprogressbar");
        myMaxProgressbarPart2Width = myOpenItemsProgressbar.getPartWidth(2);
        myMaxAvailableUpgradesAmount = Configuration.GetCollectorsEdition() ? totalCountCE : totalCountSE;
        // Width of one upgrade step. A part width of 3.4 with 17 upgrades gives 0.2 per level, so
        // the bar reaches full width exactly when the count equals the total.
        myOneLevelProgressBarChange = myMaxProgressbarPart2Width / myMaxAvailableUpgradesAmount;
        myFaithInGodsPanel = Game2.Windows.createAsControl<FaithInGodsPanel>("LevelFaithInGodsPanel");
        myFaithInGodsPanel.loadFromFile(TaltedexStrings.str_LevelFaithInGodsPanelPath);
        addChild(myFaithInGodsPanel, new Vector3(0f, 0f, -1.5f), false);
        myFaithInGodsPanel.setPosition();
        setLogoPosition();
        TaltedexUIHelper.setMapBottomPanelPositionAndSize(myButtonsBack0, myInfoText);

        // Stops fireworks and any running bar tween when the window is destroyed, so the tween
        // handler no longer writes to this window's bar.
        addDestroyHandler(new HookHandler(delegate
        {
            TaltedexBootManager.stopAndHideFireworks();
            if (myOpenItemsProgressbarTween != null)
            {
                TweenManager.kill(myOpenItemsProgressbarTween);
            }
        }));

        var mapButton = getChildByName<NIButtonMesh>("MapButton");
        if (mapButton != null)
        {
            mapButton.addListener(delegate(NIButtonBaseMesh _)
            {
                Game2.Persistence.showMap(false);
            });
        }

        myCurrentLevels = TaltedexBootManager.getSumOfBuildingLevels();
        // No tween on creation, so the bar appears at its current width at once.
        updateUpgradesProgressbar(false);
    }

    public override void initialize()
    {
        myShowWorkerHeadsAtBase = false;
        base.initialize();
    }

    public void setFaithInGodsValue(int value)
    {
        myFaithInGodsPanel.setFaithInGodsValue(ni.utils.str.StringUtils.formatInt(value));
    }

    protected override void setLogoPosition()
    {
        TaltedexUIHelper.setLogoPosition(getLogo());
    }

    protected override void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
    {
        base.onChangeScreenSize(evt);

        myFaithInGodsPanel.setPosition();
    }
    
    private void updateInfoText(int levelSum)
    {
        // Only an exact full count changes the text. Below it, the existing info text is left
        // untouched.
        if (levelSum == myMaxAvailableUpgradesAmount)
        {
            myInfoText.setText("%all_objects_revived%");
        }
    }
    public void increaseByOne()
    {
        myCurrentLevels += 1;
        updateUpgradesProgressbar();
    }

    public void updateUpgradesProgressbar(bool useTween = true)
    {
        updateInfoText(myCurrentLevels);

        if (myOpenItemsCountText != null)
        {
            // Integer division truncates: 5 of 17 gives 500 / 17 = 29 percent.
            int percent = (myCurrentLevels * 100) / myMaxAvailableUpgradesAmount;
            myOpenItemsCountText.setText(string.Format(Game2.Platform.localize(str_upgradesMadeKey),
                StringUtils.formatInt(percent)));
        }

        // With no levels (or the initial -1), the bar is hidden instead of drawn at zero or
        // negative width.
        if (myCurrentLevels > 0)
        {
            myOpenItemsProgressbar.setActive(true);
            if (useTween)
            {
                // Any earlier tween is killed first, so two tweens never write the width at the
                // same time.
                if (myOpenItemsProgressbarTween != null)
                {
                    TweenManager.kill(myOpenItemsProgressbarTween);
                }

                // The handler grows only the newest step: width = step × (levels − 1 + t). With 5
                // levels and t going from 0 to 1, the bar moves from 4 to 5 steps.
                myOpenItemsProgressbarTween = new FloatTween(0.75f, 0.0f, 1f, new EasingFunction(EaseKind.easeInCubic),
                    new TweenValueHandler(delegate(object value)
                    {
                        float t = (float)value;
                        myOpenItemsProgressbar.setPartWidth(2,
                            myOneLevelProgressBarChange * ((myCurrentLevels - 1) + t));
                        myOpenItemsProgressbar.applyModifications();
                    }), false);

                myOpenItemsProgressbarTween.Restart();
                TweenManager.push(myOpenItemsProgressbarTween);
            }
            else
            {
                myOpenItemsProgressbar.setPartWidth(2, myOneLevelProgressBarChange * myCurrentLevels);
                myOpenItemsProgressbar.applyModifications();
            }
        }
        else
        {
            myOpenItemsProgressbar.setActive(false);
        }

        // Called on every update, so completion is checked both at creation and after each
        // increase.
        checkForCompletion();
    }

    public void checkForCompletion()
    {
        if (myCurrentLevels == myMaxAvailableUpgradesAmount)
        {
            // The key includes the current mode name, so the celebration runs once per game mode,
            // even if the window is recreated or reopened.
            if (!Game2.Persistence.getBool(Game2.GetCurrentModeName() + "_OLYMP_COMPLETED"))
            {
                TaltedexBootManager.startFireworks(true);
                // Fireworks are stopped automatically after the 6000 wait of the late-update loop.
                Job job = Game2.LateUpdateLoop.startWaiting(6000, (VoidCallback)delegate
                {
                    TaltedexBootManager.stopAndHideFireworks();
                }, "fireworksjob");

                // Aborts the pending stop job when the window is destroyed. The earlier destroy
                // handler already stops the fireworks directly.
                addDestroyHandler(new HookHandler(delegate
                {
                    Game2.LateUpdateLoop.abortJob(job);
                }));

                // Set after the effects start, which makes later calls that reach the total skip
                // this block.
                Game2.Persistence.setBool(Game2.GetCurrentModeName() + "_OLYMP_COMPLETED", true);

                AchieveManager.setAchieveCompleted(24, true);
            }
        }
    }
}
}
