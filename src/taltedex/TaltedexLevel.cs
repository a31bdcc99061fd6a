/*
 * Runs one level of the game. On load it wires up gameplay event listeners, sounds, a worker
 * spawner, the start dialog, the start window, the click-to-start text, and timed meteor and hail
 * strikes, and it registers destroy handlers that undo them. Boosters arrive as BoosterEvents:
 * onStartBooster applies each effect and may schedule a timed end, and onFinishBooster reverts it.
 * Several fields are static, so the start window, bird holders, start text and gameplay-started
 * flag outlive one level instance and are reused by later ones. Level start values supply booster
 * unlock times and the meteor interval.
 */
using System;
using System.Collections.Generic;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.based.text;
using ni.game.briefings;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.tutorial;
using ni.game.units;
using ni.manuscript;
using ni.manuscript.expressions.functions;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using taltedex.ui;
using ni.ai.b3;
using ni.manuscript.expressions;
using ni.utils.math;
using UnityEngine;
using Application;
using App.Events;
using App.Trees;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using Behaviours;

namespace taltedex
{
	public class TaltedexLevel : EELevelObject
	{
		/// <summary>
		/// Set from the serialized level data; when absent it falls back to a placeholder built
		/// from the level number (see _unSerializeImpl).
		/// </summary>
		private string myLevelWindowTitle;

		private string myLevelWindowDescription;

		/// <summary>
		/// Optional icon key; when null or empty, getLevelWindowIcon falls back to the level
		/// strings table.
		/// </summary>
		private Str myLevelWindowIcon;

		/// <summary>
		/// Static bird spawners, created on the first unpaused load and then only reactivated on
		/// later loads, so their setup parameters are applied once per process.
		/// </summary>
		private static BirdsHolder myGullHolder;

		private static BirdsHolder myEagleHolder;

		/// <summary>
		/// Scale-up tween for the start window, built together with the window the first time
		/// showLevelStartWindow runs.
		/// </summary>
		private static ITween myLevelStartWindowTween;

		/// <summary>
		/// Non-null only while the game is waiting for the first unpause after the click-to-start
		/// text is shown; isPauseListenerAlive reports exactly this.
		/// </summary>
		private static IListenerHolder myGameplayPauseEventListenerHolder;

		private static TextObjectTMP myStartLevelText;

		private static ITween myStartLevelTextTween;

		/// <summary>
		/// Static and created lazily, so one window object is reused across level instances; each
		/// show adds showStartLevelText as its hide delegate.
		/// </summary>
		public static LevelStartWindow myLevelStartWindow;

		/// <summary>
		/// Pending job that opens the start dialog; the pause-window listener takes it out of the
		/// update loop and puts it back, and it is cleared once it fires or the level is destroyed.
		/// </summary>
		private Job myStartDialogJob;

		private Dialog myStartDialog;

		private IListenerHolder myPauseWindowListener;

		/// <summary>
		/// Acts as a one-shot gate: the first qualifying purchase sets it to 1, and it returns to 0
		/// only when the bungee-arrived variable becomes positive.
		/// </summary>
		private int myPersonsWaitingBungeeCounter;

		/// <summary>
		/// Cached on the first qualifying purchase, so entities given that role later are not
		/// included.
		/// </summary>
		private GameEntity[] myBungeeTargets;

		/// <summary>
		/// Entities highlighted by the upgrade-production booster; a clicked entity is removed so
		/// that finishing the booster re-enables and unhighlights only the untouched ones.
		/// </summary>
		private List<GameEntity> myBoosterUpgradeEntitiesList;

		private IListenerHolder myAddLabelActionEventListenerHolder;

		private IListenerHolder myBoosterRemoveBlockersListenerHolder;

		private IListenerHolder myBoosterUpgradeProductionListenerHolder;

		/// <summary>
		/// Kept sorted by ascending timeToEnable; a booster's position plus one is its button
		/// index.
		/// </summary>
		private readonly List<BoosterTimePair> myBoosterNamesAndTimes = new List<BoosterTimePair>();

		/// <summary>
		/// Indexed by button index, which starts at 1 (0 means not found), so the array has one
		/// more slot than there are buttons and slot 0 is never used.
		/// </summary>
		private readonly Job[] myBoosterEndJobs = new Job[BalanceValues.GetBoosterButtonsCount() + 1];

		/// <summary>
		/// At most one mouse-click listener per booster name; Dictionary.Add throws on a duplicate
		/// key, so every caller of addClickListener first calls removeClickListener for the same
		/// name.
		/// </summary>
		private readonly Dictionary<Str, IListenerHolder> myBoosterClickListeners = new Dictionary<Str, IListenerHolder>();

		/// <summary>
		/// Pending jobs that cancel a booster 200 after any mouse click; keyed by booster name so a
		/// burst of clicks schedules only one.
		/// </summary>
		private readonly Dictionary<Str, Job> myBoosterClickJobs = new Dictionary<Str, Job>();

		/// <summary>
		/// Features whose timerCoeff was changed by the production-speed booster; the destroy
		/// handler from _unSerializeImpl resets each of them to 1.
		/// </summary>
		private readonly List<FeatureBase> myFeaturesUnderBoostItemProductionSpeed = new List<FeatureBase>();

		private readonly List<FeatureBase> myFeaturesUnderBoostAutoProductionSpeed = new List<FeatureBase>();

		/// <summary>
		/// Static counters used by the TriggerEvent listener to play a sound only when the number
		/// of completed tasks has grown since the last trigger.
		/// </summary>
		private static uint previousCountCompletedTasks = 0u;

		private static uint currentCountCompletedTasks = 0u;

		private static readonly Str str_DataWindows_LevelStartWindow = Str.create("Data/Windows/LevelStartWindow");

		/// <summary>
		/// Static flag behind isReadyToStart; showStartLevelText sets it to false while waiting for
		/// the first click, and the first unpause afterwards sets it to true.
		/// </summary>
		private static bool myStartGameplay = false;

		private static BaseObject fogScreen = null;

		private static readonly Str str_manLogicForBungeeAvailable = Str.create("manLogicForBungeeAvailable");

		private static readonly Str str_bungeeArrivedHome = Str.create("bungeeArrivedHome");

		private static readonly Str str_armageddonTargetName = Str.create("arm");

		private static readonly Str str_hailFallTargetName = Str.create("hailfalltarget");

		/// <summary>
		/// Set once at least one strike has launched in the current volley; it decides whether the
		/// fog and pause are lifted after a 2700 delay or at once.
		/// </summary>
		private static bool wasMeteorShot = false;

		public static readonly Str str_tutorial_ = Str.create("tutorial_");

		private static readonly DarkenAllObjects darkenAllObjects = new DarkenAllObjects();

		private static readonly RemoveDarkenAllObjects removeDarkenAllObjects = new RemoveDarkenAllObjects();

		private static readonly Str str_boosterHighlighting = Str.create("boosterHighlighting");

		private static readonly Str str_boosterHighlightName = Str.create("selectorbonusactive");

		private static readonly Str str_boosterHighlightBigName = Str.create("selectorbonusactivebig");

		private static readonly Str str_effectResPickupName = Str.create("effectrespickup");

		private static readonly Str str_effectDotName = Str.create("effectdot");

		public override bool isReadyToStart()
		{
			return myStartGameplay;
		}

		public override void setReadyToStart(bool value)
		{
			myStartGameplay = value;
		}

		public override bool isPauseListenerAlive()
		{
			return (myGameplayPauseEventListenerHolder != null);
		}

		/// <summary>
		/// The size arguments are ignored; the editor gets the same structure as a null-argument
		/// prepareStructure call.
		/// </summary>
		public override void prepareForEditor(int xSize, int ySize)
		{
			prepareStructure(null);
		}

		public string getLevelWindowTitle()
		{
			return myLevelWindowTitle;
		}

		public string getLevelWindowDescription()
		{
			return myLevelWindowDescription;
		}

		public Str getLevelWindowIcon()
		{
			// A level-specific icon takes precedence; otherwise the shared level-strings value is
			// returned.
			if (!Str.isNullOrEmpty(myLevelWindowIcon))
			{
				return myLevelWindowIcon;
			}
			return myLevelStrings.Get(SystemStrings.str_levelWindowIcon);
		}

		public override float getLevel3StarsTime()
		{
			// In newbie mode the three-star time threshold is extended by a balance bonus added to
			// the base value.
			if (Game2.GetCurrentModeName() == TaltedexStrings.str_newbie)
			{
				return base.getLevel3StarsTime() + BalanceValues.GetNewbieThreeStarsTimeBonus();
			}
			return base.getLevel3StarsTime();
		}

		public override void serialize(JsonSerializer serializer)
		{
			// Only non-empty values are written, so absent keys make loading fall back to the
			// level-number placeholders; a placeholder produced on load is non-empty and is
			// written back on the next save.
			if (!string.IsNullOrEmpty(myLevelWindowTitle))
			{
				serializer.@add("levelWindowTitle", myLevelWindowTitle);
			}
			if (!string.IsNullOrEmpty(myLevelWindowDescription))
			{
				serializer.@add("levelWindowDescription", myLevelWindowDescription);
			}
			if (!Str.isNullOrEmpty(myLevelWindowIcon))
			{
				serializer.@add("levelWindowIcon", myLevelWindowIcon);
			}
			base.serialize(serializer);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			base._unSerializeImpl(serializer, callOnCreate);
			// Base data is read first so that getLevelNum() is valid for the placeholder text
			// below.
			myLevelWindowTitle = serializer.getString("levelWindowTitle", "");
			if (string.IsNullOrEmpty(myLevelWindowTitle))
			{
				// Example: for level 7 with no stored title this produces "%levelWindowTitle7%",
				// which is a localization placeholder key and not literal text.
				myLevelWindowTitle = "%levelWindowTitle" + getLevelNum() + "%";
			}
			myLevelWindowDescription = serializer.getString("levelWindowDescription", "");
			if (string.IsNullOrEmpty(myLevelWindowDescription))
			{
				myLevelWindowDescription = "%levelWindowDescription" + getLevelNum() + "%";
			}
			myLevelWindowIcon = serializer.getStr("levelWindowIcon");
			// Restores timer coefficients to 1 for every feature the production-speed booster
			// touched, so the change does not carry past this level.
			addDestroyHandler(delegate
			{
				for (int i = 0; i < myFeaturesUnderBoostItemProductionSpeed.Count; i++)
				{
					myFeaturesUnderBoostItemProductionSpeed[i].timerCoeff = 1f;
				}
				for (int j = 0; j < myFeaturesUnderBoostAutoProductionSpeed.Count; j++)
				{
					myFeaturesUnderBoostAutoProductionSpeed[j].timerCoeff = 1f;
				}
			}, null);
		}

		protected override void onEntityLoaded(int layer, GameEntity entity)
		{
			base.onEntityLoaded(layer, entity);
			// The component is fetched before the pause check but used only when the game is not
			// paused.
			NameComponent nameComponent = entity.GetComponent<NameComponent>(NameComponent.TypeId);
			if (Game2.IsPaused())
			{
				return;
			}
			// The hero base entity becomes the level's worker base; a later hero base replaces an
			// earlier one.
			if (nameComponent.TypeName() == TaltedexStrings.str_herobase)
			{
				myWorkerBase = entity;
			}
		}

		private static void addFog()
		{
			// Shown while the start window is up and removed by showStartLevelText; the fixed name
			// labels it among scene objects.
			fogScreen = Game2.Windows.createFogScreen(WindowType.System);
			fogScreen.name = "fog: levelLoaded";
		}

		private static void removeFog()
		{
			if (fogScreen != null)
			{
				fogScreen.destroy();
				fogScreen = null;
			}
		}

		public override void onLoaded()
		{
			// All four speed coefficients are reset before base.onLoaded so that no booster effect
			// from an earlier level remains active.
			myWorkerRunSpeedCoeff = 1f;
			myWorkerJobSpeedCoeff = 1f;
			myCharacterRunSpeedCoeff = 1f;
			myCharacterJobSpeedCoeff = 1f;
			base.onLoaded();
			Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
			// The callback either runs a briefing-completed delegate that was handed over, or
			// pauses the game and starts gameplay tracking.
			Game2.GetBootManager().processForeword(myLevelName, delegate
			{
				VoidCallback briefingCompletedDelegate = Game2.GetBootManager().getBriefingCompletedDelegate();
				if (briefingCompletedDelegate != null)
				{
					// The stored delegate is cleared before it is invoked so it cannot run twice,
					// even if it triggers another foreword.
					VoidCallback gameCompletedDelegate = briefingCompletedDelegate;
					Game2.GetBootManager().setBriefingCompletedDelegate(null);
					gameCompletedDelegate();
				}
				else
				{
					// Gameplay stays paused by level logic until the start sequence lifts it;
					// achievements and tasks start listening 100 later, with the game waiting for
					// the first click.
					GameTime.SetPausedByLevelLogic(true);
					Game2.UpdateLoop.Schedule(100, delegate
					{
						AchieveManager.startListen(getLevelNum());
						myWaitForFirstClick = true;
						startTasksListening();
					}, "gameplay:started", false, 0);
				}
			});
			// On teardown achievement tracking stops, and progress is saved only for a level that
			// was left unfinished.
			addDestroyHandler(delegate
			{
				AchieveManager.stopListen();
				if (!isCompleted())
				{
					AchieveManager.save("achieve");
					Game2.Persistence.Save(false);
				}
			}, null);
			// A paused game skips the birds, start dialog, listeners and strikes below; only the
			// foreword and the achievement handler above are set up.
			if (Game2.IsPaused())
			{
				return;
			}
			if (myEagleHolder == null)
			{
				myEagleHolder = new BirdsHolder();
				// The holder is built once and then only reactivated; the eagle set-up differs
				// from the gull set-up below in its third numeric argument (30000 against 10000)
				// and its last two.
				myEagleHolder.setup(Str.create("eagle"), SystemStrings.str_run0, 29, 30000, 60000, 0.025f, 0.7f, 0.9f);
			}
			myEagleHolder.activate();
			if (myGullHolder == null)
			{
				myGullHolder = new BirdsHolder();
				myGullHolder.setup(Str.create("gull"), SystemStrings.str_run0, 29, 10000, 60000, 0.025f, 0.5f, 0.7f);
			}
			myGullHolder.activate();
			// The start dialog flow runs only for levels without foreword comics: objects are
			// darkened, the tutorial fog is opened, and the dialog starts after 1200.
			if (Comics.getForewordComics(myLevelName) == null)
			{
				darkenAllObjects.execute(null, Time.deltaTime);
				TutorialManager.openFogScreen();
				// Captured by the listener so that closing the pause window reopens the fog only
				// if it was open when the pause window appeared.
				bool wasTutorialFogScreen = true;
				myPauseWindowListener = Game2.Events.registerListener<PauseWindowEvent>(delegate(PauseWindowEvent evt)
				{
					if (evt.isOpen)
					{
						// While the pause window is open, the pending start-dialog job is taken
						// out of the update loop or put back, depending on its runsImmediately
						// flag.
						if (myStartDialogJob != null && !myStartDialogJob.runsImmediately)
						{
							Game2.UpdateLoop.Remove(myStartDialogJob);
						}
						wasTutorialFogScreen = TutorialManager.isFogScreenOpened();
						if (wasTutorialFogScreen)
						{
							TutorialManager.closeFogScreen();
						}
					}
					else
					{
						if (myStartDialogJob != null && myStartDialogJob.runsImmediately)
						{
							Game2.UpdateLoop.Add(myStartDialogJob);
						}
						if (wasTutorialFogScreen && !TutorialManager.isFogScreenOpened())
						{
							TutorialManager.openFogScreen();
						}
					}
				});
				myStartDialog = Dialog.getDialog(myLevelName, Str.create("startDialog"));
				// The job removes itself first, because only a single run is wanted. If no start
				// dialog is defined, it goes straight to the start window and drops the pause
				// listener and the fog.
				myStartDialogJob = Game2.UpdateLoop.Schedule(1200, delegate
				{
					Game2.UpdateLoop.Remove(myStartDialogJob);
					myStartDialogJob = null;
					if (myStartDialog != null)
					{
						Game2.GetBootManager().processDialog(myStartDialog, OnStartDialogCompleted);
					}
					else
					{
						if (myPauseWindowListener != null)
						{
							myPauseWindowListener.unlisten();
						}
						TutorialManager.closeFogScreen();
						showLevelStartWindow();
					}
				}, "DialogStarterJob", false, 0);
			}
			// Produced resources are added to a main-logic variable of the same name, when one
			// exists; unknown resource names are ignored.
			listenEvents<ResourceProducedEvent>(delegate(ResourceProducedEvent evt)
			{
				CalcVarBase calcVarBase = Game2.MainLogic.tryGetVariable(evt.RESOURCE_NAME);
				if (calcVarBase != null)
				{
					calcVarBase.inc(evt.AMOUNT);
				}
			});
			// Only tutorial-type scripts get the hook that applies the hint checkbox setting after
			// each command.
			foreach (Manuscript myScript in myScripts)
			{
				if (myScript.getType() == SystemStrings.str_tutorial)
				{
					myScript.addAfterCommandExecuteDelegate(afterTutorialCommandExecuteHolder);
				}
			}
			// Undoes the level's UI and listeners: birds, start text, start window, start dialog,
			// booster listeners, the gameplay-pause listener and the worker-base selector.
			addDestroyHandler(delegate
			{
				myEagleHolder.deactivate();
				myGullHolder.deactivate();
				if (myStartLevelText != null)
				{
					myStartLevelText.setActive(false);
				}
				Application.TweenManager.Remove(myStartLevelTextTween);
				if (myAddLabelActionEventListenerHolder != null)
				{
					myAddLabelActionEventListenerHolder.unlisten();
					myAddLabelActionEventListenerHolder = null;
				}
				if (myBoosterRemoveBlockersListenerHolder != null)
				{
					myBoosterRemoveBlockersListenerHolder.unlisten();
					myBoosterRemoveBlockersListenerHolder = null;
				}
				if (myBoosterUpgradeProductionListenerHolder != null)
				{
					myBoosterUpgradeProductionListenerHolder.unlisten();
					myBoosterUpgradeProductionListenerHolder = null;
				}
				Application.TweenManager.Remove(myLevelStartWindowTween);
				if (myLevelStartWindow != null)
				{
					// The hide delegate is detached before hideNow, so hiding the window during
					// teardown does not show the click-to-start text.
					myLevelStartWindow.removeOnHideDelegate(showStartLevelText);
					myLevelStartWindow.hideNow();
				}
				Game2.UpdateLoop.Remove(myStartDialogJob);
				myStartDialogJob = null;
				if (myStartDialog != null && !myStartDialog.myIsFinished)
				{
					myStartDialog.finish();
				}
				if (myGameplayPauseEventListenerHolder != null)
				{
					myGameplayPauseEventListenerHolder.unlisten();
					myGameplayPauseEventListenerHolder = null;
				}
				removeSpecialSelector();
			}, null);
			// Each worker the spawner creates gets the worker animator, the run-to-work behaviour
			// tree, and a forced run sequence so it starts moving at once.
			Game2.Descriptors.registerRoleFabric(SystemStrings.str_worker, delegate
			{
				GameEntity entity = createEntityForAnimator(BalanceValues.GetWorkerAnimatorName(), SystemStrings.str_run0, null, SequenceSwitchType.Normal);
				UnitsManager.insertBrain(entity, AIEngine.getBTree(SystemStrings.str_runToWork));
				entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator()
					.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
				return entity;
			});
			CalcVarBase variable = Game2.MainLogic.getVariable(SystemStrings.str_worker);
			// The worker variable's value is cast to int, so fractional values are truncated (for
			// example 3.9 registers 3 workers).
			UnitWorkQueue.registerWorkersAmount(SystemStrings.str_worker, (int)variable.getValue());
			// Each booster start or finish is announced as an ActionEvent named "boosterstart:" or
			// "boosterfinish:" plus the booster name, and then applied or reverted.
			listenEvents<BoosterEvent>(delegate(BoosterEvent evt)
			{
				if (evt.isStarted)
				{
					Game2.Events.fireEvent(new ActionEvent("boosterstart:" + evt.boosterName.String));
					onStartBooster(evt.boosterName);
				}
				else
				{
					Game2.Events.fireEvent(new ActionEvent("boosterfinish:" + evt.boosterName.String));
					onFinishBooster(evt.boosterName);
				}
			});
			if (startValues != null)
			{
				List<Variable> variablesList = startValues.getVariablesList();
				for (int i = 0; i < variablesList.Count; i++)
				{
					Str name = variablesList[i].getName();
					// Any start value whose name contains "booster." is read as an unlock time;
					// entries whose value is null are skipped.
					if (name.String.Contains("booster."))
					{
						object value = variablesList[i].getValue();
						if (value == null)
						{
							continue;
						}
						BoosterTimePair item = new BoosterTimePair
						{
							boosterName = name,
							timeToEnable = TypeConvert.asFloat(value)
						};
						// Insertion sort by timeToEnable. Because only a strictly smaller time
						// moves an item forward, equal times keep the order in which they were
						// read. Example: times 30, 10, 20 become [10, 20, 30], which gives the
						// booster with 20 button index 2.
						for (int j = 0; j <= myBoosterNamesAndTimes.Count; j++)
						{
							if (j == myBoosterNamesAndTimes.Count)
							{
								myBoosterNamesAndTimes.Add(item);
								break;
							}
							if (item.timeToEnable < myBoosterNamesAndTimes[j].timeToEnable)
							{
								myBoosterNamesAndTimes.Insert(j, item);
								break;
							}
						}
					}
				}
			}
			addSpecialSelectorToWorkerBase();
			listenEvents<CantDoActionsEvent>(delegate
			{
				Game2.GameRegistry.PlaySound("path_blocked", false, 8, false);
			});
			listenEvents<TriggerEvent>(delegate
			{
				// The completed count is rebuilt from scratch on each trigger. A sound plays only
				// when the count grows, so a trigger that completes nothing, or un-completes a
				// task, stays silent.
				currentCountCompletedTasks = 0u;
				for (int i = 0; i < getTasksCount(); i++)
				{
					if (getTask(i).isComplete())
					{
						currentCountCompletedTasks++;
					}
				}
				if (currentCountCompletedTasks > previousCountCompletedTasks)
				{
					Game2.GameRegistry.PlaySound("task_completed", false, 8, false);
				}
				previousCountCompletedTasks = currentCountCompletedTasks;
			});
			listenEvents<CheckMarkEvent>(delegate(CheckMarkEvent evt)
			{
				if (evt.isAdded)
				{
					Game2.GameRegistry.PlaySound("queue_add", false, 8, false);
				}
				if (evt.isCanceled)
				{
					Game2.GameRegistry.PlaySound("queue_remove", false, 8, false);
				}
			});
			listenEvents<TagEvent>(delegate(TagEvent evt)
			{
				// Each tag value maps to its own voice sound; unknown tags play nothing.
				string tag = evt.Tag.String;
				if (tag == "taltedex")
				{
					Game2.GameRegistry.PlaySound("taltedex_speak", false, 1);
				}
				else if (tag == "ares")
				{
					Game2.GameRegistry.PlaySound("ares_speak", false, 1);
				}
				else if (tag == "artemida")
				{
					Game2.GameRegistry.PlaySound("artemida_speak", false, 1);
				}
				else if (tag == "apolon")
				{
					Game2.GameRegistry.PlaySound("apolon_speak", false, 1);
				}
				else if (tag == "nioba")
				{
					Game2.GameRegistry.PlaySound("noiba_start_work", false, 1);
				}
			});
			myPersonsWaitingBungeeCounter = 0;
			listenEvents<DoActionsEvent>(delegate(DoActionsEvent evt)
			{
				// Fires only for the first purchase through the buyObject feature on an entity
				// with the bungee role while no one is waiting. Clicks on every bungee target are
				// then disabled, so a second passenger cannot be sent.
				if (evt.feature.getName() == SystemStrings.str_buyObject && EntityUtils.getRole(evt.entity) == str_manLogicForBungeeAvailable && myPersonsWaitingBungeeCounter == 0)
				{
					myPersonsWaitingBungeeCounter++;
					if (myBungeeTargets == null)
					{
						List<GameEntity> entitiesWithRole = Game2.Descriptors.getEntitiesWithRole(str_manLogicForBungeeAvailable);
						myBungeeTargets = new GameEntity[entitiesWithRole.Count];
						for (int i = 0; i < entitiesWithRole.Count; i++)
						{
							myBungeeTargets[i] = entitiesWithRole[i];
						}
					}
					for (int j = 0; j < myBungeeTargets.Length; j++)
					{
						if (EntityUtils.isEntityValid(myBungeeTargets[j]))
						{
							EntityUtils.disableClickActions(myBungeeTargets[j]);
						}
					}
				}
			});
			// When the arrival variable becomes positive, the gate reopens and the cached targets
			// become clickable again; targets that are no longer valid are skipped.
			ulong listenerId = Game2.MainLogic.getVariable(str_bungeeArrivedHome).addValueListener(delegate(CalcVarBase value, float oldValue, float newValue)
			{
				if (TypeConvert.asInt(newValue) > 0)
				{
					myPersonsWaitingBungeeCounter = 0;
					if (myBungeeTargets != null)
					{
						for (int k = 0; k < myBungeeTargets.Length; k++)
						{
							if (EntityUtils.isEntityValid(myBungeeTargets[k]))
							{
								EntityUtils.enableClickActions(myBungeeTargets[k]);
							}
						}
					}
				}
			});
			// The value listener is removed by the id it returned, so it does not outlive the
			// level.
			addDestroyHandler(delegate
			{
				Game2.MainLogic.getVariable(str_bungeeArrivedHome).removeValueListener(listenerId);
			}, null);
			addRepeatingSounds();
			if (!Game2.IsPaused())
			{
				int levelNum = getLevelNum();
				// The last-played level and its unfinished flag are stored under keys prefixed
				// with the current mode name, for example "M_LAST_PLAYED_LEVEL" for mode M. Extra
				// levels use separate keys.
				if (LogicHelper.isExtraMode())
				{
					Game2.Persistence.SetValue(string.Concat(Game2.GetCurrentModeName(), "_LAST_PLAYED_EXTRA_LEVEL"), levelNum);
					Game2.Persistence.SetValue(string.Concat(Game2.GetCurrentModeName(), "_WAS_LAST_PLAYED_EXTRA_LEVEL_COMPLETED"), false);
				}
				else
				{
					Game2.Persistence.SetValue(string.Concat(Game2.GetCurrentModeName(), "_LAST_PLAYED_LEVEL"), levelNum);
					Game2.Persistence.SetValue(string.Concat(Game2.GetCurrentModeName(), "_WAS_LAST_PLAYED_LEVEL_COMPLETED"), false);
				}
				// A zero delay defers showing the main UI to the next update pass instead of doing
				// it inside onLoaded.
				Game2.UpdateLoop.Schedule(0, delegate
				{
					if (TaltedexBootManager.myLevelMainUIWindow != null)
					{
						TaltedexBootManager.myLevelMainUIWindow.initialize();
						TaltedexBootManager.myLevelMainUIWindow.showUI(true);
					}
				}, "ShowLevelUIJob", false, 0);
			}
			// For each start value named armageddonInterval, a job on the late update loop
			// launches meteor strikes after that interval. It is the only job here scheduled with
			// true as the fourth argument, and a destroy handler removes it.
			Str key = Str.create("armageddonInterval");
			if (startValues != null)
			{
				List<Variable> variablesList2 = startValues.getVariablesList();
				for (int k = 0; k < variablesList2.Count; k++)
				{
					if (variablesList2[k].getName() == key)
					{
						int v = TypeConvert.asInt(variablesList2[k].getValue());
						Job armJob = Game2.LateUpdateLoop.Schedule(v, delegate
						{
							launchArmageddon();
						}, "launchArmageddonJob", true, 0);
						addDestroyHandler(delegate
						{
							Game2.LateUpdateLoop.Remove(armJob);
						}, null);
					}
				}
			}
			// The hail-fall check is deferred by one late-update pass; it acts only when hail-fall
			// targets exist.
			Game2.LateUpdateLoop.Schedule(0, delegate
			{
				tryLaunchHailFall();
			}, "launchArmageddonJob", false, 0);
		}

		/// <summary>
		/// Strikes the targets one by one, 200 apart, by calling itself with an increased index.
		/// Unlike the meteor version, targets are not filtered through checkTarget.
		/// </summary>
		private void launchHailFallAtTargets(List<GameEntity> targets, int meteorsShot = 0)
		{
			if (meteorsShot < targets.Count)
			{
				// The target is marked as under construction before the strike, so other logic
				// that checks this mark leaves it alone while the effect plays.
				targets[meteorsShot].GetComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars
					.Set(SystemStrings.str_EntityUnderConstruction, SystemStrings.str_EntityUnderConstruction);
				launchHailFall(targets[meteorsShot]);
				Game2.GameRegistry.PlaySound(Str.create("meteor_fall"), false, 8, false);
				meteorsShot++;
				wasMeteorShot = true;
				Game2.UpdateLoop.Schedule(200, delegate
				{
					launchHailFallAtTargets(targets, meteorsShot);
				}, "meteor" + meteorsShot, false, 0);
			}
			else if (wasMeteorShot)
			{
				// After the last strike, the fog and the level-logic pause stay for 2700 more so
				// the final impact can finish.
				Game2.UpdateLoop.Schedule(2700, delegate
				{
					TutorialManager.closeFogScreen();
					GameTime.SetPausedByLevelLogic(false);
				}, "armageddon over", false, 0);
			}
			else
			{
				TutorialManager.closeFogScreen();
				GameTime.SetPausedByLevelLogic(false);
			}
		}

		/// <summary>
		/// Each target that passes checkTarget is kept with roughly even odds (a random float above
		/// 0.5), so a volley hits about half of the eligible targets and can hit none.
		/// </summary>
		private List<GameEntity> getMeteorTargets()
		{
			List<GameEntity> list = new List<GameEntity>();
			List<GameEntity> list2 = NameComponent.GetEntitiesByName(str_armageddonTargetName);
			for (int i = 0; i < list2.Count; i++)
			{
				if (checkTarget(list2[i]) && NIMathUtils.rndFloat() > 0.5f)
				{
					list.Add(list2[i]);
				}
			}
			return list;
		}

		private void tryLaunchHailFall()
		{
			List<GameEntity> list = NameComponent.GetEntitiesByName(str_hailFallTargetName);
			if (list.Count != 0)
			{
				// Gameplay is paused and fogged for the whole volley; launchHailFallAtTargets
				// lifts both when it runs out of targets.
				GameTime.SetPausedByLevelLogic(true);
				TutorialManager.openFogScreen();
				wasMeteorShot = false;
				launchHailFallAtTargets(list, 0);
			}
		}

		private void launchArmageddon()
		{
			List<GameEntity> meteorTargets = getMeteorTargets();
			// If the random selection picks no targets, nothing happens: no pause, no fog and no
			// sound.
			if (meteorTargets.Count != 0)
			{
				GameTime.SetPausedByLevelLogic(true);
				TutorialManager.openFogScreen();
				Game2.GameRegistry.PlaySound(Str.create("fire_start"), false, 8, false);
				wasMeteorShot = false;
				launchMeteorsAtTargets(meteorTargets, 0);
			}
		}

		/// <summary>
		/// A target is valid only when it is still bound to its descriptor's role, is neither under
		/// construction nor accepted for work, and has no fire part yet. An entity that was already
		/// struck therefore cannot be picked again.
		/// </summary>
		private bool checkTarget(GameEntity entity)
		{
			FeatureCallbackRegistry handlerComponent = entity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (handlerComponent != null && handlerComponent.descriptor != null && Game2.Descriptors.isEntityBindedToRole(handlerComponent.descriptor.getRole(), entity))
			{
				WorkStateComponent workStateComponent = entity.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
				if (workStateComponent != null && workStateComponent.Vars.Get(SystemStrings.str_EntityUnderConstruction) == null && workStateComponent.Vars.Get(SystemStrings.str_acceptedForWork) == null && entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator()
					.getPart(TaltedexStrings.str_armageddonfire) == null)
				{
					return true;
				}
			}
			return false;
		}

		private void launchMeteorsAtTargets(List<GameEntity> armTargets, int meteorsShot = 0)
		{
			// Once the index passes the end of the list, the pause is lifted either after 2700, if
			// anything was struck, or at once.
			if (meteorsShot >= armTargets.Count)
			{
				if (wasMeteorShot)
				{
					Game2.UpdateLoop.Schedule(2700, delegate
					{
						TutorialManager.closeFogScreen();
						GameTime.SetPausedByLevelLogic(false);
					}, "armageddon over", false, 0);
				}
				else
				{
					TutorialManager.closeFogScreen();
					GameTime.SetPausedByLevelLogic(false);
				}
			}
			else if (checkTarget(armTargets[meteorsShot]))
			{
				armTargets[meteorsShot].GetComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars
					.Set(SystemStrings.str_EntityUnderConstruction, SystemStrings.str_EntityUnderConstruction);
				launchMeteor(armTargets[meteorsShot]);
				Game2.GameRegistry.PlaySound(Str.create("meteor_fall"), false, 8, false);
				meteorsShot++;
				wasMeteorShot = true;
				Game2.UpdateLoop.Schedule(200, delegate
				{
					launchMeteorsAtTargets(armTargets, meteorsShot);
				}, "meteor" + meteorsShot, false, 0);
			}
			else
			{
				// A target that became invalid since selection is skipped at once, without the 200
				// delay, so gaps do not slow the volley down.
				launchMeteorsAtTargets(armTargets, ++meteorsShot);
			}
		}

		/// <summary>
		/// Builds a three-stage tween: a fall from above, then a shrink-and-fade that also brings
		/// in a burst sprite, then a final fade of the burst. Both sprites go back to the pool when
		/// the sequence ends.
		/// </summary>
		private void launchHailFall(GameEntity target)
		{
			TransformComponent tdcTarget = target.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(TaltedexStrings.str_hailfall, false);
			meshAnimator.setSequence(meshAnimator.getDefaultSequence(), SequenceSwitchType.Normal);
			meshAnimator.setAlpha(1f);
			GameEntity entityComp = meshAnimator.getEntity();
			TransformComponent tdc = entityComp.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			tdc.Target(meshAnimator);
			tdc.IsEnabled = true;
			entityComp.GetComponent<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
			NameComponent nameComponent = entityComp.GetComponent<NameComponent>(NameComponent.TypeId);
			nameComponent.TypeName(TaltedexStrings.str_hailfall);
			LayerComponent layerComponent = entityComp.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			if (layerComponent == null)
			{
				layerComponent = entityComp.GetComponent<LayerComponent>((ComponentKey)Game2.Tweener.GetComponentKey<LayerComponent>());
				layerComponent.owner = meshAnimator;
			}
			layerComponent.SetLayerNumber(20);
			GridgroundLayer.addChild(meshAnimator, default(Vector3), false);
			tdc.SetAngle(330f);
			// 1.7320508 is √3, so the start point lies on a line of slope √3 through the target,
			// ending at height 7. Example: a target at (2, 1) starts at x = 2 + 6/√3 ≈ 5.46, y =
			// 7.
			tdc.SetPositionXY(tdcTarget.PosX + (7f - tdcTarget.PosY) / 1.7320508f, 7f);
			tdc.SetScale(1f, 1f);
			// The fall to the target takes 2.275; the meteor version of this tween uses 1.75.
			ITween part = Tweens.CreateMoveTween((EntityHandle)entityComp, (Vector2)tdc.GetPosition(), (Vector2)tdcTarget.GetPosition(), false, 2.275f, Ease.Linear);
			MeshAnimator meshAnimatorBoom = null;
			TransformComponent transformDataComponentBoom = null;
			// The burst sprite is created only on impact, at the target's position on layer 21,
			// one layer above the falling sprite. It starts invisible and is faded in by the next
			// stage.
			part.SetOnCompleted(delegate
			{
				meshAnimatorBoom = MeshAnimatorPool.popMeshAnimator(TaltedexStrings.str_hailfallboom, false);
				meshAnimatorBoom.setSequence(meshAnimatorBoom.getDefaultSequence(), SequenceSwitchType.Normal);
				meshAnimatorBoom.setAlpha(0f);
				GameEntity entity = meshAnimatorBoom.getEntity();
				transformDataComponentBoom = entity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
				transformDataComponentBoom.Target(meshAnimatorBoom);
				transformDataComponentBoom.IsEnabled = true;
				entity.GetComponent<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
				LayerComponent layerComponent2 = entity.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
				if (layerComponent2 == null)
				{
					layerComponent2 = entity.GetComponent<LayerComponent>((ComponentKey)Game2.Tweener.GetComponentKey<LayerComponent>());
					layerComponent2.owner = meshAnimatorBoom;
				}
				layerComponent2.SetLayerNumber(21);
				GridgroundLayer.addChild(meshAnimatorBoom, default(Vector3), false);
				transformDataComponentBoom.SetPositionXY(tdcTarget.PosX, tdcTarget.PosY);
				transformDataComponentBoom.SetScale(1f, 1f);
			});
			// The falling sprite's scale and alpha follow the cube of the tweened value, so they
			// drop off sharply (a value of 0.5 gives 0.125), while the burst follows 1 minus the
			// value.
			ITween part2 = new FloatTween(0.2f, 1f, 0f, Ease.Linear, delegate(object value)
			{
				float num = ((float)value * (float)value * (float)value);
				if (tdc != null)
				{
					tdc.SetScale(num, num);
				}
				if (meshAnimator != null)
				{
					meshAnimator.setAlpha(num);
				}
				if (transformDataComponentBoom != null)
				{
					transformDataComponentBoom.SetScale(1f - (float)value, 1f - (float)value);
				}
				if (meshAnimatorBoom != null)
				{
					meshAnimatorBoom.setAlpha(1f - (float)value);
				}
			}, false);
			// The lasting effect on the target is applied once the shrink stage ends, not when the
			// sprite first reaches the target.
			part2.SetOnCompleted(delegate
			{
				if (target != null)
				{
					processImpactEffectsHailfall(target);
				}
			});
			ITween part3 = new FloatTween(0.8f, 1f, 0f, Ease.Linear, delegate(object value)
			{
				if (meshAnimatorBoom != null)
				{
					meshAnimatorBoom.setAlpha((float)value);
					transformDataComponentBoom.SetScale((float)value, (float)value);
				}
				if (transformDataComponentBoom != null)
				{
					transformDataComponentBoom.SetScale((float)value, (float)value);
				}
			}, false);
			TweenSequence jobSequence = new TweenSequence(false);
			jobSequence.Add(part);
			jobSequence.Add(part2);
			jobSequence.Add(part3);
			// On completion the name component is removed and both animators are pushed back to
			// the pool; this relies on the burst animator having been created in the first stage.
			jobSequence.SetOnCompleted(delegate
			{
				nameComponent.Remove();
				MeshAnimatorPool.pushMeshAnimator(meshAnimator.getName(), meshAnimator);
				MeshAnimatorPool.pushMeshAnimator(meshAnimatorBoom.getName(), meshAnimatorBoom);
			});
			jobSequence.ContinueWith(false);
			jobSequence.Restart();
			Application.TweenManager.Add(jobSequence);
			// The sequence is also stored on the sprite's own tween component under the armageddon
			// tween key.
			entityComp.GetComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(TaltedexStrings.str_armageddonTween, jobSequence);
		}

		/// <summary>
		/// Same three-stage sequence as launchHailFall, with the meteor sprites, a 1.75 fall and
		/// fire as the lasting effect.
		/// </summary>
		private void launchMeteor(GameEntity target)
		{
			TransformComponent tdcTarget = target.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(TaltedexStrings.str_armageddon, false);
			meshAnimator.setSequence(meshAnimator.getDefaultSequence(), SequenceSwitchType.Normal);
			meshAnimator.setAlpha(1f);
			GameEntity entityComp = meshAnimator.getEntity();
			TransformComponent tdc = entityComp.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			tdc.Target(meshAnimator);
			tdc.IsEnabled = true;
			entityComp.GetComponent<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
			NameComponent nameComponent = entityComp.GetComponent<NameComponent>(NameComponent.TypeId);
			nameComponent.TypeName(TaltedexStrings.str_armageddon);
			LayerComponent layerComponent = entityComp.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			if (layerComponent == null)
			{
				layerComponent = entityComp.GetComponent<LayerComponent>((ComponentKey)Game2.Tweener.GetComponentKey<LayerComponent>());
				layerComponent.owner = meshAnimator;
			}
			layerComponent.SetLayerNumber(20);
			GridgroundLayer.addChild(meshAnimator, default(Vector3), false);
			tdc.SetAngle(330f);
			tdc.SetPositionXY(tdcTarget.PosX + (7f - tdcTarget.PosY) / 1.7320508f, 7f);
			tdc.SetScale(1f, 1f);
			ITween part = Tweens.CreateMoveTween((EntityHandle)entityComp, (Vector2)tdc.GetPosition(), (Vector2)tdcTarget.GetPosition(), false, 1.75f, Ease.Linear);
			MeshAnimator meshAnimatorBoom = null;
			TransformComponent transformDataComponentBoom = null;
			part.SetOnCompleted(delegate
			{
				meshAnimatorBoom = MeshAnimatorPool.popMeshAnimator(TaltedexStrings.str_armageddonboom, false);
				meshAnimatorBoom.setSequence(meshAnimatorBoom.getDefaultSequence(), SequenceSwitchType.Normal);
				meshAnimatorBoom.setAlpha(0f);
				GameEntity entity = meshAnimatorBoom.getEntity();
				transformDataComponentBoom = entity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
				transformDataComponentBoom.Target(meshAnimatorBoom);
				transformDataComponentBoom.IsEnabled = true;
				entity.GetComponent<ObjectReferenceComponent>(ObjectReferenceComponent.ObjectReferenceTypeId).IsAttached = true;
				LayerComponent layerComponent2 = entity.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
				if (layerComponent2 == null)
				{
					layerComponent2 = entity.GetComponent<LayerComponent>((ComponentKey)Game2.Tweener.GetComponentKey<LayerComponent>());
					layerComponent2.owner = meshAnimatorBoom;
				}
				layerComponent2.SetLayerNumber(21);
				GridgroundLayer.addChild(meshAnimatorBoom, default(Vector3), false);
				transformDataComponentBoom.SetPositionXY(tdcTarget.PosX, tdcTarget.PosY);
				transformDataComponentBoom.SetScale(1f, 1f);
			});
			ITween part2 = new FloatTween(0.2f, 1f, 0f, Ease.Linear, delegate(object value)
			{
				float num = ((float)value * (float)value * (float)value);
				if (tdc != null)
				{
					tdc.SetScale(num, num);
				}
				if (meshAnimator != null)
				{
					meshAnimator.setAlpha(num);
				}
				if (transformDataComponentBoom != null)
				{
					transformDataComponentBoom.SetScale(1f - (float)value, 1f - (float)value);
				}
				if (meshAnimatorBoom != null)
				{
					meshAnimatorBoom.setAlpha(1f - (float)value);
				}
			}, false);
			part2.SetOnCompleted(delegate
			{
				if (target != null)
				{
					processImpactEffects(target);
				}
			});
			ITween part3 = new FloatTween(0.8f, 1f, 0f, Ease.Linear, delegate(object value)
			{
				if (meshAnimatorBoom != null)
				{
					meshAnimatorBoom.setAlpha((float)value);
					transformDataComponentBoom.SetScale((float)value, (float)value);
				}
				if (transformDataComponentBoom != null)
				{
					transformDataComponentBoom.SetScale((float)value, (float)value);
				}
			}, false);
			TweenSequence jobSequence = new TweenSequence(false);
			jobSequence.Add(part);
			jobSequence.Add(part2);
			jobSequence.Add(part3);
			jobSequence.SetOnCompleted(delegate
			{
				nameComponent.Remove();
				MeshAnimatorPool.pushMeshAnimator(meshAnimator.getName(), meshAnimator);
				MeshAnimatorPool.pushMeshAnimator(meshAnimatorBoom.getName(), meshAnimatorBoom);
			});
			jobSequence.ContinueWith(false);
			jobSequence.Restart();
			Application.TweenManager.Add(jobSequence);
			entityComp.GetComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(TaltedexStrings.str_armageddonTween, jobSequence);
		}

		private void processImpactEffectsHailfall(GameEntity entity)
		{
			Str str = Str.create("hail");
			Game2.GameRegistry.PlaySound(Str.create("show_hidden_pass"), false, 8, false);
			// The hail entity is created unbound, put on the target's layer and placed at the
			// target's default dot. Its upper parts are aligned before binding, and the creation
			// event names the target as its source.
			GameEntity entityComp = Game2.Descriptors.createAndBindEntity(str, false);
			entityComp.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
			LayerComponent layerComponent = entityComp.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			LayerComponent layerComponent2 = entity.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			layerComponent.SetLayerNumber(layerComponent2.GetLayerNumber());
			UnitsManager.placeEntityAtDot(entityComp, Str.Empty, entity, false, 0f, 0f, 0f);
			TransformComponent transformDataComponent = entityComp.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (transformDataComponent != null)
			{
				LayerComponent layerComponent3 = entityComp.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
				transformDataComponent.Target().updateUpPartsPosition(layerComponent3.GetLayerNumber(), transformDataComponent.PosY);
			}
			Game2.Descriptors.bindEntity(entityComp, null, true);
			Game2.Events.fireEvent(new EntityCreatedEvent(entityComp, entity));
		}

		private void processImpactEffects(GameEntity entity)
		{
			MeshAnimatorComponent meshAnimatorComponent = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			// Fire is attached only when the target has a live animator. The fire part sits
			// slightly in front (z −0.0003), and the entity is rebound to the fire descriptor.
			if (meshAnimatorComponent != null && meshAnimatorComponent.MeshAnimator() != null)
			{
				MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(TaltedexStrings.str_armageddonfire, false);
				meshAnimator.setSequence(meshAnimator.getDefaultSequence(), SequenceSwitchType.Normal);
				meshAnimatorComponent.MeshAnimator().addPart(TaltedexStrings.str_armageddonfire, meshAnimator, new Vector3(0f, 0f, -0.0003f), PartTypeEnum.normal, true);
				Game2.Descriptors.bindEntity(entity, TaltedexStrings.str_armageddonfire, true);
				// Clears the under-construction mark set before launch. The fire part left on the
				// entity still makes checkTarget reject it in later volleys.
				entity.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars.Remove(SystemStrings.str_EntityUnderConstruction);
			}
		}

		public void dropLuggage(SendCharacterToBaseEvent evt)
		{
			// The luggage entity is read from the carrier's blackboard. If there is none, nothing
			// happens.
			GameEntity luggage = (GameEntity)EntityUtils.getObjectFromBlackboard(evt.myEntity, TaltedexStrings.str_luggage);
			if (luggage != null)
			{
				if (evt.myTarget != null)
				{
					// Without a target the luggage stays where it is; it is still marked able to
					// go home.
					UnitsManager.placeEntityAtDot(luggage, SystemStrings.str_spawn_character, evt.myTarget, false, 0f, 0f, 0f);
				}
				EntityUtils.setBlackboardValue(luggage, TaltedexStrings.str_canGoHome, "yes");
				GameObjectDescriptorManager.bindFeature(luggage, TaltedexStrings.str_canGoHome, true);
				// The carrier's blackboard entry is removed so the same luggage is not dropped
				// twice.
				EntityUtils.removeBlackboardEntry(evt.myEntity, TaltedexStrings.str_luggage);
				// Showing the luggage and announcing the freed spot are deferred to the next
				// update pass.
				Game2.UpdateLoop.Schedule(0, delegate
				{
					EntityUtils.showEntity(true, luggage);
					Game2.Events.fireEvent(SpotNode.mySpotUnblocked);
				}, "ShowHelicopterLuggageJob", false, 0);
			}
		}

		private void OnStartDialogCompleted()
		{
			if (myPauseWindowListener != null)
			{
				myPauseWindowListener.unlisten();
			}
			Game2.UpdateLoop.Remove(myStartDialogJob);
			myStartDialogJob = null;
			TutorialManager.closeFogScreen();
			// The start window opens only if the dialog really finished; the fog and the pending
			// job are cleared in either case.
			if (myStartDialog != null && myStartDialog.myIsFinished)
			{
				showLevelStartWindow();
			}
		}

		/// <summary>
		/// Runs when the start window hides. It removes the window fog and builds the "click to
		/// continue" text on first use, then waits for the first unpause to mark gameplay as
		/// started.
		/// </summary>
		private void showStartLevelText()
		{
			removeFog();
			if (myStartLevelText == null)
			{
				myStartLevelText = BaseObject.createObject<TextObjectTMP>(null, true);
				myStartLevelText.name = "ClickToStartText";
				TransformUtils.SetUniformScale(myStartLevelText.getRectTransform(), 1f);
				myStartLevelText.setAlignment("Center");
				myStartLevelText.setFontStyle(Str.create("BrushtypeSemiboldNormalWhite44_OutlineDarkGreen"));
				myStartLevelText.setText("%click_to_continue%", "");
				Game2.ParkObject(myStartLevelText);
				myStartLevelText.transform.localPosition = new Vector3(0f, -3.14f, 310f);
				myStartLevelText.addDestroyHandler(delegate
				{
					if (myStartLevelTextTween != null)
					{
						myStartLevelTextTween.destroy(false);
					}
				}, null);
				MeshAnimatorObject meshAnimatorObject = BaseObject.createObject<MeshAnimatorObject>(null, true);
				meshAnimatorObject.setMesh(Str.create("messagebg2"));
				meshAnimatorObject.name = "StartLevelTextBackground";
				myStartLevelText.addChild(meshAnimatorObject, default(Vector3), false);
				meshAnimatorObject.transform.localPosition = new Vector3(0f, 0f, 0.01f);
				// The background is scaled to the text width plus 0.5. Example: text 3.5 wide over
				// a 2-wide mesh gives scale (3.5 + 0.5) / 2 = 2.
				float num = (myStartLevelText.getTextWidth() + 0.5f) / meshAnimatorObject.getBoundsSize().x;
				meshAnimatorObject.transform.localScale = new Vector3(num, num, 1f);
			}
			if (myStartLevelTextTween == null)
			{
				myStartLevelTextTween = Tweens.CreateScaleTween(myStartLevelText.transform, false, 1f, 1.2f, 1f);
			}
			// The text and its pulse are shown only while the level waits for a first click, and
			// the ready flag is cleared until that click.
			if (EELevelObject.myWaitForFirstClick)
			{
				myStartLevelText.setActive(true);
				Application.TweenManager.Add(myStartLevelTextTween);
				myStartGameplay = false;
			}
			if (myGameplayPauseEventListenerHolder == null)
			{
				// Registered at most once. The first unpause while gameplay has not started hides
				// the text, fires "gameplay:started" and unregisters this listener.
				myGameplayPauseEventListenerHolder = Game2.Events.registerListener<PauseChangedEvent>(delegate
				{
					if (!GameTime.IsPaused() && !myStartGameplay)
					{
						myStartLevelText.setActive(false);
						Application.TweenManager.Remove(myStartLevelTextTween);
						myStartGameplay = true;
						Game2.Events.fireEvent(new ActionEvent("gameplay:started", (BaseObject)null));
						myGameplayPauseEventListenerHolder.unlisten();
						myGameplayPauseEventListenerHolder = null;
					}
				});
			}
		}

		/// <summary>
		/// The static window is built once, parked and hidden; each call re-initializes it, shows
		/// it over fresh fog and replays the scale-up tween.
		/// </summary>
		private void showLevelStartWindow()
		{
			if (myLevelStartWindow == null)
			{
				myLevelStartWindow = Game2.Windows.openWindow<LevelStartWindow>(str_DataWindows_LevelStartWindow, WindowType.System, null, false);
				Game2.ParkObject(myLevelStartWindow);
				myLevelStartWindow.hideNow();
				// Darkening is removed as soon as the window starts hiding, before the
				// click-to-start text appears.
				myLevelStartWindow.addOnBeforeHideDelegate(delegate
				{
					removeDarkenAllObjects.execute(null, Time.deltaTime);
				});
				myLevelStartWindowTween = Tweens.CreateScaleUpTween(myLevelStartWindow);
			}
			// Added on every call; the level's destroy handler removes it again.
			myLevelStartWindow.addOnHideDelegate(showStartLevelText);
			myLevelStartWindow.initialize();
			addFog();
			myLevelStartWindow.showNow();
			Game2.GameRegistry.PlaySound("start_playing", false, 8, false);
			LogicHelper.removeDarkenFromWindow(myLevelStartWindow);
			myLevelStartWindowTween.Restart();
			Application.TweenManager.Add(myLevelStartWindowTween);
		}

		/// <summary>
		/// Applied after each tutorial command. When the hint checkbox is off (the default is on),
		/// this script's type is changed first, so disabling all tutorial-type scripts does not
		/// stop it.
		/// </summary>
		private void afterTutorialCommandExecuteHolder(Manuscript manuscript, IManuscriptExpression manuscriptExpression)
		{
			if (!Game2.Persistence.GetBool("CURRENT_HINT_CHECKBOX_STATE", true))
			{
				manuscript.setType(str_tutorial_);
				ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, false);
				// If the script has a library end-tutorial section that has not been reached yet,
				// execution jumps to the position just before it; otherwise the script ends at
				// once.
				int num = manuscript.getLibraryEndTutorialCommandFirstIndex();
				if (num >= 0 && manuscript.getCurrentCommand() < num)
				{
					manuscript.setCurrentCommand(num - 1);
				}
				else
				{
					manuscript.endOfScript();
				}
				// On completion the original type is restored and the tutorial-active variable is
				// reset to 0.
				manuscript.addCompletedListener(delegate
				{
					manuscript.setType(SystemStrings.str_tutorial);
					Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
				});
			}
		}

		private void applyBoosterRemoveBlockers()
		{
			// Candidates are the entities labelled as removable blockers. Any that are under
			// construction or marked are dropped, iterating backwards so RemoveAt does not skip
			// entries.
			List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(TaltedexStrings.str_removeBlockersBoosterItem);
			for (int num = entitiesByName.Count - 1; num >= 0; num--)
			{
				if (EntityUtils.isUnderConstruction(entitiesByName[num]) || EntityUtils.isMarked(entitiesByName[num]))
				{
					entitiesByName.RemoveAt(num);
				}
			}
			// Any earlier click-to-cancel listener is cleared first, because addClickListener
			// throws on a duplicate key.
			removeClickListener(TaltedexStrings.str_booster_remove_blockers);
			if (entitiesByName.Count > 0)
			{
				addClickListener(TaltedexStrings.str_booster_remove_blockers);
				for (int num2 = entitiesByName.Count - 1; num2 >= 0; num2--)
				{
					EntityUtils.disableClickActions(entitiesByName[num2]);
					highlightEntity(entitiesByName[num2], false);
				}
				// The entity-click handler is registered only once. It stays until the booster
				// finishes, so re-applying the booster reuses it.
				if (myBoosterRemoveBlockersListenerHolder == null)
				{
					myBoosterRemoveBlockersListenerHolder = Game2.Events.registerListener<EntityClickEvent>(delegate(EntityClickEvent evt)
					{
						if (LabelComponent.HasLabel(evt.myEntity, TaltedexStrings.str_removeBlockersBoosterItem))
						{
							removeClickListener(TaltedexStrings.str_booster_remove_blockers);
							// The clicked blocker is marked under construction at once, so it
							// cannot be chosen again. Its pre-work actions then run, followed by
							// its work-completed feature.
							EntityUtils.setUnderConstruction(evt.myEntity, true);
							ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(evt.myEntity);
							if (actorWorkFeature != null)
							{
								actorWorkFeature.doActionsBeforeWorkTarget(evt.myEntity, delegate
								{
									FeatureBase feature = evt.myEntity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(SystemStrings.str_workCompleted);
									if (feature != null)
									{
										feature.doActions(evt.myEntity, null);
									}
								});
							}
							// Cleanup and the booster-used events are deferred to the next update
							// pass, outside the click handling.
							Game2.UpdateLoop.Schedule(0, delegate
							{
								unhighlightEntity(evt.myEntity);
								LabelComponent.GetEntitiesForLabel(TaltedexStrings.str_removeBlockersBoosterItem).Remove(evt.myEntity);
								Game2.GameRegistry.PlaySound("bonus_remove_blockers", false, 8, false);
								Game2.Events.fireEvent(new ActionEvent("boosterused:" + TaltedexStrings.str_booster_remove_blockers.String));
								Game2.Events.fireEvent(new BoosterEvent(TaltedexStrings.str_booster_remove_blockers, false, true));
							}, "FireBoosterEventJob", false, 0);
						}
					});
				}
			}
			else
			{
				// With no eligible blockers, the booster is cancelled on the next update pass.
				Game2.UpdateLoop.Schedule(0, delegate
				{
					Game2.Events.fireEvent(new ActionEvent("boostercancel:" + TaltedexStrings.str_booster_remove_blockers.String));
					Game2.Events.fireEvent(new BoosterEvent(TaltedexStrings.str_booster_remove_blockers, false, false));
				}, "FireBoosterEventJob", false, 0);
			}
		}

		private void applyBoosterUpgradeProduction()
		{
			// The eligible list is rebuilt on every activation; unlike remove-blockers, the click
			// handler is replaced each time.
			myBoosterUpgradeEntitiesList = getUpgradableObjects();
			removeClickListener(TaltedexStrings.str_booster_upgrade_production);
			if (myBoosterUpgradeEntitiesList.Count > 0)
			{
				addClickListener(TaltedexStrings.str_booster_upgrade_production);
				for (int num = myBoosterUpgradeEntitiesList.Count - 1; num >= 0; num--)
				{
					EntityUtils.disableClickActions(myBoosterUpgradeEntitiesList[num]);
					highlightEntity(myBoosterUpgradeEntitiesList[num], true);
				}
				if (myBoosterUpgradeProductionListenerHolder != null)
				{
					myBoosterUpgradeProductionListenerHolder.unlisten();
				}
				// Only clicks on entities still in the list count. The entity is removed from it
				// so that finishing the booster does not re-enable or unhighlight it, and the
				// upgrade runs on the next update pass.
				myBoosterUpgradeProductionListenerHolder = Game2.Events.registerListener<EntityClickEvent>(delegate(EntityClickEvent evt)
				{
					if (myBoosterUpgradeEntitiesList != null && myBoosterUpgradeEntitiesList.Contains(evt.myEntity))
					{
						myBoosterUpgradeEntitiesList.Remove(evt.myEntity);
						removeClickListener(TaltedexStrings.str_booster_upgrade_production);
						Game2.UpdateLoop.Schedule(0, delegate
						{
							Game2.Events.fireEvent(new BoosterEvent(TaltedexStrings.str_booster_upgrade_production, false, true));
							Game2.GameRegistry.PlaySound("bonus_building_upgrade", false, 8, false);
							Game2.Events.fireEvent(new ActionEvent("boosterused:" + TaltedexStrings.str_booster_upgrade_production.String));
							levelUpBuilding(evt.myEntity);
						}, "FireBoosterEventJob", false, 0);
					}
				});
			}
			else
			{
				Game2.UpdateLoop.Schedule(0, delegate
				{
					Game2.Events.fireEvent(new ActionEvent("boostercancel:" + TaltedexStrings.str_booster_upgrade_production.String));
					Game2.Events.fireEvent(new BoosterEvent(TaltedexStrings.str_booster_upgrade_production, false, false));
				}, "FireBoosterEventJob", false, 0);
			}
		}

		/// <summary>
		/// Gathers every current gather item once, then keeps gathering new ones as they receive
		/// the label until the booster finishes. A second start while active does nothing.
		/// </summary>
		private void applyBoosterGather()
		{
			if (myAddLabelActionEventListenerHolder == null)
			{
				gatherItems();
				myAddLabelActionEventListenerHolder = Game2.Events.registerListener<AddLabelActionEvent>(delegate(AddLabelActionEvent evn)
				{
					if (evn.label == TaltedexStrings.str_gatherItem)
					{
						Game2.UpdateLoop.Schedule(0, delegate
						{
							gatherItem(evn.entity);
						}, "GatherItemJob", false, 0);
					}
				});
			}
		}

		/// <summary>
		/// Each known booster name maps to one effect; an unknown name applies nothing but still
		/// goes through the end-job check.
		/// </summary>
		private void onStartBooster(Str boosterName)
		{
			if (boosterName == TaltedexStrings.str_booster_gather)
			{
				applyBoosterGather();
			}
			else if (boosterName == TaltedexStrings.str_booster_remove_blockers)
			{
				applyBoosterRemoveBlockers();
			}
			else if (boosterName == TaltedexStrings.str_booster_upgrade_production)
			{
				applyBoosterUpgradeProduction();
			}
			else if (boosterName == TaltedexStrings.str_booster_runspeed)
			{
				// The speed boosters only change coefficients; onFinishBooster sets them back to
				// 1.
				myCharacterRunSpeedCoeff = BalanceValues.GetCharacterRunSpeedBoost();
			}
			else if (boosterName == TaltedexStrings.str_booster_jobspeed)
			{
				myCharacterJobSpeedCoeff = BalanceValues.GetCharacterJobSpeedBoost();
			}
			else if (boosterName == TaltedexStrings.str_booster_produce)
			{
				itemProductionBuildings();
			}
			else if (boosterName == TaltedexStrings.str_booster_productionspeed)
			{
				itemProductionSpeed(BalanceValues.GetProductionSpeedBoost());
				autoProductionSpeed(BalanceValues.GetProductionSpeedBoost());
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_runspeed)
			{
				myWorkerRunSpeedCoeff = BalanceValues.GetWorkerRunSpeedBoost();
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_jobspeed)
			{
				myWorkerJobSpeedCoeff = BalanceValues.GetWorkerJobSpeedBoost();
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_add)
			{
				// Registers an extra number of workers taken from the balance values and announces
				// the new count of workers at the base.
				UnitWorkQueue.registerWorkersAmount(SystemStrings.str_worker, BalanceValues.GetExtraWorkersAmount());
				Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(SystemStrings.str_worker, UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker)));
			}
			tryAddBoosterEndJob(boosterName);
		}

		/// <summary>
		/// Schedules the automatic end of a timed booster. Boosters that are missing from the start
		/// values (index 0) or have no duration get no end job; their finish comes from clicks or
		/// cancellation.
		/// </summary>
		private void tryAddBoosterEndJob(Str boosterName)
		{
			int boosterButtonIndex = getBoosterButtonIndex(boosterName);
			if (boosterButtonIndex <= 0)
			{
				return;
			}
			// A running end job for the same button is removed first, so re-activating a booster
			// restarts its full duration.
			if (myBoosterEndJobs[boosterButtonIndex] != null)
			{
				Game2.LateUpdateLoop.Remove(myBoosterEndJobs[boosterButtonIndex]);
				myBoosterEndJobs[boosterButtonIndex] = null;
			}
			int boosterTimeInMilliseconds = getBoosterTimeInMilliseconds(boosterName);
			if (boosterTimeInMilliseconds > 0)
			{
				// When the timer fires it clears its own slot before raising the BoosterEvent, so
				// onFinishBooster and any new activation see an empty slot.
				myBoosterEndJobs[boosterButtonIndex] = Game2.LateUpdateLoop.Schedule(boosterTimeInMilliseconds, delegate
				{
					if (myBoosterEndJobs[boosterButtonIndex] != null)
					{
						Game2.LateUpdateLoop.Remove(myBoosterEndJobs[boosterButtonIndex]);
						myBoosterEndJobs[boosterButtonIndex] = null;
					}
					Game2.Events.fireEvent(new BoosterEvent(boosterName, false, true));
				}, "WaitForBoosterEndJob", false, 0);
			}
		}

		/// <summary>
		/// Reverses the matching onStartBooster effect. The gather and produce boosters have no
		/// effect to undo except the label listener.
		/// </summary>
		private void onFinishBooster(Str boosterName)
		{
			if (boosterName == TaltedexStrings.str_booster_gather)
			{
				if (myAddLabelActionEventListenerHolder != null)
				{
					myAddLabelActionEventListenerHolder.unlisten();
					myAddLabelActionEventListenerHolder = null;
				}
			}
			else if (boosterName == TaltedexStrings.str_booster_remove_blockers)
			{
				// Every still-labelled blocker gets its clicks and its normal look back; blockers
				// already used were removed from the label list when clicked.
				List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(TaltedexStrings.str_removeBlockersBoosterItem);
				for (int num = entitiesByName.Count - 1; num >= 0; num--)
				{
					EntityUtils.enableClickActions(entitiesByName[num]);
					unhighlightEntity(entitiesByName[num]);
				}
				if (myBoosterRemoveBlockersListenerHolder != null)
				{
					myBoosterRemoveBlockersListenerHolder.unlisten();
					myBoosterRemoveBlockersListenerHolder = null;
				}
			}
			else if (boosterName == TaltedexStrings.str_booster_upgrade_production)
			{
				if (myBoosterUpgradeEntitiesList != null)
				{
					for (int num2 = myBoosterUpgradeEntitiesList.Count - 1; num2 >= 0; num2--)
					{
						EntityUtils.enableClickActions(myBoosterUpgradeEntitiesList[num2]);
						unhighlightEntity(myBoosterUpgradeEntitiesList[num2]);
					}
					myBoosterUpgradeEntitiesList.Clear();
				}
				if (myBoosterUpgradeProductionListenerHolder != null)
				{
					myBoosterUpgradeProductionListenerHolder.unlisten();
					myBoosterUpgradeProductionListenerHolder = null;
				}
			}
			else if (boosterName == TaltedexStrings.str_booster_runspeed)
			{
				myCharacterRunSpeedCoeff = 1f;
			}
			else if (boosterName == TaltedexStrings.str_booster_jobspeed)
			{
				myCharacterJobSpeedCoeff = 1f;
			}
			else if (boosterName == TaltedexStrings.str_booster_productionspeed)
			{
				itemProductionSpeed(1f);
				autoProductionSpeed(1f);
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_runspeed)
			{
				myWorkerRunSpeedCoeff = 1f;
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_jobspeed)
			{
				myWorkerJobSpeedCoeff = 1f;
			}
			else if (boosterName == TaltedexStrings.str_booster_worker_add)
			{
				// Only one worker is unregistered here, whatever amount was added at start, and
				// the new count at the base is announced.
				UnitWorkQueue.unRegisterWorkersAmount(SystemStrings.str_worker, 1);
				Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(SystemStrings.str_worker, UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker)));
			}
		}

		/// <summary>
		/// Any mouse click while the booster waits for a target schedules its cancellation 200
		/// later. A valid entity click removes this listener and job first, so the cancellation
		/// never fires for a successful use.
		/// </summary>
		private void addClickListener(Str boosterName)
		{
			myBoosterClickListeners.Add(boosterName, Game2.Events.registerListener<MouseClickEvent>(delegate
			{
				if (!myBoosterClickJobs.ContainsKey(boosterName))
				{
					myBoosterClickJobs.Add(boosterName, Game2.UpdateLoop.Schedule(200, delegate
					{
						Game2.Events.fireEvent(new BoosterEvent(boosterName, false, false));
					}, "FireBoosterEventJob", false, 0));
				}
			}));
		}

		private void removeClickListener(Str boosterName)
		{
			if (myBoosterClickListeners.ContainsKey(boosterName))
			{
				myBoosterClickListeners[boosterName].unlisten();
				myBoosterClickListeners.Remove(boosterName);
			}
			if (myBoosterClickJobs.ContainsKey(boosterName))
			{
				Game2.UpdateLoop.Remove(myBoosterClickJobs[boosterName]);
				myBoosterClickJobs.Remove(boosterName);
			}
		}

		/// <summary>
		/// The fade tween is stored on the entity under a fixed key and reused on later highlights.
		/// The big selector is used for upgrade targets and the normal one for blockers.
		/// </summary>
		private void highlightEntity(GameEntity entity, bool useBigHighlight = false)
		{
			Behaviours.TweenManager tweenAnimationComponent = entity.GetComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
			MeshAnimatorComponent meshAnimatorComponent = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			if (tweenAnimationComponent != null && meshAnimatorComponent != null)
			{
				ITween tween = tweenAnimationComponent.FindTween(str_boosterHighlighting);
				if (tween == null)
				{
					tween = Tweens.CreateChildAlphaFadeTween((BaseObject)meshAnimatorComponent.MeshAnimator(), false);
					tweenAnimationComponent.AddTween(str_boosterHighlighting, tween);
				}
				Application.TweenManager.Add(tween);
			}
			if (useBigHighlight)
			{
				ObjectSelector.addObjectSelector(str_boosterHighlighting, entity, str_boosterHighlightBigName);
			}
			else
			{
				ObjectSelector.addObjectSelector(str_boosterHighlighting, entity, str_boosterHighlightName);
			}
		}

		/// <summary>
		/// A null entity is ignored; the fade tween is reset with Start(false) before it leaves the
		/// manager, and the selector is removed.
		/// </summary>
		private void unhighlightEntity(GameEntity entity)
		{
			if (entity == null)
			{
				return;
			}
			Behaviours.TweenManager tweenAnimationComponent = entity.GetComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
			if (tweenAnimationComponent != null)
			{
				ITween tweenAnimation = tweenAnimationComponent.FindTween(str_boosterHighlighting);
				if (tweenAnimation != null)
				{
					tweenAnimation.Start(false);
					Application.TweenManager.Remove(tweenAnimation);
				}
			}
			ObjectSelector.removeObjectSelector(str_boosterHighlighting, entity);
		}

		/// <summary>
		/// Finds the first menu feature that is an actorWork, is unlocked at this level, has
		/// "upgrade" in its presentation name and passes its switch variable, the same test as
		/// isUpgradableObject. The loop stops at that entry even if it is not an ActorWorkFeature.
		/// </summary>
		public void levelUpBuilding(GameEntity entity)
		{
			FeatureCallbackRegistry handlerComponent = entity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (handlerComponent == null)
			{
				return;
			}
			FeaturesMenuFeature featuresMenuFeature = handlerComponent.descriptor.getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
			if (featuresMenuFeature == null)
			{
				return;
			}
			IndexedList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();
			for (int i = 0; i < featuresInMenu.Count(); i++)
			{
				FeatureBase featureBase = featuresInMenu.Get(i);
				if (featureBase.getName() == SystemStrings.str_actorWork && featureBase.getMinLevel() <= getLevelNum() && featureBase.getPresentationName().Contains("upgrade") && featureBase.checkSwitchVar())
				{
					ActorWorkFeature actorWorkFeature = featureBase as ActorWorkFeature;
					if (actorWorkFeature != null)
					{
						// The entity is unbound from its descriptor and made unclickable while the
						// upgrade runs.
						handlerComponent.descriptor.unbind(entity);
						EntityUtils.disableClickActions(entity);
						actorWorkFeature.doActionsBeforeWorkTarget(entity, delegate
						{
							// The completion step is scheduled only when the feature queues for
							// work. It waits for the feature's work time and is skipped if the
							// entity has died in the meantime.
							if (actorWorkFeature.getActionByType(SystemStrings.str_queueForWork) is QueueForWorkAction)
							{
								Game2.UpdateLoop.Schedule(actorWorkFeature.getWorkTime(), delegate
								{
									if (entity.isAlive())
									{
										FeatureBase workCompletedFeature = actorWorkFeature.getWorkCompletedFeature();
										if (workCompletedFeature != null)
										{
											workCompletedFeature.doActions(entity, null);
										}
										entity.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars
											.Remove(SystemStrings.str_clickActionsDisabled);
										unhighlightEntity(entity);
									}
								}, "RemoveEntityLockingJob", false, 0);
							}
						});
					}
					break;
				}
			}
		}

		/// <summary>
		/// Scans every entity that has both a feature registry and a work state, and keeps those
		/// that are upgradable and not under construction.
		/// </summary>
		private List<GameEntity> getUpgradableObjects()
		{
			List<GameEntity> list = new List<GameEntity>();
			ReadOnlyList<EntityHandle> aLL = Game2.Tweener.GetEntities(Game2.Tweener.GetComponentMask(new Type[]
			{
				typeof(FeatureCallbackRegistry),
				typeof(WorkStateComponent)
			}).GetBitSet());
			for (int i = 0; i < aLL.Count(); i++)
			{
				GameEntity entityComp = (GameEntity)(object)aLL.Get(i).GetEntity();
				if (isUpgradableObject(entityComp) && !EntityUtils.isUnderConstruction(entityComp))
				{
					list.Add(entityComp);
				}
			}
			return list;
		}

		private bool isUpgradableObject(EntityHandle entity)
		{
			FeatureCallbackRegistry handlerComponent = entity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (handlerComponent != null)
			{
				FeaturesMenuFeature featuresMenuFeature = handlerComponent.descriptor.getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
				if (featuresMenuFeature != null)
				{
					IndexedList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();
					for (int i = 0; i < featuresInMenu.Count(); i++)
					{
						FeatureBase featureBase = featuresInMenu.Get(i);
						// Same criteria as levelUpBuilding, but the level number is read from the
						// current level object.
						if (featureBase.getName() == SystemStrings.str_actorWork && featureBase.getMinLevel() <= LevelObject.getLevelObject().getLevelNum() && featureBase.getPresentationName().Contains("upgrade") && featureBase.checkSwitchVar())
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// For each production building with a running timer, a non-repeating timer is cancelled
		/// and its production actions are run at once, so the output arrives immediately.
		/// </summary>
		private void itemProductionBuildings()
		{
			List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(SystemStrings.str_itemProduction);
			for (int num = entitiesByName.Count - 1; num >= 0; num--)
			{
				GameEntity entityComp = entitiesByName[num];
				FeatureCallbackRegistry handlerComponent = entityComp.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
				if (handlerComponent != null)
				{
					FeatureBase feature = handlerComponent.descriptor.getFeature(SystemStrings.str_itemProduction);
					if (feature != null && feature.hasTimerTween(entityComp))
					{
						if (!feature.isTimerRepeatable())
						{
							feature.cancelTimerTween(entityComp);
						}
						feature.doActions(entityComp, null);
					}
				}
			}
		}

		private void createFlashOverResource(GameEntity entity)
		{
			// The pickup flash starts with all HSBA components at 0. It sits on the item's layer
			// at the effect dot, slightly in front (z −0.001), at half scale.
			GameEntity entityComp = Game2.Descriptors.createAndBindEntity(str_effectResPickupName, false);
			MeshAnimator meshAnimator = entityComp.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
			meshAnimator.rendererHolder.setHSBA(new Vector4(0f, 0f, 0f, 0f));
			meshAnimator.rendererHolder.updateShader();
			LayerComponent layerComponent = entityComp.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			LayerComponent layerComponent2 = entity.GetComponent<LayerComponent>(LayerComponent.LayerTypeId);
			layerComponent.SetLayerNumber(layerComponent2.GetLayerNumber());
			TransformComponent transformDataComponent = entityComp.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			UnitsManager.placeEntityAtDot(entityComp, str_effectDotName, entity, false, 0f, 0f, -0.001f);
			transformDataComponent.SetScale(0.5f, 0.5f);
			Game2.Descriptors.bindEntity(entityComp, null, true);
			Game2.Events.fireEvent(new EntityCreatedEvent(entityComp, null));
		}

		private void gatherItems()
		{
			List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(TaltedexStrings.str_gatherItem);
			for (int num = entitiesByName.Count - 1; num >= 0; num--)
			{
				gatherItem(entitiesByName[num]);
			}
		}

		/// <summary>
		/// Collects a single item at once: the queued work is cancelled, the work runs to
		/// completion, and the item's return-to-base feature runs. The resources gained are
		/// announced as coming from the first worker base.
		/// </summary>
		private void gatherItem(GameEntity entity)
		{
			if (EntityUtils.isUnderConstruction(entity))
			{
				return;
			}
			FeatureCallbackRegistry handlerComponent = entity.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (handlerComponent == null)
			{
				return;
			}
			Game2.GetCoreLogger(LogCategories.Debug)?.Log("gatherItem for item: " + EntityUtils.getEntityNameForLog(entity), Array.Empty<object>());
			FeatureBase feature = handlerComponent.descriptor.getFeature(SystemStrings.str_actorWork);
			if (feature != null && feature.getActionByType(SystemStrings.str_queueForWork) is QueueForWorkAction)
			{
				UnitWorkQueue.tryCancelWorkOnItem(entity);
			}
			// The cast requires the actorWork feature of every gather item to be an
			// ActorWorkFeature.
			ActorWorkFeature obj = (ActorWorkFeature)feature;
			obj.doActionsBeforeWorkTarget(entity, null);
			obj.unbind(entity);
			feature = handlerComponent.descriptor.getFeature(SystemStrings.str_workCompleted);
			if (feature != null)
			{
				feature.doActions(entity, null);
			}
			feature = handlerComponent.descriptor.getFeature(SystemStrings.str_returnedToBase);
			if (feature == null)
			{
				return;
			}
			createFlashOverResource(entity);
			feature.doActions(entity, null);
			// The resources-added event is fired only when the return feature changes variables
			// and the list of changed variables is not empty.
			ActionBase actionByType = feature.getActionByType(SystemStrings.str_changeVariables);
			if (actionByType == null)
			{
				return;
			}
			List<CalcVarBase> myVariables = ((ChangeVariablesAction)actionByType).myVariables;
			if (myVariables.Count <= 0)
			{
				return;
			}
			List<WorkerBaseFeature> workerBases = UnitWorkQueue.getWorkerBases(SystemStrings.str_worker);
			if (workerBases != null && workerBases.Count > 0)
			{
				Vector3 transPositionAtLevel = workerBases[0].myWorkerBaseEntity.GetComponent<TransformComponent>(TransformComponent.TransformComponentTypeId).Target().transform.position;
				Game2.Events.fireEvent(new ResourcesAddedEvent(myVariables, transPositionAtLevel));
			}
		}

		/// <summary>
		/// Sets the speed coefficient on the running timers of each production building and records
		/// the affected features. Their timerCoeff is also set, so later timers use the same speed;
		/// calling it with 1 restores normal speed.
		/// </summary>
		private void itemProductionSpeed(float coeff)
		{
			myFeaturesUnderBoostItemProductionSpeed.Clear();
			List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(SystemStrings.str_itemProduction);
			for (int num = entitiesByName.Count - 1; num >= 0; num--)
			{
				GameEntity entityComp = entitiesByName[num];
				FeatureCallbackRegistry handlerComponent = entityComp.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
				if (handlerComponent == null)
				{
					continue;
				}
				// The cast assumes that the production feature on these buildings is a
				// ProductionFeature. Both its item-production and auto-production timers are
				// adjusted.
				ProductionFeature productionFeature = (ProductionFeature)handlerComponent.descriptor.getFeature(SystemStrings.str_productionFeature);
				if (productionFeature != null)
				{
					WorkStateComponent workStateComponent = entityComp.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
					if (workStateComponent != null)
					{
						TimerTween timerTweenForFeature = FeatureBase.getTimerTweenForFeature(workStateComponent, productionFeature.myItemProductionId);
						if (timerTweenForFeature != null)
						{
							timerTweenForFeature.setSpeedCoeff(coeff);
						}
						timerTweenForFeature = FeatureBase.getTimerTweenForFeature(workStateComponent, productionFeature.myAutoProductionId);
						if (timerTweenForFeature != null)
						{
							timerTweenForFeature.setSpeedCoeff(coeff);
						}
					}
					if (!myFeaturesUnderBoostItemProductionSpeed.Contains(productionFeature))
					{
						myFeaturesUnderBoostItemProductionSpeed.Add(productionFeature);
					}
				}
				FeatureBase feature = handlerComponent.descriptor.getFeature(SystemStrings.str_itemProduction);
				if (feature != null)
				{
					WorkStateComponent workStateComponent2 = entityComp.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
					if (workStateComponent2 != null)
					{
						TimerTween timerTweenForFeature2 = FeatureBase.getTimerTweenForFeature(workStateComponent2, feature.id);
						if (timerTweenForFeature2 != null)
						{
							timerTweenForFeature2.setSpeedCoeff(coeff);
						}
					}
					if (!myFeaturesUnderBoostItemProductionSpeed.Contains(feature))
					{
						myFeaturesUnderBoostItemProductionSpeed.Add(feature);
					}
				}
			}
			for (int i = 0; i < myFeaturesUnderBoostItemProductionSpeed.Count; i++)
			{
				myFeaturesUnderBoostItemProductionSpeed[i].timerCoeff = coeff;
			}
		}

		/// <summary>
		/// Same as itemProductionSpeed, but for the autoproduction feature on the same labelled
		/// buildings.
		/// </summary>
		private void autoProductionSpeed(float coeff)
		{
			myFeaturesUnderBoostAutoProductionSpeed.Clear();
			List<GameEntity> entitiesByName = LabelComponent.GetEntitiesForLabel(SystemStrings.str_itemProduction);
			for (int num = entitiesByName.Count - 1; num >= 0; num--)
			{
				GameEntity entityComp = entitiesByName[num];
				FeatureCallbackRegistry handlerComponent = entityComp.GetComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
				if (handlerComponent == null)
				{
					continue;
				}
				FeatureBase feature = handlerComponent.descriptor.getFeature(SystemStrings.str_autoproduction);
				if (feature != null)
				{
					WorkStateComponent workStateComponent = entityComp.GetComponent<WorkStateComponent>(WorkStateComponent.TypeId);
					if (workStateComponent != null)
					{
						TimerTween timerTweenForFeature = FeatureBase.getTimerTweenForFeature(workStateComponent, feature.id);
						if (timerTweenForFeature != null)
						{
							timerTweenForFeature.setSpeedCoeff(coeff);
						}
					}
					if (!myFeaturesUnderBoostAutoProductionSpeed.Contains(feature))
					{
						myFeaturesUnderBoostAutoProductionSpeed.Add(feature);
					}
				}
			}
			for (int i = 0; i < myFeaturesUnderBoostAutoProductionSpeed.Count; i++)
			{
				myFeaturesUnderBoostAutoProductionSpeed[i].timerCoeff = coeff;
			}
		}

		public List<BoosterTimePair> getBoosterNamesAndTimes()
		{
			return myBoosterNamesAndTimes;
		}

		/// <summary>
		/// Returns the 1-based position in the sorted unlock list, or 0 when the booster is absent.
		/// Example: with [gather, runspeed], runspeed gives 2.
		/// </summary>
		public int getBoosterButtonIndex(Str boosterName)
		{
			for (int i = 0; i < myBoosterNamesAndTimes.Count; i++)
			{
				if (myBoosterNamesAndTimes[i].boosterName == boosterName)
				{
					return i + 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Remove-blockers and upgrade-production return 0 because they end by click or
		/// cancellation and not by timer; unknown names also return 0.
		/// </summary>
		public int getBoosterTimeInMilliseconds(Str boosterName)
		{
			switch (boosterName.String)
			{
			case "booster.gather":
				return BalanceValues.GetGatherBoosterTime();
			case "booster.remove.blockers":
			case "booster.upgrade.production":
				return 0;
			case "booster.runspeed":
				return BalanceValues.GetRunSpeedBoosterTime();
			case "booster.jobspeed":
				return BalanceValues.GetJobSpeedBoosterTime();
			case "booster.worker.runspeed":
				return BalanceValues.GetWorkerRunSpeedBoosterTime();
			case "booster.worker.jobspeed":
				return BalanceValues.GetWorkerJobSpeedBoosterTime();
			case "booster.worker.add":
				return BalanceValues.GetWorkerAddBoosterTime();
			case "booster.produce":
				return BalanceValues.GetProduceBoosterTime();
			case "booster.productionspeed":
				return BalanceValues.GetProductionSpeedBoosterTime();
			default:
				return 0;
			}
		}

		/// <summary>
		/// Puts every building on every layer into its upgraded state: switches animations to
		/// "work2", swaps spawning buildings to the forge animator, and runs spawn actions once. It
		/// returns true if anything was changed.
		/// </summary>
		public override bool upgradeAllBuildings()
		{
			bool result = false;
			for (int i = 0; i < Configuration.GetLayersNumber(); i++)
			{
				List<GameEntity> entities = getEntities(i);
				// Entities are visited in reverse; entities without a descriptor are skipped.
				for (int j = entities.Count - 1; j >= 0; j--)
				{
					GameEntity entityComp = entities[j];
					MeshAnimator mM = entityComp.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
					GameObjectDescriptor gameObjectDescriptor = Game2.Descriptors.getGameObjectDescriptor(entityComp);
					if (gameObjectDescriptor == null)
					{
						continue;
					}
					ActorWorkFeature actorWorkFeature = (ActorWorkFeature)gameObjectDescriptor.getFeature(SystemStrings.str_actorWork);
					if (actorWorkFeature != null && actorWorkFeature.getActionBeforeWorkTargetByType(SystemStrings.str_changeMeshAnimator) != null)
					{
						mM.setSequence(Str.create("work2"), SequenceSwitchType.Normal);
						result = true;
					}
					FeaturesMenuFeature featuresMenuFeature = (FeaturesMenuFeature)gameObjectDescriptor.getFeature(SystemStrings.str_featuresMenu);
					if (featuresMenuFeature != null)
					{
						IndexedList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();
						ActorWorkFeature actorWorkFeature2 = null;
						// Only the first menu entry whose type is exactly ActorWorkFeature is
						// used; subclasses do not match.
						for (int k = 0; k < featuresInMenu.Count(); k++)
						{
							if (featuresInMenu.Get(k).GetType() == typeof(ActorWorkFeature))
							{
								actorWorkFeature2 = (ActorWorkFeature)featuresInMenu.Get(k);
								break;
							}
						}
						if (actorWorkFeature2 != null)
						{
							if (actorWorkFeature2.getActionBeforeWorkTargetByType(SystemStrings.str_changeMeshAnimator) != null)
							{
								mM.setSequence(Str.create("work2"), SequenceSwitchType.Normal);
								result = true;
							}
							if (actorWorkFeature2.getActionBeforeWorkTargetByType(SystemStrings.str_createObject) != null)
							{
								// The old animator is hidden and a new forge animator is created
								// at the same position. The entity's color renderer is repointed
								// so color settings apply to the new one.
								Vector3 position = mM.transform.position;
								mM.setActive(false);
								mM = (MeshAnimator)AnimatorRegistry.createFromResource(Str.create("forge"), true, false, false);
								mM.setSequence(Str.create("work2"), SequenceSwitchType.Normal);
								mM.transform.position = position;
								result = true;
								entityComp.GetComponent<RendererColorSettings>(RendererColorSettings.TypeId).Renderer = mM.rendererHolder;
							}
						}
					}
					FeatureBase feature = gameObjectDescriptor.getFeature(SystemStrings.str_ownerspawn);
					if (feature != null)
					{
						CreateObjectAction createObjectAction = feature.getActionByType(SystemStrings.str_createObject) as CreateObjectAction;
						// Owner-spawn features fire only when they create at the character spawn
						// dot; item production fires only when it creates at the item spawn dot.
						// Both run with an empty completion callback.
						if (createObjectAction != null && createObjectAction.getDot() == SystemStrings.str_spawn_character)
						{
							createObjectAction.process(feature, entityComp, delegate
							{
							});
							result = true;
						}
					}
					feature = gameObjectDescriptor.getFeature(SystemStrings.str_itemProduction);
					if (feature == null)
					{
						continue;
					}
					CreateObjectAction createObjectAction2 = feature.getActionByType(SystemStrings.str_createObject) as CreateObjectAction;
					if (createObjectAction2 != null && createObjectAction2.getDot() == SystemStrings.str_spawn_item)
					{
						createObjectAction2.process(feature, entityComp, delegate
						{
						});
						result = true;
					}
				}
			}
			return result;
		}
	}
}
