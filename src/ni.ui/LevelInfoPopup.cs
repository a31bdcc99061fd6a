/*
 * Shows a hover popup over level entities that lists what working with the entity costs, whether
 * there are enough resources and workers, and what it produces or will provide. Hovering an
 * eligible entity calls showPopup, which stores the entity and asks PopupTiming to show it. The
 * show callback starts a recurring late-update job that calls updatePopupInfo. That method refills
 * pooled label and line rows through onUpdateInformation, sets the title and description, runs
 * layout and then moves the popup above the entity inside the camera view. myType picks which rows
 * are filled. Hiding also strips the blue selectors that were put on entities whose labels name
 * missing resources or worker roles; a static list shared by every instance tracks those labels.
 */
using Application;
using App.Events;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ni.ui {

	/// <summary>
	/// A container that is built once in onCreated and then reused for every hovered entity: rows
	/// are pooled, and only the texts, icons and position change between refreshes.
	/// </summary>
	public class LevelInfoPopup : NIContainer{
		/// <summary>
		/// Selects which first row onUpdateInformation builds and which description
		/// updateDescription picks: a list of everything required, a list of only the shortfalls,
		/// or the special-values text.
		/// </summary>
		public enum LevelInfoPopupType {
			NotEnoughSpecialValues,
			RequiredResourcesAndWorkers,
			NotEnoughResourcesAndWorkers
		}

		/// <summary>
		/// Localization key resolved through Game2.Platform.localize and placed after the
		/// whole-second counts in the production rows.
		/// </summary>
		private static readonly Str str_timeWordLocale = Str.create("%seconds%");
		/// <summary>
		/// Entity label that gets a selector when a missing non-resource variable also has its
		/// trader switch variable turned on.
		/// </summary>
		private static readonly Str str_tradetent = Str.create("tradetent");
		/// <summary>
		/// Static, so it is shared across instances: it holds every label that currently has a blue
		/// selector because of this popup, and each label is held at most once. Entries are added
		/// by highlighObjectWithLabel and cleared in one pass by
		/// removeSelectorsFromNotEnoughObjects.
		/// </summary>
		private static readonly List<Str> _selectedObjectsLabesList = new List<Str>();

		/// <summary>
		/// Pooled value rows; row i is drawn beside myLabels[i]. getLine grows the pool and nothing
		/// shrinks it; unused rows are emptied by updatePopupInfo before each refill.
		/// </summary>
		private readonly List<FormattedLine> myLines = new List<FormattedLine>();
		/// <summary>
		/// Pooled caption rows paired by index with myLines; getLabel grows the pool and
		/// updateInformation blanks every label past the last filled row.
		/// </summary>
		private readonly List<NITextContainer> myLabels = new List<NITextContainer>();
		
		//types of popup
		public LevelInfoPopupType myType = LevelInfoPopupType.RequiredResourcesAndWorkers;

		private static readonly Str str_TitleTextStyle = Str.create("LevelInfoPopupTitle");
		/// <summary>
		/// Style for amounts that are covered; it is public while the other styles here are
		/// private.
		/// </summary>
		public static readonly Str str_Green = Str.create("BrushtypeSemiboldNormalGreen32_OutlineDarkBrown");
		/// <summary>
		/// Style for amounts that are short, and for worker or resource shortfalls.
		/// </summary>
		private static readonly Str str_Red = Str.create("BrushtypeSemiboldNormalRed32_OutlineRed");
		/// <summary>
		/// Shared by the description text and by the production-time text in the provides and
		/// will-provide rows.
		/// </summary>
		private static readonly Str str_DescriptionStyle = Str.create("BrushtypeSemiboldBoldBrown27");
		private static readonly NITextAlignmentOptions descriptionTextAlignment = NITextAlignmentOptions.Center;
		private static readonly Str str_LabelStyle = Str.create("BrushtypeSemiboldBoldDarkBlue27");

		/// <summary>
		/// Holds the title, the lines container and the description; it is centred inside
		/// myContentHolder.
		/// </summary>
		private NIContainer myContent;

		/// <summary>
		/// Parent of every FormattedLine and of myLabelsContainer; its layout delegate stacks the
		/// lines to the right of the labels.
		/// </summary>
		private NIContainer myLinesContainer;
		/// <summary>
		/// Parent of every label row; its layout delegate stacks the labels from its top-left
		/// corner.
		/// </summary>
		private NIContainer myLabelsContainer;

		private NITextContainer myTitleHolder;
		private NITextContainer myDescriptorHolder;
		/// <summary>
		/// Sized by contentMinSize and myContent together, and placed between the topLeft and
		/// rightBottom spacers so the background keeps a margin.
		/// </summary>
		private NIContainer myContentHolder;

		/// <summary>
		/// One-shot refresh scheduled by requeueUpdate; it is kept here so a later call can cancel
		/// a pending one and hold only one at a time.
		/// </summary>
		private Job myFunctionJobTryUpdate;

		/// <summary>
		/// Fixed-size spacer at the popup's top-left corner; the content holder is laid out from
		/// its bottom-right corner.
		/// </summary>
		private NIContainer topLeft;
		/// <summary>
		/// Fixed-size child of the content holder, which keeps the holder from shrinking below this
		/// size when the texts are short.
		/// </summary>
		private NIContainer contentMinSize;
		/// <summary>
		/// Fixed-size spacer laid out after the content holder, giving the same margin on the right
		/// and bottom sides.
		/// </summary>
		private NIContainer rightBottom;

		/// <summary>
		/// Set by showPopup until its show callback has run; while set, reposition(false) does
		/// nothing, and reposition(true) still moves the popup.
		/// </summary>
		private bool myRepositionLock;

		/// <summary>
		/// The entity the popup describes. It stays set after hiding, and the hide handlers compare
		/// an event's root entity against it; when it is null, updatePopupInfo does nothing.
		/// </summary>
		protected GameEntity myLastEntity;
		/// <summary>
		/// Position passed to showPopup; the zero vector (the default) means "use the entity's
		/// transform" in getLastEntityPosition.
		/// </summary>
		private Vector3 myLastEntityPosition;
		/// <summary>
		/// Hover-enter ignores entities whose NameComponent type name equals this value.
		/// </summary>
		private static Str strSpot = Str.create("spot");

		/// <summary>
		/// Set by updateDescription on every refresh and reset to empty by clearPopup, so an entity
		/// without a FeatureCallbackRegistry shows no description.
		/// </summary>
		protected Str myDescription;
		/// <summary>
		/// Nine-slice background; a tail layout keeps it the same size as the popup after all other
		/// layouts have run.
		/// </summary>
		protected Multiline myMultilineBack;

		/// <summary>
		/// Recurring late-update job started in the show callback of showPopup and stopped by
		/// cancelUpdateDataJobs on every hide or new show.
		/// </summary>
		private Job myUpdateInfoPopupJob;

		/// <summary>
		/// Full refresh. It returns when there is no entity, empties every pooled line, refills
		/// rows and description, sets the title, and then runs layout before reposition, because
		/// reposition reads the window width and height that layout has just computed.
		/// </summary>
		private void updatePopupInfo() {
			// clearPopup returns true only when no entity is set; otherwise it may reset myType
			// and it empties the description.
			if (clearPopup()) {
				return;
			}

			//clear lines
			for (int i = 0; i < myLines.Count; i++) {
				// Lines only ever get icons and text appended, so without this clear a refresh
				// would add to the previous contents instead of replacing them.
				myLines[i].clear();
			}

			//update info
			updateInformation();

			//update texts
			myTitleHolder.Text.setText(myLastEntity.getLocalizedName(), "");
			myTitleHolder.applyAlignment();

			// Feature getters can return null; the text holder is given an empty string instead.
			if (myDescription == null) {
				myDescription = Str.Empty;
			}
			myDescriptorHolder.Text.setText(myDescription.String, "");
			myDescriptorHolder.applyAlignment();

			//do layout
			layout();

			//IMPORTANT: You must do layout first!!!
			reposition(true);
		}

		/// <summary>
		/// Places the popup above the entity's bounding box, centred on the entity horizontally and
		/// clamped to the camera. Example: entity x = 10 and window width 4 give x = 8 before
		/// clampX; y = entity y + bounds.max.y + window height.
		/// </summary>
		public void reposition(bool force = false) {
			if (!force && myRepositionLock) {
				return;
			}

			// Entities without a TransformComponent are not moved at all, so the popup stays where
			// it last was.
			TransformComponent colliderComponent = myLastEntity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			if (colliderComponent != null) {
				Vector3 pos = getLastEntityPosition();
				Bounds bounds;
				// A hotzone part, when present, defines the height the popup sits above; otherwise
				// the whole target's maximum bounds are used.
				if (colliderComponent.Target().hasPartType(PartTypeEnum.hotzone)) {
					bounds = colliderComponent.Target().calculateMaxAABBForPartType(PartTypeEnum.hotzone);
				} else {
					bounds = colliderComponent.Target().calculateMaxAABB();
				}
				float y = pos.y + bounds.max.y + getWindowHeight();

                // Keeps the current z so the popup stays in its draw depth.
                transform.position = new Vector3(clampX(pos.x - getWindowWidth()/2), clampY(y), transform.position.z);
                TransformDataComponent.SetPosition(transform.localPosition);
			}
		}

		/*this function removes selectors from the all active Entends which have was not enought resouce for me*/
		private void removeSelectorsFromNotEnoughObjects() {
			// Removes the selectors for every recorded label, then empties the shared list so the
			// next hover starts with no highlights.
			for (int i=0; i<_selectedObjectsLabesList.Count; i++) {
				SetSelectorByObjName.removeSelectorsFromEntitiesWithLabel(_selectedObjectsLabesList[i]);
			}
			_selectedObjectsLabesList.Clear();
		}

		/// <summary>
		/// The return value of onUpdateInformation is the number of rows used; labels from that
		/// index on are blanked so rows from an earlier, longer refresh do not stay visible.
		/// </summary>
		private void updateInformation() {
			int index = onUpdateInformation();
			for (int i = index; i < myLabels.Count; i++) {
				NITextContainer label = myLabels[i];
				label.Text.setText(string.Empty, "");
				label.applyAlignment();
			}
		}

		/// <summary>
		/// Fills rows in a fixed order, each at index filledLines, and counts a row only when its
		/// fill method reports that it drew something. The order is: cost/worker row, basic
		/// provides, production provides, older production provides, and then, for entities with a
		/// mesh-change action, the trader, will-provide and older will-provide rows. Returns 0 when
		/// the entity has no FeatureCallbackRegistry.
		/// </summary>
		protected virtual int onUpdateInformation(){
			//STEP 1 index to know how much we have used

			int filledLines = 0;

			FeatureCallbackRegistry gameObjectDescriptorComponent = myLastEntity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);

			if (gameObjectDescriptorComponent != null) {
				//START LINE 1
				ActorWorkFeature actorWorkFeature = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork) as ActorWorkFeature;
				// Costs come from ActorWorkFeature; BuyObjectFeature is used only when that list
				// is null or empty and its showCostInInfoPopup flag is set.
				List<CalcVarBase> costList = null;
				if (actorWorkFeature != null) {
					costList = actorWorkFeature.getCost();
				}

				if (costList == null || costList.Count == 0) {
					//try from another feature
					BuyObjectFeature f = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_buyObject) as BuyObjectFeature;
					if (f != null && f.showCostInInfoPopup) {
						costList = f.getCost();
					}
				}

				// In this mode row 0 is always taken, even when nothing is short, so the "not
				// enough" caption is shown with an empty line.
				if (myType == LevelInfoPopupType.NotEnoughResourcesAndWorkers) {
					fillLineNotEnoughResourcesAndWorkers(filledLines, costList, actorWorkFeature);
					filledLines++;
				} else if (myType == LevelInfoPopupType.RequiredResourcesAndWorkers) {
					// Variables tagged as invisible level-logic resources are dropped here, so
					// they never appear in the required row.
					List<CalcVarBase> costListWithoutInvisibleResources = getFilteredCostList(costList);

					// && binds tighter than ||: the row is built when there are visible costs, or
					// when the actor work feature has at least one role.
					if (costListWithoutInvisibleResources!=null && costListWithoutInvisibleResources.Count>0 || actorWorkFeature!=null && actorWorkFeature.getActorRoles().Count>0) {
						fillLineRequiredResourcesAndWorkers(filledLines, costListWithoutInvisibleResources, actorWorkFeature);
						filledLines++;
					}
				}
				//END LINE1

				//START DESCRIPTION INFO

				WorkStateComponent workState = myLastEntity.getComponent<WorkStateComponent>(WorkStateComponent.TypeId);
				// The description is chosen in every mode, whatever myType is.
				updateDescription(workState, actorWorkFeature, gameObjectDescriptorComponent);

				//END DESCRIPTION INFO

				if (myType == LevelInfoPopupType.RequiredResourcesAndWorkers) {
					//START LINE 3
					if (fillBasicResourceProvidesLine(gameObjectDescriptorComponent, filledLines)) {
						filledLines++;
					}
					//END LINE 3

					//START LINE 4
					if (gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_productionFeature) != null) {
						// The feature is fetched twice with the same key; the cast expects the
						// feature stored under str_productionFeature to be a ProductionFeature.
						if (fillResourcesProvidesLine(filledLines, (ProductionFeature)gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_productionFeature))) {
							filledLines++;
						}
					}
					// The older feature pair is checked on its own, so an entity with both a
					// ProductionFeature and these features can get two provides rows.
					if (gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_itemProduction)!=null || gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_autoproduction)!=null) {
						if (fillResourcesProvidesLineOLD(filledLines, gameObjectDescriptorComponent.descriptor)) {
							filledLines++;
						}
					}
					//END LINE 4

					if (actorWorkFeature != null) {

						// The descriptor for the state reached after work is found by the key
						// "descriptorName#sequence", with "$objName" added when an object name
						// exists; for example name A, sequence B and object name C give "A#B$C".
						ChangeMeshAnimator changeMeshAnimatorAction = actorWorkFeature.getActionBeforeWorkTargetByType(SystemStrings.str_changeMeshAnimator) as ChangeMeshAnimator;
						if (changeMeshAnimatorAction != null) {
							string path = gameObjectDescriptorComponent.descriptor.getName().String + "#" + changeMeshAnimatorAction.getSequence();
							if (!string.IsNullOrEmpty(gameObjectDescriptorComponent.descriptor.getObjName())) {
								path = path + "$" + gameObjectDescriptorComponent.descriptor.getObjName();
							}
							// When no descriptor matches that key, no will-provide rows are added.
							GameObjectDescriptor god = Game2.Descriptors.getGameObjectDescriptor(Str.create(path));
							if (god != null) {
								//START WILL PROVIDE TRADER
								if (fillWillProvideLineTrader(filledLines, god)) {
									filledLines++;
								}
								//END WILL PROVIDE TRADER
								//START WILL PROVIDE LINE
								if (fillWillProvideLine(filledLines, god)) {
									filledLines++;
								}
								//END WILL PROVIDE LINE
								//START WILL PROVIDE LINE
								if (fillWillProvideLineOLD(filledLines, god)) {
									filledLines++;
								}
								//END WILL PROVIDE LINE
							}
						}
					}
				}
			}
			// Equals the number of rows filled, which is also the first index that
			// updateInformation blanks.
			return filledLines;
		}

		/// <summary>
		/// Draws a "provides" row from the changeVariables action of a return-to-base feature,
		/// taken from the descriptor first and from the actor work feature's own one if the
		/// descriptor has none. Returns false when there is no such feature, it is hidden in
		/// popups, it has no changeVariables action, or that action has no variables.
		/// </summary>
		protected virtual bool fillBasicResourceProvidesLine(FeatureCallbackRegistry gameObjectDescriptorComponent, int filledLines) {
			ReturnToBaseFeature f = (ReturnToBaseFeature)gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_returnedToBase);
			if (f==null){
				ActorWorkFeature actorWorkFeature = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork) as ActorWorkFeature;
				if (actorWorkFeature != null){
					f = (ReturnToBaseFeature)actorWorkFeature.getReturnedToBaseFeature();
				}
			}

			if (f != null && !f.HideInPopup) {
				ActionBase action = f.getActionByType (SystemStrings.str_changeVariables);
				if (action != null) {
					List<CalcVarBase> costList = ((ChangeVariablesAction)action).myVariables;
					if (costList.Count > 0) {
						NITextContainer label = getLabel(filledLines);
						// The feature's presentation name, when set, replaces the default caption
						// key.
						if (!string.IsNullOrEmpty (f.getPresentationName())) {
							label.Text.setText (f.getPresentationName (), "");
						} else {
							label.Text.setText ("%resources_provides%", "");
						}
						label.applyAlignment ();
						FormattedLine line = getLine (filledLines);

						// Each variable adds its icon and then its value in green, so a list of
						// two variables shows icon, value, icon, value.
						for (int i = 0; i < costList.Count; i++) {
							CalcVarBase calcVarBase = costList[i];
							line.addIcon (calcVarBase);

							// float.ToString prints whole values without decimals, so 5 shows as
							// "5" and 2.5 as "2.5" under the current culture.
							float value = TypeConvert.asFloat (calcVarBase.getValue ());
							line.addText (value.ToString (), str_Green);

						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Collects cost and worker items first and then sorts them by the game's resource order,
		/// so resources and worker roles can interleave in the final row. As a side effect, any
		/// item that is short gets a blue selector on entities with its label.
		/// </summary>
		protected void fillLineRequiredResourcesAndWorkers(int filledLines, List<CalcVarBase> costListWithoutInvisibleResources, ActorWorkFeature actorWorkFeature) {
			//STEP 2 lets fill our dynamic labels
			NITextContainer label = getLabel(filledLines);
			label.Text.setText("%resources_required%", "");
			label.applyAlignment();

			//STEP 3 lets fill dynamic line
			List<LineItem> lineItemList = new List<LineItem>();
			FormattedLine line = getLine(filledLines);

			// Either part may be empty: a building that needs only workers gets a row of worker
			// icons alone.
			if (costListWithoutInvisibleResources != null && costListWithoutInvisibleResources.Count > 0) {
				addCostItems(costListWithoutInvisibleResources, lineItemList);
			}

			if (actorWorkFeature != null && actorWorkFeature.getActorRoles().Count > 0) {
				addActorItems(actorWorkFeature, lineItemList);
			}

			addToLine(line, lineItemList);
		}

		
		/// <summary>
		/// Shows only shortfalls, in red and unsorted: resources first, then worker roles. Unlike
		/// the required row, nothing is highlighted here.
		/// </summary>
		protected void fillLineNotEnoughResourcesAndWorkers(int filledLines, List<CalcVarBase> costList, ActorWorkFeature actorWorkFeature) {
			//STEP 2 lets fill our dynamic label
			NITextContainer label = getLabel(filledLines);
			label.Text.setText("%resources_not_enought%", "");
			label.applyAlignment();

			//STEP 3 lets filed dynamic line
			FormattedLine line = getLine(filledLines);
			addMissingCostInfoToLine(getNotEnoughResourcesList(costList), line);

			if (actorWorkFeature != null) {
				addMissingActorsInfoToLine(actorWorkFeature, line);
			}
		}

		/// <summary>
		/// Priority: a "descriptionText" value stored in the entity's work-state variables, then
		/// the actor work feature's special or normal description depending on myType, then the
		/// descriptor's own description.
		/// </summary>
		protected void updateDescription(WorkStateComponent workState, ActorWorkFeature actorWorkFeature, FeatureCallbackRegistry gameObjectDescriptorComponent) {
			if (workState != null && workState.Vars.get(SystemStrings.str_descriptionText) != null) {
				myDescription = (Str)workState.Vars.get(SystemStrings.str_descriptionText);
			} else if (actorWorkFeature != null) {
				if (myType == LevelInfoPopupType.NotEnoughSpecialValues) { 
					myDescription = actorWorkFeature.getSpecialDescription();
				} else {
					myDescription = actorWorkFeature.getDescription();
				}
			} else {
				myDescription = gameObjectDescriptorComponent.descriptor.getDescription();
			}
		}

		/// <summary>
		/// The variable's name doubles as an entity label. When a switch variable named "trader."
		/// followed by that name is on, the trade tent is highlighted as well.
		/// </summary>
		private static void highlightMissingRes(CalcVarBase resVar) {
			//highlight only not resources
			if (!Game2.MainLogic.isVariableTagged(resVar.getName(), SystemStrings.str_resource)) {
				highlighObjectWithLabel(resVar.getName());

				//highlight trader when its switch is on
				if (LogicHelper.checkSwitchVar(Str.create("trader."+resVar.getName().String))) {
					highlighObjectWithLabel(str_tradetent);
				}
			}
		}

		/// <summary>
		/// The shared list makes this idempotent: a label already highlighted is not given a second
		/// selector.
		/// </summary>
		private static void highlighObjectWithLabel(Str resName) {
			if (!_selectedObjectsLabesList.Contains(resName)) {
				SetSelectorByObjName.addSelectorsToEntitiesWithLabel(resName, SetSelectorByObjName.str_BlueSelector);
				_selectedObjectsLabesList.Add(resName);
			}
		}

		/// <summary>
		/// Always returns a new list, empty when the input is null or empty, so callers can read
		/// Count without a null check.
		/// </summary>
		protected static List<CalcVarBase> getFilteredCostList(List<CalcVarBase> resList) {
			List<CalcVarBase> tempcostList = new List<CalcVarBase>();

			if (resList != null && resList.Count > 0) {
				for (int i=0; i<resList.Count; i++) {
					CalcVarBase needToBuyRes = resList[i];
					if (!Game2.MainLogic.isVariableTagged(needToBuyRes.getName(), SystemStrings.str_levelLogicResourceInvisible)) {
						tempcostList.Add(needToBuyRes);
					}
				}
			}

			return tempcostList;
		}

		#region Add items to line

		/// <summary>
		/// Adds icon and red count only for roles with a positive shortfall. With the current mode
		/// visible, available workers are the total minus the locked ones; otherwise the
		/// free-worker count is used. Example: 3 required, 5 total and 4 locked give 1 available,
		/// so "2" is shown.
		/// </summary>
		private static void addMissingActorsInfoToLine(ActorWorkFeature actorWorkFeature, FormattedLine line) {
			List<Str> actorRoles = actorWorkFeature.getActorRoles();
			for (int i = 0; i < actorRoles.Count; ++i) {
				Str actorRole = actorWorkFeature.getActorRoles()[i];
				int workersAmount = actorWorkFeature.getWorkersAmount(actorRole);

				int missingWorkersAmount ;
				if (Game2.IsCurrentModeVisible()) {
					missingWorkersAmount = workersAmount - (UnitWorkQueue.getTotalWorkersCount(actorRoles[i]) - UnitWorkQueue.getWorkersLockedCount(actorRoles[i]));
				} else {
					missingWorkersAmount = workersAmount - UnitWorkQueue.getFreeWorkersCount(actorRole);
				}

				if (missingWorkersAmount > 0) {
					line.addIcon(LogicHelper.getIconName(actorRole));
					line.addText(missingWorkersAmount.ToString(), str_Red);
				}
			}
		}

		/// <summary>
		/// Invisible-tagged resources are filtered out again; each remaining shortfall is converted
		/// to int and formatted with StringUtils.formatInt.
		/// </summary>
		private static void addMissingCostInfoToLine(List<CalcVarBase> missingResourcesList, FormattedLine line) {
			List<CalcVarBase> costFilteredList = getFilteredCostList(missingResourcesList);

			for (int i = 0; i < costFilteredList.Count; ++i) {
				CalcVarBase resourceVariable = costFilteredList[i];
				line.addIcon(resourceVariable);
				int missingResourceValue = TypeConvert.asInt(resourceVariable.getValue());
				line.addText(StringUtils.formatInt(missingResourceValue), str_Red);
			}
		}

		/// <summary>
		/// Builds new float variables holding only the missing amount, for example a cost of 10
		/// with 4 in stock gives 6. Variables already covered are left out, and a null list gives
		/// an empty result.
		/// </summary>
		private List<CalcVarBase> getNotEnoughResourcesList(List<CalcVarBase> costList) {
			List<CalcVarBase> costListToBuy = new List<CalcVarBase>();
			if (costList != null) {
				for (int i = 0; i < costList.Count; ++i) {
					CalcVarBase costVar = costList[i];
					Str costVarName = costVar.getName();
					float costVarValue = TypeConvert.asFloat(costVar.getValue());
					float curVarValue = TypeConvert.asFloat(Game2.MainLogic.getVariable(costVarName).getValue());

					if (curVarValue < costVarValue) {
						costListToBuy.Add(new CalcVarFloat(costVarName, costVarValue - curVarValue));
					}
				}
			}
			return costListToBuy;
		}

		/// <summary>
		/// Each item whose icon name appears in the configured resource order gets that index as
		/// its position. Others keep int.MaxValue and so sort after all listed ones. List.Sort is
		/// not stable, so items with equal positions can change their relative order.
		/// </summary>
		private static void sortLineItem(List<LineItem> lineItemList) {
			Str[] iconList = Game2.GetBootManager().getGameDataModel().getResourcesOrder();

			for (int i = 0; i < lineItemList.Count; i++) {
				Str iconName = lineItemList[i].getIcon();
				int index = Array.IndexOf(iconList, iconName);
				if (index >= 0) {
					lineItemList[i].positionInLine = index;
				}
			}
			lineItemList.Sort();
		}

		/// <summary>
		/// Sorting happens here, so callers may add cost and actor items in any order.
		/// </summary>
		private static void addToLine(FormattedLine line, List<LineItem> lineItemList) {
			sortLineItem(lineItemList);
			for (int i = 0; i < lineItemList.Count; i++) {
				LineItem item = lineItemList[i];
				line.addIcon(LogicHelper.getIconName(item.getIcon()));
				line.addText(item.getValue(), item.getFontColor());
			}
		}

		/// <summary>
		/// Every role adds an item showing the full required count: red when total minus locked
		/// workers is below it, green otherwise. This check is the same in every mode. A short role
		/// is highlighted; a covered role that was highlighted earlier has its selectors removed.
		/// </summary>
		private static void addActorItems(ActorWorkFeature actorWorkFeature, List<LineItem> lineItemList) {
			List<Str> actorRoles = actorWorkFeature.getActorRoles();

			for (int i = 0; i < actorRoles.Count; ++i) {
				Str actorRole = actorWorkFeature.getActorRoles()[i];
				int workersAmount = actorWorkFeature.getWorkersAmount(actorRole);

				if (UnitWorkQueue.getTotalWorkersCount(actorRoles[i]) - UnitWorkQueue.getWorkersLockedCount(actorRoles[i]) < workersAmount) {
					lineItemList.Add(new LineItem(actorRole, workersAmount.ToString(), str_Red));

					highlighObjectWithLabel (actorRole);
				}
				else {
					if (_selectedObjectsLabesList.Contains(actorRole)) {
						SetSelectorByObjName.removeSelectorsFromEntitiesWithLabel(actorRole);
					}
					lineItemList.Add(new LineItem(actorRole, workersAmount.ToString(), str_Green));
				}
			}
		}

		/// <summary>
		/// Each cost becomes an item showing the full required value: red, and highlighted through
		/// highlightMissingRes, when the current variable is lower; green otherwise.
		/// </summary>
		private static void addCostItems(List<CalcVarBase> costList, List<LineItem> lineItemList) {
			for (int i = 0; i < costList.Count; ++i) {
				CalcVarBase resVar = costList[i];

				float varValue = TypeConvert.asFloat(resVar.getValue());
				float curVarValue = TypeConvert.asFloat(Game2.MainLogic.getVariable(resVar.getName()).getValue());

				if (curVarValue < varValue) {
					lineItemList.Add(new LineItem(resVar.getName(), varValue.ToString(), str_Red));
					highlightMissingRes(resVar);
				}
				else {
					lineItemList.Add(new LineItem(resVar.getName(), varValue.ToString(), str_Green));
				}
			}
		}

		/// <summary>
		/// Builds a "provides" row from the entity's live timers of its ProductionFeature.
		/// Auto-produced values come from the feature itself, and item values come from the
		/// produced item's return-to-base variables. A stream with no values has its time set to 0
		/// so it is not shown, and the row appears only when at least one time is non-zero.
		/// </summary>
		protected bool fillResourcesProvidesLine(int lineIndex, ProductionFeature productionFeature) {
			List<CalcVarBase> autoProductionList = productionFeature.myAutoProductionVariables;
			float autoProductionTimeInSeconds = productionFeature.getAutoTimerTweenTimeInSeconds(myLastEntity);

			List<CalcVarBase> itemProductionList = new List<CalcVarBase>();
			float itemProductionTimeInSeconds = productionFeature.getItemTimerTweenTimeInSeconds(myLastEntity);
			getVariablesForProducedItem(Game2.Descriptors.getDescriptor(productionFeature.getItemProductionItemName()), itemProductionList);
			if (NIMathUtils.notZero(autoProductionTimeInSeconds) && autoProductionList.Count == 0) {
				autoProductionTimeInSeconds = 0;
			}
			if (itemProductionList.Count == 0) {
				itemProductionTimeInSeconds = 0;
			}

			if (NIMathUtils.notZero(itemProductionTimeInSeconds) || NIMathUtils.notZero(autoProductionTimeInSeconds)) {
				NITextContainer label = getLabel(lineIndex);
				label.Text.setText("%resources_provides%", "");
				label.applyAlignment();

				// Only the first variable of each list is shown; the icon is from the auto stream
				// when its time is positive, otherwise from the item stream.
				CalcVarBase resVar = autoProductionTimeInSeconds>0 ? autoProductionList[0] : itemProductionList[0];
				FormattedLine line = getLine(lineIndex);
				line.addIcon(resVar);

				string timeWord = Game2.Platform.localize(str_timeWordLocale);

				string resourceProductionStr;
				// Times are cast to int, which drops the fraction: auto value 5 every 30.7 s and
				// item value 2 every 60 s give "5 (30 <seconds>) + 2 (60 <seconds>)".
				if (autoProductionTimeInSeconds>0 && itemProductionTimeInSeconds>0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ") + " + itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				} else if (autoProductionTimeInSeconds > 0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ")";
				} else {
					resourceProductionStr = itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				}

				line.addText(resourceProductionStr, str_DescriptionStyle);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same row as fillResourcesProvidesLine, but for the older separate autoproduction and
		/// itemProduction features: times come from the entity's timers with those names, and
		/// values from tryAddAutoProductionValue and tryAddItemProductionValue.
		/// </summary>
		protected bool fillResourcesProvidesLineOLD(int lineIndex, GameObjectDescriptor gameObjectDescriptor) {
			List<CalcVarBase> autoProductionList = new List<CalcVarBase>();
			float autoProductionTimeInSeconds = myLastEntity.getTimerTweenTimeInSeconds(SystemStrings.str_autoproduction);
			tryAddAutoProductionValue(gameObjectDescriptor, autoProductionList);

			List<CalcVarBase> itemProductionList = new List<CalcVarBase>();
			float itemProductionTimeInSeconds = myLastEntity.getTimerTweenTimeInSeconds(SystemStrings.str_itemProduction);
			tryAddItemProductionValue(gameObjectDescriptor, itemProductionList);
			// The values lists are what decide visibility: a running timer with no values behind
			// it counts as zero.
			if (autoProductionList.Count == 0) {
				autoProductionTimeInSeconds = 0;
			}
			if (itemProductionList.Count == 0) {
				itemProductionTimeInSeconds = 0;
			}

			if (NIMathUtils.notZero(itemProductionTimeInSeconds) || NIMathUtils.notZero(autoProductionTimeInSeconds)) {
				NITextContainer label = getLabel(lineIndex);
				label.Text.setText("%resources_provides%", "");
				label.applyAlignment();

				CalcVarBase resVar = autoProductionTimeInSeconds>0 ? autoProductionList[0] : itemProductionList[0];
				FormattedLine line = getLine(lineIndex);
				line.addIcon(resVar);

				string timeWord = Game2.Platform.localize(str_timeWordLocale);

				string resourceProductionStr;
				if (autoProductionTimeInSeconds>0 && itemProductionTimeInSeconds>0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ") + " + itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				} else if (autoProductionTimeInSeconds > 0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ")";
				} else {
					resourceProductionStr = itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				}

				line.addText(resourceProductionStr, str_DescriptionStyle);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Describes what the descriptor reached after work will produce, using the configured
		/// periods and not live timers. Periods are in milliseconds and are scaled by the role's
		/// production-time coefficient when that is positive. Example: 45000 ms with coefficient
		/// 0.5 gives 22.5 s, shown as 22.
		/// </summary>
		protected bool fillWillProvideLine(int lineIndex, GameObjectDescriptor gameObjectDescriptor) {
			ProductionFeature productionFeature = (ProductionFeature)gameObjectDescriptor.getFeature(SystemStrings.str_productionFeature);
			if (productionFeature == null) {
				return false;
			}

			List<CalcVarBase> autoProductionList;
			float autoProductionTimeInSeconds = 0;

			List<CalcVarBase> itemProductionList = new List<CalcVarBase>();
			float itemProductionTimeInSeconds = 0;

			autoProductionTimeInSeconds = productionFeature.autoProductionPeriod/1000f;
			autoProductionList = productionFeature.myAutoProductionVariables;
			itemProductionTimeInSeconds = productionFeature.itemProductionPeriod/1000f;

			float coeff = GameplayCoefficientsManager.getProductionTimeCoefficient(gameObjectDescriptor.getRole());
			if (coeff > 0) {
				autoProductionTimeInSeconds *= coeff;
				itemProductionTimeInSeconds *= coeff;
			}

			// Item values come from the return-to-base variables of the descriptor that the
			// production feature names as its item.
			getVariablesForProducedItem(Game2.Descriptors.getDescriptor(productionFeature.getItemProductionItemName()), itemProductionList);
			if (NIMathUtils.notZero(autoProductionTimeInSeconds) && autoProductionList.Count == 0) {
				autoProductionTimeInSeconds = 0;
			}
			if (itemProductionList.Count == 0) {
				itemProductionTimeInSeconds = 0;
			}

			if (NIMathUtils.notZero(itemProductionTimeInSeconds) || NIMathUtils.notZero(autoProductionTimeInSeconds)) {
				NITextContainer label = getLabel(lineIndex);
				label.Text.setText("%will_provide%", "");
				label.applyAlignment();

				CalcVarBase resVar = autoProductionTimeInSeconds>0 ? autoProductionList[0] : itemProductionList[0];
				FormattedLine line = getLine(lineIndex);
				line.addIcon(resVar);

				string timeWord = Game2.Platform.localize(str_timeWordLocale);

				string resourceProductionStr;
				if (autoProductionTimeInSeconds>0 && itemProductionTimeInSeconds>0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ") + " + itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				} else if (autoProductionTimeInSeconds > 0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ")";
				} else {
					resourceProductionStr = itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				}

				line.addText(resourceProductionStr, str_DescriptionStyle);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds an icon-only row from the valid features of a features menu, after removing
		/// entries whose presentation name contains "upgrade", "demolish", "send" or
		/// "questbuilding". Returns false when there is no menu or nothing remains.
		/// </summary>
		protected bool fillWillProvideLineTrader(int lineIndex, GameObjectDescriptor gameObjectDescriptor) {
			FeaturesMenuFeature trader = (FeaturesMenuFeature)gameObjectDescriptor.getFeature(SystemStrings.str_featuresMenu);
			if (trader != null) {
				List<FeatureBase> featureBases = trader.getValidFeatures();
				//remove features that are not provided goods
				for (int i=featureBases.Count-1; i>=0; i--) {
					string presentationName = featureBases[i].getPresentationName();
					if (presentationName.Contains("upgrade") || presentationName.Contains("demolish") || presentationName.Contains("send") || presentationName.Contains("questbuilding")) {
						featureBases.RemoveAt(i);
					}
				}

				if (featureBases.Count>0) {
					NITextContainer label = getLabel(lineIndex);
					label.Text.setText("%will_provide%", "");
					label.applyAlignment();

					FormattedLine line = getLine(lineIndex);
					for (int l=0; l<featureBases.Count; l++) {
						// Each remaining feature adds one small custom icon and no text.
						line.addIcon (UIUtils.getCustomSmallIconName(featureBases[l].getIconName()));
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Will-provide row for the older feature pair. Times are the features' getTime values in
		/// milliseconds divided by 1000. The production coefficient scales both times, but only
		/// when an itemProduction feature exists.
		/// </summary>
		protected bool fillWillProvideLineOLD(int lineIndex, GameObjectDescriptor gameObjectDescriptor) {
			List<CalcVarBase> autoProductionList = new List<CalcVarBase>();
			float autoProductionTimeInSeconds = 0;
			FeatureBase autoProductionFeature = gameObjectDescriptor.getFeature(SystemStrings.str_autoproduction);
			if (autoProductionFeature != null) {
				autoProductionTimeInSeconds = autoProductionFeature.getTime()/1000f;
			}
			tryAddAutoProductionValue(gameObjectDescriptor, autoProductionList);

			List<CalcVarBase> itemProductionList = new List<CalcVarBase>();
			float itemProductionTimeInSeconds = 0;
			FeatureBase itemProductionFeature = gameObjectDescriptor.getFeature(SystemStrings.str_itemProduction);
			if (itemProductionFeature != null) {
				itemProductionTimeInSeconds = itemProductionFeature.getTime()/1000f;

				float coeff = GameplayCoefficientsManager.getProductionTimeCoefficient(gameObjectDescriptor.getRole());
				if (coeff > 0) {
					autoProductionTimeInSeconds *= coeff;
					itemProductionTimeInSeconds *= coeff;
				}
			}
			tryAddItemProductionValue(gameObjectDescriptor, itemProductionList);
			// As in the other production rows, a stream with no values behind it is treated as
			// having no time.
			if (autoProductionList.Count == 0) {
				autoProductionTimeInSeconds = 0;
			}
			if (itemProductionList.Count == 0) {
				itemProductionTimeInSeconds = 0;
			}

			if (NIMathUtils.notZero(itemProductionTimeInSeconds) || NIMathUtils.notZero(autoProductionTimeInSeconds)) {
				NITextContainer label = getLabel(lineIndex);
				label.Text.setText("%will_provide%", "");
				label.applyAlignment();

				CalcVarBase resVar = autoProductionTimeInSeconds>0 ? autoProductionList[0] : itemProductionList[0];
				FormattedLine line = getLine(lineIndex);
				line.addIcon(resVar);

				string timeWord = Game2.Platform.localize(str_timeWordLocale);

				string resourceProductionStr;
				if (autoProductionTimeInSeconds>0 && itemProductionTimeInSeconds>0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ") + " + itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				} else if (autoProductionTimeInSeconds > 0) {
					resourceProductionStr = autoProductionList[0].getValue() + " (" + (int)autoProductionTimeInSeconds + " " + timeWord + ")";
				} else {
					resourceProductionStr = itemProductionList[0].getValue() + " (" + (int)itemProductionTimeInSeconds + " " + timeWord + ")";
				}

				line.addText(resourceProductionStr, str_DescriptionStyle);
				return true;
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Builds the fixed hierarchy once. A nine-slice background sits under spacer,
		/// content-holder and spacer containers; the content holds the title, the lines container
		/// and the description, stacked top to bottom; labels and lines are pooled later by
		/// getLabel and getLine. Layouts are registered here and run by layout().
		/// </summary>
		private void createControls() {
			drawGizmos(Color.magenta);

			myMultilineBack = BaseObject.createObject<Multiline>();
			myMultilineBack.name = "myMultilineBack";
			myMultilineBack.setTexture(Str.create("Textures/ui/level/messagebarbg2"));
			myMultilineBack.size_x = 3;
			myMultilineBack.size_y = 3;
			myMultilineBack.myWidths = new float[]{0f, 0.69f, 0f, 0.69f};
			myMultilineBack.myHeights = new float[]{0f, 0.6f, 0f, 0.6f};
			myMultilineBack.myUVX = new float[]{0f, 0.5f, 0.5f, 1f};
			myMultilineBack.myUVY = new float[]{0f, 0.4285714f, 0.5714286f, 1f};
			myMultilineBack.buildMesh();
			myMultilineBack.applyModifications();
			// Added first so it sits under the other children; its size is set by the tail layout
			// at the end.
			addChild(myMultilineBack, Vector3.zero, true);


			//growing up and right
			topLeft = BaseObject.createObject<NIContainer>();
			topLeft.name = "topLeft";
			topLeft.setWindowWidth(0.32f);
			topLeft.setWindowHeight(0.28f);
			topLeft.drawGizmos(Color.black);
			addChild(topLeft, new Vector3(), false);

			//holder of info
			myContentHolder = BaseObject.createObject<NIContainer>();
			myContentHolder.name = "myContentHolder";
			myContentHolder.drawGizmos(Color.black);
			addChild(myContentHolder, new Vector3(), false);

			//growing down and left
			rightBottom = BaseObject.createObject<NIContainer>();
			rightBottom.name = "rightBottom";
			rightBottom.setWindowWidth(0.32f);
			rightBottom.setWindowHeight(0.28f);
			rightBottom.drawGizmos(Color.black);
			addChild(rightBottom, new Vector3(), false);



			//just a limit size
			contentMinSize = BaseObject.createObject<NIContainer>();
			contentMinSize.name = "contentMinSize";
			contentMinSize.setWindowWidth(1.44f);
			contentMinSize.setWindowHeight(0.72f);
			contentMinSize.drawGizmos(Color.cyan);
			// Gives the content holder a minimum size, so a popup with short texts still has this
			// footprint.
			myContentHolder.addChild(contentMinSize, new Vector3(), false);

			//holder for content
			myContent = BaseObject.createObject<NIContainer>();
			myContent.name = "myContent";
			myContent.drawGizmos(Color.yellow);
			myContentHolder.addChild(myContent, new Vector3(), false);

			myTitleHolder = BaseObject.createObject<NITextContainer>();
			myTitleHolder.name = "myTitleHolder";
			myTitleHolder.HeightStep = 0.36f;
			myTitleHolder.drawGizmos(Color.magenta);
			TextObjectTMP textObject = myTitleHolder.Text;
			textObject.setFontStyle(str_TitleTextStyle);
			textObject.setTextAsIs(string.Empty);
			textObject.drawGizmos(Color.red);
			myTitleHolder.initSize();

			myDescriptorHolder = BaseObject.createObject<NITextContainer>();
			myDescriptorHolder.name = "myDescriptorHolder";
			myDescriptorHolder.HeightStep = 0.36f;
			textObject = myDescriptorHolder.Text;
			textObject.setAlignment(descriptionTextAlignment);
			textObject.setFontStyle(str_DescriptionStyle);
			textObject.setTextAsIs(string.Empty);
			textObject.drawGizmos(Color.green);
			myDescriptorHolder.initSize();

			myContent.addChild(myTitleHolder, new Vector3(), false);
			myContent.addChild(myDescriptorHolder,new Vector3(), false);

			myLinesContainer = BaseObject.createObject<NIContainer>();
			myLinesContainer.name = "myLinesContainer";
			myLinesContainer.drawGizmos(Color.blue);

			myLabelsContainer = BaseObject.createObject<NIContainer>();
			myLabelsContainer.name = "myLabelsContainer";
			myLabelsContainer.drawGizmos(Color.black);

			// Centres the content inside the holder, so content smaller than contentMinSize sits
			// in the middle of the background.
			myContentHolder.addLayout(new CenterCenterLayout(myContent, myContentHolder, Anchor.CENTER));

			// Vertical order: title at the top, the rows under the title, and the description
			// under the rows.
			myContent.addLayout(new CenterTopLayout(myTitleHolder, myContent));
			myContent.addLayout(new CenterBottomLayout(myLinesContainer, myTitleHolder));
			myContent.addLayout(new CenterBottomLayout(myDescriptorHolder, myLinesContainer));

			// Each layout pass restacks every pooled label, so labels created by getLabel after
			// this point are placed too: the first at the container's top-left and each later one
			// anchored to the previous label.
			myLabelsContainer.addLayout(new LayoutDelegate(delegate() {
				for (int i=0; i<myLabels.Count; i++) {
					if (i>0) {
						Anchor.PlaceRightBottom(myLabels[i].getAlignmentHolder(), myLabels[i-1].getAlignmentHolder(), 0, 0, Anchor.TOP_RIGHT);
					} else {
						Anchor.PlaceLeftTop(myLabels[i].getAlignmentHolder(), myLabelsContainer.getAlignmentHolder(), 0, 0, Anchor.TOP_LEFT);
					}
				}
			}));

			// The first line is placed to the right of the labels container's top, and each later
			// line under the previous one, so line i lines up with label i.
			myLinesContainer.addLayout(new LayoutDelegate(delegate() {
				for (int i=0; i<myLines.Count; i++) {
					if (i>0) {
						Anchor.PlaceLeftBottom(myLines[i].getAlignmentHolder(), myLines[i-1].getAlignmentHolder(), 0, 0, Anchor.TOP_LEFT);
					} else {
						Anchor.PlaceRightTop(myLines[i].getAlignmentHolder(), myLabelsContainer.getAlignmentHolder(), 0, 0, Anchor.TOP_LEFT);
					}
				}
			}));

			// The labels container is a child of the lines container, so the lines are laid out
			// relative to it.
			myLinesContainer.addChild(myLabelsContainer, Vector3.zero, false);
			myContent.addChild(myLinesContainer, Vector3.zero, false);





			// Outer frame: spacer at the top-left, content holder from its bottom-right, and the
			// second spacer from the holder's bottom-right, which gives equal margins on all
			// sides.
			addLayout(new LeftTopLayout(topLeft, this));
			addLayout(new RightBottomLayout(myContentHolder, topLeft));
			addLayout(new RightBottomLayout(rightBottom, myContentHolder));

			// A tail layout, so the background is sized after every other layout has set the
			// popup's final size.
			addTailLayout(new SameSizeAs(myMultilineBack, this));
		}

		/// <summary>
		/// Returns the pooled line at index, or creates a new one at the end of the pool. Callers
		/// pass consecutive indices starting at 0, so a new line always lands at the index asked
		/// for.
		/// </summary>
		protected FormattedLine getLine(int index) {
			if (index < myLines.Count) {
				return myLines[index];
			}

			FormattedLine line = BaseObject.createObject<FormattedLine>();
			line.name = "line" + myLines.Count;
			line.drawGizmos(Color.green);
			line.setCalcVars(myLinesContainer);
			myLinesContainer.addChild(line, Vector3.zero, false);
			myLines.Add(line);
			return line;
		}

		/// <summary>
		/// Same pooling as getLine for captions: a new label gets the label style, an empty text
		/// and the row height step before it is added to the labels container.
		/// </summary>
		protected NITextContainer getLabel(int index) {
			if (index < myLabels.Count) {
				return myLabels[index];
			}

			NITextContainer label = BaseObject.createObject<NITextContainer>();
			label.name = "label" + myLabels.Count;
			label.drawGizmos(Color.green);
			label.HeightStep = 0.36f;
			label.setCalcVars(myLabelsContainer);
			label.Text.setFontStyle(str_LabelStyle);
			label.Text.setTextAsIs(string.Empty);
			label.initSize();
			label.applyAlignment();

			myLabelsContainer.addChild(label, Vector3.zero, false);
			myLabels.Add(label);
			return label;
		}

		/// <summary>
		/// Subscribes to level, hover, click, window, pause and entity events. Most handlers act
		/// only while myListenEvents is true, which is set on level load when the game is not
		/// paused and cleared on unload. The hide handlers compare the event's root entity with
		/// myLastEntity. Controls are created after base.onCreated.
		/// </summary>
		protected override void onCreated() {
			listenEvents<LevelLoadedEvent>(delegate(LevelLoadedEvent evt) {
				enablePopup(!Game2.IsPaused());
				cleanUp();
				// Pause is read again after cleanUp, so a level that loads paused keeps events
				// ignored until the next load.
				myListenEvents = !Game2.IsPaused();
			});
			listenEvents<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) {
				cleanUp();
				myListenEvents = false;
			});
			listenEvents<EntityHoverEnterEvent>(delegate(EntityHoverEnterEvent evt) {
				if (myListenEvents && evt.entity != null) {
					//handle enter game object event
					NameComponent sc = evt.entity.getComponent<NameComponent>(NameComponent.TypeId);
					if (sc != null) {
						// Spots, decor, locked decor, entities marked in the work queue and
						// entities under construction never open the popup; an eligible hover
						// always starts in the required mode.
						if (sc.TypeName() != strSpot 
                            && !sc.IsDecor()
                            && !sc.isDecorLocked 
                            && !UnitWorkQueue.isEntityMarked(evt.entity)
                            && !evt.entity.isUnderConstruction()) {
							myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
							showPopup(evt.entity);
						}
					}
				}
			});

			// A check mark on the shown entity hides the popup at once.
			listenEvents<CheckMarkEvent>(delegate(CheckMarkEvent evt) {
				if (myListenEvents) {
					if (myLastEntity == evt.targetEntity.getRootEntity()) {
						hidePopup(true);
					}
				}
			});

			// Any window being added hides the popup at once, whichever entity it shows.
			listenEvents<WindowAddedEvent>(delegate(WindowAddedEvent evt) {
				if (myListenEvents) {
					hidePopup(true);
				}
			});

			// Hover leave uses an unforced hide, so PopupTiming can apply its hide delay.
			listenEvents<EntityHoverLeaveEvent>(delegate(EntityHoverLeaveEvent evt) {
				if (myListenEvents && evt.entity != null) {
					if (myLastEntity == evt.entity.getRootEntity()) {
						hidePopup(false);
					}
				}
			});

			listenEvents<EntityBindActionEvent>(delegate(EntityBindActionEvent evt) {
				if (myListenEvents) {
					// Only an unbind (myIsBind false) of the shown entity hides the popup.
					if (!evt.myIsBind && myLastEntity == evt.myEntity.getRootEntity()) {
						hidePopup(true);
					}
				}
			});

			listenEvents<EntityChangedEvent>(delegate(EntityChangedEvent evt) {
				if (myListenEvents) {
					if (myLastEntity == evt.Entity) {
						hidePopup(true);
					}
				}
			});

			listenEvents<EntityShowHideEvent>(delegate(EntityShowHideEvent evt) {
				if (myListenEvents) {
					if (myLastEntity == evt.myEntity.getRootEntity()) {
						hidePopup(true);
					}
				}
			});

			// Does not check myListenEvents: pausing or resuming always updates the enabled flag
			// and hides at once.
			listenEvents<PauseChangedEvent>(delegate(PauseChangedEvent evt) {
				enablePopup(!GameTime.IsPaused());
				hidePopup(true);
			});

			// Clicking the shown entity recomputes myType from the current stock. Any click on an
			// unmarked entity schedules a one-shot refresh, while a click on a marked entity hides
			// the popup without forcing.
			listenEvents<EntityClickEvent>(delegate(EntityClickEvent evt) {
				if (!UnitWorkQueue.isEntityMarked(evt.myEntity)) {
					if (myListenEvents) {
						if (myLastEntity == evt.myEntity.getRootEntity()) {
							setPopupType();
						}
					}

					requeueUpdate();
                }else{
                    hidePopup(false);
                }
			});


            CalcVarBase tutorialVar = Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive);
			// While the tutorial variable is above 0, showing is disabled. This shares the flag
			// with enablePopup, so whichever writes last wins: a value of 1 disables and 0 enables
			// again.
			ulong tutorialVarListenerId = tutorialVar.addValueListener (delegate(CalcVarBase calcVar, float oldValue, float newValue) {
				myIsShowEnabled = TypeConvert.asFloat(newValue) <= 0;
			});

			// Removes the tutorial listener and stops timing and highlights when the popup is
			// destroyed.
			addDestroyHandler(delegate() {
				tutorialVar.removeValueListener(tutorialVarListenerId);
				cleanUp();
			});

			// Created before createControls and before any show can run, since showPopup,
			// hidePopup and cleanUp all call into it.
			myPopupTiming = new PopupTiming(this, Configuration.GetLevelInfoPopupShowTimeout(), Configuration.GetLevelInfoPopupHideTimeout(), 0.1f);

			base.onCreated();

			setCalcVars(null);
			createControls();
		}

		/// <summary>
		/// Cancels any pending one-shot refresh and schedules a new one, so repeated clicks lead to
		/// a single update.
		/// </summary>
		public void requeueUpdate() {
			if (myFunctionJobTryUpdate != null) {
				Game2.UpdateLoop.cancelJob(myFunctionJobTryUpdate);
				myFunctionJobTryUpdate = null;
			}

			myFunctionJobTryUpdate = Game2.UpdateLoop.addJob(100, new VoidCallback(delegate() {
				if (isActive()) {
					// While PopupTiming locks updates, the job returns before it cancels itself,
					// so it stays registered and is not dropped.
					if (myPopupTiming.LockUpdates) {
						return;
					}
					updatePopupInfo();
		        }

				// The job cancels itself after running once, and the field is cleared so
				// requeueUpdate knows nothing is pending.
				Game2.UpdateLoop.cancelJob(myFunctionJobTryUpdate);
				myFunctionJobTryUpdate = null;
			}), "123", true, 0);
		}

		/// <summary>
		/// Adds the variables of the autoproduction feature's changeVariables action to the list.
		/// Returns false, adding nothing, when the feature or the action is missing.
		/// </summary>
		private static bool tryAddAutoProductionValue(GameObjectDescriptor gameObjectDescriptor, List<CalcVarBase> resourcesList) {
			FeatureBase autoProductionFeature = gameObjectDescriptor.getFeature(SystemStrings.str_autoproduction);
			if(autoProductionFeature != null) {
				ChangeVariablesAction changeVariablesAction = autoProductionFeature.getActionByType(SystemStrings.str_changeVariables) as ChangeVariablesAction;
				if (changeVariablesAction != null) {
					resourcesList.AddRange(changeVariablesAction.myVariables);
					return true ;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the first createObject action of itemProduction whose dot is spawn_item or
		/// spawn_food, and looks up the produced object's descriptor by role name, sequence (work0
		/// when empty) and object name. It then adds that descriptor's return-to-base variables.
		/// Only the first matching action is ever looked at.
		/// </summary>
		private static bool tryAddItemProductionValue(GameObjectDescriptor gameObjectDescriptor, List<CalcVarBase> resourcesList) {
			FeatureBase itemProductionFeature = gameObjectDescriptor.getFeature(SystemStrings.str_itemProduction);
			if (itemProductionFeature != null) {
				List<ActionBase> createObjectActions = itemProductionFeature.getActionsByType(SystemStrings.str_createObject);
				for (int i =0; i < createObjectActions.Count; i++) {
					CreateObjectAction action = createObjectActions[i] as CreateObjectAction;
					if (action.getDot() == SystemStrings.str_spawn_item || action.getDot() == SystemStrings.str_spawn_food) {
						Str productionItem = Game2.Descriptors.getDescriptor(action.getRole()).getName();
						Str productionItemSequence = action.getSequence();
						if (Str.isNullOrEmpty(productionItemSequence)) {
							productionItemSequence = SystemStrings.str_work0;
						}
						GameObjectDescriptor god = Game2.Descriptors.getGameObjectDescriptor(productionItem, productionItemSequence, action.getObjName());
						if (getVariablesForProducedItem(god, resourcesList)) {
							return true;
						}

						break;
					}
				}

			}
			return false;
		}
		
		/// <summary>
		/// Adds the descriptor's return-to-base changeVariables variables and returns true only
		/// when there was at least one; a null descriptor gives false.
		/// </summary>
		private static bool getVariablesForProducedItem(GameObjectDescriptor god, List<CalcVarBase> resourcesList) {
			if (god != null) {
				FeatureBase returnedToBaseFeature = god.getFeature(SystemStrings.str_returnedToBase);
				if (returnedToBaseFeature != null) {
					ActionBase action = returnedToBaseFeature.getActionByType (SystemStrings.str_changeVariables);
					if (action != null) {
						List<CalcVarBase> costList = ((ChangeVariablesAction)action).myVariables;
						if (costList.Count > 0) {
							resourcesList.AddRange (costList);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True unless the actor work feature's visible costs exceed current stock or a role is
		/// short of workers. An entity without a FeatureCallbackRegistry or without actor work
		/// counts as having enough. BuyObjectFeature costs are not checked here.
		/// </summary>
		protected bool isEnoughResourcesAndWorkersToWorkWithMyLastEntity() {
			bool notEnoughResource = false;
			bool notEnoughWorkers = false;

			FeatureCallbackRegistry gameObjectDescriptorComponent = myLastEntity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (gameObjectDescriptorComponent != null) {
				ActorWorkFeature actorWorkFeature = (ActorWorkFeature)gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork);
				if (actorWorkFeature != null) {
					// 1st - Check resources
					List<CalcVarBase> costList = getFilteredCostList(actorWorkFeature.getCost());

					for (int i = 0; i < costList.Count; i++) {
						// Any single resource below its cost is enough to fail; the loop stops at
						// the first one.
						if (TypeConvert.asFloat(Game2.MainLogic.getVariable(costList[i].getName()).getValue()) < TypeConvert.asFloat(costList[i].getValue())) {
							notEnoughResource = true;
							break;
						}
					}

					// 2nd - Check workers
					List<Str> actorRoles = actorWorkFeature.getActorRoles();
					for (int i = 0; i < actorRoles.Count; ++i) {
						// Empty role names are skipped. The two worker counts match the ones used
						// in addMissingActorsInfoToLine, so the mode chosen here agrees with the
						// shortfall row.
						if (!Str.isNullOrEmpty(actorRoles[i])) {
							if (Game2.IsCurrentModeVisible()) {
								if (UnitWorkQueue.getTotalWorkersCount(actorRoles[i]) - UnitWorkQueue.getWorkersLockedCount(actorRoles[i]) < actorWorkFeature.getWorkersAmount(actorRoles[i])) {
									notEnoughWorkers = true;
									break;
								}
							} else {
								if (UnitWorkQueue.getFreeWorkersCount(actorRoles[i]) < actorWorkFeature.getWorkersAmount(actorRoles[i])) {
									notEnoughWorkers = true;
									break;
								}
							}
						}
					}
				}
			}

			return !notEnoughResource && !notEnoughWorkers;
		}

		/// <summary>
		/// True when the actor work feature reports enough special values or the entity has no
		/// actor work; false when the entity has no FeatureCallbackRegistry.
		/// </summary>
		private bool isEnoughSpecialVariables() {
			FeatureCallbackRegistry gameObjectDescriptorComponent = myLastEntity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (gameObjectDescriptorComponent != null) {
				ActorWorkFeature actorWorkFeature = (ActorWorkFeature)gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork);
				if (actorWorkFeature != null) {
					if (actorWorkFeature.isEnoughSpecialValues()) {
						return true;
					}
				} else {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Special values are checked first, so an entity short of both special values and
		/// resources shows the special description rather than the shortfall row.
		/// </summary>
		public void setPopupType() {
			if (!isEnoughSpecialVariables()) {
				myType = LevelInfoPopupType.NotEnoughSpecialValues;
			} else {
				if (isEnoughResourcesAndWorkersToWorkWithMyLastEntity()) {
					myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
				} else {
					myType = LevelInfoPopupType.NotEnoughResourcesAndWorkers;
				}
			}
		}

		/// <summary>
		/// Only an actor work feature that reports itself as not popup-visible suppresses the
		/// popup; every other entity can show it.
		/// </summary>
		public bool popupMustBeHidden(GameEntity entity) {
			FeatureCallbackRegistry gameObjectDescriptorComponent = entity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
			if (gameObjectDescriptorComponent != null) {
				ActorWorkFeature actorWorkFeature = gameObjectDescriptorComponent.descriptor.getFeature(SystemStrings.str_actorWork) as ActorWorkFeature;
				if (actorWorkFeature != null) {
					if (!actorWorkFeature.isPopupVisible()) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Destroys the timing state and then forces a hide, which also stops the refresh job and
		/// removes highlights.
		/// </summary>
		private void cleanUp() {
			myPopupTiming.destroy();

			hidePopup(true);
		}

		/// <summary>
		/// The enabled flag is checked again here, because it can change between queueing a show
		/// and the timed show running.
		/// </summary>
		public virtual void showNow() {
			if (myIsShowEnabled) {
				setActive(true);
			}
		}

		public virtual void hideNow() {
			setActive(false);
		}

		/// <summary>
		/// Written by enablePopup on level load and pause changes, and by the tutorial variable
		/// listener; the last writer decides.
		/// </summary>
		private bool myIsShowEnabled = false;

		public void enablePopup(bool isEnabled) {
			myIsShowEnabled = isEnabled;
		}

		/// <summary>
		/// Gate for most event handlers; only LevelLoadedEvent and LevelUnLoadedEvent change it.
		/// </summary>
		bool myListenEvents = false;
		/// <summary>
		/// Applies the configured show and hide delays; showPopup and hidePopup go through it
		/// instead of changing visibility directly.
		/// </summary>
		private PopupTiming myPopupTiming = null;

		/// <summary>
		/// Callback form of hideNow handed to PopupTiming for both queued hides and shows.
		/// </summary>
		private void _hidePopup() {
			hideNow();
		}

		/// <summary>
		/// Stops the refresh job and queues the hide; forcedHide and hideTimeOut (-1 by default)
		/// are passed on to PopupTiming. Selectors are removed right away, before any hide delay
		/// ends.
		/// </summary>
		public void hidePopup(bool forcedHide=false, int hideTimeOut=-1) {
			cancelUpdateDataJobs();

			myPopupTiming.queueHidePopup(forcedHide, _hidePopup, hideTimeOut);

			removeSelectorsFromNotEnoughObjects();
		}

		/// <summary>
		/// Does nothing while showing is disabled or the entity's actor work hides popups.
		/// Otherwise it records the entity and position, locks repositioning and queues the show.
		/// The show callback starts the recurring refresh, refreshes once, unlocks, and activates
		/// the popup.
		/// </summary>
		public void showPopup(GameEntity entity, Vector3 position = new Vector3(), int showTimeOut=-1) {
			if (!myIsShowEnabled) {
				return;
			}

			if (popupMustBeHidden(entity)) {
				return;
			}

			// Stops a refresh that would otherwise keep drawing the previous entity until the new
			// show callback runs.
			cancelUpdateDataJobs();

			myLastEntityPosition = position;
			myLastEntity = entity;

			myRepositionLock = true;

			myPopupTiming.queueShowPopup(delegate() {

				// The update period comes from configuration; the first refresh happens at once on
				// the next line, so the popup is filled before it becomes visible.
				myUpdateInfoPopupJob = Game2.LateUpdateLoop.addJob(Configuration.GetLevelInfoPopupUpdateTime(), new VoidCallback(infoPopupUpdater), "UpdateInfoPopupJob", true, 0);
				updatePopupInfo();

				myRepositionLock = false;
				showNow();

			}, _hidePopup, showTimeOut, false);

		}

		/// <summary>
		/// Named method form of updatePopupInfo, passed as the recurring job's callback.
		/// </summary>
		private void infoPopupUpdater() {
			updatePopupInfo();
		}

		/// <summary>
		/// Safe to call when no job is running; the field is cleared so a later call does nothing.
		/// </summary>
		private void cancelUpdateDataJobs() {
			if (myUpdateInfoPopupJob != null) {
				Game2.LateUpdateLoop.cancelJob(myUpdateInfoPopupJob);
				myUpdateInfoPopupJob = null;
			}
		}

		/// <summary>
		/// Returns true only when no entity is set. Otherwise a shortfall or special-values mode
		/// turns back into the required mode once everything is covered; nothing here switches the
		/// other way. The description is also emptied.
		/// </summary>
		private bool clearPopup() {
			if (myLastEntity == null) {
				return true;
			}

			if (isEnoughResourcesAndWorkersToWorkWithMyLastEntity() && isEnoughSpecialVariables()) {
				myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
			}

			myDescription = Str.Empty;
			return false;
		}

		/// <summary>
		/// The zero vector means "not given", so an explicit position exactly at the origin also
		/// falls back to the entity's transform, or to the origin when there is no transform.
		/// </summary>
		private Vector3 getLastEntityPosition() {
			if (myLastEntityPosition != new Vector3()) {
				return myLastEntityPosition;
			}

			TransformComponent cc = myLastEntity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
			return cc != null ? cc.Target().transform.position : Vector3.zero;
		}

		/// <summary>
		/// Keeps the popup's left edge between the camera's left edge and its right edge minus the
		/// popup width. Example: edges -10 and 10, width 4, x = 8 gives min(8, 6) = 6, then max(6,
		/// -10) = 6.
		/// </summary>
		private float clampX(float x) {
			return Mathf.Max(Mathf.Min(x, CameraUtils.getRightTopPoint().x - getWindowWidth()), CameraUtils.getLeftTopPoint().x);
		}

		/// <summary>
		/// Only the top is capped to the camera; nothing limits how low the popup can be placed.
		/// </summary>
		private float clampY(float y) {
			return Mathf.Min(y, CameraUtils.getRightTopPoint().y);
		}

		/// <summary>
		/// One icon-and-value pair of the required row, with its text style. It sorts by
		/// positionInLine, which starts at int.MaxValue so unlisted items go last.
		/// </summary>
		public class LineItem : IComparable<LineItem>  {
			readonly Str icon;
			readonly string value;
			readonly Str fontColour;

			public int positionInLine = int.MaxValue;

			public LineItem(Str iconName, string value, Str fontColour) {
				icon = iconName;
				this.value = value;
				this.fontColour = fontColour;
			}

			public Str getIcon() {
				return icon;
			}

			public string getValue() {
				return value;
			}

			public Str getFontColor() {
				return fontColour;
			}

			/// <summary>
			/// Orders by ascending positionInLine; equal positions compare as 0, so their final
			/// order depends on List.Sort.
			/// </summary>
			public int CompareTo(LineItem other) {
				if (positionInLine > other.positionInLine) {
					return 1;
				}
				else if (positionInLine < other.positionInLine) {
					return -1;
				}
				return 0;
			}
		}
	}
}
