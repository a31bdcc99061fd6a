/*
 * Checks that a checkbox loaded from the test window toggles on each enabled click and that its
 * listeners run after the toggle, so they see the new value. It also checks that, when checked,
 * its animator shows the button state's frame shifted by 4.
 */
using System.Collections.Generic;
using ni.game.based.ui;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class CheckboxTests
    {
        [Fact]
        public void ClickTogglesTheCheckBeforeItsListenersAndShowsTheCheckedFrame()
        {
            using (UiScene scene = new UiScene())
            {
                // loaded from the window file, as the options window gets its checkboxes
                NICheckboxMesh checkbox = scene.Child<NICheckboxMesh>("Checkbox");
                List<bool> seen = new List<bool>();
                // The listener records isChecked when it is called, which is how the test proves
                // the toggle comes before the listeners.
                checkbox.addListener(self => seen.Add(((NICheckboxMesh)self).isChecked()));
                Vector2 over = UiScene.ScreenPoint(checkbox.transform.position);
                Assert.False(checkbox.isChecked());

                UiScene.Click(over);
                Assert.True(checkbox.isChecked());
                Assert.Equal(new List<bool> { true }, seen);
                // Checked frames follow the unchecked ones at an offset of 4; after the click the
                // mouse is still over the checkbox, so it shows hover + 4.
                Assert.Equal((int)NIButtonStates.hover + 4, checkbox.myMeshAnimator.getCurrentSequenceFrame());

                UiScene.Click(over);
                Assert.False(checkbox.isChecked());
                Assert.Equal(new List<bool> { true, false }, seen);
                Assert.Equal((int)NIButtonStates.hover, checkbox.myMeshAnimator.getCurrentSequenceFrame());

                // disabled: the click does not toggle it; checked by code, it shows the disabled frame + 4
                checkbox.setEnabled(false);
                UiScene.Click(over);
                Assert.False(checkbox.isChecked());
                checkbox.setChecked(true);
                Assert.Equal((int)NIButtonStates.disabled + 4, checkbox.myMeshAnimator.getCurrentSequenceFrame());
                // setChecked from code changes the frame but calls no listener, so seen still
                // holds only the two clicks.
                Assert.Equal(2, seen.Count);
            }
        }
    }
}
