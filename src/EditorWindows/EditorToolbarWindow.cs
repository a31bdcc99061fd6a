/*
 * Top toolbar of the mesh animator editor: it finds named buttons, checkboxes, dropdowns and an
 * input field in its layout and turns their input into editor events, config values or calls on
 * the editor window. The category dropdown drives the object dropdown through RefreshObjectsList,
 * and picking an object fires a NamedFlagEvent carrying the current library mode. Several settings
 * persist in LevelEditorConfig and are read back in onCreated. SetupAddButton must be called with
 * the editor window before the add button or the HIDE_EDITOR_UI action can work, since both use
 * the window it stores.
 */
using UnityEngine;

namespace EditorWindows
{
    // Editor window
    public class EditorToolbarWindow : ni.ui.UIWindowBase
    {
        public ni.game.based.ui.NIButton ExitButton;
        public ni.game.based.ui.NIButton SaveButton;
        public ni.game.based.ui.NIButton ReloadButton;
        public ni.game.based.ui.NIButton TimelineButton;

        private ni.game.based.ui.NIButton moveToolbarButton;
        private ni.game.based.ui.NIButtonMesh showPropertiesButton;
        private ni.game.based.ui.NIButton hideButton;
        public ni.game.based.ui.NICheckbox ShowObjectsInfoCheckbox;
        private ni.game.based.ui.NICheckbox techPartActiveCheckbox;

        private ni.game.based.ui.DropDownListMesh categoriesDropDown;
        private Editor.Panels.PreviewDropDownList objectsDropDown;

        private ni.game.based.ui.NIButton addButton;
        private ni.game.based.ui.NIButtonMesh newObjectButton;
        public ni.game.based.ui.InputFieldObject newObjectNameInput;

        private ni.game.based.ui.NIButton objectsButton;
        private ni.game.based.ui.NIButton libraryButton;
        private MeshAnimatorEditorWindow editorWindow;

        public bool isReady;

        /// <summary>
        /// Refills the object dropdown from the chosen category. Index 0 is the Spots entry that
        /// onCreated puts first, so it lists spot type names with spot previews. Any other index
        /// lists the registry's animator types for that category name, sorted, with mesh previews.
        /// Nothing happens unless both dropdowns were found.
        /// </summary>
        private void RefreshObjectsList()
        {
            if (objectsDropDown != null && categoriesDropDown != null)
            {
                System.Collections.Generic.List<ni.utils.str.Str> keysList;
                if (categoriesDropDown.getSelectedItemIndex() == 0)
                {
                    keysList = ni.game.based.EELevelObject.getSpotTypeNames();
                    objectsDropDown.setOnSetupItemButtonDelegate(SetupSpotItem);
                }
                else
                {
                    keysList = ni.animation.AnimatorRegistry.getTypesForCategory(categoriesDropDown.getSelectedItem().String);
                    keysList.Sort();
                    objectsDropDown.setOnSetupItemButtonDelegate(SetupAnimatorItem);
                }

                objectsDropDown.initialize(keysList);
                objectsDropDown.setOnSelectItemDelegate(OnObjectSelected);
            }
        }

        /// <summary>
        /// Listeners receive both the chosen key and the current isLibraryMode value.
        /// </summary>
        private void OnObjectSelected() { UnityEngine.Debug.Log("OBJECT " + objectsDropDown.getSelectedItem() + " IS SELECTED FOR EDIT"); global::Application.Game2.Events.fireEvent(new EditorEvents.NamedFlagEvent(objectsDropDown.getSelectedItem(), isLibraryMode)); }
        /// <summary>
        /// Spot items pass the row index as both arguments of ShowSpotPreview.
        /// </summary>
        private void SetupSpotItem(int i, ni.game.based.ui.NIButton j) { objectsDropDown.ShowSpotPreview(i, i); }
        private void SetupAnimatorItem(int i, ni.game.based.ui.NIButton j)
        {
            ni.utils.str.Str keyName = objectsDropDown.getItem(i);
            // Animator items get a preview of their registry key with a fixed 0.24 by 0.24 size
            // argument.
            objectsDropDown.ShowPreview(i, keyName, new UnityEngine.Vector2(0.24f, 0.24f));
        }

        /// <summary>
        /// Undoes OnAction: it switches the editor window back on and hides the add button.
        /// </summary>
        private void OnAddButtonPressed(ni.game.based.ui.NIButtonBase i)
        {
            editorWindow.SetEditorActive(true);
            if (addButton != null) { addButton.setActive(false); }
        }

        private void OnAction(ni.game.gameresources.events.ActionEvent i)
        {
            // On HIDE_EDITOR_UI the add button takes the hide button's position and is shown, and
            // the editor window is switched off.
            if (i.ACTION == "HIDE_EDITOR_UI")
            {
                if (addButton != null)
                {
                    addButton.transform.position = hideButton.transform.position;
                    addButton.setActive(true);
                }
                editorWindow.SetEditorActive(false);
            }
        }

        /// <summary>
        /// The saved category is what onCreated restores on the next start.
        /// </summary>
        private void OnCategorySelected() { RefreshObjectsList(); global::Game.LevelEditorConfig.SetString("LastSelectedObjectCategory", categoriesDropDown.getSelectedItem().String, true); }

        private void OnShowPropertiesPressed(ni.game.based.ui.NIButtonBaseMesh i) { editorWindow.ClearProperties(); }

        private void OnShowObjectsInfoToggled(ni.game.based.ui.NIButtonBase i) { global::Game.LevelEditorConfig.SetBool("ShowObjectsInfo", ShowObjectsInfoCheckbox.isChecked(), true); }

        private void OnNewObjectPressed(ni.game.based.ui.NIButtonBaseMesh i) { global::Application.Game2.Events.fireEvent(new EditorEvents.NameEvent(ni.utils.str.Str.create(newObjectNameInput.getText()))); }

        /// <summary>
        /// Runs when editing ends: it lowercases the name and strips every character outside a-z
        /// and 0-9, so "My Obj-2" becomes "myobj2" and a name made only of symbols becomes empty.
        /// </summary>
        private void OnNewObjectNameEdited() { newObjectNameInput.setText(System.Text.RegularExpressions.Regex.Replace(newObjectNameInput.getText().ToLower(), @"[^a-z0-9]", string.Empty)); }

        private void OnObjectsButtonPressed(ni.game.based.ui.NIButtonBase i) { SetLibraryMode(true); }
        private void OnLibraryButtonPressed(ni.game.based.ui.NIButtonBase i) { SetLibraryMode(false); }

        public bool isLibraryMode = true;

        /// <summary>
        /// The two mode buttons are kept in opposite states. In library mode the Objects button is
        /// disabled and the Library button enabled, so the button just pressed can't be pressed
        /// again.
        /// </summary>
        public void SetLibraryMode(bool i)
        {
            isLibraryMode = i;
            objectsButton.setEnabled(!isLibraryMode);
            libraryButton.setEnabled(isLibraryMode);
        }

        /// <summary>
        /// Reads the saved TechPartActive flag, defaulting to true.
        /// </summary>
        private void InitTechPartActiveCheckbox() { techPartActiveCheckbox.setChecked(global::Game.LevelEditorConfig.GetBool("TechPartActive", true)); }

        /// <summary>
        /// Saves the flag and applies it at once as the keyboard editor's part highlighting.
        /// </summary>
        private void OnTechPartActiveToggled(ni.game.based.ui.NIButtonBase i)
        {
            global::Game.LevelEditorConfig.SetBool("TechPartActive", techPartActiveCheckbox.isChecked(), true);
            global::Game.DebugTools.GetKeyboardEditor().SetPartsHighlight(techPartActiveCheckbox.isChecked());
        }

        /// <summary>
        /// Stores the editor window and builds the add button in code: a textured button with a
        /// plus-icon child, parented to the editor window rather than this toolbar and hidden until
        /// HIDE_EDITOR_UI shows it. The ActionEvent subscription is made only here, so OnAction
        /// never runs before this call.
        /// </summary>
        public void SetupAddButton(MeshAnimatorEditorWindow i)
        {
            editorWindow = i;

            addButton = ni.game.based.BaseObject.createObject<ni.game.based.ui.NIButton>(null, true);
            addButton.setSprites("Textures/editor/editor_button0");
            addButton.applyModifications();
            addButton.setEnabled(true);
            addButton.setHoverable(true);
            ni.game.based.SpriteObject ph = ni.game.based.BaseObject.createObject<ni.game.based.SpriteObject>(null, true);
            ph.setSprite(ni.utils.str.Str.create("Textures/editor/plus_icon"), false);
            addButton.addChild(ph, new Vector3(), false);
            global::Application.TransformUtils.ys(ph.transform, -0.001f);
            editorWindow.addChild(addButton, new Vector3(), false);
            addButton.setActive(false);

            if (addButton != null) { addButton.addListener(OnAddButtonPressed); }
            listenEvents<ni.game.gameresources.events.ActionEvent>(OnAction);
        }

        protected override void onCreated()
        {
            base.onCreated();
            objectsDropDown = getChildByName<Editor.Panels.PreviewDropDownList>("ObjectsDropDownList");
            categoriesDropDown = getChildByName<ni.game.based.ui.DropDownListMesh>("CategoriesDropDownList");

            if (categoriesDropDown != null)
            {
                // Spots is always inserted first, which is why RefreshObjectsList treats index 0
                // as spots, and the registry's non-empty categories follow. The category last
                // saved by OnCategorySelected is restored, falling back to Spots.
                System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>(new string[] { "Spots" });
                keys.AddRange(ni.animation.AnimatorRegistry.getNotEmptyCategories());
                categoriesDropDown.initialize(keys);
                categoriesDropDown.setSelectedItem(ni.utils.str.Str.create(global::Game.LevelEditorConfig.GetString("LastSelectedObjectCategory", "Spots")));
                categoriesDropDown.setOnSelectItemDelegate(OnCategorySelected);
                categoriesDropDown.setActive(false);
                categoriesDropDown.setActive(true); //INFO: We need to disable and reenable dropdown to make it shift and align inner button to the left
            }
            RefreshObjectsList();

            SaveButton = getChildByName<ni.game.based.ui.NIButton>("SaveButton");
            ReloadButton = getChildByName<ni.game.based.ui.NIButton>("ReloadButton");
            TimelineButton = getChildByName<ni.game.based.ui.NIButton>("TimelineButton");
            showPropertiesButton = getChildByName<ni.game.based.ui.NIButtonMesh>("ShowPropertiesButton");
            showPropertiesButton.addListener(OnShowPropertiesPressed);
            ExitButton = getChildByName<ni.game.based.ui.NIButton>("ExitButton");
            ShowObjectsInfoCheckbox = getChildByName<ni.game.based.ui.NICheckbox>("ShowObjectsInfoCheckbox");

            if (ShowObjectsInfoCheckbox != null)
            {
                ShowObjectsInfoCheckbox.setChecked(global::Game.LevelEditorConfig.GetBool("ShowObjectsInfo", true));
                ShowObjectsInfoCheckbox.addListener(OnShowObjectsInfoToggled);
            }

            hideButton = getChildByName<ni.game.based.ui.NIButton>("HideButton");

            newObjectButton = getChildByName<ni.game.based.ui.NIButtonMesh>("NewObjectButton");
            newObjectButton.addListener(OnNewObjectPressed);
            newObjectNameInput = getChildByName<ni.game.based.ui.InputFieldObject>("NewObjectNameInputField");
            // Picks the first free default name: newobject, then newobject1, newobject2 and so on.
            // A name is skipped if it already has an animation file on disk or JSON in the
            // animator registry.
            string objName = "newobject";

            int i = 1;
            while (System.IO.File.Exists(global::Gameplay.MeshAnimationEditor.GetAnimationPath(objName)) || ni.animation.AnimatorRegistry.getJson(ni.utils.str.Str.create(objName)) != null)
            {
                objName = "newobject" + i;
                i++;
            }

            newObjectNameInput.setText(objName);
            newObjectNameInput.setOnEndEditDelegate(OnNewObjectNameEdited);
            // Toggled off and on like the category dropdown above.
            newObjectNameInput.setActive(false);
            newObjectNameInput.setActive(true);

            objectsButton = getChildByName<ni.game.based.ui.NIButton>("ObjectsButton");
            objectsButton.addListener(OnObjectsButtonPressed);

            libraryButton = getChildByName<ni.game.based.ui.NIButton>("LibraryButton");
            libraryButton.addListener(OnLibraryButtonPressed);

            // The buttons start in the states SetLibraryMode would give for the field's initial
            // true.
            objectsButton.setEnabled(!isLibraryMode);
            libraryButton.setEnabled(isLibraryMode);

            techPartActiveCheckbox = getChildByName<ni.game.based.ui.NICheckbox>("TechPartActiveCheckbox");

            if (techPartActiveCheckbox != null)
            {
                // The saved checkbox state is handed to the update loop, while the toggle listener
                // is attached right away.
                global::Application.Game2.UpdateLoop.A(0, InitTechPartActiveCheckbox, "InitTechPartActiveCheckbox");
                techPartActiveCheckbox.addListener(OnTechPartActiveToggled);
            }

            moveToolbarButton = getChildByName<ni.game.based.ui.NIButton>("MoveToolbarButton");

            if (moveToolbarButton != null)
            {
                moveToolbarButton.addListener(OnMoveToolbarPressed);
            }

            // A screen resolution change re-snaps the toolbar to the edge on its current side.
            listenEvents<global::App.Events.ScreenResolutionAppliedEvent>(OnReservedEventOne);
            AlignToScreenEdge();
        }

        public ni.utils.str.Str GetSelectedObject() { return objectsDropDown.getSelectedItem(); }

        /// <summary>
        /// Picks a side by the current X. At or below 0, the value passed on is the left edge plus
        /// half the window width, so a left edge of -10 and a width of 4 give -8. Otherwise it is
        /// the right edge minus half the width.
        /// </summary>
        private void AlignToScreenEdge()
        {
            UnityEngine.Vector3 UIWindowPosibeMirrored = transform.position;
            if (UIWindowPosibeMirrored.x <= 0) { transform.position = global::Application.TransformUtils.A(UIWindowPosibeMirrored, ni.camera.CameraUtils.getLeftBottomPoint().x + getWindowSize().x / 2); }
            else { transform.position = global::Application.TransformUtils.A(UIWindowPosibeMirrored, ni.camera.CameraUtils.getRightTopPoint().x - getWindowSize().x / 2); }
        }

        /// <summary>
        /// Hands TransformUtils.A the current position and its negated X, so -8 becomes 8; no edge
        /// alignment is redone here.
        /// </summary>
        private void OnMoveToolbarPressed(ni.game.based.ui.NIButtonBase i) { UnityEngine.Vector3 UIWindowPosibeMirrored = transform.position; transform.position = global::Application.TransformUtils.A(UIWindowPosibeMirrored, -UIWindowPosibeMirrored.x); }
        private void OnReservedEventOne(global::App.Events.ScreenResolutionAppliedEvent i) { AlignToScreenEdge(); }
    }
}
