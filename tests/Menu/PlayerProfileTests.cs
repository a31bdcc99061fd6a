/*
 * Drives the change-player flow of the booted game through clicks and frame waits, then checks the
 * results in four places: the window's list, the persistence's user name, the menu greeting and
 * the profile files on disk. The helpers are static and keep no state. openChangePlayer and create
 * each click a button, wait, and expect a window to appear or to be gone; items walks the visible
 * rows of the window's slide area, and listed and choose find rows by their PlayerName text. The
 * first test adds a second player, Boris, then chooses and deletes him; the second checks that
 * each player keeps his own gameplay mode. Each test drops what its first TakeErrors returns and
 * ends by asserting the last one is empty.
 */
using System.IO;
using Application;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Menu
{
    // The players of the game from the main menu: its change-player button opens the ChangePlayerWindow, which lists the
    // players (the logged-in one first), creates, chooses and deletes them.
    public class PlayerProfileTests
    {
        /// <summary>
        /// Fails the test here when the window does not appear, so the steps after it never work on
        /// a null window.
        /// </summary>
        private static ChangePlayerWindow openChangePlayer()
        {
            BootedGame.Click("ChangePlayerButton");
            BootedGame.Frames(60);
            ChangePlayerWindow window = BootedGame.Find<ChangePlayerWindow>();
            Assert.NotNull(window);
            return window;
        }

        // the items of the list, top down
        private static System.Collections.Generic.List<UIWindowBaseObject> items(ChangePlayerWindow window)
        {
            IGridLayout list = window.getChildByName<NISlideAreaNew>("NISlideAreaNew").getContentContainer();
            System.Collections.Generic.List<UIWindowBaseObject> found = new System.Collections.Generic.List<UIWindowBaseObject>();
            // The loop stops at the first index whose view is null, so the list's length follows
            // the rows shown, with no count read from the layout.
            for (int i = 0; list.getVisibleItemView(i) != null; i++)
            {
                found.Add((UIWindowBaseObject)list.getVisibleItemView(i));
            }
            return found;
        }

        private static string[] listed(ChangePlayerWindow window)
        {
            // ConvertAll keeps the row order, and Assert.Equal on arrays compares element by
            // element, so the tests check the order of players as well as the names.
            return items(window).ConvertAll(item => item.getChildByName<TextObjectTMP>("PlayerName").getTextMesh().text).ToArray();
        }

        private static void choose(ChangePlayerWindow window, string name)
        {
            // Find takes the first row with that name, or null; the assert turns a missing player
            // into a clear failure rather than a null click.
            UIWindowBaseObject item = items(window).Find(i => i.getChildByName<TextObjectTMP>("PlayerName").getTextMesh().text == name);
            Assert.NotNull(item);
            // Every row has its own child named PlayerButton, so the click goes to a position, the
            // centre of this row's hover collider, and not to a name.
            BootedGame.Click(item.getChildByName<NIButtonMesh>("PlayerButton").getHoverCollider().bounds.center);
            BootedGame.Frames(10);
        }

        private static void create(string name)
        {
            BootedGame.Click("CreatePlayerButton");
            BootedGame.Frames(60);
            CreatePlayerWindow window = BootedGame.Find<CreatePlayerWindow>();
            // The limit text is checked before anything is typed into the field.
            Assert.Equal("Up to 16 letters and digits.", window.getChildByName<TextObjectTMP>("TEXT_CHARS_LIMIT").getTextMesh().text);
            BootedGame.Click("UserNameInputField");
            // the field's markers: invalid on a sign, valid again once it is rubbed out
            BootedGame.Type(name + "!");
            // The 15 frames let the field's markers update after the name with its trailing sign
            // has been typed.
            BootedGame.Frames(15);
            Assert.True(window.getChildByName<MeshAnimatorObject>("incorrectFieldL").isActiveDeeply());
            Assert.False(window.getChildByName<MeshAnimatorObject>("correctFieldR").isActiveDeeply());
            // The backspace removes only the trailing "!", which leaves the plain name to be
            // created.
            BootedGame.Type("\b");
            BootedGame.Frames(15);
            Assert.True(window.getChildByName<MeshAnimatorObject>("correctFieldL").isActiveDeeply());
            Assert.False(window.getChildByName<MeshAnimatorObject>("incorrectFieldR").isActiveDeeply());
            BootedGame.MoveTo(BootedGame.Centre(BootedGame.FindByName("CreatePlayer_button")));
            BootedGame.Click("CreatePlayer_button");
            BootedGame.Frames(60);
            // The window closing shows that the name was accepted.
            Assert.Null(BootedGame.Find<CreatePlayerWindow>());
        }

        private static string greeting(MainMenuWindow menu)
        {
            return menu.getChildByName<TextObjectTMP>("UserName").getTextMesh().text;
        }

        [Fact]
        public void ChangePlayerWindowCreatesChoosesAndDeletesPlayers()
        {
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            // The test takes whatever player is logged in at the start and assumes no particular
            // name.
            string first = Game2.Persistence.getUserName();
            ChangePlayerWindow window = openChangePlayer();
            // The asserts here expect the profiles list to hold a single player when the test
            // starts.
            Assert.Equal(new[] { first }, listed(window));

            // the only player cannot be deleted
            BootedGame.Click("DeletePlayerButton");
            BootedGame.Frames(60);
            InfoWindow info = BootedGame.Find<InfoWindow>();
            Assert.Equal("The only player cannot be deleted.", info.getChildByName<TextObjectTMP>("infoText").getTextMesh().text);
            BootedGame.Click("OK_button");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<InfoWindow>());

            // a new player is saved, logged in and listed first
            create("Boris");
            // Creating a player also logs him in; the window stays open and is the same object as
            // before.
            Assert.Equal("Boris", Game2.Persistence.getUserName());
            Assert.Equal(new[] { "Boris", first }, listed(window));
            Assert.True(File.Exists(MenuSaves.ProfileFile("Boris")));
            // The path is kept now because ProfileFile returns null once the list no longer holds
            // Boris, and the test then checks this path on disk.
            string borisFile = MenuSaves.ProfileFile("Boris");

            // the chosen player is logged in, the window closes, the menu greets him
            choose(window, first);
            // Choosing a row only marks it; SelectPlayerButton logs the player in and closes the
            // window.
            BootedGame.Click("SelectPlayerButton");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<ChangePlayerWindow>());
            Assert.Equal(first, Game2.Persistence.getUserName());
            Assert.Contains(first + "!", greeting(menu));
            Assert.True(menu.getChildByName<NIButtonMesh>("ChangePlayerButton").isEnabled());

            // the chosen player deleted, after a confirmation naming him
            window = openChangePlayer();
            // The first player is now logged in, so he leads the list and Boris follows.
            Assert.Equal(new[] { first, "Boris" }, listed(window));
            choose(window, "Boris");
            BootedGame.Click("DeletePlayerButton");
            BootedGame.Frames(60);
            DeletePlayerWindow delete = BootedGame.Find<DeletePlayerWindow>();
            Assert.Equal("Delete the player?", delete.getChildByName<TextObjectTMP>("FirstText").getTextMesh().text);
            Assert.Equal("Boris", delete.getChildByName<TextObjectTMP>("SecondText").getTextMesh().text);
            BootedGame.Click("Action_button");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<DeletePlayerWindow>());
            Assert.Equal(new[] { first }, listed(window));
            Assert.Null(MenuSaves.ProfileFile("Boris"));
            Assert.False(File.Exists(borisFile));
            // Deleting a player who is not logged in leaves the login as it was.
            Assert.Equal(first, Game2.Persistence.getUserName());

            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<ChangePlayerWindow>());
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void ChosenPlayerComesBackWithHisOwnGameplayMode()
        {
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            string first = Game2.Persistence.getUserName();
            // The first player is in newbie mode before Boris exists, so the modes compared below
            // start from known values.
            BootedGame.Click("NewbieModeButton");
            BootedGame.Frames(5);
            ChangePlayerWindow window = openChangePlayer();
            create("Boris");
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);

            // a new player starts in the first mode; his choice is his own
            Assert.Equal("newbie", Game2.GetCurrentModeName().String);
            Assert.Contains("Boris!", greeting(menu));
            BootedGame.Click("RelaxModeButton");
            BootedGame.Frames(5);
            Assert.Equal("relax", Game2.GetCurrentModeName().String);

            window = openChangePlayer();
            choose(window, first);
            BootedGame.Click("SelectPlayerButton");
            BootedGame.Frames(60);
            // The first player gets his own newbie mode back, not the relax mode Boris chose last.
            Assert.Equal("newbie", Game2.GetCurrentModeName().String);
            Assert.Equal("Newbie", menu.getChildByName<TextObjectTMP>("GameplayModeText").getTextMesh().text);

            window = openChangePlayer();
            choose(window, "Boris");
            BootedGame.Click("SelectPlayerButton");
            BootedGame.Frames(60);
            Assert.Equal("Boris", Game2.Persistence.getUserName());
            Assert.Equal("relax", Game2.GetCurrentModeName().String);
            Assert.Equal("Relax", menu.getChildByName<TextObjectTMP>("GameplayModeText").getTextMesh().text);

            // deleting the logged-in player logs the first one in
            window = openChangePlayer();
            // No row is chosen before this delete; the asserts after it show the first player
            // logged in again with his newbie mode.
            BootedGame.Click("DeletePlayerButton");
            BootedGame.Frames(60);
            BootedGame.Click("Action_button");
            BootedGame.Frames(60);
            Assert.Equal(first, Game2.Persistence.getUserName());
            Assert.Equal("newbie", Game2.GetCurrentModeName().String);
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Contains(first + "!", greeting(menu));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
