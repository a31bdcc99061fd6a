/*
 * Runs an in-game editor for composite mesh animations, in which a root MeshAnimator holds named
 * parts, each mirrored by a GameEntity whose TransformComponent targets the part's scene object.
 * LoadAnimator builds the root and part entities, either from a saved composite, from a single
 * animation wrapped as one part, or empty, and SaveAnimator writes the animator back out as a
 * serializer tree and optionally a file. While editing, selection changes enable the
 * TransformComponents of the selected entities, arrow and Delete keys act on every selected part,
 * and SetFrame stores the posed transforms as keyframes for the frame being left before moving the
 * animator to the new one. The three part collections and the selection list are shared state that
 * AddPart, AddPartEntity, the Delete key and ClearEditor must keep in step.
 */
using System.IO;
using UnityEngine;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.str;
using ni.utils.math;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using Application;
using Game;
using App.Trees;
using Behaviours;
using EditorEvents;
using EditorWindows;

namespace Gameplay {
    /// <summary>
    /// Editor controller for one composite MeshAnimator, tied to a destroy hook so that its mouse
    /// listener is released when the hook is destroyed.
    /// </summary>
    public class MeshAnimationEditor : Resources.DestroyHook {
        /// <summary>
        /// Optional UI window; many methods skip panel reads and refresh events when it is null,
        /// but AddSequence, OnKeyDown and the arrow keys dereference it directly.
        /// </summary>
        private MeshAnimatorEditorWindow editorWindow;
        public GameEntity RootEntity;
        /// <summary>
        /// Root animator created by CreateRootEntity; parts are added to it and keyframes are
        /// stored in its sequences.
        /// </summary>
        private MeshAnimator meshAnimator;
        /// <summary>
        /// One entity per part, added by AddPart and AddPartEntity; the root entity is not in this
        /// list, so ClearSelection and SyncTransforms leave it alone.
        /// </summary>
        private readonly System.Collections.Generic.List<GameEntity> partEntities = new System.Collections.Generic.List<GameEntity>();
        /// <summary>
        /// Name under which the root entity is registered in partNames and partsByName; depth
        /// assignment treats its position in partNames as the zero plane.
        /// </summary>
        private static readonly ni.utils.str.Str MainPartName = ni.utils.str.Str.create("Main");
        /// <summary>
        /// Category used by Ctrl+S and as SaveAnimator's default; LoadAnimator replaces it with the
        /// registry category of the loaded animation.
        /// </summary>
        private string currentCategory = "<No category>";
        private readonly System.Collections.Generic.List<GameEntity> selectedEntities = new System.Collections.Generic.List<GameEntity>();
        /// <summary>
        /// Z spacing between neighbouring parts; updatePartsZ and GetNewPartDepth multiply it by a
        /// part's distance from Main in partNames.
        /// </summary>
        private static readonly float PartDepthStep = 0.0001f;
        /// <summary>
        /// -1 means no frame has been set yet, which makes HasCurrentFrame false and
        /// StoreCurrentKeyFrames a no-op.
        /// </summary>
        private int currentFrame = -1;
        public ni.utils.str.Str BaseName = ni.utils.str.Str.Empty;
        /// <summary>
        /// Part names in draw order: names before Main are pushed toward positive z and names after
        /// it toward negative z by updatePartsZ.
        /// </summary>
        private readonly System.Collections.Generic.List<ni.utils.str.Str> partNames = new System.Collections.Generic.List<ni.utils.str.Str>();
        /// <summary>
        /// Filled next to partNames through its a method and emptied through b and A, so it holds
        /// the same names as partNames together with their entities.
        /// </summary>
        private readonly KeyValueMap<ni.utils.str.Str, GameEntity> partsByName = new KeyValueMap<ni.utils.str.Str, GameEntity>();

        /// <summary>
        /// Subscribes to mouse clicks and adds a handler that unlistens, so the subscription ends
        /// together with the hook.
        /// </summary>
        public MeshAnimationEditor(HookHandler origHookHandler = null) : base(origHookHandler) {
            IListenerHolder myMouseAppearingListenerHolder = Game2.Events.registerListener<MouseClickEvent>(OnMouseClick);
            HookHandler myOrigHookHandler = delegate() { myMouseAppearingListenerHolder.unlisten(); };
            addHandler(myOrigHookHandler, null);
        }

        /// <summary>
        /// Only acts while the game is paused, and ignores clicks with Alt or Control held. A click
        /// that hits nothing, or any non-left click, clears the selection; the change event fires
        /// only when something had been selected.
        /// </summary>
        private void OnMouseClick(MouseClickEvent mouseAppearanceEvent) {
            if(!Game2.IsPaused()) {
                return;
            }
            if(Game2.Windows.isAnyAltPressed() || Game2.Windows.isAnyControlPressed()) {
                return;
            }
            if(Game2.Windows.isRaycastHitsEmpty() || !mouseAppearanceEvent.isLeftButtonClick) {
                ClearSelection(selectedEntities.Count != 0);
            }
        }

        /// <summary>
        /// Comparison for SortPartNames: higher local z comes first (-1), lower z later, and values
        /// that NIMathUtils.equal judges equal compare as 0. With z of 0.0002 and -0.0001 the first
        /// part sorts before the second, which matches the order updatePartsZ assigns.
        /// </summary>
        private int ComparePartsByDepth(ni.utils.str.Str part1, ni.utils.str.Str part2) {
            GameEntity entity1 = partsByName.B(part1);
            GameEntity entity2 = partsByName.B(part2);
            BaseObject a = entity1.a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
            BaseObject b = entity2.a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
            if(NIMathUtils.equal(a.transform.localPosition.z, b.transform.localPosition.z)) {
                return 0;
            }
            else if(a.transform.localPosition.z > b.transform.localPosition.z) {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Passed as the per-child callback in LoadAnimator; it returns true for every child it
        /// visits after setting the child's calc vars from the root animator and drawing blue
        /// gizmos.
        /// </summary>
        private bool DrawPartGizmos(BaseObject sequencePart) {
            sequencePart.setCalcVars(meshAnimator);
            sequencePart.drawGizmos(Color.blue);
            return true;
        }

        public MeshAnimator GetMeshAnimator() {
            return meshAnimator;
        }

        public MeshAnimatorEditorWindow GetTargetObject() {
            return editorWindow;
        }

        public void SetTargetObject(MeshAnimatorEditorWindow value) {
            editorWindow = value;
        }

        public int GetCurrentFrame() {
            return currentFrame;
        }

        public void SetCurrentFrame(int value) {
            currentFrame = value;
        }

        /// <summary>
        /// Save path built from the animation name, e.g. "Hero" gives
        /// "Assets/Resources/Common/Animation/custom/HeroMA.txt".
        /// </summary>
        public static string GetAnimationPath(string animName) {
            return "Assets/Resources/Common/Animation/custom/" + animName + "MA.txt";
        }

        public System.Collections.Generic.List<ni.utils.str.Str> GetPartNames() {
            return partNames;
        }

        public bool HasRootEntity() {
            return RootEntity != null;
        }

        /// <summary>
        /// True only when a frame has been set, a window exists and the window marks that frame as
        /// a keyframe; this gates all keyframe storing.
        /// </summary>
        public bool HasCurrentFrame() {
            return (GetCurrentFrame() != -1) && editorWindow != null && editorWindow.IsKeyFrame(GetCurrentFrame());
        }

        /// <summary>
        /// Depth for a newly added part, placed one step beyond the last name in partNames. With
        /// Main at index 0 and two names, the result is -0.0001 * (2 - 0) = -0.0002. If Main is
        /// missing IndexOf returns -1 and the factor becomes Count + 1.
        /// </summary>
        private float GetNewPartDepth() {
            int mainPartIndex = partNames.IndexOf(MainPartName);
            return -PartDepthStep * (partNames.Count - mainPartIndex);
        }

        /// <summary>
        /// Returns the single selected part; with zero or several parts selected it falls back to
        /// the root entity.
        /// </summary>
        public EntityHandle GetSelectedEntity() {
            if(selectedEntities.Count == 1) {
                return selectedEntities[0];
            }
            return RootEntity;
        }

        public GameEntity FindPartEntity(ni.utils.str.Str name) {
            return partsByName.B(name);
        }

        /// <summary>
        /// Adds a fresh keyframe for the named part at the given frame to every sequence listed in
        /// the properties panel. Sequences with camera slots get one keyframe per non-null slot;
        /// addMainListIfNotLinked stamps that keyframe with the sequence name and slot index, and
        /// addMainFramePoint copies the inclusion flag of the matching row (child row j for a
        /// camera slot) into the keyframe's visible command. Does nothing without a window.
        /// </summary>
        public void AddKeyFrames(ni.utils.str.Str sequenceName, BaseObject part, int frame, bool addMainFramePoint = false, bool addMainListIfNotLinked = false) {
            if(editorWindow == null) {
                return;
            }
            System.Collections.Generic.List<DetailPanels.SequenceRow> allParts = editorWindow.GetPropertiesPanel().GetSequenceItems();
            EntityHandle entity = partsByName.B(sequenceName);
            for(int i = 0; i < allParts.Count; i++) {
                // Each panel row's name must resolve to a sequence of the root animator, because
                // the result is dereferenced straight away.
                Sequence sequence = meshAnimator.getSequence(allParts[i].getItemName());
                if(sequence.myCameras != null) {
                    for(int j = 0; j < sequence.myCameras.A(); j++) {
                        if(sequence.myCameras.b(j) != null) {
                            KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(sequenceName, entity, frame);
                            if(addMainListIfNotLinked == true) {
                                keyFrame.mySequence = allParts[i].getItemName();
                                keyFrame.myCamera = j;
                            }
                            KeyFrameHelper.AddKeyFrameToSequence(keyFrame, sequence.myCameras.b(j));
                            if(addMainFramePoint) {
                                KeyFrameHelper.SetVisibleCommand(keyFrame, ((EditorWindows.TreeRow)allParts[i]).getChildRows()[j].isIncluded());
                            }
                        }
                    }
                }
                else {
                    KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(sequenceName, entity, frame);
                    KeyFrameHelper.AddKeyFrameToSequence(keyFrame, sequence);
                    if(addMainFramePoint) {
                        KeyFrameHelper.SetVisibleCommand(keyFrame, allParts[i].isIncluded());
                    }
                }
            }
        }

        /// <summary>
        /// Captures a keyframe for every part at the given frame. With no camera slots, or when the
        /// panel has no sequence selected, the keyframes go into the current sequence; otherwise
        /// every non-null camera slot of the current sequence receives a set tagged with its slot
        /// index.
        /// </summary>
        public void ApplyFrame(int currentFrame) {
            if(meshAnimator != null) {
                bool cameraShown = false;
                if(editorWindow != null) {
                    cameraShown = editorWindow.GetPropertiesPanel().isSequenceSelected;
                }
                Sequence sequence = meshAnimator.getSequence(meshAnimator.getCurrentSequenceName());
                if(sequence.myCameras == null || !cameraShown) {
                    CaptureFrameForParts(currentFrame, meshAnimator.getCurrentSequence(), -1);
                }
                else {
                    for(int i = 0; i < sequence.myCameras.A(); i++) {
                        if(sequence.myCameras.b(i) != null) {
                            CaptureFrameForParts(currentFrame, sequence.myCameras.b(i), i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each part of the root animator, captures its entity's state into a new keyframe at
        /// the frame and appends it to seq. A camera index is recorded only when the part is itself
        /// a MeshAnimator whose current sequence has a non-null slot at that index.
        /// </summary>
        private void CaptureFrameForParts(int currentFrame, Sequence seq, int cameraIndex = -1) {
            System.Collections.Generic.List<SequencePart> parts = meshAnimator.getParts();
            for(int i = 0; i < parts.Count; i++) {
                ni.utils.str.Str partName = parts[i].mySequenceName;
                KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(partName, partsByName.B(partName), currentFrame);
                if(cameraIndex != -1) {
                    MeshAnimator meshAnimatorPart = parts[i].mySequencePart as MeshAnimator;
                    if(meshAnimatorPart != null) {
                        Sequence sequencePart = meshAnimatorPart.getSequence(meshAnimatorPart.getCurrentSequenceName());
                        if(sequencePart.myCameras != null) {
                            if(sequencePart.myCameras.b(cameraIndex) != null) {
                                keyFrame.myCamera = cameraIndex;
                            }
                        }
                    }
                }
                KeyFrameHelper.AddKeyFrameToSequence(keyFrame, seq);
            }
        }

        /// <summary>
        /// Writes the current on-screen part transforms into the keyframes of the current frame.
        /// SyncTransforms runs first so the entities' TransformComponents read the part objects'
        /// present local transforms before capture.
        /// </summary>
        private void StoreCurrentKeyFrames() {
            if(!HasCurrentFrame()) {
                return;
            }
            bool cameraShown = false;
            if(editorWindow != null) {
                cameraShown = editorWindow.GetPropertiesPanel().isSequenceSelected;
            }
            SyncTransforms();
            System.Collections.Generic.List<SequencePart> parts = meshAnimator.getParts();
            Sequence sequence = meshAnimator.getSequence(meshAnimator.getCurrentSequenceName());
            // When camera slots exist but the panel does not show them, only the animator's active
            // camera slot is written, falling back to the parent sequence if that slot is null;
            // when they are shown, every non-null slot is written with its index.
            if(sequence.myCameras == null || !cameraShown) {
                if(sequence.myCameras != null) {
                    int cameraIndex = meshAnimator.getCameraIndex();
                    if(sequence.myCameras.b(cameraIndex) != null) {
                        sequence = sequence.myCameras.b(cameraIndex);
                    }
                }
                StoreKeyFrames(parts, sequence);
            }
            else {
                for(int i = 0; i < sequence.myCameras.A(); i++) {
                    if(sequence.myCameras.b(i) != null) {
                        StoreKeyFrames(parts, sequence.myCameras.b(i), i);
                    }
                }
            }
        }

        /// <summary>
        /// For each part, loads that part's keyframes at the current frame into a reused list of
        /// capacity 8. When the list's B() is true a new keyframe is captured and appended to seq
        /// (creating the keyframe list on first use); otherwise each loaded keyframe has its tween
        /// parameters cleared and is recaptured in place. After every part the animator's keyframes
        /// for seq are reset and b() is called on the reused list before the next part.
        /// </summary>
        private void StoreKeyFrames(System.Collections.Generic.List<SequencePart> parts, Sequence seq, int cameraIndex = -1) {
            IndexedList<KeyFrame> sequenceKeyFrames = new IndexedList<KeyFrame>(8);
            KeyFrame keyFrame = null;
            for(int i = 0; i < parts.Count; i++) {
                ni.utils.str.Str keyFrameName = parts[i].mySequenceName;
                // Both names come from the same field; one is used to load keyframes and the other
                // to capture and look up the entity.
                ni.utils.str.Str sequenceName = parts[i].mySequenceName;
                seq.loadKeyFrames(GetCurrentFrame(), sequenceName, sequenceKeyFrames);
                if(sequenceKeyFrames.B()) {
                    keyFrame = KeyFrameHelper.CaptureNewKeyFrame(keyFrameName, partsByName.B(keyFrameName), GetCurrentFrame());
                    if(seq.myKeyFrames == null) {
                        seq.myKeyFrames = new IndexedList<KeyFrame>(8);
                    }
                    seq.myKeyFrames.b(keyFrame);
                }
                else {
                    for(int j = 0; j < sequenceKeyFrames.A(); j++) {
                        keyFrame = sequenceKeyFrames.b(j);
                        keyFrame.clearTweenParameters();
                        KeyFrameHelper.CaptureKeyFrame(keyFrame, keyFrameName, partsByName.B(keyFrameName), GetCurrentFrame());
                    }
                }
                // Camera tagging follows the same rule as CaptureFrameForParts and applies to the
                // keyframe last assigned in this loop.
                if(cameraIndex != -1) {
                    MeshAnimator meshAnimatorPart = parts[i].mySequencePart as MeshAnimator;
                    if(meshAnimatorPart != null) {
                        Sequence sequencePart = meshAnimatorPart.getSequence(meshAnimatorPart.getCurrentSequenceName());
                        if(sequencePart.myCameras != null) {
                            if(keyFrame != null) {
                                if(sequencePart.myCameras.b(cameraIndex) != null) {
                                    keyFrame.myCamera = cameraIndex;
                                }
                            }
                        }
                    }
                }
                meshAnimator._resetKeyFrames(seq);
                sequenceKeyFrames.b();
            }
        }

        /// <summary>
        /// Gives every sequence, and every non-null camera slot, that has no keyframe list a
        /// frame-0 keyframe for each part. The keyframes are stamped with the sequence name and
        /// with the slot index, or with 6 for sequences without slots. Sequences that already have
        /// keyframes are left as they are.
        /// </summary>
        private void CreateMissingKeyFrames(System.Collections.Generic.List<SequencePart> parts) {
            IndexedList<ni.utils.str.Str> names = meshAnimator.getSequences();
            for(int i = 0; i < names.A(); i++) {
                Sequence seq = meshAnimator.getSequence(names.b(i));
                if(seq.myCameras != null) {
                    for(int j = 0; j < seq.myCameras.A(); j++) {
                        if(seq.myCameras.b(j) != null) {
                            if(seq.myCameras.b(j).myKeyFrames == null) {
                                for(int k = 0; k < parts.Count; k++) {
                                    KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(parts[k].mySequenceName, partsByName.B(parts[k].mySequenceName), 0);
                                    keyFrame.mySequence = names.b(i);
                                    keyFrame.myCamera = j;
                                    KeyFrameHelper.AddKeyFrameToSequence(keyFrame, seq.myCameras.b(j));
                                }
                            }
                        }
                    }
                }
                else {
                    if(seq.myKeyFrames == null) {
                        for(int j = 0; j < parts.Count; j++) {
                            KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(parts[j].mySequenceName, partsByName.B(parts[j].mySequenceName), 0);
                            keyFrame.mySequence = names.b(i);
                            keyFrame.myCamera = 6;
                            KeyFrameHelper.AddKeyFrameToSequence(keyFrame, seq);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the keyframes at the given frame from the current sequence only; camera slots of
        /// other sequences are not touched.
        /// </summary>
        public void RemoveKeyFrames(int currentFrame) {
            if(meshAnimator != null) {
                meshAnimator.getCurrentSequence().removeKeyFrames(currentFrame);
            }
        }

        /// <summary>
        /// Builds the root entity: the animator is created from the resource path, marked
        /// composite, set to its default sequence, and becomes the TransformComponent target. The
        /// created animator is also stored in meshAnimator, which later calls rely on.
        /// </summary>
        private GameEntity CreateRootEntity(ni.utils.str.Str createPath) {
            GameEntity entity = ni.utils.EntityUtils.createEntityWithCommonComponents();
            MeshAnimatorComponent animComponent = entity.a<MeshAnimatorComponent>(Game2.Tweener.B<MeshAnimatorComponent>());
            animComponent.MeshAnimator = (MeshAnimator)AnimatorRegistry.createFromResource(createPath);
            RendererColorSettings renderableComponent = entity.a<RendererColorSettings>(Game2.Tweener.B<RendererColorSettings>());
            renderableComponent.Renderer = animComponent.MeshAnimator.rendererHolder;

            meshAnimator = animComponent.MeshAnimator;
            meshAnimator._sys_setComposite(true);
            meshAnimator.setSequence(meshAnimator.getDefaultSequence());

            TransformComponent positionComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            positionComponent.Target = meshAnimator;

            Game2.Tweener.A(entity);
            return entity;
        }

        /// <summary>
        /// Creates a part from a resource and attaches it to the root animator; returns null when
        /// no root exists. The name is made unique against existing parts by appending a counter:
        /// if "Arm" is taken, "Arm0" is tried, then "Arm1", and so on. With useCurrentMouseLocation
        /// the part sits at the mouse's world x and y and behind every existing part in depth;
        /// otherwise it sits at the origin with z 0.
        /// </summary>
        public EntityHandle AddPart(ni.utils.str.Str createPath, ni.utils.str.Str sequencePartName, PartTypeEnum partType, bool useCurrentMouseLocation = true) {
            if(RootEntity != null) {
                GameEntity entity = ni.utils.EntityUtils.createEntityWithCommonComponents();
                TransformComponent positionComponent = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                MeshAnimatorComponent animComponent = entity.a<MeshAnimatorComponent>(Game2.Tweener.B<MeshAnimatorComponent>());
                animComponent.isInitialized = false;
                animComponent.MeshAnimator = (MeshAnimator)AnimatorRegistry.createFromResource(createPath);
                RendererColorSettings renderableComponent = entity.a<RendererColorSettings>(Game2.Tweener.B<RendererColorSettings>());
                renderableComponent.Renderer = animComponent.MeshAnimator.rendererHolder;

                positionComponent.Target = animComponent.MeshAnimator;
                positionComponent.IsEnabled = true;

                MeshAnimator anim = animComponent.MeshAnimator;

                Game2.Tweener.A(entity);

                // A collider is added only when a window is present.
                if(editorWindow != null) {
                    anim.addCollider(null);
                }
                anim.setSequence(anim.getDefaultSequence());

                string sn = sequencePartName.String;
                int i = 0;
                while(meshAnimator.getPart(ni.utils.str.Str.create(sn)) != null) {
                    sn = sequencePartName.String + (i++);
                }
                sequencePartName = ni.utils.str.Str.create(sn);
                NameComponent idComp = entity.a<NameComponent>(NameComponent.TypeId);
                idComp.SetNameKey(sequencePartName);

                Vector3 newPartLocation = Vector3.zero;
                if(useCurrentMouseLocation) {
                    Vector3 mousePoint = WindowManager.getMousePoint();
                    mousePoint = Game2.GameCamera().ScreenToWorldPoint(mousePoint);
                    // The depth is computed before the new name is added to partNames, so the
                    // count used excludes the new part.
                    newPartLocation = new Vector3(mousePoint.x, mousePoint.y, GetNewPartDepth());
                }
                positionComponent.SetPosition(newPartLocation);
                meshAnimator.addPart(sequencePartName, anim, newPartLocation, partType, true);

                ToggleEntity(entity, true);

                // Keeps the three part collections in step; the Delete key and ClearEditor undo
                // these entries.
                partEntities.Add(entity);
                partNames.Add(sequencePartName);
                partsByName.a(sequencePartName, entity);
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Wraps a part that already exists in the loaded animator in an entity. A
        /// MeshAnimatorComponent is added only when the part is a MeshAnimator or a subclass of it,
        /// and tech part types get alpha 100 and a shader refresh. The TransformComponent copies
        /// the local position, z rotation as angle, y rotation as XZ angle and x/y scale, and is
        /// left disabled until the part is selected.
        /// </summary>
        private void AddPartEntity(SequencePart sequencePart) {
            GameEntity partEntity = ni.utils.EntityUtils.createEntityWithCommonComponents();
            if(sequencePart.mySequencePart.GetType().IsSubclassOf(typeof(MeshAnimator)) || sequencePart.mySequencePart.GetType() == typeof(MeshAnimator)) {
                MeshAnimatorComponent partAnimComponent = partEntity.a<MeshAnimatorComponent>(Game2.Tweener.B<MeshAnimatorComponent>());
                partAnimComponent.isInitialized = false;
                partAnimComponent.MeshAnimator = sequencePart.mySequencePart as MeshAnimator;
            }
            RendererColorSettings partRenderableComponent = partEntity.a<RendererColorSettings>(Game2.Tweener.B<RendererColorSettings>());
            partRenderableComponent.Renderer = sequencePart.mySequencePart.rendererHolder;

            if(BaseObject.isTechPartType(sequencePart.mySequencePart.PartType)) {
                sequencePart.mySequencePart.rendererHolder.setAlpha(100f);
                sequencePart.mySequencePart.rendererHolder.updateShader();
            }

            NameComponent partIdComponent = partEntity.a<NameComponent>(NameComponent.TypeId);
            partIdComponent.SetNameKey(sequencePart.mySequenceName);

            TransformComponent position = partEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            position.Target = sequencePart.mySequencePart;

            position.SetPosition(sequencePart.mySequencePart.transform.localPosition);
            Vector3 scale = sequencePart.mySequencePart.transform.localScale;
            position.SetAngle(TransformComponent.NormalizeAngle(sequencePart.mySequencePart.transform.localEulerAngles.z));
            position.SetXzAngle(TransformComponent.NormalizeAngle(sequencePart.mySequencePart.transform.localEulerAngles.y));
            position.SetScale(scale.x, scale.y);
            position.IsEnabled = false;
            Game2.Tweener.A(partEntity);
            partEntities.Add(partEntity);
            partNames.Add(sequencePart.mySequenceName);
            partsByName.a(sequencePart.mySequenceName, partEntity);

            ToggleEntity(partEntity, true);
        }

        private void ToggleEntity(GameEntity entity, bool toggle = true) {
        }

        /// <summary>
        /// Clears without firing the change event, so only the AddToSelection call below fires it.
        /// </summary>
        public void SelectOnly(GameEntity entity) {
            ClearSelection(false);
            AddToSelection(entity);
        }

        /// <summary>
        /// Adds the part to the selection, shows its selector, refreshes its TransformComponent
        /// from the scene object and enables it so it can move the part. Passing call false
        /// suppresses the change event for batched updates.
        /// </summary>
        public void AddToSelection(GameEntity selectedPart, bool call = true) {
            selectedEntities.Add(selectedPart);
            ObjectInteractionHelper.SetSelectorVisible(selectedPart, true, null);
            TransformComponent position = selectedPart.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            position.SetPosition(position.Target.transform.localPosition);
            Vector3 scale = position.Target.transform.localScale;
            position.SetAngle(TransformComponent.NormalizeAngle(position.Target.transform.localEulerAngles.z));
            position.SetXzAngle(TransformComponent.NormalizeAngle(position.Target.transform.localEulerAngles.y));
            position.SetScale(scale.x, scale.y);
            position.IsEnabled = true;
            if(call) {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Hides the selector and disables the TransformComponent; passing call false defers the
        /// change event to the caller.
        /// </summary>
        public void RemoveFromSelection(GameEntity selectedPart, bool call = true) {
            ObjectInteractionHelper.SetSelectorVisible(selectedPart, false, null);
            selectedEntities.Remove(selectedPart);
            TransformComponent position = selectedPart.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            position.IsEnabled = false;
            if(call) {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Besides deselecting, disables the TransformComponent of every part entity, selected or
        /// not, so no part stays editable after this call.
        /// </summary>
        public void ClearSelection(bool call = true) {
            for(int i = 0; i < selectedEntities.Count; i++) {
                GameEntity selectedPart = selectedEntities[i];
                ObjectInteractionHelper.SetSelectorVisible(selectedPart, false, null);
                TransformComponent position = selectedPart.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                position.IsEnabled = false;
            }
            selectedEntities.Clear();
            for(int i = 0; i < partEntities.Count; i++) {
                TransformComponent position = partEntities[i].a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                position.IsEnabled = false;
            }
            if(call) {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Re-spaces all parts in depth by their order in partNames, with the root at z 0. With
        /// Main at index 2 of five names, indices 0 to 4 get z 0.0002, 0.0001, 0, -0.0001 and
        /// -0.0002. The selection is cleared first, which fires the change event.
        /// </summary>
        public void updatePartsZ() {
            ClearSelection(true);
            int mainPartIndex = partNames.IndexOf(MainPartName);
            meshAnimator.transform.localPosition = new Vector3(meshAnimator.transform.localPosition.x, meshAnimator.transform.localPosition.y, 0);
            for(int i = mainPartIndex - 1; i >= 0; i--) {
                BaseObject obj = partsByName.B(partNames[i]).a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
                Vector3 lp = obj.transform.localPosition;
                Vector3 newZ = new Vector3(lp.x, lp.y, PartDepthStep * (mainPartIndex - i));
                obj.transform.localPosition = newZ;
            }
            for(int i = mainPartIndex; i < partNames.Count; i++) {
                BaseObject obj = partsByName.B(partNames[i]).a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target;
                Vector3 lp = obj.transform.localPosition;
                Vector3 newZ = new Vector3(lp.x, lp.y, -PartDepthStep * (i - mainPartIndex));
                obj.transform.localPosition = newZ;
            }
        }

        /// <summary>
        /// Reorders partNames by current z, highest first, using ComparePartsByDepth; every name
        /// must resolve to an entity for the comparison to work.
        /// </summary>
        public void SortPartNames() {
            partNames.Sort(ComparePartsByDepth);
        }

        /// <summary>
        /// Ctrl+S saves under the name typed in the main panel and the current category; every key,
        /// including S, is then passed on to the selection handling.
        /// </summary>
        public void OnKeyDown(KeyDownEvent keyCode) {
            switch(keyCode.myKeyCode)
            {
                case KeyCode.S:
                    if(Game2.Windows.isAnyControlPressed()) {
                        SaveAnimator(ni.utils.str.Str.create(editorWindow.MainPanel.newObjectNameInput.getText()), currentCategory);
                    }
                    break;
            }
            HandleSelectionKeys(keyCode);
        }

        /// <summary>
        /// Skipped in dev mode. Walks a copy of the selection from the end, because the Delete key
        /// removes entries from selectedEntities while the loop runs.
        /// </summary>
        private void HandleSelectionKeys(KeyDownEvent keyCode) {
            if(Game2.DevMode) {
                return;
            }
            GameEntity[] selection = selectedEntities.ToArray();
            for(int i = selection.Length - 1; i >= 0; i--) {
                GameEntity selectedPart = selection[i];
                HandlePartKey(keyCode, selectedPart);
            }
        }

        /// <summary>
        /// Arrow keys nudge each selected part by 0.01, or 0.1 with Shift, and refresh the window's
        /// transform display. Delete removes the part from the selection, the scene, the root
        /// animator and all three collections, then re-spaces depths and fires a scene reset.
        /// </summary>
        private void HandlePartKey(KeyDownEvent keyCode, GameEntity selectedPart) {
            switch(keyCode.myKeyCode)
            {
                case KeyCode.UpArrow:
                    MoveEntity(selectedPart, Game2.Windows.isAnyShiftPressed(), 0, 0.01f);
                    editorWindow.updateTransformProperty();
                    break;

                case KeyCode.DownArrow:
                    MoveEntity(selectedPart, Game2.Windows.isAnyShiftPressed(), 0, -0.01f);
                    editorWindow.updateTransformProperty();
                    break;

                case KeyCode.LeftArrow:
                    MoveEntity(selectedPart, Game2.Windows.isAnyShiftPressed(), -0.01f, 0);
                    editorWindow.updateTransformProperty();
                    break;

                case KeyCode.RightArrow:
                    MoveEntity(selectedPart, Game2.Windows.isAnyShiftPressed(), 0.01f, 0);
                    editorWindow.updateTransformProperty();
                    break;

                case KeyCode.Delete:
                    if(selectedPart.isAlive()) {
                        // The change event is fired here only when this was the last selected
                        // part; the explicit OnSelectionChanged after cleanup covers the other
                        // cases.
                        RemoveFromSelection(selectedPart, selectedEntities.Count == 1);
                        TransformComponent positionComponent = selectedPart.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                        positionComponent.Target.destroy();
                        meshAnimator.removePart(positionComponent.Target);
                        ni.utils.str.Str sequenceName = selectedPart.a<NameComponent>(NameComponent.TypeId).NameKey;
                        Game2.Tweener.a(selectedPart);
                        partEntities.Remove(selectedPart);
                        partNames.Remove(sequenceName);
                        partsByName.b(sequenceName);
                        // Closes the gap left in the depth order; this also clears the whole
                        // selection.
                        updatePartsZ();
                        Game2.Events.fireEvent<SceneResetEvent>(new SceneResetEvent());
                        OnSelectionChanged();
                    }
                    break;
            }
        }

        /// <summary>
        /// Temporarily enables the TransformComponent so ApplyTransform moves the part, then
        /// disables it again. With scaleMode, a step of 0.01 becomes 0.1.
        /// </summary>
        private void MoveEntity(EntityHandle selectedObject, bool scaleMode, float dx, float dy) {
            if(scaleMode) {
                dx *= 10;
                dy *= 10;
            }
            TransformComponent position = selectedObject.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            position.IsEnabled = true;
            position.PosX += dx;
            position.PosY += dy;
            position.ApplyTransform();
            position.IsEnabled = false;
        }

        /// <summary>
        /// Only tech part types are changed: alpha 0.5 when true, 0.1 when false, followed by a
        /// shader refresh.
        /// </summary>
        public void SetPartsHighlight(bool o) {
            for(int i = 0; i < partEntities.Count; i++) {
                TransformComponent part = partEntities[i].a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                RendererColorSettings partRenderer = partEntities[i].a<RendererColorSettings>(RendererColorSettings.dpi);
                if(BaseObject.isTechPartType(part.Target.PartType)) {
                    if(o) {
                        partRenderer.Renderer.setAlpha(0.5f);
                    }
                    else {
                        partRenderer.Renderer.setAlpha(0.1f);
                    }
                    partRenderer.Renderer.updateShader();
                    ToggleEntity(partEntities[i], o);
                }
            }
        }

        /// <summary>
        /// The event carries the selected part's object when exactly one part is selected, and the
        /// root animator otherwise.
        /// </summary>
        public void OnSelectionChanged() {
            Game2.Events.fireEvent(new ObjectSelectedEvent(selectedEntities.Count == 1 ? selectedEntities[0].a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target : meshAnimator));
        }

        /// <summary>
        /// Destroys each live part's scene object and entity, empties all collections, then removes
        /// the root entity and destroys the root animator. Part entities that are no longer alive
        /// are skipped.
        /// </summary>
        public void ClearEditor() {
            for(int i = 0; i < partEntities.Count; i++) {
                EntityHandle selectedPart = partEntities[i];
                if(!selectedPart.isAlive())
                    continue;
                TransformComponent position = selectedPart.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                if(position.Target != null) {
                    position.Target.destroy();
                }
                Game2.Tweener.a(selectedPart);
            }
            selectedEntities.Clear();
            partEntities.Clear();
            partNames.Clear();
            partsByName.A();
            if(EntityUtils.isEntityValid(RootEntity)) {
                Game2.Tweener.a(RootEntity);
                RootEntity = null;
            }
            if(meshAnimator != null) {
                meshAnimator.destroy();
                meshAnimator = null;
            }
        }

        /// <summary>
        /// Replaces any current content with the named animation. With no JSON an empty "_sys_"
        /// root is made. A composite JSON rebuilds the root from the resource, takes BaseName from
        /// "base" or the load name, wraps each independent part and seeds missing keyframes. Any
        /// other animation becomes the single part of an empty root whose sequences are mirrored
        /// from it. The root is then placed at x 0, y 0, and with a window the editor starts at
        /// frame 0.
        /// </summary>
        public void LoadAnimator(ni.utils.str.Str load) {
            if(HasRootEntity()) {
                ClearEditor();
                if(editorWindow != null) {
                    editorWindow.GetPropertiesPanel().ClearSequences();
                }
            }
            JsonSerializer json = AnimatorRegistry.getJson(load);
            if(json == null) {
                // Every path registers the root under Main first, so Main is index 0 in partNames
                // before any part is added.
                RootEntity = CreateRootEntity(ni.utils.str.Str.create("_sys_"));
                NameComponent ID = RootEntity.a<NameComponent>(NameComponent.TypeId);
                ID.SetNameKey(MainPartName); partNames.Add(MainPartName);
                partsByName.a(MainPartName, RootEntity);
            }
            else {
                if(json.getBool("composite", false)) {
                    BaseName = json.getStr("base");
                    if(BaseName == ni.utils.str.Str.Empty) {
                        BaseName = load;
                    }

                    RootEntity = CreateRootEntity(load);
                    currentCategory = AnimatorRegistry.getCategory(load);
                    NameComponent ID = RootEntity.a<NameComponent>(NameComponent.TypeId);
                    ID.SetNameKey(MainPartName); partNames.Add(MainPartName);
                    partsByName.a(MainPartName, RootEntity);

                    System.Collections.Generic.List<SequencePart> parts = meshAnimator.getParts();
                    for(int i = 0; i < parts.Count; i++) {
                        SequencePart part = parts[i];
                        if(part.myIndependent) {
                            AddPartEntity(part);
                        }
                    }
                    CreateMissingKeyFrames(parts);
                }
                else {
                    UnityEngine.Debug.Log("create empty object with name: " + load + " and add as part object with name: " + load + "\n");
                    RootEntity = CreateRootEntity(ni.utils.str.Str.create("_sys_"));
                    BaseName = load;
                    currentCategory = AnimatorRegistry.getCategory(load);

                    NameComponent ID = RootEntity.a<NameComponent>(NameComponent.TypeId);
                    ID.SetNameKey(MainPartName); partNames.Add(MainPartName);
                    partsByName.a(MainPartName, RootEntity);
                    ToggleEntity(RootEntity, true);

                    // AddPart runs after the root exists and without the mouse location, so the
                    // single part sits at the origin and gets the load name, or a numbered variant
                    // if that name is taken.
                    EntityHandle partEntity = AddPart(load, load, PartTypeEnum.normal, false);
                    MeshAnimatorComponent partRenderingUser = partEntity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                    partRenderingUser.MeshAnimator.setSequence(partRenderingUser.MeshAnimator.getDefaultSequence());

                    // Gives the root one placeholder sequence per part sequence, so the root's
                    // sequences carry the same names and frame counts as the wrapped animation.
                    CopySequences(meshAnimator, partRenderingUser.MeshAnimator);
                    meshAnimator.setSequence(meshAnimator.getDefaultSequence());
                    CreateMissingKeyFrames(meshAnimator.getParts());
                }
            }
            TransformComponent rootPosition = RootEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
            rootPosition.PosX = 0;
            rootPosition.PosY = 0;

            if(editorWindow != null) {
                editorWindow.InitializeEditor();
                // Gizmos and layout run before SetFrame(0), so the first frame is posed on an
                // arranged animator.
                meshAnimator.forEachChildren<BaseObject>(DrawPartGizmos, false);
                meshAnimator.layout();
                SetFrame(0);
                OnSelectionChanged();
                SetPartsHighlight(LevelEditorConfig.GetBool("TechPartActive", true));
            }
            else {
                SyncTransforms();
                StoreCurrentKeyFrames();
            }
        }

        /// <summary>
        /// Removes the idle0 sequence from main, then adds for each part sequence a one-frame, 30
        /// FPS placeholder whose composite frame count is the part's frame count. For example, a
        /// 24-frame "walk" yields a main "walk" with one frame and a count of 24. Camera slots are
        /// mirrored index for index, and null slots stay empty.
        /// </summary>
        private static void CopySequences(MeshAnimator main, MeshAnimator part) {
            main._sys_removeSequence(SystemStrings.str_idle0);

            IndexedList<ni.utils.str.Str> partSeqNames = part.getSequences();
            for(int j = 0; j < partSeqNames.A(); j++) {
                ni.utils.str.Str partN = partSeqNames.b(j);
                ni.animation.mesh.Sequence partSq = part.getSequence(partN);
                if(partSq.myCameras != null) {
                    Sequence newMainSq = new Sequence();
                    newMainSq.myCameras = new IndexedList<Sequence>(8);
                    for(int c = 0; c < partSq.myCameras.A(); c++) {
                        if(partSq.myCameras.b(c) != null) {
                            newMainSq.myCameras.B(c, new Sequence());
                            newMainSq.myCameras.b(c).myFPS = 30;
                            newMainSq.myCameras.b(c).myFrames = new Frame[1];
                            Frame newMainFrame = new Frame();
                            newMainSq.myCameras.b(c).myFrames[0] = newMainFrame;
                            if(partSq.myCameras.b(c).myFrames != null) {
                                newMainSq.myCameras.b(c).myFramesCountForComposite = partSq.myCameras.b(c).myFrames.Length;
                            }
                        }
                    }
                    main._sys_addSequence(partN, newMainSq);
                }
                else {
                    Sequence newMainSq = new Sequence();
                    newMainSq.myFPS = 30;
                    newMainSq.myFrames = new Frame[1];
                    Frame newMainFrame = new Frame();
                    newMainSq.myFrames[0] = newMainFrame;
                    if(partSq.myFrames != null) {
                        newMainSq.myFramesCountForComposite = partSq.myFrames.Length;
                    }
                    main._sys_addSequence(partN, newMainSq);
                }
            }
        }

        /// <summary>
        /// Writes one sequence, recursing into camera slots under names such as "walk/0"; null
        /// slots are skipped by the null check. The composite frame count is the largest of the
        /// sequence's own count and those of each part animator's sequence with the same name, e.g.
        /// 10 and a 24-frame part give 24. Each written sequence has a single full-quad frame with
        /// a centred pivot, followed by its keyframes.
        /// </summary>
        private void SerializeSequence(AnimatorObjectSerializer serializer, ni.animation.mesh.Sequence seq, string name) {
            if(seq == null) {
                return;
            }
            if(seq.myCameras != null) {
                for(int k = 0; k < seq.myCameras.A(); k++) {
                    SerializeSequence(serializer, seq.myCameras.b(k), name + "/" + k);
                }
                return;
            }

            AnimatorSequenceSerializer sequence = new AnimatorSequenceSerializer(serializer, name, 30);
            serializer.addSequence(sequence);
            if(seq.myFramesCountForComposite > 0) {
                ni.utils.str.Str sn = ni.utils.str.Str.create(name);
                int framesCount = seq.myFramesCountForComposite;
                System.Collections.Generic.List<SequencePart> ap = meshAnimator.getParts();
                for(int i = 0; i < ap.Count; i++) {
                    MeshAnimator ma = ap[i].mySequencePart as MeshAnimator;
                    if(ma != null && ma.getSequence(sn) != null) {
                        Sequence s2 = ma.getSequence(sn);
                        if(s2.myFramesCountForComposite > 0) {
                            framesCount = framesCount > s2.myFramesCountForComposite ? framesCount : s2.myFramesCountForComposite;
                        }
                        else {
                            // Part sequences without a composite count use their real frame count.
                            framesCount = framesCount > s2.myFrames.Length ? framesCount : s2.myFrames.Length;
                        }
                    }
                }
                sequence.setCompositeFrameCount(framesCount);
            }

            AnimatorFrameSerializer frame = new AnimatorFrameSerializer();
            frame.PX = 0.5f;
            frame.PY = 0.5f;
            frame.W = 1.0f;
            frame.H = 1.0f;
            frame.U = 0.0f;
            frame.V = 0.0f;
            frame.CU = 1.0f;
            frame.CV = 1.0f;
            sequence.addFrame(frame);

            if(seq.myKeyFrames != null && seq.myKeyFrames.A() > 0) {
                JsonSerializer.Array keyframes = sequence.Serializer.addArray("keyframes", null);
                for(int i = 0; i < seq.myKeyFrames.A(); i++) {
                    JsonSerializer keyframe = keyframes.addItem();
                    KeyFrame k = seq.myKeyFrames.b(i);
                    // Sets each keyframe's part from the root animator before serializing it.
                    k.myPart = k.getPart(meshAnimator);
                    k.serialize(keyframe);
                }
            }
        }

        /// <summary>
        /// Stores the current frame's keyframes first so unsaved pose edits are included, and
        /// returns null when there is no root. Writes every sequence, the base name and the
        /// independent parts into a new object serializer. With toFile, an existing file at the
        /// path is deleted before writing, then the object is registered and the import step runs.
        /// </summary>
        public ni.animation.AnimatorObjectSerializer SaveAnimator(ni.utils.str.Str animName, string category = null, bool toFile = true) {
            StoreCurrentKeyFrames();
            if(RootEntity == null) {
                return null;
            }
            if(category == null) {
                category = currentCategory;
            }
            AnimatorSerializer serializer = new AnimatorSerializer(ni.utils.str.Str.Empty, "", AnimatorType.meshAnimator);
            AnimatorObjectSerializer aos = new AnimatorObjectSerializer(animName, category, true, false);
            serializer.addObject(aos);

            IndexedList<ni.utils.str.Str> names = meshAnimator.getSequences();
            for(int i = 0; i < names.A(); i++) {
                ni.utils.str.Str n = names.b(i);
                Sequence sq = meshAnimator.getSequence(n);
                SerializeSequence(aos, sq, n.String);
            }

            aos.Serializer.add("base", BaseName);
            System.Collections.Generic.List<SequencePart> ap = meshAnimator.getParts();
            for(int i = 0; i < ap.Count; i++) {
                SequencePart part = ap[i];
                if(part.myIndependent) {
                    AnimatorPartSerializer aps = new AnimatorPartSerializer(part.mySequencePart.getName().String, part.mySequenceName.String, part.mySequencePart.PartType);
                    aos.addPart(aps);
                }
            }

            if(toFile) {
                string text = GetAnimationPath(animName.String);
                if(File.Exists(text)) {
                    UnityEngine.Debug.LogError("file " + text + " already exists");
                    File.Delete(text);
                }

                serializer.writeToFile(text);
                // These fields are added after writeToFile and before registerNewObject; the
                // category copies the value stored under "t".
                aos.Serializer.add("ver", "1.0");
                aos.Serializer.add("format", "meshAnimator");
                aos.Serializer.add("category", aos.Serializer.getString("t", ""));
                AnimatorRegistry.registerNewObject(aos.Serializer);
                AnimatorImporter.importAnimation(false);
            }

            return aos;
        }

        /// <summary>
        /// Clears the selection without an event, destroys the edited content, resets keyboard
        /// editing, unpauses, returns to the previous level or window, and destroys this editor.
        /// </summary>
        public void CloseEditor() {
            ClearSelection(false);
            ClearEditor();
            DebugTools.ResetKeyboardEditor();
            Game2.IsPaused(false);
            Game2.Levels.loadLevelOrWindow(Game2.Levels.getPreviousStatePath(), 0);
            destroy();
        }

        /// <summary>
        /// Copies each part object's local position, z and y rotations and x/y scale into its
        /// entity's TransformComponent without enabling it.
        /// </summary>
        private void SyncTransforms() {
            for(int i = 0; i < partEntities.Count; i++) {
                TransformComponent position = partEntities[i].a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                position.SetPosition(position.Target.transform.localPosition);
                Vector3 scale = position.Target.transform.localScale;
                position.SetAngle(TransformComponent.NormalizeAngle(position.Target.transform.localEulerAngles.z));
                position.SetXzAngle(TransformComponent.NormalizeAngle(position.Target.transform.localEulerAngles.y));
                position.SetScale(scale.x, scale.y);
            }
        }

        /// <summary>
        /// Stores keyframes for the frame being left before changing currentFrame; in the other
        /// order the new frame's keyframes would be overwritten with the old pose. The animator is
        /// then moved to the frame and the entities are synced to the posed parts.
        /// </summary>
        public void SetFrame(int frame) {
            if(meshAnimator != null) {
                StoreCurrentKeyFrames();
                currentFrame = frame;
                AnimationComponent sc = meshAnimator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId);
                sc.IsBusy = true;
                meshAnimator.setFrame(frame);
                SyncTransforms();
                if(editorWindow != null) {
                    Game2.Events.fireEvent<EditorRefreshEvent>(new EditorRefreshEvent());
                }
            }
        }

        public void RefreshKeyFrames() {
            StoreCurrentKeyFrames();
        }

        /// <summary>
        /// Adds a named sequence with either eight single-frame camera slots or one single-frame
        /// sequence, then adds a frame-0 keyframe for every part to that new sequence. The panel is
        /// rebuilt afterwards, so a window must be present.
        /// </summary>
        public void AddSequence(string sequenceName, bool createForEveryCameraInMainAnimator = true) {
            ni.utils.str.Str sqName = ni.utils.str.Str.create(sequenceName);
            Sequence mainSq;
            if(createForEveryCameraInMainAnimator) {
                mainSq = new Sequence();
                mainSq.myCameras = new IndexedList<Sequence>(8);
                for(int i = 0; i < 8; i++) {
                    mainSq.myCameras.B(i, CreateSingleFrameSequence());
                }
                meshAnimator._sys_addSequence(sqName, mainSq);
            }
            else {
                mainSq = CreateSingleFrameSequence();
                meshAnimator._sys_addSequence(sqName, mainSq);
            }
            System.Collections.Generic.List<SequencePart> parts = meshAnimator.getParts();
            for(int i = 0; i < parts.Count; i++) {
                ni.utils.str.Str partName = parts[i].mySequenceName;
                KeyFrame keyFrame = KeyFrameHelper.CaptureNewKeyFrame(partName, partsByName.B(partName), 0);
                KeyFrameHelper.AddKeyFrameToSequence(keyFrame, mainSq);
            }
            editorWindow.GetPropertiesPanel().RebuildSequences();
            Game2.Events.fireEvent<SelectionClearedEvent>(new SelectionClearedEvent());
        }
        /// <summary>
        /// Has one empty frame and no keyframes; FPS is left at the Sequence default.
        /// </summary>
        private static ni.animation.mesh.Sequence CreateSingleFrameSequence() {
            ni.animation.mesh.Sequence newMainSq = new ni.animation.mesh.Sequence();
            newMainSq.myFrames = new Frame[1];
            Frame newMainFrame = new Frame();
            newMainSq.myFrames[0] = newMainFrame;
            return newMainSq;
        }

        /// <summary>
        /// Acts only when exactly one part is selected. The string must name a PartTypeEnum member,
        /// since Enum.Parse throws otherwise. Tech types get alpha 0.5; switching to a non-tech
        /// type leaves the alpha unchanged.
        /// </summary>
        public void SetPartType(ni.utils.str.Str category) {
            if(selectedEntities.Count == 1) {
                TransformComponent position = selectedEntities[0].a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                RendererColorSettings partRenderer = selectedEntities[0].a<RendererColorSettings>(RendererColorSettings.dpi);
                position.Target.PartType = (PartTypeEnum)System.Enum.Parse(typeof(PartTypeEnum), category.String);
                if(BaseObject.isTechPartType((PartTypeEnum)System.Enum.Parse(typeof(PartTypeEnum), category.String))) {
                    partRenderer.Renderer.setAlpha(0.5f);
                    partRenderer.Renderer.updateShader();
                }
            }
        }
    }
}
