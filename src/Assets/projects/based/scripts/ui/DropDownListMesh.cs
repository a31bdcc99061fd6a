/*
 * Mesh-based drop-down: onCreated builds a header with the selected text and a show-list button on
 * a background plane and, when listSize is above zero, a fixed pool of listSize row buttons with
 * two scroll buttons on a list plane below it. initialize stores the item list and resets
 * selection and scrolling. setupDropdownList maps the row pool onto the items starting at
 * myFirstVisibleItemIndex. Row clicks, the mouse wheel and setSelectedItem all go through
 * setSelectedItemIndex and then setupDropdownList. initialize must run before selection, wheel or
 * scroll input, because those read myAllItems, which stays null until then.
 */
using System;
using System.Collections.Generic;
using ni.events;
using UnityEngine;
using TMPro;
using ni.game.based;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.utils.mesh;
using ni.utils.str;
using ni.utils.material;
using Application;
using App.Trees;
using Callbacks;

namespace ni.game.based.ui {

	public class DropDownListMesh : BaseObject {

		/// <summary>
		/// Receives the row's position in the pool (0 to listSize - 1), not the item index;
		/// setupDropdownList calls it only for rows that currently show an item.
		/// </summary>
		public delegate void OnSetupListItemDelegate(int index, NIButtonMesh button);

		[SerializeField] private Str buttonShowList = null;
		private NIButtonMesh myButtonShowList = null;

		[SerializeField] private Str buttonList = null;

		[SerializeField] private Str buttonScrollUp = null;
		private NIButtonMesh myButtonScrollUp = null;
		[SerializeField] private Str buttonScrollDown = null;
		private NIButtonMesh myButtonScrollDown = null;
		/// <summary>
		/// Number of pooled rows; with 0 no list, row or scroll objects are created, and showList
		/// does nothing while myList is null.
		/// </summary>
		[SerializeField] private int listSize;
		[SerializeField] private float componentWidth;
		[SerializeField] private BaseObject myList = null;

		private List<Str> myAllItems;

		protected List<NIButtonMesh> myDropdownListButtons = new List<NIButtonMesh>();
		protected List<TextObjectTMP> myListButtonTexts = new List<TextObjectTMP>();

		private Str myText = Str.Empty;
		/// <summary>
		/// Index into myAllItems of the current choice; the row showing it is disabled by
		/// setupDropdownList.
		/// </summary>
		private int mySelectedItemIndex;
		/// <summary>
		/// Item shown in row 0; the scroll code keeps it within 0 to Count - listSize, so the last
		/// row stays filled when there are enough items.
		/// </summary>
		private int myFirstVisibleItemIndex;
		/// <summary>
		/// True: the list toggles, closes after a pick and closes on outside clicks. False: the
		/// list stays open and the show button only reopens it.
		/// </summary>
		[SerializeField] private bool isHideList = true;
		[SerializeField] private Str fontStyle;
		private TextObjectTMP myDropdownText;

		private Callback mySelectItemDelegate;
		private OnSetupListItemDelegate mySetupItemButtonDelegate;
		private IListenerHolder myClickEventListener;

		protected override void onCreated() {
			base.onCreated();

			myButtonShowList = createObject<NIButtonMesh>(null, true);
			myButtonShowList.name = "ButtonShowList";
			myButtonShowList.setMesh(buttonShowList);
			// With isHideList false this is always showList(true), which also scrolls back to the
			// top; with it true, the list opens when inactive and closes when active.
			myButtonShowList.addListener(btn => {showList(!isHideList || !myList.isActive());});
			myButtonShowList.setOnMouseWheelDelegate(onWheel);

			// Current selection
			myDropdownText = createObject<TextObjectTMP>(null, true);
			myDropdownText.name = "DropdownText";
			TransformUtils.Scale(myDropdownText.getRectTransform(), 1f);
			myDropdownText.setAlignment("Left");
			myDropdownText.setFontStyle(fontStyle);
			// Placeholder text, replaced by the first item in initialize.
			setDropdownText("DropdownText");
			// Main Background
			BaseObject back = createObject<BaseObject>(null, true);
			back.name = "MainBlock";
			// Half of componentWidth and half of the button height are passed, matching the
			// centred offsets used when children are placed below.
			MeshUtils.createPlaneMesh(back, componentWidth / 2, myButtonShowList.getBoundsSize().y / 2);
			back.GetComponent<MeshRenderer>().material.shader = MaterialUtils.shaderHSBA;
			addChild(back);
			back.addChild(myDropdownText, new Vector3(0.6f - componentWidth/2, 0, -0.01f));
			// Right-aligns the show button: x = (W - bw) / 2 puts its right edge at W / 2; for W =
			// 4 and bw = 1, x = 1.5, so it spans 1 to 2.
			back.addChild(myButtonShowList, new Vector3((componentWidth - myButtonShowList.getBoundsSize().x) / 2, 0, -0.02f));
			// List (for show mode)
			if (listSize > 0) {
				for (var i = 0; i < listSize; i++) {
					var button = createObject<NIButtonMesh>(null, true);
					button.name = "ListButton" + i;
					button.setMesh(buttonList);
					// Stretches each row so its width equals componentWidth whatever the mesh's
					// own width.
					button.transform.localScale = TransformUtils.Scale(button.transform.localScale, componentWidth / button.getBoundsSize().x);
					// Captures a per-iteration copy of the row number; adding
					// myFirstVisibleItemIndex at click time turns it into the item index under the
					// current scroll.
					var index = i;
					button.addListener(btn => {
						setSelectedItemIndex(myFirstVisibleItemIndex + index);
						// In show mode the list stays open, so the rows are refreshed to move the
						// disabled row to the new selection.
						if (isHideList) {
							showList(false);
						} else {
							setupDropdownList();
						}
						if (mySelectItemDelegate != null) {
							mySelectItemDelegate();
						}
					});
					myDropdownListButtons.Add(button);
					var buttonText = createObject<TextObjectTMP>(null, true);
					buttonText.name = "ListText" + i;
					TransformUtils.Scale(buttonText.getRectTransform(), 1f);
					buttonText.setAlignment("Left");
					buttonText.setFontStyle(fontStyle);
					buttonText.getRectTransform().pivot = new Vector2(0, 0.5f);
					buttonText.setText("ListText" + i, "");
					myListButtonTexts.Add(buttonText);
				}
				myList = createObject<BaseObject>(null, true);
				myList.name = "List";
				// Half of the total list height; the list is placed at -headerHalf - height, so
				// its top edge meets the header's bottom edge.
				var height = listSize * myDropdownListButtons[0].getBoundsSize().y / 2;
				MeshUtils.createPlaneMesh(myList, componentWidth / 2, height);
				myList.GetComponent<MeshRenderer>().material.shader = MaterialUtils.shaderHSBA;
				addChild(myList, new Vector3(0, -myButtonShowList.getBoundsSize().y / 2 - height, -0.01f));
				for (var i = 0; i < listSize; i++) {
					var button = myDropdownListButtons[i];
					var buttonText = myListButtonTexts[i];
					// Row centres step down from the top edge: with 5 rows of height 1, height is
					// 2.5, row 0 sits at 2.0 and row 4 at -2.0.
					var y = height - i * button.getBoundsSize().y - button.getBoundsSize().y / 2;
					myList.addChild(button, new Vector3(0, y, -0.01f));
					myList.addChild(buttonText, new Vector3(0.15f - componentWidth/2, y, -0.02f));
				}
				myButtonScrollDown = createObject<NIButtonMesh>(null, true);
				myButtonScrollDown.name = "ButtonScrollDown";
				myButtonScrollDown.setMesh(buttonScrollDown);
				myButtonScrollDown.addListener(btn => {
					// Scroll down
					if (myFirstVisibleItemIndex < myAllItems.Count - myDropdownListButtons.Count) {
						myFirstVisibleItemIndex++;
						setupDropdownList();
					}
				});
				myList.addChild(myButtonScrollDown, new Vector3(componentWidth / 2 - myButtonScrollDown.getBoundsSize().x / 2, -height + myButtonScrollDown.getBoundsSize().y / 2, -0.02f));
				
				myButtonScrollUp = createObject<NIButtonMesh>(null, true);
				myButtonScrollUp.name = "ButtonScrollUp";
				myButtonScrollUp.setMesh(buttonScrollUp);
				myButtonScrollUp.addListener(btn => {
					// Scroll up
					if (myFirstVisibleItemIndex > 0) {
						myFirstVisibleItemIndex--;
						setupDropdownList();
					}
				});
				myList.addChild(myButtonScrollUp, new Vector3(componentWidth / 2 - myButtonScrollDown.getBoundsSize().x / 2, height - myButtonScrollDown.getBoundsSize().y / 2, -0.02f));
			}

			showList(!isHideList);

			// Acts only in hide mode; clicks that hit the show button or the list's box collider
			// are ignored, and any other click closes the list.
			myClickEventListener = listenEvents<MouseClickEvent>(evt => {
				if (!isHideList) return;
				RaycastHit hitInfo;
				if (Game2.Windows.hasCollision(myButtonShowList.getCollider(), out hitInfo)) return;
				if (Game2.Windows.hasCollision(TransformUtils.GetComponent<BoxCollider>(myList), out hitInfo)) return;
				showList(false);
			});
		}

		/// <summary>
		/// Read-only drops the outside-click listener and hides the show button so the list cannot
		/// be opened. Undoing it re-creates the same listener only when none exists, so repeated
		/// calls do not stack listeners.
		/// </summary>
		public void setReadOnly(bool value = true) {
			if (value) {
				if (myClickEventListener != null) {
					myClickEventListener.unlisten();
					myClickEventListener = null;
				}
				myButtonShowList.setActive(false);
			} else {
				if (myClickEventListener == null) {
					myClickEventListener = listenEvents<MouseClickEvent>(evt => {
						if (!isHideList) return;
						RaycastHit hitInfo;
						if (Game2.Windows.hasCollision(myButtonShowList.getCollider(), out hitInfo)) return;
						if (Game2.Windows.hasCollision(TransformUtils.GetComponent<BoxCollider>(myList), out hitInfo)) return;
						showList(false);
					});
				}
				myButtonShowList.setActive(true);
			}
		}

		/// <summary>
		/// A negative wheel steps toward later items, a positive one toward earlier items. With
		/// select-on-scroll enabled, the selection moves by one and the window scrolls only when
		/// the selection leaves it. Without it, only the open list's window scrolls. Both modes
		/// stop at the ends of the selected index range.
		/// </summary>
		private void onWheel(float mouseWheel) {
			if (mouseWheel < 0) {
				if (mySelectedItemIndex < myAllItems.Count-1) {
					if (Configuration.GetDropDownListMeshSelectOnScroll()) {
						setSelectedItemIndex(mySelectedItemIndex + 1);
						if (myList != null && myList.isActiveDeeply()) {
							// With 5 rows and first index 0, moving the selection from 4 to 5
							// equals 0 + 5, so the first index becomes 1 and item 5 lands in the
							// last row.
							if (myFirstVisibleItemIndex < myAllItems.Count - myDropdownListButtons.Count && mySelectedItemIndex == myFirstVisibleItemIndex + myDropdownListButtons.Count) {
								myFirstVisibleItemIndex++;
							}
							setupDropdownList();
						}
						if (mySelectItemDelegate != null) {
							mySelectItemDelegate();
						}
					} else {
						if (myList != null && myList.isActiveDeeply()) {
							if (myFirstVisibleItemIndex < myAllItems.Count - myDropdownListButtons.Count) {
								myFirstVisibleItemIndex++;
							}
							setupDropdownList();
						}
					}
				}
			} else if (mouseWheel > 0) {
				if (mySelectedItemIndex > 0) {
					if (Configuration.GetDropDownListMeshSelectOnScroll()) {
						setSelectedItemIndex(mySelectedItemIndex - 1);
						if (myList != null && myList.isActiveDeeply()) {
							// The selection stepped to one above the top row, so the window moves
							// up by one to keep it visible.
							if (myFirstVisibleItemIndex > 0 && mySelectedItemIndex + 1 == myFirstVisibleItemIndex) {
								myFirstVisibleItemIndex--;
							}
							setupDropdownList();
						}
						if (mySelectItemDelegate != null) {
							mySelectItemDelegate();
						}
					} else {
						if (myList != null && myList.isActiveDeeply()) {
							if (myFirstVisibleItemIndex > 0) {
								myFirstVisibleItemIndex--;
							}
							setupDropdownList();
						}
					}
				}
			}
		}

		/// <summary>
		/// The text's position is reset on every call.
		/// </summary>
		public void setDropdownText(string text) {
			myDropdownText.setTextAsIs(text);
			myDropdownText.transform.localPosition = new Vector3(0.6f - componentWidth/2, 0, -0.01f);
		}

		public Str getSelectedItem() {
			return myText;
		}

		/// <summary>
		/// Items not found by IndexOf are ignored. A found item is scrolled into row 0 when
		/// possible, otherwise to the last full window: with 10 items and 5 rows, item 2 gives
		/// first index 2 and item 8 gives 5. The select callback is not fired.
		/// </summary>
		public void setSelectedItem(Str item) {
			var itemIndex = myAllItems.IndexOf(item);
			if (itemIndex > -1) {
				setSelectedItemIndex(itemIndex);
				if (itemIndex < myAllItems.Count - myDropdownListButtons.Count) {
					myFirstVisibleItemIndex = itemIndex;
				} else {
					myFirstVisibleItemIndex = myAllItems.Count - myDropdownListButtons.Count;
					if (myFirstVisibleItemIndex < 0) {
						myFirstVisibleItemIndex = 0;
					}
				}
				setupDropdownList();
			}
		}

		public int getSelectedItemIndex() {
			return mySelectedItemIndex;
		}

		/// <summary>
		/// The list indexer throws for indexes out of range or before initialize; the rows are not
		/// refreshed and the select callback is not fired here.
		/// </summary>
		public void setSelectedItemIndex(int index) {
			mySelectedItemIndex = index;
			myText = myAllItems[mySelectedItemIndex];
			setDropdownText(myText.String);
		}

		public Str getItem(int index) {
			return myAllItems[index];
		}

		public List<Str> getAllItems() {
			return myAllItems;
		}

		/// <summary>
		/// These overloads all convert their input to a List&lt;Str&gt; and pass it to the
		/// List&lt;Str&gt; version.
		/// </summary>
		public void initialize(List<string> allItems) {
			var allItemsStr = new List<Str>();
			for (var i = 0; i < allItems.Count; i++) {
				allItemsStr.Add(Str.create(allItems[i]));
			}
			initialize(allItemsStr);
		}

		public void initialize(string[] allItems) {
			var allItemsStr = new List<Str>();
			for (var i = 0; i < allItems.Length; i++) {
				allItemsStr.Add(Str.create(allItems[i]));
			}
			initialize(allItemsStr);
		}

		public void initialize(IndexedList<Str> allItems) {
			initialize(allItems.CopyTo(new List<Str>()));
		}

		public void initialize(Str[] allItems) {
			initialize(new List<Str>(allItems));
		}

		/// <summary>
		/// Keeps the passed list itself, so later changes to it show through getAllItems and
		/// getItem. With an empty list, myText keeps its previous value.
		/// </summary>
		public void initialize(List<Str> allItems) {
			myAllItems = allItems;
			myFirstVisibleItemIndex = 0;
			mySelectedItemIndex = 0;
			setupDropdownList();
			if (myAllItems.Count > 0) {
				myText = getItem(mySelectedItemIndex);
			}
			setDropdownText(myText.String);
		}

		public void setOnSelectItemDelegate(Callback selectItemDelegate) {
			mySelectItemDelegate = selectItemDelegate;
		}

		/// <summary>
		/// Opening resets scrolling to the top and refreshes the rows even when this object is not
		/// deeply active, but it activates the list only when it is. The hover collider and update
		/// registration are paired with their removal on close.
		/// </summary>
		public void showList(bool isVisible) {
			if (myList != null) {
				if (isVisible) {
					if (isActiveDeeply()) {
						myList.setActive(true);
						myList.registerHoverCollider(TransformUtils.GetComponent<BoxCollider>(myList), null);
						myList.registerForUpdates();
					}
					myFirstVisibleItemIndex = 0;
					setupDropdownList();
				} else {
					myList.setActive(false);
					myList.clearHoverCollider();
					myList.unRegisterForUpdates();
				}
			}
		}

		/// <summary>
		/// The buttonList field is stored under the key "buttonForList"; _unSerializeImpl reads the
		/// same key.
		/// </summary>
		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);
			serializer.add("buttonShowList", buttonShowList);
			serializer.add("buttonScrollUp", buttonScrollUp);
			serializer.add("buttonScrollDown", buttonScrollDown);
			serializer.add("fontStyle", fontStyle);
			serializer.add("buttonForList", buttonList);
			serializer.add("componentWidth", componentWidth);
			serializer.add("listSize", listSize);
			serializer.add("hideList", isHideList);
		}

		/// <summary>
		/// The base is called with false so that onCreated runs once, here, after these fields are
		/// loaded, since it builds everything from them; the defaults are width 0.1, 5 rows and
		/// hide mode.
		/// </summary>
		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate) {
			base._unSerializeImpl(serializer, false);
			buttonShowList = serializer.getStr("buttonShowList");
			buttonScrollUp = serializer.getStr("buttonScrollUp");
			buttonScrollDown = serializer.getStr("buttonScrollDown");
			fontStyle = serializer.getStr("fontStyle");
			buttonList = serializer.getStr("buttonForList");
			componentWidth = serializer.getFloat("componentWidth", 0.1f);
			listSize = serializer.getInt("listSize", 5);
			isHideList = serializer.getBool("hideList", true);
			if (callOnCreate) {
				onCreated();
			}
		}

		public void setOnSetupItemButtonDelegate(OnSetupListItemDelegate setupListItemDelegate) {
			mySetupItemButtonDelegate = setupListItemDelegate;
		}

		/// <summary>
		/// Rebuilds the row view from the current state. The selected item's row is disabled, but
		/// none when the selection lies outside the window. Rows past the end of the list are
		/// hidden. Visible rows get their item text, have that text realigned to the row's y, and
		/// are passed to the setup delegate.
		/// </summary>
		private void setupDropdownList() {
			if (myAllItems == null) return;
			for (var i = 0; i < myDropdownListButtons.Count; i++) {
				myDropdownListButtons[i].setOnMouseWheelDelegate(onWheel);
				if (i == mySelectedItemIndex - myFirstVisibleItemIndex) {
					myDropdownListButtons[i].setEnabled(false);
				} else {
					myDropdownListButtons[i].setEnabled(true);
				}
				if (myFirstVisibleItemIndex + i >= myAllItems.Count) {
					myDropdownListButtons[i].setActive(false);
					myListButtonTexts[i].setActive(false);
				} else {
					myDropdownListButtons[i].setActive(true);
					myListButtonTexts[i].setTextAsIs(getItem(myFirstVisibleItemIndex + i).String);
					myListButtonTexts[i].setActive(true);
					myListButtonTexts[i].transform.localPosition = new Vector3(0.15f - componentWidth / 2, myDropdownListButtons[i].transform.localPosition.y, -0.02f);
					if (mySetupItemButtonDelegate != null) {
						mySetupItemButtonDelegate(i, myDropdownListButtons[i]);
					}
				}
			}
		}

	}
}
