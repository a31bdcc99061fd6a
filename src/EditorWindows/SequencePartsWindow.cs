/*
 * Shows and edits two things for the part selected in the mesh animation editor: which of the
 * part's sequences it plays, and its part type. BindSequenceData resolves an entity to its
 * transform target, stores it as the bound part (and as a MeshAnimator when it is one), and has
 * showPart fill the name text and both drop-down lists. Picking a sequence switches the bound
 * animator and refreshes the editor's key frames; picking a type passes the type name to the
 * editor. Every child is looked up by name and may be missing, so each use is null-checked.
 */
using System;
using System.Collections.Generic;
using Application;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.utils.str;

namespace EditorWindows
{
    /// <summary>
    /// The parts window of the mesh animation editor (Data/Windows/MAEditorComponents/MAEditorMeshAnimatorSequencePartsWindow):
    /// for the selected part of the composite, which of the part's own sequences it plays in the edited sequence
    /// (kept in the key frames of the current frame) and the part's type.
    /// Children of the layout: PartNameText (TextObjectTMP), PartSequenceList and PartTypeList (NIDropDownList).
    /// Also made without a layout (the object details window): then it only keeps the bound part.
    /// </summary>
    public class SequencePartsWindow : EditorWindowBase
    {
        /// <summary>
        /// Layout children; each stays null when the layout lacks it or the window has no layout.
        /// </summary>
        private TextObjectTMP myPartNameText;
        private NIDropDownList myPartSequenceList;
        private NIDropDownList myPartTypeList;
        /// <summary>
        /// The bound part as a MeshAnimator; null when the part is another kind of object or
        /// nothing is bound.
        /// </summary>
        private MeshAnimator myPartAnimator;
        /// <summary>
        /// The bound part; null when nothing is selected or the composite itself is.
        /// </summary>
        private BaseObject myPart;

        public override string GetXKey()
        {
            return "SequencePartsWindowX";
        }

        public override string GetYKey()
        {
            return "SequencePartsWindowY";
        }

        public override string GetActiveKey()
        {
            return "SequencePartsWindowActive";
        }

        protected override void onCreated()
        {
            base.onCreated();
            myPartNameText = getChildByName<TextObjectTMP>("PartNameText");
            myPartSequenceList = getChildByName<NIDropDownList>("PartSequenceList");
            myPartTypeList = getChildByName<NIDropDownList>("PartTypeList");
            if (myPartSequenceList != null)
            {
                myPartSequenceList.setOnSelectItemDelegate(OnPartSequenceSelected);
            }
            if (myPartTypeList != null)
            {
                // The type list holds the PartTypeEnum names, which showPart matches against the
                // part's PartType.ToString().
                myPartTypeList.initialize(new List<string>(Enum.GetNames(typeof(PartTypeEnum))));
                myPartTypeList.setOnSelectItemDelegate(OnPartTypeSelected);
            }
        }

        public override void SetComponentsEnabled(bool readOnly)
        {
            // readOnly reaches both lists, so a read-only window cannot switch sequences or types.
            base.SetComponentsEnabled(readOnly);
            if (myPartSequenceList != null)
            {
                myPartSequenceList.setReadOnly(readOnly);
            }
            if (myPartTypeList != null)
            {
                myPartTypeList.setReadOnly(readOnly);
            }
        }

        /// <summary>shows the sequences and the type of the part the entity stands for</summary>
        public void BindSequenceData(EntityHandle entity)
        {
            // Cleared first, so every early return leaves nothing bound and showPart blanks the
            // name and the sequence list.
            myPart = null;
            myPartAnimator = null;
            if (entity == null || !entity.isAlive())
            {
                showPart(Str.Empty);
                return;
            }

            MeshAnimationEditor editor = DebugTools.GetKeyboardEditor();
            Behaviours.TransformComponent transform = entity.a<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
            BaseObject target = transform != null ? transform.Target : null;
            // A missing transform or target, or the editor's own mesh animator, gives the empty
            // view.
            if (target == null || (editor != null && target == editor.GetMeshAnimator()))
            {
                // the composite itself is no part
                showPart(Str.Empty);
                return;
            }

            myPart = target;
            myPartAnimator = target as MeshAnimator;
            NameComponent name = entity.a<NameComponent>(NameComponent.TypeId);
            // The NameComponent's key is preferred, and the target's own name is the fallback.
            showPart(name != null ? name.NameKey : target.getName());
        }

        /// <summary>shows the part selected in the editor now</summary>
        public void ApplyCurrentSelection()
        {
            MeshAnimationEditor editor = DebugTools.GetKeyboardEditor();
            // Without an editor this unbinds the window.
            BindSequenceData(editor != null ? editor.GetSelectedEntity() : null);
        }

        private void showPart(Str partName)
        {
            if (myPartNameText != null)
            {
                myPartNameText.setTextAsIs(partName.String);
            }
            if (myPartSequenceList != null)
            {
                if (myPartAnimator != null)
                {
                    // Lists the animator's sequences and selects the one playing; a negative index
                    // (not found) leaves the selection as initialize set it.
                    myPartSequenceList.initialize(myPartAnimator.getSequences());
                    int current = myPartAnimator.getSequenceIndex(myPartAnimator.getCurrentSequenceName(false));
                    if (current >= 0)
                    {
                        myPartSequenceList.setSelectedItemIndex(current);
                    }
                }
                else
                {
                    myPartSequenceList.initialize(new List<Str>());
                }
            }
            // With no part bound, the type list keeps its previous selection.
            if (myPartTypeList != null && myPart != null)
            {
                myPartTypeList.setSelectedItem(Str.create(myPart.PartType.ToString()));
            }
        }

        private void OnPartSequenceSelected()
        {
            // The bound animator may have died since binding; in that case the pick is ignored.
            if (myPartAnimator == null || !myPartAnimator.isAlive())
            {
                return;
            }
            Str sequenceName = myPartSequenceList.getSelectedItem();
            if (Str.isNullOrEmpty(sequenceName))
            {
                return;
            }
            myPartAnimator.setSequence(sequenceName, SequenceSwitchType.Force);
            MeshAnimationEditor editor = DebugTools.GetKeyboardEditor();
            if (editor != null)
            {
                // the key frames of the current frame take the part's new sequence
                editor.RefreshKeyFrames();
            }
            // The change event fires even when no editor is open.
            Game2.Events.fireEvent(new EditorEvents.MeshAnimatorChangedEvent());
        }

        private void OnPartTypeSelected()
        {
            MeshAnimationEditor editor = DebugTools.GetKeyboardEditor();
            Str partType = myPartTypeList.getSelectedItem();
            if (editor != null && !Str.isNullOrEmpty(partType))
            {
                // myPart is not passed; the editor receives only the type name.
                editor.SetPartType(partType);
            }
        }
    }
}
