/*
 * Drives the level editor's keys and its layer panel with simulated input on level 1, opened
 * through an EditorSession, and checks what changes: layer visibility and freezing, the selection,
 * the view's zoom and pan, an object's place in its layer, the swap of two layers and a composite
 * animation made with Ctrl+G. The key helper holds a modifier for a frame before the key and
 * releases it a frame after, so the editor sees the combination on the key's frame. The tests need
 * berrybushes on level 1's layer 2 and unfreeze that layer before clicking them.
 */
using System.Collections.Generic;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based;
using Tests.Editor;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    // The level editor's layer manager and its keys (Config/shortcuts.txt and LevelEditor.HandleEditorKeyDown), as a
    // player uses them in the editor (cheat mode on, F2 in the main menu: tests/Editor/EditorSession.cs).
    public class EditorKeysTests
    {
        /// <summary>
        /// With no modifier given, only the key itself is pressed.
        /// </summary>
        private static void key(KeyCode key, KeyCode modifier = KeyCode.None)
        {
            // The modifier is held one frame ahead so it already counts as down on the frame the
            // key is handled.
            if (modifier != KeyCode.None)
            {
                PlayerHost.SetKey(modifier, true);
                BootedGame.Frames(1);
            }
            BootedGame.Key(key);
            // The release, plus one frame, keeps the modifier from carrying over to the next key.
            if (modifier != KeyCode.None)
            {
                PlayerHost.SetKey(modifier, false);
                BootedGame.Frames(1);
            }
        }

        [Fact]
        public void AHiddenLayerHidesItsObjectsForTheLevelUntilShownAndADigitMovesTheSelectionToAFrozenLayer()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                EditorSession.LayerWindowView layers = EditorSession.ShowLayers();
                // Layer 2 is unfrozen so that clicks on its bushes select them.
                layers.Freeze(2, false);
                List<GameEntity> bushes = EditorSession.Entities(2, "berrybush");
                // The bush's middle is taken while it is still shown, for the click after it is
                // hidden.
                Vector3 middle = EditorSession.Middle(bushes[0]);

                EditorSession.Click(layers.Window, "layer2HideCheck");
                Assert.False(LayerManager.IsLayerVisible(2));
                Assert.False(EditorSession.Transform(bushes[0]).Target().isActiveDeeply());
                // The hidden state is saved in the editor config under the level and layer, and
                // that is why it survives the level being opened again.
                Assert.True(LevelEditorConfig.GetBool("Level1_HideLayer2"));
                // A click on a hidden object selects nothing.
                EditorSession.Click(middle);
                Assert.Equal(0, SelectionManager.GetCount());

                // the level opened again keeps its hidden layer
                EditorSession.Click(EditorSession.Toolbar, "ExitButton");
                BootedGame.Frames(40);
                BootedGame.BackToMainMenu();
                session.Open();
                bushes = EditorSession.Entities(2, "berrybush");
                Assert.False(LayerManager.IsLayerVisible(2));
                Assert.False(EditorSession.Transform(bushes[0]).Target().isActiveDeeply());
                layers = EditorSession.ShowLayers();
                // Showing the layer again also sets the saved key back for the later tests.
                EditorSession.Click(layers.Window, "layer2HideCheck");
                Assert.True(LayerManager.IsLayerVisible(2));
                Assert.True(EditorSession.Transform(bushes[0]).Target().isActiveDeeply());

                // 3: the selection to layer 3, which is frozen: no longer selectable
                layers.Freeze(2, false);
                middle = EditorSession.Middle(bushes[0]);
                EditorSession.Click(middle);
                Assert.Same(bushes[0], SelectionManager.GetSingle());
                // With one object selected, digit 3 moves it to layer 3 and makes layer 3 current.
                key(KeyCode.Alpha3);
                Assert.Contains(bushes[0], EditorSession.Level.getEntities(3));
                Assert.Equal(3, LayerManager.GetCurrentLayer());
                Assert.True(LayerManager.IsLayerFrozen(3));
                // A click on empty ground clears the selection; the bush on frozen layer 3 then
                // cannot be selected.
                EditorSession.Click(new Vector3(1f, -3.5f, 0f));
                EditorSession.Click(middle);
                Assert.Equal(0, SelectionManager.GetCount());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void KeysZoomAndResetTheViewOrderObjectsInTheirLayerAndSwapLayers()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                Transform level = LevelObject.getLevelObject().transform;
                // Each zoom step is 0.05: plus gives 1.05, then two minus give 1.05 − 0.05 − 0.05
                // = 0.95.
                key(KeyCode.KeypadPlus);
                Assert.Equal(1.05f, level.localScale.x, 3);
                key(KeyCode.KeypadMinus);
                key(KeyCode.KeypadMinus);
                Assert.Equal(0.95f, level.localScale.y, 3);
                // Space held during a drag pans the level, moving its local position.
                PlayerHost.SetKey(KeyCode.Space, true);
                EditorSession.Drag(new Vector3(1f, -3.5f, 0f), new Vector3(2f, -3.5f, 0f));
                PlayerHost.SetKey(KeyCode.Space, false);
                BootedGame.Frames(1);
                Assert.NotEqual(0f, level.localPosition.x);
                // Keypad 0 gives back a scale of 1 and a position of 0.
                key(KeyCode.Keypad0);
                Assert.Equal(1f, level.localScale.x);
                Assert.Equal(0f, level.localPosition.x);

                // the order in the layer: PageUp one place up, Ctrl+PageDown to the bottom
                EditorSession.LayerWindowView layers = EditorSession.ShowLayers();
                layers.Freeze(2, false);
                // The first entity in layer 2's order; PageUp moves it to index 1.
                GameEntity first = EditorSession.Level.getEntities(2)[0];
                EditorSession.Click(EditorSession.Middle(first));
                key(KeyCode.PageUp);
                Assert.Same(first, EditorSession.Level.getEntities(2)[1]);
                // Plain PageDown moves it one place down, back to index 0.
                key(KeyCode.PageDown);
                Assert.Same(first, EditorSession.Level.getEntities(2)[0]);

                // Shift+PageUp with the Layers tab shown: the current layer changes places with the one above
                layers = EditorSession.ShowLayers();
                layers.MakeCurrent(2);
                // A copy is taken, so the comparison is against layer 2's contents from before the
                // swap.
                List<GameEntity> two = new List<GameEntity>(EditorSession.Level.getEntities(2));
                // Shift+PageUp swaps layers 2 and 3: the entities now belong to layer 3, each
                // one's LayerComponent records 3, and the current layer follows them.
                key(KeyCode.PageUp, KeyCode.LeftShift);
                Assert.Equal(two, EditorSession.Level.getEntities(3));
                Assert.Equal(3, LayerManager.GetCurrentLayer());
                Assert.Equal(3, two[0].a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber());
                // Shift+PageDown swaps them back.
                key(KeyCode.PageDown, KeyCode.LeftShift);
                Assert.Equal(two, EditorSession.Level.getEntities(2));
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void CtrlGMakesACompositeAnimationOfTheSelectionUnderTheNameAsked()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                EditorSession.ShowLayers().Freeze(2, false);
                List<GameEntity> bushes = EditorSession.Entities(2, "berrybush");
                // The first bush is clicked plainly, and the second with Shift held, so both end
                // up selected.
                EditorSession.Click(EditorSession.Middle(bushes[0]));
                PlayerHost.SetKey(KeyCode.LeftShift, true);
                EditorSession.Click(EditorSession.Middle(bushes[1]));
                PlayerHost.SetKey(KeyCode.LeftShift, false);
                key(KeyCode.G, KeyCode.LeftControl);
                // (the window's fog first)
                BootedGame.Frames(30);
                // The name window that Ctrl+G opens.
                ni.ui.EditBoxConfirmationWindow ask = BootedGame.Find<ni.ui.EditBoxConfirmationWindow>();
                // its name field (Data/Windows/ConfirmationWithField) typed in, then Yes
                EditorSession.Click(new Vector3(0f, 0.4f, 0f));
                BootedGame.Type("bushpair");
                BootedGame.Frames(5);
                // The window's Yes button, clicked at its centre.
                EditorSession.Click(BootedGame.Centre(ask.getChildByName<BaseObject>("Action_button").gameObject));
                BootedGame.Frames(10);
                Assert.False(ask.isActiveDeeply());
                // The animation is saved as the typed name plus "MA.txt", at a path relative to
                // the working directory; its text names the bush's animation.
                string made = System.IO.File.ReadAllText("Assets/Resources/Common/Animation/custom/createdInEditor/bushpairMA.txt");
                Assert.Contains("\"berrybush1\"", made);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }
    }
}
