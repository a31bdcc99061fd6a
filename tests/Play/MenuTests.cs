using System;
using System.Collections.Generic;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic.workqueue;
using ni.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Play
{
    // The building context menu: a click on the workshop (its "featuresMenu" feature) fires FeaturesMenuEvent, which
    // LevelMenuPopup (in the HUD's window file) shows over the building with a MenuButtonComponent per feature of the
    // menu valid at this level; a button is gmbtn2 when its feature can be paid, else gmbtn3, and a click on it does
    // the feature. Any left click closes the menu.
    public class MenuTests
    {
        public static LevelMenuPopup OpenWorkshopMenu()
        {
            PlaySession.Click("workshop");
            // (the menu opens with a half-second tween)
            BootedGame.Frames(40);
            LevelMenuPopup menu = BootedGame.Find<LevelMenuPopup>();
            // Throws instead of returning null, so a test fails where the menu did not open.
            if (menu == null || !menu.isActiveDeeply())
            {
                throw new InvalidOperationException("the workshop's menu did not show");
            }
            return menu;
        }

        // the menu's buttons (MenuButtonComponent windows)
        public static List<UIWindowBase> MenuButtons()
        {
            List<UIWindowBase> buttons = new List<UIWindowBase>();
            foreach (UIWindowBase button in UnityEngine.Object.FindObjectsOfType<UIWindowBase>())
            {
                // The name and isActiveDeeply together keep out buttons of a hidden menu and other
                // UI windows.
                if (button.name == "MenuButtonComponent" && button.isActiveDeeply())
                {
                    buttons.Add(button);
                }
            }
            return buttons;
        }

        public static UIWindowBase MenuButton(string icon)
        {
            foreach (UIWindowBase button in MenuButtons())
            {
                // Buttons are told apart by their icon's resource name; the first match is
                // returned.
                if (button.getChildByName<MeshAnimatorObject>("ButtonIcon").getResName().String == icon)
                {
                    return button;
                }
            }
            throw new InvalidOperationException("no menu button " + icon);
        }

        public static void ClickMenuButton(string icon)
        {
            Vector3 centre = BootedGame.Centre(MenuButton(icon).getChildByName("Button").gameObject);
            BootedGame.MoveTo(centre);
            BootedGame.Click(centre);
            BootedGame.Frames(3);
        }

        [Fact]
        public void TheWorkshopsMenuShowsItsFeaturesAndAButtonDoesItsFeature()
        {
            PlaySession.StartLevelTwo();
            PlaySession.SetVar("wood", 2);
            LevelMenuPopup menu = OpenWorkshopMenu();
            Vector3 workshop = PlaySession.Centre("workshop");
            Assert.True(menu.transform.position.y > workshop.y);
            // Only the tools and axe features are valid at this level.
            Assert.Equal(2, MenuButtons().Count);
            // making tools (2 wood) can be paid, crafting an axe (tools and wood) is not a cost the menu counts
            Assert.Equal("gmbtn2", MenuButton("toolsmenuico").getChildByName<NIButtonMesh>("Button").getResName().String);
            // The axe button sits 1.2 units from the menu's centre, to two decimal places.
            Assert.Equal(1.2f, Vector3.Distance(MenuButton("axemenuico").transform.position, menu.transform.position), 2);

            ClickMenuButton("toolsmenuico");
            Assert.True(UnitWorkQueue.isEntityMarked(PlaySession.Entity("workshop")));
            // The cost is taken at the click, before the worker does anything.
            Assert.Equal(0, PlaySession.Var("wood"));
            PlaySession.Seconds(0.5f);
            // By now the click on the button has closed the menu.
            Assert.False(menu.isActiveDeeply());
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("tools") == 1, 10));

            // the cost now out of reach: the button says so
            OpenWorkshopMenu();
            Assert.Equal("gmbtn3", MenuButton("toolsmenuico").getChildByName<NIButtonMesh>("Button").getResName().String);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
