/*
 * Edits the dot currently selected in the level editor: its X, Y and Z position, its angle, and
 * its data string, which can be typed or picked from a list of known dot types. onCreated loads
 * the window file and attaches a handler to each control. Each handler reads
 * LevelEditor.selectedDot when it fires, so the panel holds no dot of its own. Position and angle
 * edits rebuild the dot's spot by removing it and adding it back for the single selected entity,
 * while data edits rebuild the dots and then refresh this one. OnDotSelected and
 * updateSelectedDotPosition copy a dot's values back into the controls.
 */
using System;
using Application;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.based.ui;
using ni.game.spots;
using ni.ui;
using ni.utils;
using ni.utils.str;

namespace Editor.Panels
{
    public class DotPropertiesPanel : FoldablePanel
    {
        /// <summary>
        /// Window file loaded in onCreated; assigned once by the static constructor at the bottom
        /// of the class.
        /// </summary>
        private static readonly Str windowPath;

        private NIEditBox dotInputField;

        private NIDropDownList dotsDataList;

        private NISpinControl positionXSpin;

        private NISpinControl positionYSpin;

        private NISpinControl positionZSpin;

        private NISpinControl angleSpin;

        protected override void onCreated()
        {
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>("EditorLocalDotsProperties");
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            positionXSpin = getChildByName<NISpinControl>("PositionXSpin");
            // Each position handler replaces one coordinate and keeps the other two. It then
            // removes the spot and adds it back so the spot takes the new position. Nothing
            // happens when no dot is selected.
            positionXSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    Dot dot = DebugTools.GetLevelEditor().selectedDot;
                    if (dot != null)
                    {
                        dot.myPosition = TransformUtils.WithX(dot.myPosition, value);
                        LevelEditor levelEditor = DebugTools.GetLevelEditor();
                        levelEditor.RemoveSpot(dot);
                        levelEditor.AddSpotForDot(SelectionManager.GetSingle(), dot);
                    }
                });
            positionYSpin = getChildByName<NISpinControl>("PositionYSpin");
            positionYSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    Dot dot = DebugTools.GetLevelEditor().selectedDot;
                    if (dot != null)
                    {
                        dot.myPosition = TransformUtils.WithY(dot.myPosition, value);
                        LevelEditor levelEditor = DebugTools.GetLevelEditor();
                        levelEditor.RemoveSpot(dot);
                        levelEditor.AddSpotForDot(SelectionManager.GetSingle(), dot);
                    }
                });
            positionZSpin = getChildByName<NISpinControl>("PositionZSpin");
            positionZSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    Dot dot = DebugTools.GetLevelEditor().selectedDot;
                    if (dot != null)
                    {
                        dot.myPosition = TransformUtils.WithZ(dot.myPosition, value);
                        LevelEditor levelEditor = DebugTools.GetLevelEditor();
                        levelEditor.RemoveSpot(dot);
                        levelEditor.AddSpotForDot(SelectionManager.GetSingle(), dot);
                    }
                });
            angleSpin = getChildByName<NISpinControl>("AngSpin");
            angleSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    Dot dot = DebugTools.GetLevelEditor().selectedDot;
                    if (dot != null)
                    {
                        // The spin value is truncated toward zero, so 45.7 is stored as 45.
                        dot.myAngle = (int)value;
                        LevelEditor levelEditor = DebugTools.GetLevelEditor();
                        levelEditor.RemoveSpot(dot);
                        levelEditor.AddSpotForDot(SelectionManager.GetSingle(), dot);
                    }
                });
            dotInputField = getChildByName<NIEditBox>("DotInputField");
            dotInputField.setOnValueChangeDelegate(delegate(string value)
                {
                    Dot dot = DebugTools.GetLevelEditor().selectedDot;
                    if (dot != null)
                    {
                        // Typed text becomes the dot's data as entered, whether or not it is one
                        // of DotManager.DotTypes(). Dots are then rebuilt for the selected entity
                        // before this dot is refreshed.
                        dot.myData = Str.create(value);
                        ObjectInteractionHelper.RebuildDots(SelectionManager.GetSingle(), DebugTools.GetLevelEditor());
                        DebugTools.GetLevelEditor().RefreshDot(dot);
                    }
                });
            dotsDataList = getChildByName<NIDropDownList>("DotsDataList");
            // A pick from the list goes through OnDotDataSelected, which may ask before replacing
            // custom text in the input field.
            dotsDataList.setOnSelectItemDelegate(OnDotDataSelected);
        }

        /// <summary>
        /// Fills the controls from the dot passed in, not from the editor's selection, so the dot
        /// must not be null. The list is re-initialized from the current dot types on every call
        /// before the dot's data is selected in it.
        /// </summary>
        public void OnDotSelected(Dot dot)
        {
            dotsDataList.initialize(DotManager.DotTypes());
            dotsDataList.setSelectedItem(dot.myData);
            dotInputField.setValue(dot.myData.String, animate: false);
            positionXSpin.setValue(dot.myPosition.x, animate: false);
            positionYSpin.setValue(dot.myPosition.y, animate: false);
            positionZSpin.setValue(dot.myPosition.z, animate: false);
            // The angle spin is set with its default animation argument, while the position spins
            // are set without animation.
            angleSpin.setValue(dot.myAngle);
        }

        /// <summary>
        /// Copies the selected dot's position and angle into the spins and leaves both data
        /// controls unchanged. Does nothing when no dot is selected.
        /// </summary>
        public void updateSelectedDotPosition()
        {
            Dot dot = DebugTools.GetLevelEditor().selectedDot;
            if (dot != null)
            {
                positionXSpin.setValue(dot.myPosition.x, animate: false);
                positionYSpin.setValue(dot.myPosition.y, animate: false);
                positionZSpin.setValue(dot.myPosition.z, animate: false);
                angleSpin.setValue(dot.myAngle);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the input field holds text that is not a known dot type.
        /// For example, a field holding "door_custom" that is absent from DotTypes opens the
        /// dialog. An empty field, or one holding a listed type, applies the list choice at once.
        /// </summary>
        private void OnDotDataSelected()
        {
            if (!string.IsNullOrEmpty(dotInputField.getValue()) && !DotManager.DotTypes().Contains(Str.create(dotInputField.getValue())))
            {
                ConfirmationWindowMesh confirmationWindow = Game2.Windows.openWindowWithFog<ConfirmationWindowMesh>(Configuration.GetConfirmationWindowPath(), WindowType.System);
                confirmationWindow.setFirstText("%REPLACE_DOT_TYPE?%");
                confirmationWindow.setActionButtonText("%YES_BTN%");
                confirmationWindow.setCancelButtonText("%NO_BTN%");
                confirmationWindow.setActionDelegate(delegate
                    {
                        // The dot is looked up again when Yes is pressed, so the change goes to
                        // whatever dot is selected at that moment. The window is destroyed whether
                        // or not a dot was found.
                        Dot dot = DebugTools.GetLevelEditor().selectedDot;
                        if (dot != null)
                        {
                            dot.myData = dotsDataList.getSelectedItem();
                            dotInputField.setValue(dotsDataList.getSelectedItem().String);
                            ObjectInteractionHelper.RebuildDots(SelectionManager.GetSingle(), DebugTools.GetLevelEditor());
                            DebugTools.GetLevelEditor().RefreshDot(dot);
                        }
                        confirmationWindow.destroy();
                    });
            }
            else
            {
                Dot dot = DebugTools.GetLevelEditor().selectedDot;
                if (dot != null)
                {
                    dot.myData = dotsDataList.getSelectedItem();
                    // The input field is overwritten with the chosen type, so afterwards the field
                    // and the list show the same value.
                    dotInputField.setValue(dotsDataList.getSelectedItem().String);
                    ObjectInteractionHelper.RebuildDots(SelectionManager.GetSingle(), DebugTools.GetLevelEditor());
                    DebugTools.GetLevelEditor().RefreshDot(dot);
                }
            }
        }

        /// <summary>
        /// Sets the window path before any instance runs onCreated.
        /// </summary>
        static DotPropertiesPanel()
        {
            windowPath = Str.create("Data/windows/EditorLocalDotsProperties");
        }
    }
}
