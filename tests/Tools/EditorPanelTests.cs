/*
 * Tests the level editor's properties, rendering, fog-of-war and globals windows, its toolbar and
 * its context menu by clicking their named children in the shared booted game. It checks the
 * changes they make to entities, renderers, dots, the editor's config and the files under
 * Assets/Resources. selectBush unfreezes layer 2 and selects a berrybush by index; properties
 * finds the shown properties window; child finds a named child or fails with its name; spinUp and
 * typeInto drive spin controls. Tests that open a window close it again in finally, so later tests
 * find the toolbar's checkboxes as they were.
 */
using System.Collections.Generic;
using System.IO;
using Application;
using Behaviours;
using Editor.Panels;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using Tests.Editor;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    // The level editor's panels as a player uses them (cheat mode on, F2 in the main menu: tests/Editor/EditorSession.cs).
    // The editor keeps its settings (levelEditorConfig) for the process: a test sets back what it switched.
    public class EditorPanelTests
    {
        // a berrybush of level 1 (layer 2) clicked, its layer unfrozen first
        private static GameEntity selectBush(int index)
        {
            // ShowLayers is called on each use, so the layer window is taken again after a level
            // reload.
            EditorSession.ShowLayers().Freeze(2, false);
            // Bushes are counted in layer 2's order; the tests use indices 0 to 2, so level 1
            // needs at least three.
            GameEntity bush = EditorSession.Entities(2, "berrybush")[index];
            EditorSession.Click(EditorSession.Middle(bush));
            // Fails at once when the click lands on some other object, rather than in a later
            // check.
            Assert.Same(bush, SelectionManager.GetSingle());
            return bush;
        }

        private static BaseObject properties()
        {
            // The properties window is looked up again on each call, since panels can be rebuilt
            // when the selection changes.
            return EditorSession.FindShown("Data_Windows_EditorPropertiesWindow");
        }

        private static T child<T>(BaseObject parent, string name) where T : BaseObject
        {
            // A missing child fails with its name and its parent's name instead of a
            // NullReferenceException further on.
            T found = parent.getChildByName<T>(name);
            Assert.True(found != null, "no " + name + " in " + parent.name);
            return found;
        }

        private static void spinUp(BaseObject panel, string spin)
        {
            // One step of the spin control's up button.
            EditorSession.Click(child<NISpinControl>(panel, spin), "SpinButtonUp");
        }

        // the value field shown by a click on the control, focused 100 ms later, the text typed
        private static void typeInto(BaseObject panel, string spin, string text)
        {
            // The click lands on the control's back to show its field; ten frames pass for the
            // field to take focus before the text is typed.
            EditorSession.Click(child<BaseObject>(child<NISpinControl>(panel, spin), "SpinBack").transform.position);
            BootedGame.Frames(10);
            BootedGame.Type(text);
        }

        [Fact]
        public void ADotOfTheSelectedObjectIsChosenMadeLocalAndGlobalMovedRestoredAndRetyped()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                // NextLevelButton moves the editor to the next level, which holds the bakery used
                // here.
                EditorSession.Click(EditorSession.Toolbar, "NextLevelButton");
                BootedGame.Frames(60);
                EditorSession.ShowLayers().Freeze(2, false);
                // the bakery stands under the properties window: the level panned to the left first
                PlayerHost.SetKey(KeyCode.Space, true);
                // A 4-unit drag to the left with Space held pans the level.
                EditorSession.Drag(new Vector3(1f, 2.5f, 0f), new Vector3(-3f, 2.5f, 0f));
                PlayerHost.SetKey(KeyCode.Space, false);
                BootedGame.Frames(1);
                GameEntity bakery = EditorSession.Entities(2, "bakery")[0];
                EditorSession.Click(EditorSession.Middle(bakery));

                PreviewDropDownList dots = child<PreviewDropDownList>(properties(), "DotsList");
                // The dropdown lists the object's dots; its first item shows the dot's data name
                // and id 1001.
                EditorSession.Click(dots, "DropdownButton");
                Assert.Equal("spawn.item id#1001", child<TextObjectTMP>(dots, "DropdownListText1").getText());
                EditorSession.Click(dots, "DropdownListButton1");
                // The dot chosen in the list is the editor's selectedDot.
                ni.game.spots.Dot dot = DebugTools.GetLevelEditor().selectedDot;
                Assert.Equal(1001L, dot.myId);
                BaseObject global = child<GlobalDotPanel>(properties(), "GlobalDotPanel");
                Assert.Equal("Global dot", child<TextObjectTMP>(global, "GlobalDotLabel").getText());
                Assert.Equal("spawn.item", child<TextObjectTMP>(global, "GlobalDotData").getText());
                Assert.True(child<NICheckbox>(global, "GlobalDotCheckbox").isChecked());

                // local: the global definition deleted, a local one written; global again
                EditorSession.Click(global, "GlobalDotCheckbox");
                Assert.False(DotManager.Exists(dot));
                Assert.NotNull(DotManager.GetLocalDotById(1001));
                Assert.Contains("\"localDot\": true", File.ReadAllText("Assets/Resources/Common/Config/dots/1001.txt"));
                // Checked again, the global definition is back and the local one is gone.
                EditorSession.Click(global, "GlobalDotCheckbox");
                Assert.True(DotManager.Exists(dot));
                Assert.Null(DotManager.GetLocalDotById(1001));

                // moved by its X: a modified global dot; the global position restored; zeroed
                BaseObject dotProperties = child<DotPropertiesPanel>(properties(), "DotPropertiesPanel");
                // One step is 0.01, so the global x of −1.2 becomes −1.19 and the dot counts as
                // modified.
                spinUp(dotProperties, "PositionXSpin");
                Assert.Equal(-1.19f, dot.myPosition.x, 3);
                Assert.True(DotManager.IsModified(dot));
                // ResetGlobal brings back the global position, and the spin control shows it too.
                EditorSession.Click(global, "ResetGlobalButton");
                Assert.Equal(-1.2f, dot.myPosition.x, 3);
                Assert.Equal(-1.2f, child<NISpinControl>(dotProperties, "PositionXSpin").getValue(), 3);
                // ResetZero puts the dot at the object's origin.
                EditorSession.Click(global, "ResetZeroButton");
                Assert.Equal(Vector3.zero, dot.myPosition);

                // another type from the dot types list
                NIDropDownList types = child<NIDropDownList>(dotProperties, "DotsDataList");
                EditorSession.Click(types, "DropdownButton");
                // The first entry of the dot types list is "blocker".
                EditorSession.Click(types, "DropdownListButton1");
                Assert.Equal("blocker", dot.myData.String);

                // Delete takes the chosen dot off the object
                BootedGame.Key(KeyCode.Delete);
                Assert.DoesNotContain(dot, bakery.a<DotManager>(DotManager.TypeId).CollectDots(new List<ni.game.spots.Dot>()));
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void TwoObjectsSelectedWithShiftAreMirroredByTheFlipButtons()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                GameEntity first = selectBush(0);
                // Index 2, so the two selected bushes are not the same one.
                GameEntity second = EditorSession.Entities(2, "berrybush")[2];
                PlayerHost.SetKey(KeyCode.LeftShift, true);
                EditorSession.Click(EditorSession.Middle(second));
                PlayerHost.SetKey(KeyCode.LeftShift, false);
                // The frame after the Shift release lets the second selection settle before it is
                // counted.
                BootedGame.Frames(1);
                Assert.Equal(2, SelectionManager.GetCount());
                // Positions are taken before the flip, for the checks against their negations.
                Vector2 a = new Vector2(EditorSession.Transform(first).PosX, EditorSession.Transform(first).PosY);
                Vector2 b = new Vector2(EditorSession.Transform(second).PosX, EditorSession.Transform(second).PosY);

                BaseObject flip = child<MultipleSelectionButtonsPanel>(properties(), "MultipleSelectionButtonsPanel");
                // FlipX negates x around 0: a bush at x 2.5 goes to −2.5 while its y stays; FlipY
                // does the same for y.
                EditorSession.Click(flip, "FlipXButton");
                Assert.Equal(-a.x, EditorSession.Transform(first).PosX, 3);
                Assert.Equal(-b.x, EditorSession.Transform(second).PosX, 3);
                Assert.Equal(a.y, EditorSession.Transform(first).PosY, 3);
                EditorSession.Click(flip, "FlipYButton");
                Assert.Equal(-a.y, EditorSession.Transform(first).PosY, 3);
                Assert.Equal(-b.y, EditorSession.Transform(second).PosY, 3);
                // The flips keep both objects selected and mark the level as modified.
                Assert.Equal(2, SelectionManager.GetCount());
                Assert.True(DebugTools.GetLevelEditor().GetIsLevelModified());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void AFoldedPanelShowsOnlyItsBarUntilUnfolded()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                selectBush(1);
                BaseObject transformPanel = child<TransformDataPanel>(properties(), "TransformDataPanel");
                BaseObject layerPanel = child<LayerPanel>(properties(), "LayerPanel");
                // The layer panel's height before folding, for comparing after the fold and the
                // unfold.
                float layerY = layerPanel.transform.position.y;

                // Folding is saved in the editor config and swaps the component for a bar that
                // carries its name.
                EditorSession.Click(child<BaseObject>(transformPanel, "TransformDataComponent"), "FoldingButton");
                Assert.True(LevelEditorConfig.GetBool("TransformDataComponent_Folded"));
                Assert.False(child<BaseObject>(transformPanel, "TransformDataComponent").isActiveDeeply());
                BaseObject bar = child<BaseObject>(transformPanel, "TransformDataComponent_Folded");
                Assert.True(bar.isActiveDeeply());
                Assert.Equal("TransformDataComponent", child<TextObjectTMP>(bar, "ComponentLabel").getText());
                // the panels below move up to the bar
                Assert.True(layerPanel.transform.position.y > layerY + 1f);

                // Unfolding clears the config key and brings the layer panel back to its height
                // within 3 decimals, leaving the config as it was found.
                EditorSession.Click(bar, "UnfoldingButton");
                Assert.False(LevelEditorConfig.GetBool("TransformDataComponent_Folded"));
                Assert.True(child<BaseObject>(transformPanel, "TransformDataComponent").isActiveDeeply());
                Assert.Equal(layerY, layerPanel.transform.position.y, 3);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void TheRenderingWindowSetsHsbaTintAndBlendingOfTheSelectedObject()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                GameEntity bush = selectBush(2);
                EditorSession.Click(EditorSession.Toolbar, "RenderingWindowCheckbox");
                BaseObject window = EditorSession.FindShown("Data_Windows_EditorRenderingWindow");
                BaseObject panel = child<RendererPanel>(window, "RendererPanel");
                ni.animation.RendererHolder renderer = EditorSession.Transform(bush).Target().rendererHolder;
                try
                {
                    // One step up on hue adds 1 and one on saturation adds 0.01, which gives (1,
                    // 0.01, 0, 1) from a renderer at 0 hue and 0 saturation.
                    spinUp(panel, "HueSpinControl");
                    spinUp(panel, "SaturationSpinControl");
                    Assert.Equal(new Vector4(1f, 0.01f, 0f, 1f), renderer.getHSBA());
                    // typed: the second edit replaces the value too (Enter hides the field, which ends its edit), Backspace deletes
                    typeInto(panel, "HueSpinControl", "30");
                    BootedGame.Key(KeyCode.Return);
                    // The second edit starts from an empty field: "405" with Backspace leaves
                    // "40". Had it been appended to the 30, the result would be "3040".
                    typeInto(panel, "HueSpinControl", "405");
                    BootedGame.Key(KeyCode.Backspace);
                    BootedGame.Key(KeyCode.Return);
                    Assert.Equal(40f, renderer.getHSBA().x);
                    // Red steps down by one of 255: 1 becomes 254/255 while green stays 1.
                    EditorSession.Click(child<NISpinControl>(panel, "RedSpinControl"), "SpinButtonDown");
                    Assert.Equal(254f / 255f, renderer.getRGBT().x, 4);
                    Assert.Equal(1f, renderer.getRGBT().y, 4);

                    EditorSession.Click(panel, "BlendingCheckbox");
                    Assert.True(renderer.IsBlending);
                    DropDownListMesh source = child<DropDownListMesh>(panel, "SrcModeList");
                    // The first factor in the list differs from the current one, so choosing it
                    // shows that the choice is applied.
                    EditorSession.Click(source, "ButtonShowList");
                    string factor = child<TextObjectTMP>(source, "ListText1").getText();
                    Assert.NotEqual(ni.animation.BlendingFactors.getFactorName(renderer.SrcMode).String, factor);
                    EditorSession.Click(source, "ListButton1");
                    Assert.Equal(factor, ni.animation.BlendingFactors.getFactorName(renderer.SrcMode).String);

                    // a colouring row (Data/Windows/EditorColoringComponent): a hue change of the object, set and deleted
                    EditorSession.Click(window, "AddColoringButton");
                    HueChangeRow row = child<HueChangeRow>(window, "ColoringComponent");
                    float from = renderer.getHueChangeList()[0].myHueRange.x;
                    // Stepping the row's From hue changes the entry's range start.
                    spinUp(row, "FromHueSpinControl");
                    Assert.NotEqual(from, renderer.getHueChangeList()[0].myHueRange.x);
                    // Deleting the row empties the list.
                    EditorSession.Click(row, "DeleteButton");
                    Assert.Empty(renderer.getHueChangeList());
                    Assert.Empty(BootedGame.TakeErrors());
                }
                finally
                {
                    // The toolbar checkbox closes the window even when a check failed, and the
                    // window is asserted hidden afterwards.
                    EditorSession.Click(EditorSession.Toolbar, "RenderingWindowCheckbox");
                }
                Assert.False(window.isActiveDeeply());
            }
        }

        [Fact]
        public void TheFogOfWarBrushClearsTheLayerUnderItAndTheRightButtonRestoresIt()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                GameEntity bush = selectBush(2);
                EditorSession.Click(EditorSession.Toolbar, "FOWWindowCheckbox");
                BaseObject window = EditorSession.FindShown("Data_Windows_EditorFOWWindow");
                try
                {
                    ni.animation.mesh.MeshAnimator animator = (ni.animation.mesh.MeshAnimator)EditorSession.Transform(bush).Target();
                    // Enabling the fog of war puts the bush's mesh animator in FOW mode with one
                    // colour layer, named fow0.
                    EditorSession.Click(window, "EnableFOWCheckbox");
                    Assert.Equal(ni.animation.mesh.MeshAnimator.Mode.FOW, animator.getMode());
                    Assert.Equal(1, animator.getFOWColorLayersCount());
                    Assert.Equal("fow0", child<TextObjectTMP>(window, "LayerLabel").getText());
                    // the brush: 0.2 wide (the size in tenths), no soft border
                    for (int i = 0; i < 8; i++)
                    {
                        // Both spin controls are stepped down together, once each per pass.
                        EditorSession.Click(child<NISpinControl>(window, "BrushSizeSpinControl"), "SpinButtonDown");
                        EditorSession.Click(child<NISpinControl>(window, "BorderSizeSpinControl"), "SpinButtonDown");
                    }
                    // choosing the layer takes the brush
                    EditorSession.Click(window, "FOWLayerCheckbox");
                    Assert.True(child<NICheckbox>(window, "BrushCheckbox").isChecked());

                    Vector3 middle = EditorSession.Middle(bush);
                    BootedGame.MoveTo(middle);
                    // The left button held for two frames paints once at the bush's middle.
                    PlayerHost.SetMouseButton(0, true);
                    BootedGame.Frames(2);
                    PlayerHost.SetMouseButton(0, false);
                    BootedGame.Frames(1);
                    // One value per mesh vertex, at the same indices as the mesh's vertices; a
                    // value below 1 counts as cleared.
                    float[] layer = animator.getFOWColorLayer(0);
                    Vector3[] vertices = animator.getMesh().vertices;
                    int cleared = 0;
                    for (int i = 0; i < layer.Length; i++)
                    {
                        float distance = Vector3.Distance(animator.transform.TransformPoint(vertices[i]), middle);
                        if (layer[i] < 1f)
                        {
                            cleared++;
                            // Each cleared vertex, taken to world space, has to lie within 0.21 of
                            // the click: the 0.2 brush plus a small margin.
                            Assert.True(distance < 0.21f, "cleared at " + distance);
                        }
                    }
                    // Fails if the brush cleared nothing.
                    Assert.True(cleared > 0);
                    // the mesh colours show the cleared place
                    Assert.Contains(animator.getMesh().colors32, c => c.a == 0);

                    // The right button held at the same place sets every value back to 1.
                    PlayerHost.SetMouseButton(1, true);
                    BootedGame.Frames(2);
                    PlayerHost.SetMouseButton(1, false);
                    BootedGame.Frames(1);
                    Assert.DoesNotContain(animator.getFOWColorLayer(0), a => a < 1f);
                    Assert.Empty(BootedGame.TakeErrors());
                }
                finally
                {
                    // Closes the fog-of-war window even when a check failed.
                    EditorSession.Click(EditorSession.Toolbar, "FOWWindowCheckbox");
                }
            }
        }

        [Fact]
        public void AGlobalScaleAppliesToEveryObjectOfTheTypeIsSavedAndResetToDefaults()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                selectBush(1);
                EditorSession.Click(properties(), "GlobalsButton");
                BaseObject globals = EditorSession.FindShown("Data_Windows_EditorGlobalsWindow");
                BaseObject transform = child<TransformGlobalsPanel>(globals, "TransformGlobalsPanel");
                // A global scale applies to the type, so every berrybush of the layer shows 1.01
                // at once, before Apply.
                spinUp(transform, "ScaleXSpin");
                foreach (GameEntity bush in EditorSession.Entities(2, "berrybush"))
                {
                    Assert.Equal(1.01f, EditorSession.Transform(bush).GetScaleX(), 3);
                }

                // applied: the registry written, the level loaded again with the scale, the editor on the same level
                EditorSession.Click(globals, "ApplyButton");
                BootedGame.Frames(30);
                Assert.Contains("\"scaleX\": 1.01", File.ReadAllText("Assets/Resources/Common/Config/transformDataRegistry.txt"));
                // The temporary level file is expected to be gone, and the state to go back to is
                // still level001.
                Assert.False(File.Exists(EditorSession.SavedLevel1.Replace("level001", "tempLevel")));
                Assert.Equal("Data/Levels/level001", Game2.Levels.getPreviousStatePath().String);
                foreach (GameEntity bush in EditorSession.Entities(2, "berrybush"))
                {
                    Assert.Equal(1.01f, EditorSession.Transform(bush).GetScaleX(), 3);
                }

                selectBush(1);
                EditorSession.Click(properties(), "GlobalsButton");
                // Reset to defaults puts the type's scale back to 1 in memory, on the entities and
                // in the file, leaving no 1.01.
                EditorSession.Click(EditorSession.FindShown("Data_Windows_EditorGlobalsWindow"), "ResetToDefaultsButton");
                BootedGame.Frames(30);
                Assert.Equal(1f, TransformComponent.GetOrCreateTransformData(ni.utils.str.Str.create("berrybush")).ScaleX);
                Assert.Equal(1f, EditorSession.Transform(EditorSession.Entities(2, "berrybush")[0]).GetScaleX(), 3);
                Assert.DoesNotContain("1.01", File.ReadAllText("Assets/Resources/Common/Config/transformDataRegistry.txt"));
                // Back to the properties window.
                EditorSession.Click(EditorSession.FindShown("Data_Windows_EditorGlobalsWindow"), "PropertiesButton");
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void HoverShowsTheObjectInfoWhenSwitchedOnAndARightClickOpensTheContextMenu()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                GameEntity bush = selectBush(0);
                GameEntity other = EditorSession.Entities(2, "berrybush")[2];
                // With the info checkbox off, hovering over a bush shows no popup.
                BootedGame.MoveTo(EditorSession.Middle(other));
                BootedGame.Frames(10);
                Assert.Null(BootedGame.FindByName("Data_Windows_EditorObjectInfoPopup"));

                NICheckbox info = child<NICheckbox>(EditorSession.Toolbar, "ShowObjectsInfoCheckbox");
                Assert.False(info.isChecked());
                // The checkbox is switched off again in finally, since its setting outlives the
                // test.
                EditorSession.Click(EditorSession.Toolbar, "ShowObjectsInfoCheckbox");
                try
                {
                    // 0.05 to the right of the earlier point, so the pointer moves again while
                    // still over the same bush.
                    BootedGame.MoveTo(EditorSession.Middle(other) + new Vector3(0.05f, 0f, 0f));
                    BootedGame.Frames(10);
                    GameObject popup = BootedGame.FindByName("Data_Windows_EditorObjectInfoPopup");
                    Assert.NotNull(popup);
                    Assert.StartsWith("name: berrybush\n", popup.GetComponent<BaseObject>().getChildByName<TextObjectTMP>("InfoText").getText());
                    // on its back, as high as the text
                    TextObjectTMP text = popup.GetComponent<BaseObject>().getChildByName<TextObjectTMP>("InfoText");
                    // The popup's back, part 2 of its multiline, is as tall as the info text's
                    // bounds.
                    Assert.Equal(text.getBounds().size.y, popup.GetComponent<BaseObject>().getChildByName<ni.ui.Multiline>("InfoMultiline").getPartHeight(2), 3);
                    Assert.Equal(EditorSession.Transform(other).PosX, popup.transform.position.x, 2);
                    // Moving onto bare ground removes the popup with no frame in between.
                    BootedGame.MoveTo(new Vector3(1f, -3.5f, 0f));
                    Assert.Null(BootedGame.FindByName("Data_Windows_EditorObjectInfoPopup"));
                }
                finally
                {
                    EditorSession.Click(EditorSession.Toolbar, "ShowObjectsInfoCheckbox");
                }

                // the right click: the selection dropped, the menu at the mouse until a click elsewhere
                Vector3 ground = new Vector3(1f, -3.5f, 0f);
                BootedGame.MoveTo(ground);
                PlayerHost.SetMouseButton(1, true);
                // The right button held for two frames, then two more after its release.
                BootedGame.Frames(2);
                PlayerHost.SetMouseButton(1, false);
                BootedGame.Frames(2);
                // A right click on the ground drops the selection and opens the menu at the
                // pointer's x.
                Assert.Equal(0, SelectionManager.GetCount());
                ObjectContextMenu menu = BootedGame.Find<ObjectContextMenu>();
                Assert.True(menu != null && menu.isActiveDeeply());
                Assert.Equal(ground.x, menu.transform.position.x, 2);
                List<string> items = new List<string>();
                foreach (TMPro.TMP_Text text in menu.GetComponentsInChildren<TMPro.TMP_Text>())
                {
                    items.Add(text.text);
                }
                Assert.Equal(new[] { "Show Selectors", "Show dots", "Show hover hotzone" }, items);
                bool dots = LevelEditorConfig.GetBool("ShowDotsCheckbox", false);
                // The second checkbox, which pairs with "Show dots" in list order; each click
                // flips its config key and the menu stays open.
                ni.ui.controls.CheckboxControl showDots = menu.GetComponentsInChildren<ni.ui.controls.CheckboxControl>()[1];
                EditorSession.Click(showDots.getCollider().bounds.center);
                Assert.Equal(!dots, LevelEditorConfig.GetBool("ShowDotsCheckbox", false));
                Assert.True(menu.isActiveDeeply());
                EditorSession.Click(showDots.getCollider().bounds.center);
                Assert.Equal(dots, LevelEditorConfig.GetBool("ShowDotsCheckbox", false));

                // A click three units to the left closes the menu after one frame.
                EditorSession.Click(ground + new Vector3(-3f, 0f, 0f));
                BootedGame.Frames(1);
                Assert.False(menu.isActiveDeeply());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void CopyPasteUndoAndRedoWorkOnTheSelection()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                GameEntity bush = selectBush(1);
                int bushes = EditorSession.Entities(2, "berrybush").Count;

                // Ctrl+C copies the selection into the clipboard (the selection dropped), Ctrl+V puts a copy on the current layer
                EditorSession.ShowLayers().MakeCurrent(2);
                EditorSession.Click(EditorSession.Middle(bush));
                // Ctrl+C copies without adding an object and drops the selection.
                ctrl(KeyCode.C);
                Assert.Equal(bushes, EditorSession.Entities(2, "berrybush").Count);
                Assert.Equal(0, SelectionManager.GetCount());
                // Each Ctrl+V adds a copy at the same x and selects it.
                ctrl(KeyCode.V);
                Assert.Equal(bushes + 1, EditorSession.Entities(2, "berrybush").Count);
                GameEntity copy = SelectionManager.GetSingle();
                Assert.NotSame(bush, copy);
                Assert.Equal(EditorSession.Transform(bush).PosX, EditorSession.Transform(copy).PosX, 3);
                ctrl(KeyCode.V);
                Assert.Equal(bushes + 2, EditorSession.Entities(2, "berrybush").Count);

                // Ctrl+Z: the level as before the last change; Ctrl+Shift+Z: again after it
                ctrl(KeyCode.Z);
                BootedGame.Frames(30);
                Assert.Equal(bushes + 1, EditorSession.Entities(2, "berrybush").Count);
                Assert.Equal(1, LevelObject.getLevelObject().getLevelNum());
                Assert.NotNull(EditorMainWindowShown());
                // Shift held around the Ctrl helper makes Ctrl+Shift+Z, which brings the second
                // copy back.
                PlayerHost.SetKey(KeyCode.LeftShift, true);
                ctrl(KeyCode.Z);
                PlayerHost.SetKey(KeyCode.LeftShift, false);
                BootedGame.Frames(30);
                Assert.Equal(bushes + 2, EditorSession.Entities(2, "berrybush").Count);
                // the level played on leaving is the edited level, not the snapshot file
                Assert.Equal("Data/Levels/level001", Game2.Levels.getPreviousStatePath().String);
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void TheLevelNumberFieldLoadsTheTypedLevelAndRefusesOneThatIsNot()
        {
            using (EditorSession session = new EditorSession())
            {
                session.Open();
                ni.game.based.ui.InputFieldObject field = child<ni.game.based.ui.InputFieldObject>(EditorSession.Toolbar, "LevelNumberInputField");
                // The field is clicked at its collider's centre, or at its position when it has no
                // collider.
                EditorSession.Click(field.getCollider() != null ? field.getCollider().bounds.center : field.transform.position);
                // The newline submits the typed number.
                BootedGame.Type("2\n");
                BootedGame.Frames(60);
                Assert.Equal(2, LevelObject.getLevelObject().getLevelNum());
                Assert.NotNull(DebugTools.GetLevelEditor());
                Assert.Equal("2", field.getText());

                EditorSession.Click(field.getCollider() != null ? field.getCollider().bounds.center : field.transform.position);
                // Level 99 is refused: level 2 stays loaded and the field shows 2 again.
                BootedGame.Type("99\n");
                BootedGame.Frames(60);
                Assert.Equal(2, LevelObject.getLevelObject().getLevelNum());
                Assert.Equal("2", field.getText());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        private static void ctrl(KeyCode key)
        {
            // Control is held one frame before the key and released one frame after, so the
            // combination is seen and later keys are plain.
            PlayerHost.SetKey(KeyCode.LeftControl, true);
            BootedGame.Frames(1);
            BootedGame.Key(key);
            PlayerHost.SetKey(KeyCode.LeftControl, false);
            BootedGame.Frames(1);
        }

        private static BaseObject EditorMainWindowShown()
        {
            // The toolbar is returned only while it is shown; otherwise null.
            return EditorSession.Toolbar != null && EditorSession.Toolbar.isActiveDeeply() ? EditorSession.Toolbar : null;
        }
    }
}
