/*
 * Drives one window button through simulated mouse frames and checks what a click yields: its own
 * listeners, the ActionEvents on the shared event bus, its state and the animator frame it shows.
 * The helper builds the button inside a UiScene. The test then walks that one button through the
 * normal, press-and-drag-away, disabled and block-repeated-click cases in order, so each step
 * starts from the state the step before it left.
 */
using System.Collections.Generic;
using Application;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.game.gameresources.events;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class ButtonTests
    {
        // Made as the windows make their buttons: created, given its mesh (which registers its collider), put in a window.
        private static NIButtonMesh createButton(UiScene scene, string name, Vector3 position)
        {
            NIButtonMesh button = BaseObject.createObject<NIButtonMesh>();
            button.name = name;
            button.setMesh(Str.create("uitestbutton"));
            // The position is given relative to the window's grid layer, so the test reads the
            // world position back from the transform instead of reusing this vector.
            scene.Window.GridgroundLayer.addChild(button, position);
            return button;
        }

        [Fact]
        public void ClickOverTheButtonFiresItsListenersAndActionUnlessDisabled()
        {
            using (UiScene scene = new UiScene())
            {
                NIButtonMesh button = createButton(scene, "OkButton", new Vector3(3f, 1f, 0f));
                button.BUTTON_ACTION = "UITEST_OK";
                int pressed = 0;
                button.addListener(self => { Assert.Same(button, self); pressed++; });
                List<string> actions = new List<string>();
                // The handler sits on the shared Game2.Events bus, so it filters on myTarget to
                // skip events from other objects and is removed in the finally block.
                IListenerHolder listener = Game2.Events.registerListener<ActionEvent>(evt =>
                {
                    if (evt.myTarget == button)
                    {
                        actions.Add(evt.ACTION);
                    }
                });
                try
                {
                    Vector2 over = UiScene.ScreenPoint(button.transform.position);
                    // Three world units to the right is taken as off the button's collider by
                    // every use of beside below.
                    Vector2 beside = UiScene.ScreenPoint(button.transform.position + new Vector3(3f, 0f, 0f));

                    UiScene.Click(over);
                    Assert.Equal(1, pressed);
                    // One click raises three ActionEvents in this order: the button's own
                    // BUTTON_ACTION, then the generic click action, then one that names the button
                    // by its window path.
                    Assert.Equal(new List<string> { "UITEST_OK", "buttonClick:Any", "buttonClick:Data_Windows_uitest/OkButton" }, actions);
                    // The mouse is still over the button after the release, so it goes back to
                    // hover rather than normal, and the animator frame index equals the state's
                    // enum value.
                    Assert.Equal(NIButtonStates.hover, button.getCurrentState());
                    Assert.Equal((int)NIButtonStates.hover, button.myMeshAnimator.getCurrentSequenceFrame());

                    // not over it, or pressed over it and released away from it: no click
                    UiScene.Click(beside);
                    // Press and release are split into frames by hand: pressing over the button
                    // puts it in down, and moving away before the release must cancel the click,
                    // so pressed stays at 1.
                    PlayerHost.SetMousePosition(over.x, over.y);
                    PlayerHost.SetMouseButton(0, true);
                    UiScene.Frame();
                    Assert.Equal(NIButtonStates.down, button.getCurrentState());
                    PlayerHost.SetMousePosition(beside.x, beside.y);
                    UiScene.Frame();
                    PlayerHost.SetMouseButton(0, false);
                    UiScene.Frame();
                    UiScene.Frame();
                    Assert.Equal(1, pressed);

                    // disabled: shows its disabled frame and ignores the click until enabled again
                    button.setEnabled(false);
                    // The disabled frame shows at once, before any frame has run.
                    Assert.Equal((int)NIButtonStates.disabled, button.myMeshAnimator.getCurrentSequenceFrame());
                    UiScene.Click(over);
                    Assert.Equal(1, pressed);
                    Assert.Equal(NIButtonStates.disabled, button.getCurrentState());
                    button.setEnabled(true);
                    UiScene.Click(over);
                    Assert.Equal(2, pressed);

                    // a button that blocks repeated clicks disables itself on its click
                    button.setBlockRepeatedClick(true);
                    // With blocking on, the first of these two clicks fires and disables the
                    // button, so the second is ignored: pressed goes from 2 to 3, and UITEST_OK
                    // has been raised three times in all.
                    UiScene.Click(over);
                    UiScene.Click(over);
                    Assert.Equal(3, pressed);
                    Assert.False(button.isEnabled());
                    Assert.Equal(3, actions.FindAll(a => a == "UITEST_OK").Count);
                }
                finally
                {
                    // Runs even when an assertion fails, so the listener does not stay on the
                    // shared bus.
                    listener.unlisten();
                }
            }
        }
    }
}
