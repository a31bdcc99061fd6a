/*
 * Builds a dropdown selector from a window loaded from myWindowPath and binds its named children:
 * a text label, an optional scroll bar, a toggle button, a pool of row buttons
 * DropdownListButton0, 1 and so on, optional up and down arrows, and the list background
 * DropdownBack1. The rows show a window of items starting at myFirstVisibleItemIndex. The scroll
 * bar, arrows and wheel move that start, and setupDropdownList redraws the rows, disabling the
 * selected one. initialize must run before selecting or scrolling, since both read myAllItems. In
 * hide-list mode, a click outside closes the open list.
 */
using System;
using System.Collections.Generic;
using Application;
using App.Trees;
using ni.events;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.game.based.ui
{
    // HACK: in this class you mast set wheel on button dropdown and button dropdownlist and scroll wheel

    public class NIDropDownList : BaseObject
    {
        /// <summary>
        /// Fired after the user picks an item by clicking a row or by wheel on the toggle button;
        /// setSelectedItem and setSelectedItemIndex do not fire it.
        /// </summary>
        public delegate void OnSelectItemDelegate();
        /// <summary>
        /// Called for each visible row after its text is set, with the row number in the pool
        /// rather than the item index.
        /// </summary>
        public delegate void OnSetupItemButtonDelegate(int index, NIButton button); 
        
        /// <summary>
        /// Row buttons in name order; row i shows item myFirstVisibleItemIndex + i.
        /// </summary>
        protected List<NIButton> myDropdownListButtons = new List<NIButton>();

        /// <summary>
        /// Window layout that onCreated loads, so it must be set before onCreated runs.
        /// </summary>
        [SerializeField] Str myWindowPath;

        /// <summary>
        /// Text of the selected item; it is Str.Empty after initialize until something is selected.
        /// </summary>
        Str myText = Str.Empty;

        UIWindowBaseObject myDropdownList;
        TextObjectTMP myDropdownText;
        NIScroll myDropdownScroll;

        List<Str> myAllItems;

        int myFirstVisibleItemIndex = 0;
        /// <summary>
        /// -1 means nothing is selected; initialize resets it to this.
        /// </summary>
        int mySelectedItemIndex = -1;

        NIButton myDropdownButtonUp;
        NIButton myDropdownButtonDown;
        NIButton myDropdownButton;
        SpriteObject myDropdownBack1;

        /// <summary>
        /// When true, a pick closes the list and an outside click closes it. When false, the list
        /// stays open and only redraws. Serialized as hideList, default true.
        /// </summary>
        bool myIsHideList = true;

        OnSelectItemDelegate mySelectItemDelegate;
        OnSetupItemButtonDelegate mySetupItemButtonDelegate;

        IListenerHolder myClickEventListener = null;

        protected override void onCreated()
        {
            base.onCreated();

            // Creates and attaches the window; the child lookups below depend on the names it
            // contains.
            myDropdownList = Game2.Windows.createAsControl<UIWindowBaseObject>("dropdownList");
            myDropdownList.loadFromFile(myWindowPath);
            addChild(myDropdownList, default(Vector3), false);

            myDropdownText = getChildByName<TextObjectTMP>("DropdownText");
            myDropdownScroll = getChildByName<NIScroll>("DropdownScroll");

            if(myDropdownScroll != null)
            {
                // Percentage 1 is the top of the list: the mapping below gives start 0 at 1 and
                // the last full page at 0.
                myDropdownScroll.setPercentage(1);
                myDropdownScroll.setChangeScrollDelegate(() =>
                {
                    // Example: 10 items and 4 rows at percentage 0.5 give round(0.5 * 6) = 3, so
                    // the rows show items 3 to 6.
                    int firstVisibleItemIndex = (int)Mathf.Round((1 - myDropdownScroll.getPercentage()) * (myAllItems.Count - myDropdownListButtons.Count));
                    if(firstVisibleItemIndex >= myAllItems.Count) firstVisibleItemIndex = myAllItems.Count - 1;
                    if(  firstVisibleItemIndex < 0) firstVisibleItemIndex = 0;
                    // Redraws only when the start actually moves.
                    if(myFirstVisibleItemIndex != firstVisibleItemIndex)
                    {
                        myFirstVisibleItemIndex = firstVisibleItemIndex;
                        setupDropdownList();
                    }
                });
            }

            myDropdownButton = getChildByName<NIButton>("DropdownButton");
            if(myDropdownButton != null)
            {
                myDropdownButton.addListener((btn) =>
                {
                    // Opens when hide mode is off or the background is hidden. Otherwise, in hide
                    // mode with the list showing, it closes.
                    showList(!myIsHideList || !myDropdownBack1.isActiveDeeply());
                });
                // The wheel over the toggle button steps the selection through onWheel.
                myDropdownButton.setOnMouseWheelDelegate(onWheel);
            }

            // Collects DropdownListButton0, 1, 2 and so on up to the first missing name, so a gap
            // in the numbering ends the pool.
            for(; ; )
            {
                NIButton button = getChildByName<NIButton>("DropdownListButton" + myDropdownListButtons.Count);
                if(button == null) break;

                // HACK: need copy`index`
                int index = myDropdownListButtons.Count; 
                // The closure captures the local index of its own iteration, so each row keeps its
                // row number. The picked item is the current start plus that row.
                button.addListener((btn) =>
                {
                    setSelectedItemIndex(myFirstVisibleItemIndex + index);
                    if(myIsHideList)
                    {
                        showList(false);
                    }
                    else
                    {
                        setupDropdownList();
                    }
                    mySelectItemDelegate?.Invoke();
                });
                button.setOnMouseWheelDelegate((mouseWheel) =>
                {
                    // There is nothing to scroll when every item fits in the rows.
                    if(myAllItems.Count <= myDropdownListButtons.Count) return;

                    // One item's share of the scroll range; with 10 items and 4 rows it is 1/6.
                    float onePercentageStep = 1.0f / (myAllItems.Count - myDropdownListButtons.Count);
                    // The wheel delta is divided by 10 and pushed up to at least one step in its
                    // own direction, so a small wheel tick still moves one item.
                    float scroll = mouseWheel / 10;
                    if(mouseWheel > 0)
                    {
                        if(scroll < onePercentageStep)
                            scroll = onePercentageStep; 
                    }
                    else
                    {
                        if(scroll > -onePercentageStep)
                            scroll = -onePercentageStep;   
                    }

                    // Turns the current start back into a percentage. Example: start 3 of 6 gives
                    // 0.5, and one positive step gives 0.5 + 1/6, which maps back to start 2.
                    float percentage = 1 - (float)myFirstVisibleItemIndex / (myAllItems.Count - myDropdownListButtons.Count);
                    myDropdownScroll.setPercentage(percentage + scroll);
                });

                myDropdownListButtons.Add(button);
            }

            myDropdownButtonDown = getChildByName<NIButton>("DropdownButtonDown");
            if(myDropdownButtonDown != null)
            {
                myDropdownButtonDown.addListener((btn) =>
                {
                    // Stops once the last item sits on the bottom row, so the start goes up to the
                    // item count minus the row count.
                    if(myFirstVisibleItemIndex < myAllItems.Count - myDropdownListButtons.Count)
                    {
                        myFirstVisibleItemIndex++;
                        setupDropdownList();
                    }
                });
            }

            myDropdownButtonUp = getChildByName<NIButton>("DropdownButtonUp");
            if(myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener((btn) =>
                {
                    // Stops at the top of the list, start 0.
                    if(myFirstVisibleItemIndex > 0)
                    {
                        myFirstVisibleItemIndex--;
                        setupDropdownList();
                    }
                });
            }

            myDropdownBack1 = getChildByName<SpriteObject>("DropdownBack1");
            // The scroll wheel is switched off and comes back on only while the pointer is over
            // the list background. This applies only if the scroll bar had the wheel enabled to
            // begin with.
            if(myDropdownBack1 != null && myDropdownScroll != null && myDropdownScroll.getWheelEnabled())
            {
                myDropdownScroll.setWheelEnabled(false);
                myDropdownBack1.addOnRaycastEnterDelegate(() =>
                {
                    myDropdownScroll.setWheelEnabled(true);
                });
                myDropdownBack1.addOnRaycastLeaveDelegate(() =>
                {
                    myDropdownScroll.setWheelEnabled(false);
                });
            }

            // With hide mode on, the list starts closed; otherwise it starts open.
            showList(!myIsHideList);

            // In hide mode, a click on the toggle button is left to that button's listener, and
            // any other click that misses the background closes the list.
            myClickEventListener = listenEvents<MouseClickEvent>((MouseClickEvent evt)=>
            {
                if(!myIsHideList)
                    return ;
                    
                RaycastHit hit;
                if(Game2.Windows.hasCollision(myDropdownButton.getCollider(), out hit))
                {
                    return ;
                }

                if(!Game2.Windows.hasCollision(TransformUtils.getComponent<BoxCollider>(myDropdownBack1), out hit))
                {
                    showList(false);
                }
            });
        }

        /// <summary>
        /// Read-only removes the outside-click listener and hides the toggle button. Clearing
        /// read-only creates the same listener again only if none exists.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            if(value)
            {
                if(myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }
                myDropdownButton.setActive(false);
            } 
            else
            {
                if(myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>((MouseClickEvent evt)=>
                    {
                        if(!myIsHideList)
                            return ;
                            
                        RaycastHit hit;
                        if(Game2.Windows.hasCollision(myDropdownButton.getCollider(), out hit))
                        {
                            return ;
                        }

                        if(!Game2.Windows.hasCollision(TransformUtils.getComponent<BoxCollider>(myDropdownBack1), out hit))
                        {
                            showList(false);
                        }
                    });
                }
                myDropdownButton.setActive(true);
            } 
        }

        private void onWheel(float mouseWheel)
        {
            // Wheel down (negative) selects the next item and wheel up the previous, stopping at
            // both ends. From -1, wheel down selects item 0. The rows redraw only while the list
            // is shown.
            if(mouseWheel < 0 && mySelectedItemIndex < myAllItems.Count - 1)
            {
                setSelectedItemIndex(mySelectedItemIndex + 1);
                if(myDropdownBack1 != null && myDropdownBack1.isActiveDeeply())
                {
                    setupDropdownList();
                }
                mySelectItemDelegate?.Invoke();
            }
            else if(mouseWheel > 0 && mySelectedItemIndex > 0)
            {
                setSelectedItemIndex(mySelectedItemIndex - 1);
                if(myDropdownBack1 != null && myDropdownBack1.isActiveDeeply())
                {
                    setupDropdownList();
                }
                mySelectItemDelegate?.Invoke();
            }
        }

        public void setDropdownText(string text)
        {
            myDropdownText.setTextAsIs(text);
        }

        /// <summary>
        /// Sets the layout and then builds the control by calling onCreated.
        /// </summary>
        public void setupWindowPath(Str windowPath)
        {
            myWindowPath = windowPath;
            onCreated();
        }

        public Str getSelectedItem()
        {
            return myText;
        }

        /// <summary>
        /// Selects the first equal item; an item not in the list leaves the selection unchanged.
        /// </summary>
        public void setSelectedItem(Str item)
        {
            int index = myAllItems.IndexOf(item);
            if(index > -1)
            {
                setSelectedItemIndex(index);
            }
        }

        public int getSelectedItemIndex()
        {
            return mySelectedItemIndex;
        }

        /// <summary>
        /// The index must point into myAllItems, because the label text is read from that item.
        /// </summary>
        public void setSelectedItemIndex(int index)
        {
            mySelectedItemIndex = index;

            myText = myAllItems[mySelectedItemIndex];
            myDropdownText.setTextAsIs(myText.String);
        }

        /// <summary>
        /// index is a row number, not an item index; the visible start is added to it.
        /// </summary>
        public Str getItem(int index)
        {
            return myAllItems[myFirstVisibleItemIndex + index];
        }

        public void initialize(IndexedList<Str> allItems)
        {
            // Each initialize overload converts its input to List<Str> and ends in the List<Str>
            // version.
            initialize(allItems.ToList(new List<Str>()));
        }

        public void initialize(List<string> allItems)
        {
            List<Str> list = new List<Str>();
            for(int i = 0; i < allItems.Count; i++)
            {
                list.Add(Str.create(allItems[i]));
            }
            initialize(list);
        }

        public void initialize(string[] allItems)
        {
            List<Str> list = new List<Str>();
            for(int i = 0; i < allItems.Length; i++)
            {
                list.Add(Str.create(allItems[i]));
            }
            initialize(list);
        }

        public void initialize(Str[] allItems)
        {
            initialize(new List<Str>(allItems));
        }
        
        public void initialize(List<Str> allItems)
        {
            // The list is kept by reference.
            myAllItems = allItems;
            myFirstVisibleItemIndex = 0;
            mySelectedItemIndex = -1;
            // Rows are redrawn before the label is cleared; with selection -1, no row matches and
            // all rows are enabled.
            setupDropdownList();

            myText = Str.Empty;
            myDropdownText.setTextAsIs(myText.String);
        }

        public void setOnSelectItemDelegate(OnSelectItemDelegate selectItemDelegate)
        {
            mySelectItemDelegate = selectItemDelegate;
        }

        public void showList(bool isVisible)
        {
            if(myDropdownBack1 != null)
            {
                // Opening activates the background only if the dropdown itself is active in the
                // hierarchy, but it always scrolls the view back to the top.
                if(isVisible)
                {
                    if(isActiveDeeply())
                    {
                        myDropdownBack1.setActive(true);
                        myDropdownBack1.registerHoverCollider(TransformUtils.getComponent<BoxCollider>(myDropdownBack1), null);
                        myDropdownBack1.registerForUpdates();
                    }
                    myFirstVisibleItemIndex = 0;
                    setupDropdownList();
                }
                else
                {
                    // Closing also drops the hover collider and the update registration taken on
                    // opening.
                    myDropdownBack1.setActive(false);
                    myDropdownBack1.clearHoverCollider();
                    myDropdownBack1.unRegisterForUpdates();
                }
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
            serializer.add("hideList", myIsHideList);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // Reads the layout path and hide mode so that onCreated, if requested, builds with
            // them.
            base._unSerializeImpl(serializer, false);

            myWindowPath = serializer.getStr("windowPath");

            myIsHideList = serializer.getBool("hideList", true);

            if(callOnCreate) onCreated();
        }

        public void setOnSetupItemButtonDelegate(OnSetupItemButtonDelegate setupItemButtonDelegate)
        {
            mySetupItemButtonDelegate = setupItemButtonDelegate;
        }

        void setupDropdownList()
        {
            // Nothing to draw before initialize.
            if(myAllItems == null) return;

            for(int i = 0; i < myDropdownListButtons.Count; i++)
            {
                // The row showing the selected item is disabled, so it cannot be picked again.
                // Example: selection 5 with start 3 disables row 2.
                if(i == mySelectedItemIndex - myFirstVisibleItemIndex)
                {
                    myDropdownListButtons[i].setEnabled(false);
                }
                else
                {
                    myDropdownListButtons[i].setEnabled(true);
                }
                // Rows past the end of the items are hidden, so a short list shows fewer rows.
                if(myFirstVisibleItemIndex + i >= myAllItems.Count)
                {
                    myDropdownListButtons[i].setActive(false);
                }
                else
                {
                    // Each row's label child is named DropdownListText plus the row number.
                    myDropdownListButtons[i].setTextAsIs("DropdownListText" + i, getItem(i).String);
                    myDropdownListButtons[i].setActive(true);

                    if(mySetupItemButtonDelegate != null) mySetupItemButtonDelegate(i, myDropdownListButtons[i]);
                }
            }
        }
    }
}
