/*
 * Drives the level editor inside the booted game through EditorSession, and the tests share one
 * pattern. Each test opens the editor in a using block, acts through simulated clicks, keys and
 * drags, and then checks the level's entities, the SelectionManager, LayerManager and pause state.
 * Most tests end by asserting that BootedGame.TakeErrors is empty. Modifier keys set through
 * PlayerHost.SetKey stay held until they are set back, so each test releases them before its
 * checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Application;
using Behaviours;
using Editor.Panels;
using EditorEvents;
using EditorWindows;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Editor
{
    // The level editor's jobs, as a player does them in the booted game (cheat mode on, F2 in the main menu).
    public class LevelEditorTests
    {
        /// <summary>
        /// A world point with no object under it, used as the Ctrl-click spot for placing and the
        /// drag start for panning; the pan test asserts that the drag there selects nothing.
        /// </summary>
        private static readonly Vector3 FreeGround = new Vector3(1f, 2.5f, 0f);

        [Fact]
        public void TheCheatShortcutOpensLevel1InTheEditorAndExitLeavesIt()
        {
            using (EditorSession session = new EditorSession())
            {
                // The editor returned here is kept so that its identity can be compared after F2
                // is pressed again.
                LevelEditor editor = session.Open();

                Assert.True(Game2.IsPaused());
                Assert.Equal(1, LevelObject.getLevelObject().getLevelNum());
                Assert.True(EditorSession.Toolbar.isActiveDeeply());
                Assert.NotNull(BootedGame.FindByName("Data_Windows_EditorPropertiesWindow"));
                // Level 1 has three berrybushes on layer 2; later tests pick entries 0 and 1 of
                // this list.
                Assert.Equal(3, EditorSession.Entities(2, "berrybush").Count);
                // the shortcut is off while the editor has the game paused: no second load
                BootedGame.Key(KeyCode.F2);
                // Thirty frames leave time for a level load to start, had the shortcut fired.
                BootedGame.Frames(30);
                // Same, not merely not-null, so a freshly made second editor would fail the check.
                Assert.Same(editor, DebugTools.GetLevelEditor());
                Assert.Empty(BootedGame.TakeErrors());

                // Exit both clears the editor and unpauses the game, as the next checks show.
                EditorSession.Click(EditorSession.Toolbar, "ExitButton");
                BootedGame.Frames(30);
                Assert.Null(DebugTools.GetLevelEditor());
                Assert.False(Game2.IsPaused());
            }
        }

        [Fact]
        public void CtrlClickPlacesThePaletteObjectOnTheCurrentLayerOnlyWhenItIsNotFrozen()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                NIDropDownList categories = EditorSession.Toolbar.getChildByName<NIDropDownList>("CategoriesDropDownList");
                // The first click opens the list so its rows exist to read; the click at 419
                // closes it before an object is chosen.
                EditorSession.Click(categories, "DropdownButton");
                // "Spots", then the animators' categories (an animator made in the animation editor adds "<No category>")
                Assert.Equal("Spots", Row(categories, 0));
                // Decor may be row 1 or row 2, depending on whether "<No category>" is present.
                Assert.Contains("decor", new[] { Row(categories, 1), Row(categories, 2) });
                EditorSession.Click(categories, "DropdownButton");
                EditorSession.ChooseObject("decor", "hut");
                Assert.Equal("hut", EditorSession.Toolbar.GetSelectedObject().String);
                // Level 1 may already hold huts on layer 1, so later counts are taken relative to
                // this one.
                int huts = EditorSession.Entities(1, "hut").Count;

                // a level opens with its layers frozen
                EditorSession.LayerWindowView layers = EditorSession.ShowLayers();
                layers.MakeCurrent(1);
                // Layer 1 is current but still frozen, so this Ctrl-click must leave the hut count
                // unchanged.
                EditorSession.CtrlClick(FreeGround);
                Assert.Equal(huts, EditorSession.Entities(1, "hut").Count);

                layers.Freeze(1, false);
                EditorSession.CtrlClick(FreeGround);
                List<GameEntity> placed = EditorSession.Entities(1, "hut");
                Assert.Equal(huts + 1, placed.Count);
                // The new hut is taken as the last entity of layer 1's list, so the test relies on
                // placed objects being appended.
                GameEntity hut = placed[placed.Count - 1];
                Assert.Equal(FreeGround.x, EditorSession.Transform(hut).PosX, 2);
                Assert.Equal(FreeGround.y, EditorSession.Transform(hut).PosY, 2);
                // Placing an object also makes it the single selection and marks the level as
                // modified.
                Assert.Same(hut, SelectionManager.GetSingle());
                Assert.True(DebugTools.GetLevelEditor().GetIsLevelModified());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void AClickSelectsADragMovesDeleteRemovesAndAFrozenLayerIsNotSelectable()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                EditorSession.LayerWindowView layers = EditorSession.ShowLayers();
                // Layer 2 is unfrozen first; otherwise the bush clicks below would select nothing.
                layers.Freeze(2, false);
                GameEntity bush = EditorSession.Entities(2, "berrybush")[1];
                float x = EditorSession.Transform(bush).PosX;
                float y = EditorSession.Transform(bush).PosY;

                EditorSession.Click(EditorSession.Middle(bush));
                Assert.Same(bush, SelectionManager.GetSingle());

                // Shift-click adds an object to the selection, and a second Shift-click takes only that one out
                GameEntity other = EditorSession.Entities(2, "berrybush")[0];
                // Shift stays held across both clicks: the first adds the other bush, the second
                // removes only that bush. It is released at 464, before later clicks would be
                // affected.
                PlayerHost.SetKey(KeyCode.LeftShift, true);
                EditorSession.Click(EditorSession.Middle(other));
                Assert.Equal(2, SelectionManager.GetCount());
                EditorSession.Click(EditorSession.Middle(other));
                PlayerHost.SetKey(KeyCode.LeftShift, false);
                Assert.Same(bush, SelectionManager.GetSingle());

                // The drag moves the bush by 1.5 along x. Only "more than 0.5" is asserted for x,
                // since the drop point need not map exactly, while y must stay put to 2 decimals.
                EditorSession.Drag(EditorSession.Middle(bush), EditorSession.Middle(bush) + new Vector3(1.5f, 0f, 0f));
                Assert.True(EditorSession.Transform(bush).PosX > x + 0.5f);
                Assert.Equal(y, EditorSession.Transform(bush).PosY, 2);

                BootedGame.Key(KeyCode.Delete);
                Assert.DoesNotContain(bush, EditorSession.Level.getEntities(2));
                Assert.Equal(0, SelectionManager.GetCount());

                // The click point is read while the bush is still selectable; after layer 2 is
                // frozen, a click there must select nothing.
                Vector3 middle = EditorSession.Middle(other);
                layers.Freeze(2, true);
                EditorSession.Click(middle);
                // On failure, the message names the type and layer of what was selected, and
                // whether it is the other bush, to show which object the click hit.
                Assert.True(SelectionManager.GetCount() == 0, "selected " + (SelectionManager.GetCount() > 0 ? SelectionManager.GetFirst().a<NameComponent>(NameComponent.TypeId).TypeName().String + " layer " + SelectionManager.GetFirst().a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber() + " same=" + (SelectionManager.GetFirst() == other) : ""));

                // a spot selected a second time keeps one selector mark, and Deselect takes it away
                GameEntity spot = EditorSession.Level.getEntities(0).Find(e => e.a<SpotComponent>(SpotComponent.SpotComponentTypeId) != null);
                // Selecting the same spot twice and deselecting it once must leave no "selector"
                // child, so a repeated Select must not add a second mark.
                SelectionManager.Select(spot, DebugTools.GetLevelEditor(), true, false);
                SelectionManager.Select(spot, DebugTools.GetLevelEditor(), true, false);
                SelectionManager.Deselect(spot, DebugTools.GetLevelEditor(), true);
                // One frame passes so that removal of the mark takes effect before the check.
                BootedGame.Frames(1);
                Assert.Null(spot.a<SpotComponent>(SpotComponent.SpotComponentTypeId).Spot.getChildByName<Spot>("selector"));
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void ThePropertiesWindowShowsTheSelectedObjectAndEditsItsPositionAndLayer()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                EditorSession.ShowLayers().Freeze(2, false);
                GameEntity bush = EditorSession.Entities(2, "berrybush")[1];
                EditorSession.Click(EditorSession.Middle(bush));

                // The properties window is found among the shown objects after the click selects
                // the bush.
                BaseObject properties = EditorSession.FindShown("Data_Windows_EditorPropertiesWindow");
                Assert.Equal("berrybush", properties.getChildByName<TextObjectTMP>("TitleText").getText());
                float x = EditorSession.Transform(bush).PosX;
                NISpinControl posX = properties.getChildByName<BaseObject>("TransformDataComponent").getChildByName<NISpinControl>("PositionXSpin");
                Assert.Equal(x, posX.getValue(), 2);
                // One press of the up button moves PosX by 0.01, checked to 3 decimals.
                EditorSession.Click(posX, "SpinButtonUp");
                Assert.Equal(x + 0.01f, EditorSession.Transform(bush).PosX, 3);

                NISpinControl layer = properties.getChildByName<NISpinControl>("LayerSpinControl");
                Assert.Equal(2f, layer.getValue());
                // Raising the layer spin from 2 to 3 moves the bush into layer 3's list and makes
                // 3 the current layer.
                EditorSession.Click(layer, "SpinButtonUp");
                Assert.Contains(bush, EditorSession.Level.getEntities(3));
                Assert.DoesNotContain(bush, EditorSession.Level.getEntities(2));
                Assert.Equal(3, LayerManager.GetCurrentLayer());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void SpaceAndDragPansTheLevel()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                Vector3 before = LevelObject.getLevelObject().transform.localPosition;
                // With Space held, a drag pans the level instead of selecting. The level's
                // localPosition shifts by the drag offset (-2, 1), checked to 1 decimal.
                PlayerHost.SetKey(KeyCode.Space, true);
                EditorSession.Drag(FreeGround, FreeGround + new Vector3(-2f, 1f, 0f));
                PlayerHost.SetKey(KeyCode.Space, false);
                // One frame lets the pan apply before the position is read.
                BootedGame.Frames(1);

                Vector3 moved = LevelObject.getLevelObject().transform.localPosition - before;
                Assert.Equal(-2f, moved.x, 1);
                Assert.Equal(1f, moved.y, 1);
                Assert.Equal(0, SelectionManager.GetCount());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void CtrlPageUpPutsTheSelectedDecorOnTopOfItsLayerAndCtrlPageDownAtTheBottom()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                // The same list object is read again after each key press, so the test relies on
                // getDecors returning the layer's own list, reordered in place.
                List<GameEntity> decors = EditorSession.Level.getDecors(1);
                GameEntity first = decors[0];
                SelectionManager.Select(first, DebugTools.GetLevelEditor(), true, true);
                PlayerHost.SetKey(KeyCode.LeftControl, true);
                // A frame passes after Ctrl goes down so the held key is seen before PageUp.
                BootedGame.Frames(1);
                BootedGame.Key(KeyCode.PageUp);
                // the last decor of a layer has the highest sort order: it is drawn over the others, as PageUp moves it
                Assert.Same(first, decors[decors.Count - 1]);
                BootedGame.Key(KeyCode.PageDown);
                PlayerHost.SetKey(KeyCode.LeftControl, false);
                Assert.Same(first, decors[0]);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void SaveWritesTheLevelFileAndTheReloadedLevelKeepsThePlacedObject()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                EditorSession.ChooseObject("decor", "hut");
                EditorSession.LayerWindowView layers = EditorSession.ShowLayers();
                layers.Freeze(1, false);
                layers.MakeCurrent(1);
                int huts = EditorSession.Entities(1, "hut").Count;
                EditorSession.CtrlClick(FreeGround);

                // Save writes SavedLevel1 and clears the modified flag; thirty frames cover the
                // reload from the written file.
                EditorSession.Click(EditorSession.Toolbar, "SaveButton");
                BootedGame.Frames(30);
                Assert.True(File.Exists(EditorSession.SavedLevel1));
                Assert.False(DebugTools.GetLevelEditor().GetIsLevelModified());
                // the Save reloads the level in the editor from the file written
                List<GameEntity> reloaded = EditorSession.Entities(1, "hut");
                Assert.Equal(huts + 1, reloaded.Count);
                Assert.Equal(FreeGround.x, EditorSession.Transform(reloaded[reloaded.Count - 1]).PosX, 2);
                // Saving keeps the editor open and the game paused.
                Assert.True(Game2.IsPaused());

                // an object of a kind that is neither an animator nor a spot is passed over when the level is read
                string saved = File.ReadAllText(EditorSession.SavedLevel1);
                // The regex inserts one object at the start of the "objects" array, replacing only
                // the first match. For example, "objects": [ becomes "objects": [ { "type": "note"
                // }, and the file is written back as UTF-16.
                File.WriteAllText(EditorSession.SavedLevel1, new Regex("\"objects\"\\s*:\\s*\\[").Replace(saved, "$0 { \"type\": \"note\" },", 1), System.Text.Encoding.Unicode);
                // The reload must still give the same hut count and log no errors, which shows
                // that the note was skipped.
                DebugTools.GetLevelEditor().ReloadCurrentLevel();
                BootedGame.Frames(30);
                Assert.Equal(huts + 1, EditorSession.Entities(1, "hut").Count);
                Assert.Empty(BootedGame.TakeErrors());

                // "save.level" (F5): saved, the editor left, the level played
                File.Delete(EditorSession.SavedLevel1);
                // The file was deleted just before, so File.Exists afterwards proves that F5 wrote
                // it.
                BootedGame.Key(KeyCode.F5);
                BootedGame.Frames(60);
                Assert.True(File.Exists(EditorSession.SavedLevel1));
                Assert.Null(DebugTools.GetLevelEditor());
                Assert.False(Game2.IsPaused());
                // The placed hut survives into the played level.
                Assert.Equal(huts + 1, EditorSession.Entities(1, "hut").Count);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void NextAndPreviousLevelButtonsLoadTheOtherLevelInTheEditor()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                // Sixty frames cover the level load; the editor stays open and the game paused on
                // level 2.
                EditorSession.Click(EditorSession.Toolbar, "NextLevelButton");
                BootedGame.Frames(60);
                Assert.Equal(2, LevelObject.getLevelObject().getLevelNum());
                Assert.True(Game2.IsPaused());
                Assert.NotNull(DebugTools.GetLevelEditor());

                EditorSession.Click(EditorSession.Toolbar, "PreviousLevelButton");
                BootedGame.Frames(60);
                Assert.Equal(1, LevelObject.getLevelObject().getLevelNum());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        /// <summary>
        /// Reads the text of an open dropdown's row by its child name, for example
        /// "DropdownListText1" for row 1.
        /// </summary>
        private static string Row(NIDropDownList list, int row)
        {
            return list.getChildByName<TextObjectTMP>("DropdownListText" + row).getText();
        }
    }
}
