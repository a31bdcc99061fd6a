/*
 * Gives a multiple selection two buttons that do no work of their own. Each fires a KeyDownEvent
 * on Game2.Events, Home for the X button and End for the Y button, so the action runs through
 * whatever handles those keys.
 */
using Gameplay;
using ni.game.based.ui;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;
using UnityEngine;

namespace Editor.Panels
{
    public class MultipleSelectionButtonsPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorMultipleSelectedObjectsPanel");

        private NIButton flipXButton;

        private NIButton flipYButton;

        protected override void onCreated()
        {
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            flipXButton = getChildByName<NIButton>("FlipXButton");
            // A button missing from the window file is left unwired instead of failing.
            if ((bool)flipXButton)
            {
                flipXButton.addListener(delegate
                {
                    Game2.Events.fireEvent(new KeyDownEvent(KeyCode.Home));
                });
            }
            flipYButton = getChildByName<NIButton>("FlipYButton");
            if ((bool)flipYButton)
            {
                flipYButton.addListener(delegate
                {
                    Game2.Events.fireEvent(new KeyDownEvent(KeyCode.End));
                });
            }
        }
    }
}
