/*
 * Ties a Unity component to an entity built in Game2.Tweener, and adds a parent/child tree, mouse
 * and drag input, layout sizing and JSON persistence for game and UI elements. Instances come from
 * createObject: it adds the component, runs constructBaseObject to build the entity, its
 * components and the destroy hook, and only then calls onCreated. Each _update run compares the
 * collider hit and button state with the stored previous state and turns each change into hover,
 * raycast, wheel, click and drag events. These events are sent through WindowEvent to the window
 * events handler. Layout keeps width, height and absolute X/Y in alignment calc vars and derives
 * them from child or part bounds stored in one shared AABB field. Teardown goes through the
 * DestroyHook, whether it starts from destroy() or from Unity's OnDestroy, and ends in
 * onDestroyEvent.
 */
namespace ni.game.based
{
    using System;
    using System.Collections.Generic;
    using tutorial;
    using global::ni.ui;
    using global::ni.ui.alignment;
    using global::ni.ui.dragdrop;
    using UnityEngine;
    using utils.debug;
    using utils.str;
    using global::ni.utils.math;
    using animation;
    using animation.mesh;
    using based.text;
    using events;
    using serialization;
    using utils.calc;
    using global::Application;
    using global::App.Trees;
    using global::Behaviours;
    using global::Callbacks;
    using global::EditorEvents;
    using global::Game;
    using global::Gameplay;
    using global::Resources;

    /// <summary>
    /// The base class for all game elements.
    /// </summary>
    public class BaseObject : MonoBehaviour, ISerializable, IDestroyable, IWindowControl, IAlphable
    {
        /// <summary>
        /// Shared by every instance, so at most one object is the drag source at a time: _update
        /// starts a drag only while this is null, and processMouseInput clears it when that
        /// object's button is released.
        /// </summary>
        private static BaseObject myDraggedObject = null;

        public static BaseObject DraggedObject
        {
            get
            {
                return myDraggedObject;
            }

            set
            {
                myDraggedObject = value;
            }
        }

        /// <summary>
        /// Public field that no shown member reads or writes.
        /// </summary>
        public ModificationApplier APPLIER;
        /// <summary>
        /// Created in constructBaseObject; while it is still null, isAlive reports false and the
        /// destroy-handler methods would throw.
        /// </summary>
        private DestroyHook myDestroyer = null;

        /// <summary>
        /// Multicast: setActiveChangedListener adds with +=, so each registered handler runs on
        /// every real active-state change.
        /// </summary>
        private Callback myActiveChangedListener;
        /// <summary>
        /// Hover and raycast delegate lists are multicast through add/remove methods, while the
        /// update and wheel delegates below are single slots replaced by their setters.
        /// </summary>
        private Callback myOnHoverEnterDelegate = null;
        private Callback myOnHoverLeaveDelegate = null;
        private Callback myOnRaycastEnterDelegate = null;
        private Callback myOnRaycastLeaveDelegate = null;
        private Callback myOnUpdateDelegate = null;
        private FloatHandler myOnMouseWheelDelegate = null;
        // will destroyer when this object will destroy
        private List<IListenerHolder> myEventCallbacks;
        /// <summary>
        /// Read by layout(): when true, repack runs both before and after the regular layouts.
        /// </summary>
        protected bool myNeedRepack = true;
        /// <summary>
        /// When true, layout() recurses into each non-ignored child before resetting that child's
        /// absolute position.
        /// </summary>
        protected bool myNeedInternalLayout = true;

        /// <summary>
        /// Mirrors the last value passed to setActive; _update skips all mouse handling while it is
        /// false.
        /// </summary>
        private bool myIsActive = true;
        /// <summary>
        /// -1 means no width has been set: serializeTransformData then omits the key, and
        /// setWindowWidth skips its recentring shift.
        /// </summary>
        private float myWindowWidth = -1f;
        private float myWindowHeight = -1f;

        /// <summary>
        /// True between a fired MOUSE_ENTER and the matching _mouseLeave.
        /// </summary>
        private bool myMouseEntered = false;
        /// <summary>
        /// Button state seen on the previous processMouseInput call; the edge between it and the
        /// current state triggers down and up events.
        /// </summary>
        private bool myLBMousePressed = false;
        private bool myRBMousePressed = false;

        /// <summary>
        /// Set only when a press began while the mouse was over this object; drag tracking and
        /// MOUSE_UP both require it.
        /// </summary>
        private bool myLBObjectPressed = false;
        private bool myRBObjectPressed = false;

        protected Collider myCollider = null;

        /// <summary>
        /// Mouse point at the press, then at each later move; each _update measures the drag delta
        /// from it.
        /// </summary>
        private Vector3 myDragMousesPosition = Vector3.zero;

        /// <summary>
        /// True from DRAG_START until the pressed button is released.
        /// </summary>
        private bool myDragProcess = false;

        /// <summary>
        /// Target of every WindowEvent fired by this object; when it differs from this, it also
        /// gets the same hover, raycast, wheel, click and drag hooks.
        /// </summary>
        private BaseObject myWindowEventsHandler;

        private GameEntity myEntity = null;
        private ObjectReferenceComponent myUpdaterComponent;
        private TransformComponent myTransformDataComponent;

        /// <summary>
        /// Children are not searched by dispatchEvent until DispatchChildren is turned on.
        /// </summary>
        protected BaseObject()
        {
            DispatchChildren = false;
        }

        /// <summary>
        /// Null until constructBaseObject runs; many layout and window methods assume it is set.
        /// </summary>
        public TransformComponent TransformDataComponent
        {
            get
            {
                return myTransformDataComponent;
            }
        }

        /// <summary>
        /// Logical parent kept by addChild/removeChild; it can differ from the Unity transform
        /// parent that getParent walks.
        /// </summary>
        private BaseObject myParent = null;

        /// <summary>
        /// Created on first getChildren call; order of insertion is the order of layout, dispatch
        /// and serialization.
        /// </summary>
        private LinkedList<BaseObject> myChildren = null;

        /// <summary>
        /// Hotzone, bounds and particle are treated as technical types and left out of visual
        /// bounds.
        /// </summary>
        protected PartTypeEnum myPartType = PartTypeEnum.normal;
        protected List<SequencePart> myForceUpParts = null;

        /// <summary>
        /// Decor parts are skipped by hasPartType and by both AABB calculations.
        /// </summary>
        public bool myIsPart = false;
        public bool myIsDecorPart = false;

        private RendererHolder myRendererHolder = null;

        /// <summary>
        /// Must run once before nearly any other member, because the entity, transform component,
        /// updater component and destroy hook are all created here.
        /// </summary>
        private void constructBaseObject()
        {
            myWindowEventsHandler = this;
            myEntity = (GameEntity)Game2.Tweener.createEntity();
            myTransformDataComponent = myEntity.addComponent<TransformComponent>(Game2.Tweener.createComponent<TransformComponent>());
            myEntity.addComponent(Game2.Tweener.createComponent<RendererColorSettings>());
            myEntity.addComponent(Game2.Tweener.createComponent<global::Behaviours.TweenManager>());
            myEntity.addComponent(Game2.Tweener.createComponent<ParticlesCache>());
            // The transform component is bound to this object but starts disabled, so it holds
            // data without driving the object.
            myTransformDataComponent.Target(this);
            myTransformDataComponent.IsEnabled = false;
            // This component keeps a back reference to the object; registerForUpdates and
            // unRegisterForUpdates only flip its IsAttached flag.
            myUpdaterComponent = myEntity.addComponent<ObjectReferenceComponent>(Game2.Tweener.createComponent<ObjectReferenceComponent>());
            myUpdaterComponent.Reference = this;
            Game2.Tweener.registerEntity(myEntity);
            // The teardown closure unlinks from the logical parent, drops alignment rules, unbinds
            // and resets the entity, then calls onDestroyEvent.
            myDestroyer = new DestroyHook(() =>
            {
                // Drag-drop may have suppressed colliders window-wide, so a destroyed drag-enabled
                // object switches that suppression back off.
                if (DDHelper.Enabled)
                {
                    Game2.Windows.SuppressColliders = false;
                }
                if (myParent != null)
                {
                    // removeChild also strips this object's calc vars from an auto-resizing
                    // parent's rules.
                    myParent.removeChild(this);
                }
                // The field is checked directly, so an alignment holder is never created just for
                // teardown.
                if (myAlignmentHolder != null)
                {
                    myAlignmentHolder.removeAlignmentRules();
                }
                // Skips entity cleanup if the entity is already dead, so components are not reset
                // or unregistered twice.
                if (myEntity.isAlive())
                {
                    FeatureCallbackRegistry registry = myEntity.getComponent<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId);
                    if (registry != null)
                    {
                        registry.descriptor.unbind(myEntity);
                    }
                    ReadOnlyList<ComponentKey> components = myEntity.getComponents();
                    // Each component is reset before the entity is unregistered, so pooled
                    // components come back clean.
                    for (int i = 0; i < components.count(); i++)
                    {
                        components.at(i).reset();
                    }
                    Game2.Tweener.unregisterEntity(myEntity);
                }
                // Runs last, after the entity's components have been reset, so overrides should
                // not rely on entity component state.
                onDestroyEvent();
            });
            // Subclass hook that gets the fully built entity before onCreated runs.
            onBaseObjectConstructed(myEntity);
        }

        protected virtual void onBaseObjectConstructed(GameEntity thisEntity)
        {
        }

        /// <summary>
        /// Walks the logical parent chain: true if the window manager accepts this object or any
        /// ancestor.
        /// </summary>
        public bool isWindowAccessibleForEvents()
        {
            if (Game2.Windows.isWindowAccessibleForEvents(this))
            {
                return true;
            }
            return myParent != null && myParent.isWindowAccessibleForEvents();
        }

        /// <summary>
        /// Does nothing when no renderer holder exists; otherwise the alpha is stored and then
        /// pushed through updateShader.
        /// </summary>
        public virtual void setAlpha(float value)
        {
            if (rendererHolder != null)
            {
                rendererHolder.setAlpha(value);
                rendererHolder.updateShader();
            }
        }

        /// <summary>
        /// An object without a renderer holder reports full opacity.
        /// </summary>
        public virtual float getAlpha()
        {
            if (rendererHolder != null)
            {
                return rendererHolder.getAlpha();
            }
            return 1f;
        }

        public virtual Collider getCollider()
        {
            return myCollider;
        }

        /// <summary>
        /// The collider is read before updateCollider runs, so the collider registered is the one
        /// getCollider returned at entry; updates are switched on afterwards.
        /// </summary>
        public virtual void addCollider(BaseObject listener = null)
        {
            Collider collider = getCollider();
            updateCollider();
            registerHoverCollider(collider, listener);
            registerForUpdates();
        }

        /// <summary>
        /// Reverses addCollider: unregisters the collider from the window manager and stops
        /// updates.
        /// </summary>
        public virtual void removeCollider()
        {
            clearHoverCollider();
            unRegisterForUpdates();
        }

        public virtual void updateCollider()
        {
        }

        public RendererHolder rendererHolder
        {
            get { return myRendererHolder; }
            set { myRendererHolder = value; }
        }

        /// <summary>
        /// Setting a technical type makes the object invisible at once, so myRendererHolder must
        /// already exist, for example through initializeRendererHolder.
        /// </summary>
        public PartTypeEnum PartType
        {
            get
            {
                return myPartType;
            }

            set
            {
                myPartType = value;
                if (isTechPartType(myPartType))
                {
                    myRendererHolder.setAlpha(0);
                    myRendererHolder.updateShader();
                }
            }
        }

        /// <summary>
        /// Hotzone, bounds and particle are the three technical types; every other type returns
        /// false.
        /// </summary>
        public static bool isTechPartType(PartTypeEnum partType)
        {
            switch (partType)
            {
                case PartTypeEnum.hotzone:
                case PartTypeEnum.bounds:
                case PartTypeEnum.particle:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the list on first use, so it never returns null.
        /// </summary>
        public LinkedList<BaseObject> getChildren()
        {
            if (null == myChildren)
            {
                myChildren = new LinkedList<BaseObject>();
            }
            return myChildren;
        }

        /// <summary>
        /// Pre-order walk: the functor sees only children that cast to T, but with deep set it
        /// descends through every child; the first false returned stops the whole walk and is
        /// passed up.
        /// </summary>
        public bool forEachChildren<T>(ChildPredicate functor, bool deep = false) where T : BaseObject
        {
            Guard.NullArgument(functor, "functor");
            foreach (BaseObject baseObject in getChildren())
            {
                T figureObject = (baseObject as T);
                if (figureObject != null)
                {
                    if (!functor(figureObject))
                    {
                        return false;
                    }
                }
                if (deep)
                {
                    if (!baseObject.forEachChildren<T>(functor, deep))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Holders collected here by listenEvents are unlistened by unlistenAllEvents during
        /// destruction.
        /// </summary>
        private List<IListenerHolder> getEventCallbacks()
        {
            if (null == myEventCallbacks)
            {
                myEventCallbacks = new List<IListenerHolder>();
            }
            return myEventCallbacks;
        }

        /// <summary>
        /// Exposes the Unity transform under the inherited name; gameObject is redeclared private
        /// below, so outside code reaches it through _sys_gameObject.
        /// </summary>
        public Transform transform
        {
            get
            {
                return base.transform;
            }
        }

        public Transform _sys_transform
        {
            get
            {
                return base.transform;
            }
        }

        private GameObject gameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        public GameObject _sys_gameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return base.gameObject.AddComponent<T>();
        }

        public Component AddComponent(Type componentType)
        {
            return base.gameObject.AddComponent(componentType);
        }

        public GameEntity getEntity()
        {
            return myEntity;
        }

        /// <summary>
        /// Adds rather than replaces; there is no matching remove.
        /// </summary>
        public void setActiveChangedListener(Callback handler)
        {
            this.myActiveChangedListener += handler;
        }

        public void setWindowEventsHandler(BaseObject windowEventsHandler)
        {
            myWindowEventsHandler = windowEventsHandler;
        }

        /// <summary>
        /// Any earlier collider is unregistered first, so at most one collider is registered per
        /// object; a null collider leaves none registered, and the listener defaults to this
        /// object.
        /// </summary>
        public void registerHoverCollider(Collider collider, BaseObject listener = null)
        {
            this.clearHoverCollider();
            this.myCollider = collider;
            if (this.myCollider != null)
            {
                if (null == listener)
                {
                    listener = this;
                }
                Game2.Windows.registerCollider(this.myCollider, listener);
            }
        }

        public Collider getHoverCollider()
        {
            return this.myCollider;
        }

        /// <summary>
        /// Unregistering and nulling together make repeated calls harmless.
        /// </summary>
        public void clearHoverCollider()
        {
            if (this.myCollider != null)
            {
                Game2.Windows.unRegisterCollider(this.myCollider);
                this.myCollider = null;
            }
        }

        /// <summary>
        /// False before constructBaseObject and after the destroy hook has fired.
        /// </summary>
        public bool isAlive()
        {
            if (null == myDestroyer)
            {
                return false;
            }
            return myDestroyer.isAlive();
        }

        /// <summary>
        /// Each holder is unlistened, but the holders stay in the list after this call.
        /// </summary>
        public void unlistenAllEvents()
        {
            List<IListenerHolder> callbacks = getEventCallbacks();
            for (int i = 0; i < callbacks.Count; i++)
            {
                callbacks[i].unlisten();
            }
        }

        /// <summary>
        /// Base teardown, called last by the destroy hook; overrides should call it so the
        /// material, hover state, update registration, listeners, collider and window layer entry
        /// are all released.
        /// </summary>
        protected virtual void onDestroyEvent()
        {
            if (rendererHolder != null)
            {
                rendererHolder.freeMaterial();
                rendererHolder = null;
            }
            // If this object holds the global hover slot, it leaves first so the static never
            // points at a destroyed object.
            if (MOUSE_ENTERED_OBJECT == this)
            {
                _mouseLeave();
            }
            unRegisterForUpdates();

            unlistenAllEvents();
            this.clearHoverCollider();

            if (myWindowsLayer != null)
            {
                myWindowsLayer.removeWindow(this);
            }
        }

        /// <summary>
        /// Public entry that forwards to the protected onResetEvent hook.
        /// </summary>
        public virtual void reset()
        {
            this.onResetEvent();
        }

        public virtual void onWindowOnTopEvent()
        {
        }

        protected virtual void onResetEvent()
        {
        }

        protected virtual void onUpdateEvent()
        {
        }

        /// <summary>
        /// Returns true only when the hook was alive and has just fired, so teardown runs at most
        /// once.
        /// </summary>
        private bool _callDestroyer()
        {
            if (myDestroyer != null && myDestroyer.isAlive())
            {
                myDestroyer.destroy();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unity message: when the GameObject is destroyed by other means, teardown still runs;
        /// after destroy() the hook is already dead and this does nothing.
        /// </summary>
        private void OnDestroy()
        {
            _callDestroyer();
        }

        /// <summary>
        /// Only flips the updater component's flag; nothing here calls _update.
        /// </summary>
        public void registerForUpdates()
        {
            myUpdaterComponent.IsAttached = true;
        }

        public void unRegisterForUpdates()
        {
            myUpdaterComponent.IsAttached = false;
        }

        /// <summary>
        /// Reapplies the tutorial darkening to the entity each time the object becomes active while
        /// darken mode is on.
        /// </summary>
        protected virtual void onSetActive(bool isActive)
        {
            if (isActive && TutorialManager.isDarkenMode)
            {
                TutorialManager.setDarkenHSBA(myEntity);
            }
        }

        /// <summary>
        /// Ignored after destruction. SetActive is called even when the value is unchanged, but the
        /// hook and listener fire only on a real change: calling setActive(true) on an active
        /// object reactivates the GameObject without any callback.
        /// </summary>
        public void setActive(bool isActive)
        {
            if (!isAlive())
            {
                return;
            }
            {
                // Despite its name this holds the previous state, which is compared with the new
                // one below.
                bool wasChanged = myIsActive;
                myIsActive = isActive;
                gameObject.SetActive(myIsActive);
                if (wasChanged != myIsActive)
                {
                    onSetActive(myIsActive);
                    if (this.myActiveChangedListener != null)
                    {
                        this.myActiveChangedListener();
                    }
                }
            }
        }

        /// <summary>
        /// Removing a delegate that was never added leaves the list as it is, as usual for C#
        /// delegate subtraction.
        /// </summary>
        public void removeOnRaycastEnterDelegate(Callback onRaycastEnterDelegate)
        {
            myOnRaycastEnterDelegate -= onRaycastEnterDelegate;
        }

        public void addOnRaycastEnterDelegate(Callback onRaycastEnterDelegate)
        {
            myOnRaycastEnterDelegate += onRaycastEnterDelegate;
        }

        public void removeOnRaycastLeaveDelegate(Callback onRaycastLeaveDelegate)
        {
            myOnRaycastLeaveDelegate -= onRaycastLeaveDelegate;
        }

        public void addOnRaycastLeaveDelegate(Callback onRaycastLeaveDelegate)
        {
            myOnRaycastLeaveDelegate += onRaycastLeaveDelegate;
        }

        public void addOnHoverEnterDelegate(Callback onHoverEnterDelegate)
        {
            myOnHoverEnterDelegate += onHoverEnterDelegate;
        }

        public void removeOnHoverEnterDelegate(Callback onHoverEnterDelegate)
        {
            myOnHoverEnterDelegate -= onHoverEnterDelegate;
        }

        /// <summary>
        /// Drops every hover-enter delegate at once, including ones added by other code.
        /// </summary>
        public void clearOnHoverEnterDelegate()
        {
            myOnHoverEnterDelegate = null;
        }

        public void addOnHoverLeaveDelegate(Callback onHoverLeaveDelegate)
        {
            myOnHoverLeaveDelegate += onHoverLeaveDelegate;
        }

        public void removeOnHoverLeaveDelegate(Callback onHoverLeaveDelegate)
        {
            myOnHoverLeaveDelegate -= onHoverLeaveDelegate;
        }

        public void clearOnHoverLeaveDelegate()
        {
            myOnHoverLeaveDelegate = null;
        }

        /// <summary>
        /// Replaces any earlier delegate; passing null turns the per-update callback off.
        /// </summary>
        public void setOnUpdateDelegate(Callback onUpdateDelegate)
        {
            myOnUpdateDelegate = onUpdateDelegate;
        }

        public void setOnMouseWheelDelegate(FloatHandler onMouseWheelDelegate)
        {
            myOnMouseWheelDelegate = onMouseWheelDelegate;
        }

        protected virtual void onRaycastEnter()
        {
        }

        protected virtual void onRaycastLeave()
        {
        }

        /// <summary>Acts when mouse was pressed and released up this object.</summary>
        protected virtual void onMouseUp(bool isRButton = false)
        {
            // The pressed flag is read and cleared before any check, so each press can produce at
            // most one click even when the mesh check below returns early.
            bool wasDown;
            if (isRButton)
            {
                wasDown = myRBWasDown;
                myRBWasDown = false;
            }
            else
            {
                wasDown = myLBWasDown;
                myLBWasDown = false;
            }
            // With the mesh check on, a release counts only if the entity under the cursor has a
            // transform component targeting this object.
            if (myCheckMeshAnimationSystem)
            {
                if (EntityContext.HoveredEntity == null)
                {
                    return;
                }
                TransformComponent hoveredTransform = EntityContext.HoveredEntity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
                if (hoveredTransform == null || hoveredTransform.Target() != this)
                {
                    return;
                }
            }
            // A click needs a matching onMouseDown that set the flag and no drag in between that
            // cleared it.
            if (wasDown)
            {
                if (isRButton)
                {
                    if (this.myRBClickDelegate != null)
                    {
                        this.myRBClickDelegate();
                    }
                }
                else
                {
                    if (this.myLBClickDelegate != null)
                    {
                        this.myLBClickDelegate();
                    }
                }
            }
        }

        /// <summary>Acts when mouse was pressed down this object.</summary>
        protected virtual void onMouseDown(bool isRButton = false)
        {
            // Same hovered-entity test as onMouseUp, so a press on an object hidden behind another
            // mesh is not recorded.
            if (myCheckMeshAnimationSystem)
            {
                if (EntityContext.HoveredEntity == null)
                {
                    return;
                }
                TransformComponent hoveredTransform = EntityContext.HoveredEntity.getComponent<TransformComponent>(TransformComponent.TransformComponentTypeId);
                if (hoveredTransform == null || hoveredTransform.Target() != this)
                {
                    return;
                }
            }
            if (isRButton)
            {
                myRBWasDown = true;
            }
            else
            {
                myLBWasDown = true;
            }
        }

        protected virtual void onMouseWheel(float wheel)
        {
        }

        /// <summary>Acts when mouse was entered this object.</summary>
        protected virtual void onHoverEnter()
        {
        }
        /// <summary>Acts when mouse was left this object.</summary>
        protected virtual void onHoverLeave()
        {
        }

        /// <summary>
        /// Once the drag-drop helper reports a drag, both pressed flags are cleared so the later
        /// release is not also taken as a click.
        /// </summary>
        protected virtual void onDrag(Vector3 delta, Vector3 mouse)
        {
            if (DDHelper.Enabled)
            {
                if (DDHelper.drag(transform.position, delta, mouse))
                {
                    myLBWasDown = false;
                    myRBWasDown = false;
                }
            }
        }

        protected virtual void onStartDrag()
        {
        }

        /// <summary>
        /// Closes the drag-drop helper's drag when drag-drop is enabled for this object.
        /// </summary>
        protected virtual void onStopDrag()
        {
            if (DDHelper.Enabled)
            {
                DDHelper.stopDrag();
            }
        }

        /// <summary>
        /// True if this object or any descendant is hovered; the functor returns false on the first
        /// hovered child, which ends the deep walk.
        /// </summary>
        public bool isMouseHoveredDeeply()
        {
            if (myMouseEntered)
            {
                return true;
            }
            bool bResult = false;
            this.forEachChildren<BaseObject>((BaseObject child) =>
            {
                if (child.isMouseHovered())
                {
                    bResult = true;
                    return false;
                }
                return true;
            },
            true);
            return bResult;
        }

        public bool isMouseHovered()
        {
            return myMouseEntered;
        }

        // --------------------------------------------------------------------
        // system methods
        //
        private static BaseObject MOUSE_ENTERED_OBJECT = null;
        /// <summary>
        /// Set by the enter dispatcher and passed to MOUSE_LEAVE, so the leave can be matched to an
        /// enter that was really dispatched.
        /// </summary>
        private bool wasMouseEnteredEvent = false;
        /// <summary>
        /// Previous hit-test result; raycast events fire only when it changes.
        /// </summary>
        private bool myWasRaycastCollision = false;
        /// <summary>
        /// Order of calls: this object's hook, then the handler's hook and delegate when the
        /// handler is another object, then this object's delegate.
        /// </summary>
        private void _mouseLeaveDelegate()
        {
            wasMouseEnteredEvent = false;
            onHoverLeave();
            if (this != myWindowEventsHandler)
            {
                myWindowEventsHandler.onHoverLeave();
                if (myWindowEventsHandler.myOnHoverLeaveDelegate != null)
                {
                    myWindowEventsHandler.myOnHoverLeaveDelegate();
                }
            }
            if (this.myOnHoverLeaveDelegate != null)
            {
                this.myOnHoverLeaveDelegate();
            }
        }

        /// <summary>
        /// Frees the global hover slot at once, and clears myMouseEntered after firing, whether or
        /// not the leave dispatcher actually ran.
        /// </summary>
        private void _mouseLeave()
        {
            MOUSE_ENTERED_OBJECT = null;
            if (null == mouseLeaveHandler)
            {
                mouseLeaveHandler = new WindowEvent.Dispatcher(_mouseLeaveDelegate);
            }
            WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.MOUSE_LEAVE, mouseLeaveHandler, wasMouseEnteredEvent);
            myMouseEntered = false;
        }

        public virtual void update(float deltaTime = 0f, float gameplayDeltaTime = 0f)
        {
        }

        /// <summary>
        /// Shared by all instances; RaycastNonAlloc writes at most 100 hits into it, and its
        /// contents hold only until the next raycast into it.
        /// </summary>
        private static RaycastHit[] raycastHitsBuffer = new RaycastHit[100];

        /// <summary>
        /// Dispatchers are built on first use and cached per object; their closures read the
        /// current fields when the event is dispatched.
        /// </summary>
        private WindowEvent.Dispatcher mouseUpHandler = null;
        private WindowEvent.Dispatcher mouseDownHandler = null;
        private WindowEvent.Dispatcher mouseDragHandler = null;
        private WindowEvent.Dispatcher mouseDragStartHandler = null;
        private WindowEvent.Dispatcher mouseDragStopHandler = null;
        private WindowEvent.Dispatcher mouseEnterHandler = null;
        private WindowEvent.Dispatcher mouseLeaveHandler = null;
        private WindowEvent.Dispatcher mouseWheelHandler = null;
        private WindowEvent.Dispatcher raycastEnterHandler = null;
        private WindowEvent.Dispatcher raycastLeaveHandler = null;
        /// <summary>
        /// Kept in fields rather than locals because the cached drag dispatcher reads them when the
        /// event is dispatched.
        /// </summary>
        private Vector3 _sys_mouse;
        private Vector3 _sys_diff;
        /// <summary>
        /// Set by processMouseInput before firing, so the shared up and down dispatchers know which
        /// button caused them.
        /// </summary>
        private bool _sys_isRB;
        /// <summary>
        /// One input step: raycast transitions first, then hover and wheel, then button edges, then
        /// update hooks, then drag tracking, in that order.
        /// </summary>
        public void _update()
        {
            // The hit test runs before the alive and active checks, so raycast enter and leave
            // events are also fired for destroyed or inactive objects.
            bool bIsJustRaycasted = Game2.Windows.hasCollision(myCollider, out RaycastHit hitInfo);

            if (myWasRaycastCollision != bIsJustRaycasted)
            {
                myWasRaycastCollision = bIsJustRaycasted;
                if (bIsJustRaycasted)
                {
                    if (null == raycastEnterHandler)
                    {
                        raycastEnterHandler = new WindowEvent.Dispatcher(() =>
                        {
                            this.onRaycastEnter();
                            if (myWindowEventsHandler != this)
                            {
                                myWindowEventsHandler.onRaycastEnter();
                                if (myWindowEventsHandler.myOnRaycastEnterDelegate != null)
                                {
                                    myWindowEventsHandler.myOnRaycastEnterDelegate();
                                }
                            }
                            if (myOnRaycastEnterDelegate != null)
                            {
                                this.myOnRaycastEnterDelegate();
                            }
                        });
                    }
                    WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.RAYCAST_ENTER, raycastEnterHandler);
                }
                else
                {
                    if (null == raycastLeaveHandler)
                    {
                        raycastLeaveHandler = new WindowEvent.Dispatcher(() =>
                        {
                            this.onRaycastLeave();
                            if (myWindowEventsHandler != this)
                            {
                                myWindowEventsHandler.onRaycastLeave();
                                if (myWindowEventsHandler.myOnRaycastLeaveDelegate != null)
                                {
                                    myWindowEventsHandler.myOnRaycastLeaveDelegate();
                                }
                            }
                            if (myOnRaycastLeaveDelegate != null)
                            {
                                this.myOnRaycastLeaveDelegate();
                            }
                        });
                    }
                    WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.RAYCAST_LEAVE, raycastLeaveHandler);
                }
            }

            // After destruction nothing beyond raycast tracking happens.
            if (!myDestroyer.isAlive())
            {
                return;
            } 
            if (!myIsActive)
            {
                // since it seems in some cases PartHolders do not save is it activeness deeply
                if (isActiveDeeply())
                {
                    // If Unity reports the object active in the hierarchy while myIsActive is
                    // false, the flag is brought back in line; either way this step ends without
                    // input or update hooks.
                    setActive(true);
                }
                return;
            }

            // Hover, wheel and button handling need a registered collider; update hooks and drag
            // tracking below run without one.
            if (this.myCollider != null)
            {
                if (bIsJustRaycasted)
                {
                    if(!myMouseEntered)
                    {
                        // Another object already holds hover, so the two hits are compared before
                        // this object may take it.
                        if(MOUSE_ENTERED_OBJECT!=null)
                        {
                            RaycastHit lastMouseEnteredHit;
                            bool bMouseEnteredHit = Game2.Windows.hasCollision(MOUSE_ENTERED_OBJECT.myCollider, out lastMouseEnteredHit);
                            // A hit with a smaller z wins: if this hit is at z 1 and the current
                            // holder's hit is at z 3, the holder is treated as missed and must
                            // leave.
                            if((bMouseEnteredHit && hitInfo.point.z < lastMouseEnteredHit.point.z))
                            {
                                bMouseEnteredHit = false;
                            }
                            // The holder also gives up hover when it is no longer active in the
                            // hierarchy.
                            if (!bMouseEnteredHit || !MOUSE_ENTERED_OBJECT.isActiveDeeply())
                            {
                                MOUSE_ENTERED_OBJECT._mouseLeave();
                            }
                            else
                            {
                                // This object yields: it still runs its update hooks but returns
                                // before button handling and drag tracking for this step.
                                onUpdateEvent();
                                if(myOnUpdateDelegate!=null)
                                {
                                    myOnUpdateDelegate();
                                }
                                return;
                            }
                        }
                        {
                            if (null == mouseEnterHandler)
                            {
                                mouseEnterHandler = new WindowEvent.Dispatcher(() =>
                                {
                                    // The enter dispatcher, not the caller, sets the hover flags
                                    // and takes the global slot, so they change only if the event
                                    // is actually dispatched.
                                    this.myMouseEntered = true;
                                    this.wasMouseEnteredEvent = true;
                                    MOUSE_ENTERED_OBJECT = this;
                                    this.onHoverEnter();
                                    if (myWindowEventsHandler != this)
                                    {
                                        myWindowEventsHandler.onHoverEnter();
                                        if (myWindowEventsHandler.myOnHoverEnterDelegate != null)
                                        {
                                            myWindowEventsHandler.myOnHoverEnterDelegate();
                                        }
                                    }
                                    if (this.myOnHoverEnterDelegate != null)
                                    {
                                        this.myOnHoverEnterDelegate();
                                    }
                                });
                            }
                            WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.MOUSE_ENTER, mouseEnterHandler);
                        }
                    }
                    else
                    {
                        // While hovered, a wheel event is fired on every step, and the dispatcher
                        // drops it when the scroll input is zero.
                        if (null == mouseWheelHandler)
                        {
                            mouseWheelHandler = new WindowEvent.Dispatcher(() =>
                            {
                                float wheelValue = Game2.Windows.getScrollWheelInput();
                                if (wheelValue != 0)
                                {
                                    onMouseWheel(wheelValue);
                                    if (myWindowEventsHandler != this)
                                    {
                                        myWindowEventsHandler.onMouseWheel(wheelValue);
                                        if (myWindowEventsHandler.myOnMouseWheelDelegate != null)
                                        {
                                            myWindowEventsHandler.myOnMouseWheelDelegate(wheelValue);
                                        }
                                    }
                                    if (this.myOnMouseWheelDelegate != null)
                                    {
                                        this.myOnMouseWheelDelegate(wheelValue);
                                    }
                                }
                            });
                        }
                        WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.MOUSE_WHEEL, mouseWheelHandler);
                    }
                }
                else
                {
                    if(myMouseEntered)
                    {
                        // The hit was lost, so this object leaves hover.
                        _mouseLeave();
                    }
                }
                // Buttons are not processed while UI holds the mouse. The previous state is passed
                // by value and processMouseInput stores the new state in the fields itself.
                if (!Game2.Windows.isMouseLockedByUI())
                {
                    processMouseInput(false, Game2.Windows.isLBPressed(), myLBMousePressed, myLBObjectPressed);
                    processMouseInput(true, Game2.Windows.isRBPressed(), myRBMousePressed, myRBObjectPressed);
                }
            }

            // Runs on every active step that was not cut short by the hover comparison above.
            onUpdateEvent();
            if (myOnUpdateDelegate != null)
            {
                myOnUpdateDelegate();
            }
            if (myLBObjectPressed || myRBObjectPressed) // do not call between 2 processMouseInput
            {
                // Example: press at (10,5), next step at (12,5) gives a diff of (2,0) and fires
                // DRAG_START only; a later step at (13,6) gives (1,1) and fires DRAG.
                _sys_mouse = WindowManager.getMousePoint();
                _sys_diff = _sys_mouse - myDragMousesPosition;
                myDragMousesPosition = _sys_mouse;
                // A step with no movement fires neither DRAG_START nor DRAG.
                if (_sys_diff.sqrMagnitude != 0)
                {
                    if (myDragProcess)
                    {
                        if (null == mouseDragHandler)
                        {
                            mouseDragHandler = new WindowEvent.Dispatcher(() =>
                            {
                                this.onDrag(this._sys_diff, this._sys_mouse);
                                if (myWindowEventsHandler != this)
                                {
                                    myWindowEventsHandler.onDrag(this._sys_diff, this._sys_mouse);
                                }
                            });
                        }
                        WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.DRAG, mouseDragHandler);
                    }
                    else
                    {
                        // A drag starts only if no other object is being dragged; otherwise this
                        // object keeps tracking the mouse without starting.
                        if (DraggedObject == null)
                        {
                            myDragProcess = true;
                            DraggedObject = this;

                            if (null == mouseDragStartHandler)
                            {
                                mouseDragStartHandler = new WindowEvent.Dispatcher(() =>
                                {
                                    this.onStartDrag();
                                    if (myWindowEventsHandler != this)
                                    {
                                        myWindowEventsHandler.onStartDrag();
                                    }
                                });
                            }
                            WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.DRAG_START, mouseDragStartHandler);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Edge detector for one button: the previous state and the object-pressed flag come in as
        /// copies, and the fields are written here directly.
        /// </summary>
        private void processMouseInput(bool isRB, bool isPressed, bool wasPressed, bool objectPressed)
        {
            _sys_isRB = isRB;
            // Release edge: MOUSE_UP fires only if the press began on this object and the mouse is
            // still over it.
            if (wasPressed && !isPressed)
            {
                if (myMouseEntered && objectPressed)
                {
                    if (null == mouseUpHandler)
                    {
                        mouseUpHandler = new WindowEvent.Dispatcher(() =>
                        {
                            this.onMouseUp(_sys_isRB);
                            if (myWindowEventsHandler != this)
                            {
                                myWindowEventsHandler.onMouseUp(_sys_isRB);
                            }
                        });
                    }
                    WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.MOUSE_UP, mouseUpHandler);
                }
                {
                    // The release clears the object-pressed flag and stops any drag even when the
                    // mouse has left the object.
                    if (_sys_isRB)
                    {
                        myRBObjectPressed = false;
                    }
                    else
                    {
                        myLBObjectPressed = false;
                    }
                    if (myDragProcess)
                    {
                        myDragProcess = false;
                        // The global drag slot is freed before DRAG_STOP fires, so handlers
                        // already see no dragged object.
                        DraggedObject = null;
                        if (null == mouseDragStopHandler)
                        {
                            mouseDragStopHandler = new WindowEvent.Dispatcher(() =>
                            {
                                this.onStopDrag();
                                if (myWindowEventsHandler != this)
                                {
                                    myWindowEventsHandler.onStopDrag();
                                }
                            });                                
                        }
                        WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.DRAG_STOP, mouseDragStopHandler);
                    }
                }
            }
            else if (!wasPressed && isPressed && (myMouseEntered && !objectPressed))
            {
                if (null == mouseDownHandler)
                {
                    mouseDownHandler = new WindowEvent.Dispatcher(() =>
                    {
                        this.onMouseDown(_sys_isRB);
                        if (myWindowEventsHandler != this)
                        {
                            myWindowEventsHandler.onMouseDown(_sys_isRB);
                        }
                    });
                }
                WindowEvent.fireEvent(myWindowEventsHandler, WindowEventType.MOUSE_DOWN, mouseDownHandler);
                if (_sys_isRB)
                {
                    myRBObjectPressed = true;
                }
                else
                {
                    myLBObjectPressed = true;
                }
                // The drag origin is the press point, so the first drag delta is measured from
                // where the button went down.
                myDragMousesPosition = WindowManager.getMousePoint();
            }
            // The raw state is stored on every call, so the next call sees the correct edge.
            if (_sys_isRB)
            {
                myRBMousePressed = isPressed;
            }
            else
            {
                myLBMousePressed = isPressed;
            }
        }

        //
        // end system methods
        // --------------------------------------------------------------------

        public bool isActive()
        {
            return myIsActive;
        }

        /// <summary>
        /// Unity's overloaded null check makes gameObject compare as null once the object is
        /// destroyed; activeInHierarchy also covers inactive ancestors.
        /// </summary>
        public bool isActiveDeeply()
        {
            return isAlive() && gameObject != null && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Returns null without registering when no event router exists; otherwise the holder is
        /// kept so destruction can unlisten it.
        /// </summary>
        public IListenerHolder listenEvents<TEvent>(EventCallback<TEvent> evt)
                where TEvent : AbstractEvent
        {
            EventRouter aRouter = Game2.Events;
            if (aRouter != null)
            {
                IListenerHolder listenerHolder = aRouter.registerListener<TEvent>(evt);
                getEventCallbacks().Add(listenerHolder);
                return listenerHolder;
            }
            return null;
        }


        /// <summary>
        /// type overrides TBaseObject and must derive from it, or the cast below throws.
        /// Construction always comes before onCreated; callOnCreate false lets a loader call
        /// onCreated after data has been read.
        /// </summary>
        public static TBaseObject createObject<TBaseObject>(Type type = null, bool callOnCreate = true) where TBaseObject : BaseObject
        {
            GameObject go = new GameObject("BaseObject");
            if (null == type)
            {
                type = typeof(TBaseObject);
            }
            // The GameObject is renamed to the short name of the concrete type, such as the class
            // name without its namespace.
            go.name = type.Name;
            TBaseObject baseObject = (TBaseObject)go.AddComponent(type);
            ((BaseObject)baseObject).constructBaseObject();
            if (callOnCreate)
            {
                ((BaseObject)baseObject).onCreated();
            }
            return baseObject;
        }

        public TUnityComponent addComponent<TUnityComponent>() where TUnityComponent : Component
        {
            return gameObject.AddComponent<TUnityComponent>();
        }
        
        /// <summary>
        /// Public way to run the onCreated hook for objects created with callOnCreate false.
        /// </summary>
        public void explicitOnCreated()
        {
            this.onCreated();
        }
        protected virtual void onCreated()
        {
        }


        /// <summary>don't use, for internals only.</summary>
        public void _sys_setParent(Transform aTransform)
        {
            // Changes only the Unity hierarchy; the logical parent and child list are left
            // unchanged, and a dead object is not moved.
            if (isAlive())
            {
                gameObject.transform.SetParent(aTransform);
            }
        }
        /// <summary>don't use, for internals only.</summary>
        public void _sys_setParent(GameObject aGameObject)
        {
            this._sys_setParent(aGameObject.transform);
        }
        /// <summary>don't use, for internals only.</summary>
        public void _sys_setParent(BaseObject baseObject)
        {
            // A null or destroyed target parent is ignored.
            if (baseObject != null && baseObject.isAlive())
            {
                this._sys_setParent(baseObject.gameObject);
            }
        }

        /// <summary>
        /// Children with this flag are left out of the parent's size rules, layout pass and
        /// width/height calculations.
        /// </summary>
        private bool myIgnoredChildForResize = false;

        public bool IgnoredChildForResize
        {
            get
            {
                return myIgnoredChildForResize;
            }
            set
            {
                myIgnoredChildForResize = value;
            }
        }

        /// <summary>
        /// The ignore flag is overwritten on every call. A child already in the list is not
        /// reparented; a new child leaves its old logical parent first, then is moved in Unity and
        /// added last.
        /// </summary>
        public void addChild(BaseObject baseObject, Vector3 position = default, bool ignoreResize = false)
        {
            baseObject.myIgnoredChildForResize = ignoreResize;
            LinkedList<BaseObject> localChildren = getChildren();
            if (!localChildren.Contains(baseObject))
            {
                if (baseObject.myParent != null)
                {
                    baseObject.myParent.removeChild(baseObject);
                }
                baseObject._sys_setParent(this);
                localChildren.AddLast(baseObject);
                baseObject.myParent = this;
            }
            // With AutoResize on, the child's width/X and height/Y calc vars feed the resize
            // rules, which are recalculated at once; the position argument is not used in that
            // case. This branch also runs when the child was already in the list.
            if(AutoResize)
            {
                if(!ignoreResize)
                {
                    AlignmentHolder childHolder = baseObject.getAlignmentHolder();
                    myWidthRule.addSourceValue(childHolder.getWidthCalcVar());
                    myWidthRule.addSourceValue(childHolder.getAbsoluteX());

                    myHeightRule.addSourceValue(childHolder.getHeightCalcVar());
                    myHeightRule.addSourceValue(childHolder.getAbsoluteY());
                    
                    myWidthRule.calculate();
                    myHeightRule.calculate();
                }
            }
            else
            {
                // Without AutoResize the position is written both to the Unity transform and to
                // the transform component so the two stay in step.
                baseObject.transform.localPosition = position;
                baseObject.myTransformDataComponent.SetPosition(position);
            }
        }

        /// <summary>
        /// Called from the child's destroy hook as well as directly; the Unity transform is
        /// detached only while the child is still alive.
        /// </summary>
        public void removeChild(BaseObject baseObject)
        {
            LinkedList<BaseObject> localChildren = getChildren();
            if (localChildren.Contains(baseObject))
            {
                if (baseObject.isAlive())
                {
                    baseObject.gameObject.transform.SetParent(null);
                }
                localChildren.Remove(baseObject);
                baseObject.myParent = null;
            }
            // Takes the child's calc vars out of the resize rules and recalculates, so a removed
            // child no longer stretches this object.
            if (AutoResize)
            {
                AlignmentHolder childHolder = baseObject.getAlignmentHolder();

                List<CalcVarBase> sourceWList = myWidthRule.getSourceValues();
                // Iterates backwards so RemoveAt does not shift elements that are still to be
                // checked.
                for(int i = sourceWList.Count-1; i>=0; --i)
                {
                    CalcVarBase calcVar = sourceWList[i];
                    if(calcVar == childHolder.getWidthCalcVar() || calcVar == childHolder.getAbsoluteX())
                    {
                        sourceWList.RemoveAt(i);
                    }
                }

                List<CalcVarBase> sourceHList = myHeightRule.getSourceValues();
                for (int i = sourceHList.Count - 1; i >= 0; --i)
                {
                    CalcVarBase calcVar = sourceHList[i];
                    if (calcVar == childHolder.getHeightCalcVar() || calcVar == childHolder.getAbsoluteY())
                    {
                        sourceHList.RemoveAt(i);
                    }
                }

                myWidthRule.calculate();
                myHeightRule.calculate();
            }
        }

        /// <summary>
        /// isActive is written only when false and layer only when non-zero, matching the defaults
        /// used when reading. The class key holds the full type name that unSerializeChildren
        /// resolves.
        /// </summary>
        public virtual void serialize(JsonSerializer serializer)
        {
            serializer.add("name", name);
            serializer.add("tag", tag);
            if (!myIsActive)
            {
                serializer.add("isActive", myIsActive);
            }
            if (gameObject.layer != 0)
            {
                serializer.add("layer", gameObject.layer);
            }
            serializer.add("class", GetType().ToString());
            this.serializeTransformData(serializer);
            this.serializeChildren(serializer);
        }

        /// <summary>
        /// Both the Unity name and the Str name are restored. Order matters: active state, then
        /// transform, then children, and onCreated last so overrides see loaded children.
        /// </summary>
        protected virtual void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            name = serializer.getString("name", "");
            myName = Str.create(name);
            string serTag = serializer.getString("tag", "");
            // An empty tag is skipped, so the existing Unity tag stays.
            if (!string.IsNullOrEmpty(serTag))
            {
                tag = serTag;
            }
            gameObject.layer = serializer.getInt("layer", 0);

            setActive(serializer.getBool("isActive", true));

            this.unSerializeTransformData(serializer);
            this.unSerializeChildren(serializer);
            if (callOnCreate)
            {
                this.onCreated();
            }
        }

        public virtual void unSerialize(JsonSerializer serializer)
        {
            _unSerializeImpl(serializer, true);
        }

        /// <summary>
        /// Position, angles and scale are read from the transform component rather than the Unity
        /// transform; the XZ angle is stored as localRotation.y and the angle as localRotation.z.
        /// </summary>
        protected void serializeTransformData(JsonSerializer serializer)
        {
            Vector3 gPosition = myTransformDataComponent.GetPosition();
            serializer.add("transform.position.x", gPosition.x);
            serializer.add("transform.position.y", gPosition.y);
            serializer.add("transform.position.z", gPosition.z);
            serializer.add("transform.localRotation.y", myTransformDataComponent.GetXzAngle());
            serializer.add("transform.localRotation.z", myTransformDataComponent.GetAngle());
            serializer.add("transform.localScale.x", myTransformDataComponent.GetScaleX());
            serializer.add("transform.localScale.y", myTransformDataComponent.GetScaleY());

            if (myWindowWidth != -1)
            {
                serializer.add("myWindowWidth", myWindowWidth);
            }
            if (myWindowHeight != -1)
            {
                serializer.add("myWindowHeight", myWindowHeight);
            }
        }

        /// <summary>
        /// Short keys (x, y, z, scaleX, angle and so on) take priority over the long transform
        /// keys; x and y go through getFloatRounded2 while z does not.
        /// </summary>
        protected void unSerializeTransformData(JsonSerializer serializer)
        {
            // position x, y, z
            float localPositionX = serializer.hasKey("x") ? serializer.getFloatRounded2("x", 0) : serializer.getFloatRounded2("transform.position.x", 0);
            float localPositionY = serializer.hasKey("y") ? serializer.getFloatRounded2("y", 0) : serializer.getFloatRounded2("transform.position.y", 0);
            float localPositionZ = serializer.hasKey("z") ? serializer.getFloat("z", 0) : serializer.getFloat("transform.position.z", 0);
            transform.localPosition = new Vector3(localPositionX, localPositionY, localPositionZ);
            // scale x, y
            float localScaleX = serializer.hasKey("scaleX") ? serializer.getFloat("scaleX", 0) : serializer.getFloat("transform.localScale.x",                         1);
            float localScaleY = serializer.hasKey("scaleY") ? serializer.getFloat("scaleY", 0) : serializer.getFloat("transform.localScale.y",                         1);
            float localScaleZ = serializer.hasKey("scaleZ") ? serializer.getFloat("scaleZ", 0) : serializer.getFloat("transform.localScale.z",                         1);
            transform.localScale = new Vector3(localScaleX, localScaleY, localScaleZ);
            // rotation
            float localRotationX = serializer.getFloat("transform.localRotation.x", 0);
            float localRotationY = serializer.hasKey("xzAngle") ? serializer.getFloat("xzAngle", 0) : serializer.getFloat("transform.localRotation.y", 0);
            float localRotationZ = serializer.hasKey("angle") ? serializer.getFloat("angle", 0) : serializer.getFloat("transform.localRotation.z", 0);
            // Rotation is set in world space while position and scale are local.
            transform.eulerAngles = new Vector3(localRotationX, localRotationY, localRotationZ);

            myTransformDataComponent.SetPosition(transform.localPosition);
            Vector3 localScale = transform.localScale;
            // Angles are read back from Unity, so they reach the transform component in Unity's
            // 0–360 range: a stored angle of -90 becomes 270.
            Vector3 localRotation = transform.eulerAngles;
            myTransformDataComponent.SetScale(localScale.x, localScale.y);
            myTransformDataComponent.SetXzAngle(localRotation.y);
            myTransformDataComponent.SetAngle(localRotation.z);
            // A missing key restores the -1 "not set" marker.
            myWindowWidth = serializer.getFloat("myWindowWidth", -1);
            myWindowHeight = serializer.getFloat("myWindowHeight", -1);
        }

        /// <summary>
        /// Only children that are DisplayObject are written, and the children array is left out
        /// when the list is empty.
        /// </summary>
        private void serializeChildren(JsonSerializer serializer)
        {
            serializer.add("name", name);
            serializer.add("tag", tag);
            LinkedList<BaseObject> localChildren = getChildren();
            if (localChildren.First != null)
            {
                JsonSerializer.Array childrenArray = serializer.addArray("children", null);
                foreach (var child in localChildren)
                {
                    DisplayObject display = child as DisplayObject;
                    if (display != null)
                    {
                        display.serialize(childrenArray.addItem());
                    }
                }
            }
        }

        /// <summary>
        /// Each child is built without onCreated and attached before its data is read, so it
        /// already has its logical parent when unSerialize runs and onCreated fires from there.
        /// </summary>
        private void unSerializeChildren(JsonSerializer serializer)
        {
            JsonSerializer.Array childrenArray = serializer.getArray("children");
            if (childrenArray != null)
            {
                for (int i = 0; i < childrenArray.size(); i++)
                {
                    JsonSerializer childSerializer = childrenArray.getItem(i);
                    // If Type.GetType returns null, createObject falls back to creating a plain
                    // BaseObject.
                    BaseObject child = createObject<BaseObject>(Type.GetType(childSerializer.getString("class", "")), false);

                    addChild(child, default(Vector3), false);
                    child.unSerialize(childSerializer);
                }
            }
        }

        /// <summary>
        /// Handlers run when the destroy hook fires; the optional key lets getHandlerAndRemove take
        /// one back out.
        /// </summary>
        public void addDestroyHandler(HookHandler destroyHandler, Str key = null)
        {
            myDestroyer.addHandler(destroyHandler, key);
        }

        public void removeDestroyHandler(HookHandler destroyHandler)
        {
            myDestroyer.removeHandler(destroyHandler);
        }

        public HookHandler getHandlerAndRemove(Str key)
        {
            return myDestroyer.getHandlerAndRemove(key);
        }

        /// <summary>
        /// Teardown errors are reported and swallowed. The GameObject is destroyed only when the
        /// hook ran and returned normally; the later OnDestroy finds the hook dead and does
        /// nothing.
        /// </summary>
        public void destroy()
        {
            bool bResult = false;
            try
            {
                bResult = _callDestroyer();
            }
            catch (Exception e)
            {
                Game2.Errors.registerException(e, "");
            }
            if (bResult)
            {
                destroy(gameObject, 0);
            }
        }

        /// <summary>
        /// Thin wrapper over Unity's Destroy, which takes effect at the end of the frame or after
        /// the delay.
        /// </summary>
        public static void destroy(UnityEngine.Object obj, float timeDelayInSeconds = 0f)
        {
            UnityEngine.Object.Destroy(obj, timeDelayInSeconds);
        }

        /// <summary>
        /// Keeps overwriting while walking up, so it returns the topmost BaseObject ancestor, not
        /// the nearest: for A &gt; B &gt; C, C.getParent() returns A.
        /// </summary>
        public BaseObject getParent()
        {
            BaseObject baseObject = null;
            for (Transform parentTransform = transform.parent; parentTransform != null; parentTransform = parentTransform.parent)
            {
                BaseObject candidate = parentTransform.GetComponent<BaseObject>();
                if (candidate != null)
                {
                    baseObject = candidate;
                }
            }
            return baseObject;
        }

        /// <summary>
        /// Same walk as getParent, so the outermost window ancestor wins.
        /// </summary>
        public UIWindowBaseObject getParentWindow()
        {
            UIWindowBaseObject baseObject = null;
            for (Transform parentTransform = transform.parent; parentTransform != null; parentTransform = parentTransform.parent)
            {
                UIWindowBaseObject candidate = parentTransform.GetComponent<UIWindowBaseObject>();
                if (candidate != null)
                {
                    baseObject = candidate;
                }
            }
            return baseObject;
        }

        /// <summary>
        /// Gives "window/name" when a parent window exists, otherwise the plain GameObject name.
        /// </summary>
        public string getFullnameAsWindowControl()
        {
            UIWindowBaseObject windowObj = getParentWindow();
            if (windowObj == null)
            {
                return gameObject.name;
            }
            else
            {
                return windowObj.gameObject.name + "/" + gameObject.name;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the logical tree by Unity name; the first match wins.
        /// </summary>
        public BaseObject findChildByNameDeep(string childName)
        {
            foreach (BaseObject child in getChildren())
            {
                if (child.name == childName)
                {
                    return child;
                }
                BaseObject deepFigureObject = child.findChildByNameDeep(childName);
                if (deepFigureObject != null)
                {
                    return deepFigureObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats the argument as a slash path: the first segment goes through GameObject.Find,
        /// which finds only active objects, and each later segment is searched below the previous
        /// one.
        /// </summary>
        public static Transform _findChildByNameDeep(string childName)
        {
            string[] names = childName.Split('/');
            GameObject gameObject = GameObject.Find(names[0]);
            if (gameObject == null)
            {
                return null;
            }
            Transform parent = gameObject.transform;
            for (int i = 1; i < names.Length; i++)
            {
                string aName = names[i];
                parent = TransformUtils.findInChildren(parent, aName);
                if(parent == null)
                {
                    return null;
                }
            }
            return parent;
        }

        /// <summary>
        /// <b>Please, do not use!!</b>
        /// Use findChildByNameDeep instead it.
        /// </summary>
        public BaseObject getChildByName(string childName)
        {
            return findChildByNameDeep(childName);
        }

        /// <summary>
        /// A name match of the wrong type gives null; the search does not go on to look for a later
        /// match.
        /// </summary>
        public TControl getChildByName<TControl>(string childName) where TControl : BaseObject
        {
            BaseObject child = findChildByNameDeep(childName);

            return (child as TControl);
        }

        /// <summary>
        /// Quietly does nothing when the named child is missing or is not a TextObjectTMP.
        /// </summary>
        public void setText(string childName, string text, string value = "")
        {
            TextObjectTMP textObject = findChildByNameDeep(childName) as TextObjectTMP;
            if (textObject != null)
            {
                textObject.setText(text, value);
            }
        }

        public void setTextAsIs(string childName, string text)
        {
            TextObjectTMP textObject = findChildByNameDeep(childName) as TextObjectTMP;
            if (textObject != null)
            {
                textObject.setTextAsIs(text);
            }
        }

        /// <summary>
        /// Set by _setWindowLayer; onDestroyEvent uses it to remove this object from its layer.
        /// </summary>
        private WindowsLayer myWindowsLayer;
        /// <summary>
        /// Extra objects searched after the real children by dispatchEventInChildren.
        /// </summary>
        private List<BaseObject> myObjectsForDispatchPump;

        public void _setWindowLayer(WindowsLayer windowsLayer)
        {
            myWindowsLayer = windowsLayer;
        }

        /// <summary>
        /// Duplicates are not filtered; removeFromDispatcherPump takes out one occurrence.
        /// </summary>
        public void addToDispatcherPump(BaseObject baseObject)
        {
            if (null == myObjectsForDispatchPump)
            {
                myObjectsForDispatchPump = new List<BaseObject>();
            }
            myObjectsForDispatchPump.Add(baseObject);
        }

        public void removeFromDispatcherPump(BaseObject baseObject)
        {
            if (null == myObjectsForDispatchPump)
            {
                return;
            }
            myObjectsForDispatchPump.Remove(baseObject);
        }

        /// <summary>
        /// Depth-first: each child, then its subtree, then each pumped object and its subtree; the
        /// first object that dispatches ends the search.
        /// </summary>
        public virtual bool dispatchEventInChildren(WindowEvent _event)
        {
            foreach (BaseObject child in getChildren())
            {
                if (child.dispatchEvent(_event))
                {
                    return true;
                }
                if(child.dispatchEventInChildren(_event))
                {
                    return true;
                }
            }
            if(myObjectsForDispatchPump!=null)
            {
                for(int i=0; i<myObjectsForDispatchPump.Count; ++i)
                {
                    BaseObject dispatchee = myObjectsForDispatchPump[i];
                    if (dispatchee.dispatchEvent(_event))
                    {
                        return true;
                    }

                    if (dispatchee.dispatchEventInChildren(_event))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool DispatchChildren
        {
            get; set;
        }

        /// <summary>
        /// With DispatchChildren on, descendants get the event first; otherwise the event is
        /// dispatched only when its target is this object or its window events handler.
        /// </summary>
        public virtual bool dispatchEvent(WindowEvent _event)
        {
            if (DispatchChildren)
            {
                if (dispatchEventInChildren(_event))
                {
                    return true;
                }
            }

            BaseObject target = _event.Target as BaseObject;
            if (target == myWindowEventsHandler || target == this)
            {
                _event.dispatch();
                return true;
            }
            return false;
        }

        protected virtual void onApplyModifications()
        {
        }

        /// <summary>
        /// Public entry to the protected onApplyModifications hook; layout() calls it as its final
        /// step.
        /// </summary>
        public void applyModifications()
        {
            this.onApplyModifications();
        }

        /// <summary>
        /// Turns the centred local position into a left-edge offset from the parent's left edge.
        /// Example: parent width 200, own width 50, local x -60 gives 100 + (-60 - 25) = 15.
        /// </summary>
        public virtual float getWindowX()
        {
            float windowWidthPreviousObj = 0;
            if (transform.parent != null)
            {
                IWindowControl parentControl = transform.parent.GetComponent<IWindowControl>();
                if (parentControl != null)
                {
                    windowWidthPreviousObj = parentControl.getWindowWidth() / 2;
                }
            }
            return windowWidthPreviousObj + (transform.localPosition.x - getWindowWidth() / 2);
        }

        /// <summary>
        /// Window Y grows downward. Example: parent height 100, own height 20, local y 30 gives 50
        /// - (30 + 10) = 10.
        /// </summary>
        public virtual float getWindowY()
        {
            float windowHeightPreviousObj = 0;
            if (transform.parent != null)
            {
                IWindowControl parentControl = transform.parent.GetComponent<IWindowControl>();
                if (parentControl != null)
                {
                    windowHeightPreviousObj = parentControl.getWindowHeight() / 2;
                }
            }
            return windowHeightPreviousObj - (transform.localPosition.y + getWindowHeight() / 2);
        }

        /// <summary>
        /// Inverse of getWindowX, written to both transforms: x 15 with widths 50 and 200 gives 15
        /// + 25 - 100 = -60.
        /// </summary>
        public virtual void setWindowX(float x)
        {
            float windowWidthPreviousObj = 0;
            if (transform.parent != null)
            {
                IWindowControl parentControl = transform.parent.gameObject.GetComponent<IWindowControl>();
                if (parentControl != null)
                {
                    windowWidthPreviousObj = parentControl.getWindowWidth() / 2;
                }
            }
            Vector3 localPosition = transform.localPosition;
            transform.localPosition = new Vector3(x + getWindowWidth() / 2 - windowWidthPreviousObj, localPosition.y, localPosition.z);
            TransformDataComponent.PosX = x + getWindowWidth() / 2 - windowWidthPreviousObj;
        }

        /// <summary>
        /// Inverse of getWindowY: y 10 with heights 20 and 100 gives -10 - 10 + 50 = 30.
        /// </summary>
        public virtual void setWindowY(float y)
        {
            float windowHeightPreviousObj = 0;
            if (transform.parent != null)
            {
                IWindowControl parentControl = transform.parent.gameObject.GetComponent<IWindowControl>();
                if (parentControl != null)
                {
                    windowHeightPreviousObj = parentControl.getWindowHeight() / 2;
                }
            }
            Vector3 localPosition = transform.localPosition;
            transform.localPosition = new Vector3(localPosition.x, -y - getWindowHeight() / 2 + windowHeightPreviousObj, localPosition.z);
            TransformDataComponent.PosY = -y - getWindowHeight() / 2 + windowHeightPreviousObj;
        }

        /// <summary>
        /// Once a width is known, a change keeps the left edge and the children's positions: from
        /// 100 to 140, diffX is -20, so this object moves +20 and each child -20. Every child
        /// transform must carry a BaseObject.
        /// </summary>
        public virtual void setWindowWidth(float width)
        {
            if (myWindowWidth != -1)
            {
                float diffX = (myWindowWidth - width) / 2;

                Vector3 localPosition = transform.localPosition;
                transform.localPosition = new Vector3(localPosition.x - diffX, localPosition.y, localPosition.z);

                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    Transform childTransform = transform.GetChild(i);
                    Vector3 childLocalPosition = childTransform.localPosition;
                    childTransform.localPosition = new Vector3(childLocalPosition.x + diffX, childLocalPosition.y, childLocalPosition.z);
                    childTransform.GetComponent<BaseObject>().TransformDataComponent.PosX += diffX;
                }
            }
            myWindowWidth = width;

            AlignmentHolder myAlignmentHolder = getAlignmentHolder();
            // Writing the calc var calls absoluteWListener, which resizes the layout bounds.
            myAlignmentHolder.getWidthCalcVar().setValue(width);
        }

        public virtual void setWindowHeight(float height)
        {
            if (myWindowHeight != -1)
            {
                // From 100 to 60, diffY is 20: this object moves up 20 and each child moves down
                // 20, so the top edge stays put.
                float diffY = (myWindowHeight - height) / 2;

                Vector3 localPosition = transform.localPosition;
                transform.localPosition = new Vector3(localPosition.x, localPosition.y + diffY, localPosition.z);

                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    Transform childTransform = transform.GetChild(i);
                    Vector3 childLocalPosition = childTransform.localPosition;
                    childTransform.localPosition = new Vector3(childLocalPosition.x, childLocalPosition.y - diffY, childLocalPosition.z);
                    childTransform.GetComponent<BaseObject>().TransformDataComponent.PosY -= diffY;
                }
            }
            myWindowHeight = height;

            AlignmentHolder myAlignmentHolder = getAlignmentHolder();
            myAlignmentHolder.getHeightCalcVar().setValue(height);
        }

        /// <summary>
        /// Default hooks allow every layer; subclasses override to refuse.
        /// </summary>
        public virtual bool canBeSetOnLayer(int layer)
        {
            return true;
        }

        public virtual bool childCanBeSetOnLayer(GameObject child, int layer)
        {
            return true;
        }

        public virtual bool canBeSetOnLayerForChildren(int layer)
        {
            return true;
        }

        /// <summary>
        /// Uses the renderer on the object that was hit, which need not be this object.
        /// </summary>
        public virtual bool testAlphaForHit(RaycastHit hit)
        {
            return testAlphaForHit(hit, hit.transform.GetComponent<Renderer>());
        }

        /// <summary>
        /// A miss is reported only for a sampled pixel with alpha exactly 0. No renderer, material
        /// or Texture2D, or a UnityException while reading, counts as a hit. Example: UV (0.5,
        /// 0.25) on a 256×128 texture samples pixel (128, 32).
        /// </summary>
        public static bool testAlphaForHit(RaycastHit hit, Renderer rend)
        {
            if (rend != null && rend.sharedMaterial != null)
            {
                Texture2D tex2d = rend.sharedMaterial.mainTexture as Texture2D;
                if (tex2d != null)
                {
                    Vector2 pixelUV = hit.textureCoord;
                    pixelUV.x *= tex2d.width;
                    pixelUV.y *= tex2d.height;

                    try
                    {
                        Color color = tex2d.GetPixel((int)pixelUV.x, (int)pixelUV.y);
                        if (color.a == 0)
                        {
                            return false;
                        }
                    }
                    catch (UnityException)
                    {

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first hit on this object's own collider is tested; false if none of the first
        /// raycastHitsCount hits is on it.
        /// </summary>
        public bool testAlphaForHit(RaycastHit[] raycastHits, int raycastHitsCount)
        {
            //examine all BoundCollider3D collisions with our mouse, and define where is our object
            for (int i = 0; i < raycastHitsCount; i++)
            {
                RaycastHit collideInfo = raycastHits[i];
                if (collideInfo.collider != this.getCollider())
                {
                    continue; // exclude from searching object collider.
                }
                return this.testAlphaForHit(collideInfo);
            }
            return false;
        }

        public virtual float getWindowWidth()
        {
            return getAlignmentHolder().getWidthCalcVar().asFloat();
        }

        public virtual float getWindowHeight()
        {
            return getAlignmentHolder().getHeightCalcVar().asFloat();
        }

        /// <summary>
        /// Keeps the left edge fixed and moves the right edge: with min x -10 and a new width of
        /// 50, max x becomes 40.
        /// </summary>
        protected virtual void absoluteWListener(CalcVarBase calcVar, float oldValue, float newValue)
        {
            Bounds boundsForLayout = getBoundsForLayout();
            Vector3 oldMin = boundsForLayout.min;
            Vector3 oldMax = boundsForLayout.max;
            float newMinX = oldMin.x;
            float newMaxX = newMinX + newValue;
            boundsForLayout.min = new Vector3(newMinX, oldMin.y, oldMin.z);
            boundsForLayout.max = new Vector3(newMaxX, oldMax.y, oldMax.z);
            setMaxAABB(boundsForLayout);
        }

        /// <summary>
        /// Keeps the bottom edge fixed: min y stays and max y becomes min y plus the new height.
        /// </summary>
        protected virtual void absoluteHListener(CalcVarBase calcVar, float oldValue, float newValue)
        {
            Bounds boundsForLayout = getBoundsForLayout();
            Vector3 oldMin = boundsForLayout.min;
            Vector3 oldMax = boundsForLayout.max;
            float newMinY = oldMin.y;
            float newMaxY = newMinY + newValue;
            boundsForLayout.min = new Vector3(oldMin.x, newMinY, oldMin.z);
            boundsForLayout.max = new Vector3(oldMax.x, newMaxY, oldMax.z);
            setMaxAABB(boundsForLayout);
        }

        private AlignmentHolder myAlignmentHolder;

        /// <summary>
        /// Created on first use; absolute X/Y are wired to the transform position and layout
        /// bounds, and size changes feed back into the bounds.
        /// </summary>
        public AlignmentHolder getAlignmentHolder()
        {
            if (myAlignmentHolder == null)
            {
                myAlignmentHolder = new AlignmentHolder();
                myAlignmentHolder.getAbsoluteX().RealValueGetter = absoluteXGetter;
                myAlignmentHolder.getAbsoluteX().RealValueSetter = absoluteXSetter;
                myAlignmentHolder.getAbsoluteY().RealValueGetter = absoluteYGetter;
                myAlignmentHolder.getAbsoluteY().RealValueSetter = absoluteYSetter;
                myAlignmentHolder.getWidthCalcVar().addValueListener(absoluteWListener);
                myAlignmentHolder.getHeightCalcVar().addValueListener(absoluteHListener);
            }
            return myAlignmentHolder;
        }

        private void absoluteXSetter(float value)
        {
            // Absolute X is the left edge, position x plus bounds min x; with min -25, setting 100
            // moves position x to 125.
            transform.position = transform.position.setX(value - getBoundsForLayout().min.x);
        }
        private float absoluteXGetter()
        {
            return transform.position.x + getBoundsForLayout().min.x;
        }

        private void absoluteYSetter(float value)
        {
            // Absolute Y is the top edge, from max y: with max y 30, setting 200 puts position y
            // at 170.
            transform.position = transform.position.setY(value - getBoundsForLayout().max.y);
        }
        private float absoluteYGetter()
        {
            return transform.position.y + getBoundsForLayout().max.y;
        }

        public void addAlignmentRule(BaseObject linkedObject, CalcRule rule)
        {
            getAlignmentHolder().addAlignmentRule(linkedObject.getAlignmentHolder(), rule);
        }
        
        public void removeAlignmentRules(BaseObject linkedObject)
        {
            getAlignmentHolder().removeAlignmentRules(linkedObject.getAlignmentHolder());
        }

        public bool hasAlignmentRule(BaseObject linkedObject)
        {
            return getAlignmentHolder().hasAlignmentRule(linkedObject.getAlignmentHolder());
        }

        protected CalcVarFloat getWidthCalcVar()
        {
            return getAlignmentHolder().getWidthCalcVar();
        }

        protected CalcVarFloat getHeightCalcVar()
        {
            return getAlignmentHolder().getHeightCalcVar();
        }

        /// <summary>
        /// Sizes the calc vars from the current layout bounds; with a future parent, this object is
        /// moved onto the parent's position (keeping its own z) and takes the parent's absolute
        /// X/Y.
        /// </summary>
        public void setCalcVars(BaseObject futureParent=null)
        {
            Bounds boundsForLayout = getBoundsForLayout();
            AlignmentHolder holder = getAlignmentHolder();
            holder.getWidthCalcVar().setValue(boundsForLayout.max.x - boundsForLayout.min.x);
            holder.getHeightCalcVar().setValue(boundsForLayout.max.y - boundsForLayout.min.y);
            if (futureParent != null)
            {
                //Such work only for bounds in the TOP_LEFT corner
                Vector3 thisPosition = transform.position;
                Vector3 parentPosition = futureParent.transform.position;
                transform.position = new Vector3(parentPosition.x, parentPosition.y, thisPosition.z);
                AlignmentHolder parentHolder = futureParent.getAlignmentHolder();
                holder.getAbsoluteX().setValue(parentHolder.getAbsoluteX().asFloat());
                holder.getAbsoluteY().setValue(parentHolder.getAbsoluteY().asFloat());
            }
        }

        private Vector3[] points;
        private Color gColor = Color.white;

        /// <summary>
        /// Stores the colour and allocates the four-point buffer; no drawing happens here.
        /// </summary>
        public virtual void drawGizmos(Color color)
        {
            gColor = color;
            if (points == null)
            {
                this.points = new Vector3[4];
            }
        }

        private bool myAutoResize = false;
        private CalcRule myWidthRule;
        private CalcRule myHeightRule;

        /// <summary>
        /// Each false-to-true change builds fresh width and height rules over this object's calc
        /// vars, which drops sources added earlier; turning it off stops addChild and removeChild
        /// from using them.
        /// </summary>
        public bool AutoResize
        {
            get
            {
                return myAutoResize;
            }
            set
            {
                if(value && !myAutoResize)
                {
                    myWidthRule = new CalcRule(Str.Empty, getWidthCalcVar());
                    myWidthRule.delegateCalcFunction = () =>
                    {
                        return widthDelegate();
                    };
                    myHeightRule = new CalcRule(Str.Empty, getHeightCalcVar());
                    myHeightRule.delegateCalcFunction = () =>
                    {
                        return heightDelegate();
                    };
                }
                myAutoResize = value;
            }
        }

        /// <summary>
        /// The setter changes only the field, leaving child lists and Unity parenting untouched.
        /// </summary>
        public BaseObject Parent
        {
            get
            {
                return myParent;
            }
            set
            {
                myParent = value;
            }
        }

        private List<Layout> myLayouts;
        private List<Layout> myTailLayouts;

        /// <summary>
        /// Regular layouts run between the two repacks in layout(); tail layouts run after the
        /// second repack.
        /// </summary>
        public List<Layout> getLayouts()
        {
            if(null == myLayouts)
            {
                myLayouts = new List<Layout>();
            }
            return myLayouts;
        }

        public void addLayout(Layout layout)
        {
            getLayouts().Add(layout);
        }

        private List<Layout> getTailLayouts()
        {
            if (null == myTailLayouts)
            {
                myTailLayouts = new List<Layout>();
            }
            return myTailLayouts;
        }

        public void addTailLayout(Layout layout)
        {
            getTailLayouts().Add(layout);
        }

        public bool NeedRepack
        {
            get
            {
                return myNeedRepack;
            }
            set
            {
                myNeedRepack = value;
            }
        }

        /// <summary>
        /// Skips everything but applyModifications when there are no children. Non-ignored children
        /// are laid out first and reset to absolute 0,0; the layouts that follow position them; the
        /// second repack then measures the result.
        /// </summary>
        public virtual void layout()
        {
            LinkedList<BaseObject> localChildren = getChildren();
            if (localChildren.Count != 0)
            {
                setCalcVars(myParent);
                foreach (BaseObject child in localChildren)
                {
                    if(!child.IgnoredChildForResize)
                    {
                        if (myNeedInternalLayout)
                        {
                            child.layout();
                        }
                        child.getAlignmentHolder().getAbsoluteX().setValue(0);
                        child.getAlignmentHolder().getAbsoluteY().setValue(0);
                    }
                }
                if (myNeedRepack)
                {
                    this.repack();
                }
                List<Layout> localLayouts = getLayouts();
                for (int i = 0; i < localLayouts.Count; i++)
                {
                    localLayouts[i].execute();
                }
                if (myNeedRepack)
                {
                    this.repack();
                }
                localLayouts = getTailLayouts();
                for (int i = 0; i < localLayouts.Count; i++)
                {
                    localLayouts[i].execute();
                }
            }
            this.applyModifications();
        }

        public void repack()
        {
            // The delegates also rewrite the stored layout bounds as a side effect.
            getWidthCalcVar().setValue(widthDelegate());
            getHeightCalcVar().setValue(heightDelegate());
        }

        /// <summary>
        /// The minimum starts at this object's own absolute X, so the origin is always included:
        /// root 0 with one child at 10 and width 30 gives width 40; adding a child at -5 with width
        /// 20 gives width 45.
        /// </summary>
        private float widthDelegate()
        {
            LinkedList<BaseObject> localChildren = getChildren();
            // No children returns 0 and leaves the bounds alone, while children that are all
            // ignored reset the bounds below.
            if (localChildren.Count == 0)
            {
                return 0;
            }
            int aCount = 0;
            float rootX = getAlignmentHolder().getAbsoluteX().asFloat();
            float minX = rootX;
            float maxX = float.MinValue;
            foreach (BaseObject child in localChildren)
            {
                if(child.IgnoredChildForResize)
                {
                    continue;
                }
                aCount++;
                AlignmentHolder childAlignmentHolder = child.getAlignmentHolder();
                float childX = childAlignmentHolder.getAbsoluteX().asFloat();
                if (minX > childX)
                {
                    minX = childX;
                }
                float globalXPlusW = childX + childAlignmentHolder.getWidthCalcVar().asFloat();
                if (maxX < globalXPlusW)
                {
                    maxX = globalXPlusW;
                }
            }
            if (aCount == 0)
            {
                setMaxAABB(default(Bounds));
                return 0;
            }
            float localW = maxX - minX;
            Bounds boundsForLayout = getBoundsForLayout();
            float oldMinY = boundsForLayout.min.y;
            float oldMaxY = boundsForLayout.max.y;
            float newMinX = minX - rootX;
            boundsForLayout.min = new Vector3(newMinX, oldMinY, 0);
            // Max x is written as width minus the new min x; in the two-child example, min x is -5
            // and max x is 50.
            boundsForLayout.max = new Vector3(localW - newMinX, oldMaxY, 0);
            setMaxAABB(boundsForLayout);
            return localW;
        }

        /// <summary>
        /// Child absolute Y is negated to measure downward: root 0 and a child at absolute Y -10
        /// with height 20 give 10 to 30, a height of 30, and bounds from -30 to 0.
        /// </summary>
        private float heightDelegate()
        {
            LinkedList<BaseObject> localChildren = getChildren();
            if (localChildren.Count == 0)
            {
                return 0;
            }
            int aCount = 0;
            float rootY = getAlignmentHolder().getAbsoluteY().asFloat();
            float minY = rootY;
            float maxY = float.MinValue;
            foreach (BaseObject child in localChildren)
            {
                if (child.IgnoredChildForResize)
                {
                    continue;
                }
                aCount++;
                AlignmentHolder childAlignmentHolder = child.getAlignmentHolder();
                float childY = -childAlignmentHolder.getAbsoluteY().asFloat();
                if (minY > childY)
                {
                    minY = childY;
                }
                float globalYPlusH = childY + childAlignmentHolder.getHeightCalcVar().asFloat();
                if (maxY < globalYPlusH)
                {
                    maxY = globalYPlusH;
                }
            }
            if (aCount == 0)
            {
                setMaxAABB(default(Bounds));
                return 0;
            }
            float localH = maxY - minY;
            Bounds boundsForLayout = getBoundsForLayout();
            float oldMinX = boundsForLayout.min.x;
            float oldMaxX = boundsForLayout.max.x;
            // Height bounds are anchored with the top at 0 and extend downward by the height.
            boundsForLayout.min = new Vector3(oldMinX, -localH, 0);
            boundsForLayout.max = new Vector3(oldMaxX, 0, 0);
            setMaxAABB(boundsForLayout);
            return localH;
        }

        private void _report(string msg)
        {
            // The null-conditional call makes this a no-op when no debug logger exists.
            Game2.GetCoreLogger(LogCategories.Debug)?.log("blue", msg);
        }

        /// <summary>
        /// Logs the name, then lets each entity component write its own report.
        /// </summary>
        public virtual void report()
        {
            _report("***************************************");
            _report("name = " + name);
            GameEntity e = getEntity();
            if(e != null)
            {
                ReadOnlyList<ComponentKey> componentsCol = e.getComponents();
                for (int i = 0; i < componentsCol.count(); ++i)
                {
                    ComponentKey component = componentsCol.at(i);
                    component.report();
                }
            }
            _report("***************************************");
        }

        /// <summary>
        /// Composite objects return the largest local z plus nested bottom among non-technical
        /// parts, starting from 0, so a negative result is never returned: a part at z 0.5 whose
        /// own bottom is 0.2 gives 0.7.
        /// </summary>
        public float calculateBottomLocalZ()
        {
            if (myIsComposite)
            {
                float height = 0;
                List<SequencePart> sequenceParts = getParts();
                for (int i = 0; i < sequenceParts.Count; ++i)
                {
                    BaseObject part = sequenceParts[i].mySequencePart;
                    if (part != null && !isTechPartType(part.PartType))
                    {
                        float partHeight = (part.transform.localPosition.z + part.calculateBottomLocalZ());
                        if (partHeight > height)
                        {
                            height = partHeight;
                        }
                    }
                }
                return height;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Searches non-decor parts recursively before checking this object's own type.
        /// </summary>
        public bool hasPartType(PartTypeEnum partType)
        {
            if (myIsComposite)
            {
                List<SequencePart> sequenceParts = getParts();
                for (int i = 0; i < sequenceParts.Count; ++i)
                {
                    BaseObject aPart = sequenceParts[i].mySequencePart;
                    if (!aPart.myIsDecorPart && aPart.hasPartType(partType))
                    {
                        return true;
                    }
                }
            }
            if (PartType == partType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unites the matching bounds of non-decor parts in this object's space. A part with no
        /// match returns default bounds with its offset zeroed, so it adds the origin point; no
        /// parts at all gives zero bounds.
        /// </summary>
        public Bounds calculateMaxAABBForPartType(PartTypeEnum partType)
        {
            if (myIsComposite)
            {
                Bounds result = new Bounds();
                List<SequencePart> sequenceParts = getParts();
                float aMinX = float.MaxValue;
                float aMinY = float.MaxValue;
                float aMaxX = float.MinValue;
                float aMaxY = float.MinValue;
                bool hasPart = false;
                for (int i = 0; i < sequenceParts.Count; ++i)
                {
                    BaseObject part = sequenceParts[i].mySequencePart;
                    if (part != null && !part.myIsDecorPart)
                    {
                        hasPart = true;
                        Vector3 localPosition = part.transform.localPosition;
                        Vector3 localScale = part.transform.localScale;
                        Bounds partBounds = part.calculateMaxAABBForPartType(partType);
                        if (partBounds == default(Bounds))
                        {
                            localPosition.x = 0;
                            localPosition.y = 0;
                        }
                        float globalMinX = localPosition.x + partBounds.min.x * localScale.x;
                        float globalMaxX = localPosition.x + partBounds.max.x * localScale.x;
                        float globalMinY = localPosition.y + partBounds.min.y * localScale.y;
                        float globalMaxY = localPosition.y + partBounds.max.y * localScale.y;
                        if (aMinX > globalMinX)
                        {
                            aMinX = globalMinX;
                        }
                        if (aMaxX < globalMaxX)
                        {
                            aMaxX = globalMaxX;
                        }
                        if (aMinY > globalMinY)
                        {
                            aMinY = globalMinY;
                        }
                        if (aMaxY < globalMaxY)
                        {
                            aMaxY = globalMaxY;
                        }
                    }
                }
                if (!hasPart)
                {
                    aMinX = 0;
                    aMinY = 0;
                    aMaxX = 0;
                    aMaxY = 0;
                }
                result.min= new Vector3(aMinX, aMinY, 0);
                result.max = new Vector3(aMaxX, aMaxY, 0);
                return result;
            }
            else if (PartType == partType)
            {
                return calculateFrameAABB();
            }
            else
            {
                return default(Bounds);
            }
        }

        /// <summary>
        /// Composite objects unite the scaled, offset bounds of parts that are non-decor,
        /// non-technical, not indicators and active in the hierarchy: a part at x 10, scale 2,
        /// bounds -5..5 covers 0..20. With no such part the frame AABB is used instead.
        /// </summary>
        public virtual Bounds calculateMaxAABB()
        {
            if (myIsComposite)
            {
                Bounds result = new Bounds();
                List<SequencePart> sequenceParts = getParts();
                float aMinX = float.MaxValue;
                float aMinY = float.MaxValue;
                float aMaxX = float.MinValue;
                float aMaxY = float.MinValue;
                bool hasPart = false;
                for (int i = 0; i < sequenceParts.Count; ++i)
                {
                    BaseObject part = sequenceParts[i].mySequencePart;
                    if (part != null && !part.myIsDecorPart && !isTechPartType(part.PartType) && part.myPartType != PartTypeEnum.indicator && part.isActiveDeeply())
                    {
                        hasPart = true;
                        Vector3 localPosition = part.transform.localPosition;
                        Vector3 localScale = part.transform.localScale;
                        Bounds partFrame = part.calculateMaxAABB();
                        float globalMinX = localPosition.x + partFrame.min.x * localScale.x;
                        float globalMaxX = localPosition.x + partFrame.max.x * localScale.x;
                        float globalMinY = localPosition.y + partFrame.min.y * localScale.y;
                        float globalMaxY = localPosition.y + partFrame.max.y * localScale.y;
                        if (aMinX > globalMinX)
                        {
                            aMinX = globalMinX;
                        }
                        if (aMaxX < globalMaxX)
                        {
                            aMaxX = globalMaxX;
                        }
                        if (aMinY > globalMinY)
                        {
                            aMinY = globalMinY;
                        }
                        if (aMaxY < globalMaxY)
                        {
                            aMaxY = globalMaxY;
                        }
                    }
                }
                if (!hasPart)
                {
                    myMaxAABB = calculateFrameAABB();
                    return myMaxAABB;
                }
                result.min = new Vector3(aMinX, aMinY, 0);
                result.max = new Vector3(aMaxX, aMaxY, 0);
                setMaxAABB(result);
            }
            else
            {
                myMaxAABB = calculateFrameAABB();
            }
            return myMaxAABB;
        }

        /// <summary>
        /// One field backs setMaxAABB, setFrameAABB, getMaxAABB and the default calculateFrameAABB,
        /// so any of them overwrites the others' value.
        /// </summary>
        public void setMaxAABB(Bounds bounds)
        {
            myMaxAABB = bounds;
        }

        protected Bounds getMaxAABB()
        {
            return myMaxAABB;
        }

        private Bounds myMaxAABB;

        /// <summary>
        /// The default just returns the stored bounds; subclasses override it to measure a real
        /// frame.
        /// </summary>
        public virtual Bounds calculateFrameAABB()
        {
            return myMaxAABB;
        }

        protected void setFrameAABB(Bounds bounds)
        {
            myMaxAABB = bounds;
        }

        /// <summary>
        /// Composite objects recalculate, and thereby store, their part bounds each time; other
        /// objects use the frame bounds.
        /// </summary>
        private Bounds getBoundsForLayout()
        {
            if (isComposite())
            {
                return calculateMaxAABB();
            }
            else
            {
                return calculateFrameAABB();
            }
        }

        /// <summary>
        /// set replaces the delegate while add and remove change a multicast list; the right button
        /// has only a replacing setter.
        /// </summary>
        public void setLBClickListener(Callback clickDelegate)
        {
            myLBClickDelegate = clickDelegate;
        }

        public void addLBClickListener(Callback clickDelegate)
        {
            myLBClickDelegate += clickDelegate;
        }

        public void removeLBClickListener(Callback clickDelegate)
        {
            myLBClickDelegate -= clickDelegate;
        }

        public void setRBClickListener(Callback clickDelegate)
        {
            myRBClickDelegate = clickDelegate;
        }

        /// <summary>
        /// Each object has its own drag-drop helper, so this affects only this object's drags.
        /// </summary>
        public void enableDD(bool enableDragDrop)
        {
            DDHelper.Enabled = enableDragDrop;
        }

        /// <summary>
        /// All three delegates are replaced together; stopDD may be left null.
        /// </summary>
        public void setDDListeners(Callback startDD, DragDropHelper.DragDelegate dragDD, Callback stopDD = null)
        {
            DDHelper.myStartDragDelegate = startDD;
            DDHelper.myDragDelegate = dragDD;
            DDHelper.myStopDragDelegate = stopDD;
        }

        public void addSubordinate(BaseObject subordinate)
        {
            if (mySubordinates == null)
            {
                mySubordinates = new List<BaseObject>();
            }
            mySubordinates.Add(subordinate);
        }

        public DragDropHelper DDHelper = new DragDropHelper();
        private List<BaseObject> mySubordinates;
        public Callback myLBClickDelegate;
        public Callback myRBClickDelegate;
        /// <summary>
        /// Set by onMouseDown, read and cleared by onMouseUp, and cleared by onDrag once a
        /// drag-drop drag is under way.
        /// </summary>
        private bool myLBWasDown = false, myRBWasDown = false;

        public bool CheckMeshAnimationSystem
        {
            get
            {
                return myCheckMeshAnimationSystem;
            }
            set
            {
                myCheckMeshAnimationSystem = value;
            }
        }

        /// <summary>
        /// On by default, which makes clicks depend on EntityContext.HoveredEntity pointing at this
        /// object.
        /// </summary>
        private bool myCheckMeshAnimationSystem = true;

        public void setName(Str name)
        {
            myName = name;
        }

        public Str getName()
        {
            return myName;
        }

        /// <summary>
        /// Separate from the Unity name; _unSerializeImpl sets both from the same string.
        /// </summary>
        protected Str myName = str_noname;
        private static readonly Str str_noname = Str.create("<noname>");

        /// <summary>
        /// Base objects have no parts; composite subclasses override the part accessors.
        /// </summary>
        public virtual BaseObject getPart(Str sequenceName)
        {
            return null;
        }

        /// <summary>
        /// Set only through _sys_setComposite; it decides whether the bounds, depth and part-type
        /// queries look at parts.
        /// </summary>
        private bool myIsComposite = false;

        public bool isComposite()
        {
            return myIsComposite;
        }

        public void _sys_setComposite(bool isComposite)
        {
            myIsComposite = isComposite;
        }

        /// <summary>
        /// Passes the renderer holder of each non-technical part, which may be null when the part
        /// has none.
        /// </summary>
        public void foreachPart(PartDelegate partDelegate)
        {
            List<SequencePart> sequenceParts = getParts();
            for (int i = 0; i < sequenceParts.Count; ++i)
            {
                BaseObject dc = sequenceParts[i].mySequencePart;
                if (!isTechPartType(dc.PartType))
                {
                    partDelegate(dc.rendererHolder);
                }
            }
        }

        /// <summary>
        /// One list shared by every instance that does not override getParts, so nothing should be
        /// added to it.
        /// </summary>
        private static readonly List<SequencePart> EMPTY = new List<SequencePart>();

        public virtual List<SequencePart> getParts()
        {
            return EMPTY;
        }

        public virtual void addPart(Str partName, BaseObject part, Vector3 localPosition, PartTypeEnum partType = PartTypeEnum.normal, bool independent = false)
        {
        }

        public virtual void removePart(BaseObject part)
        {
        }

        /// <summary>
        /// Raycasts go along +z from the z = 0 plane.
        /// </summary>
        private static readonly Vector3 DIRECTION = new Vector3(0, 0, 1);

        /// <summary>
        /// For each force-up part, a deferred command sets its local z to the depth of layer + 1 at
        /// its bottom edge minus the depth of this layer at parentY. A part destroyed before the
        /// command runs is skipped; composite parts are then handled recursively.
        /// </summary>
        public void updateUpPartsPosition(int layer, float parentY)
        {
            if (myForceUpParts != null)
            {
                for (int i = 0; i < myForceUpParts.Count; ++i)
                {
                    BaseObject upPart = myForceUpParts[i].mySequencePart;
                    // upPart is declared inside the loop, so each queued closure keeps its own
                    // part.
                    Game2.UpdateLoop.addCommand(0, () =>
                    {
                        if (upPart.isAlive())
                        {
                            Bounds bounds = upPart.calculateFrameAABB();
                            float currentParentY = TransformComponent.ComputeLayerDepth(layer, parentY);
                            float currentZ = TransformComponent.ComputeLayerDepth(layer + 1, parentY + bounds.min.y);
                            Vector3 localPosition = upPart.transform.localPosition;
                            upPart.transform.localPosition = new Vector3(localPosition.x, localPosition.y, currentZ - currentParentY);
                        }
                    },
                    "up correction " + i, false);
                }
            }
            if (isComposite())
            {
                List<SequencePart> sequenceParts = getParts();
                for (int i = 0; i < sequenceParts.Count; ++i)
                {
                    sequenceParts[i].mySequencePart.updateUpPartsPosition(layer, parentY);
                }
            }
        }

        /// <summary>
        /// With a transform component the bound is scaled by its X scale; with null it is returned
        /// unscaled.
        /// </summary>
        public float getBoundsMaxX(TransformComponent tdc)
        {
            if (tdc != null)
            {
                return calculateMaxAABB().max.x * tdc.GetScaleX();
            }
            else
            {
                return calculateMaxAABB().max.x;
            }
        }

        public float getBoundsMaxY(TransformComponent tdc)
        {
            if (tdc != null)
            {
                return calculateMaxAABB().max.y * tdc.GetScaleY();
            }
            else
            {
                return calculateMaxAABB().max.y;
            }
        }

        /// <summary>
        /// Min bounds follow the same scaling rule as the max bounds above.
        /// </summary>
        public float getBoundsMinX(TransformComponent tdc)
        {
            if (tdc != null)
            {
                return calculateMaxAABB().min.x * tdc.GetScaleX();
            }
            else
            {
                return calculateMaxAABB().min.x;
            }
        }

        public float getBoundsMinY(TransformComponent tdc)
        {
            if (tdc != null)
            {
                return calculateMaxAABB().min.y * tdc.GetScaleY();
            }
            else
            {
                return calculateMaxAABB().min.y;
            }
        }

        /// <summary>
        /// Unlike the bound getters, these need a non-null component because they read its
        /// position.
        /// </summary>
        public float getFrameRightX(TransformComponent tdc)
        {
            return tdc.PosX + getBoundsMaxX(tdc);
        }

        public float getFrameLeftX(TransformComponent tdc)
        {
            return tdc.PosX + getBoundsMinX(tdc);
        }

        public float getFrameTopY(TransformComponent tdc)
        {
            return tdc.PosY + getBoundsMaxY(tdc);
        }

        /// <summary>
        /// With min -10 and max 30 this gives PosX + 30 - 20, that is PosX + 10.
        /// </summary>
        public float getFrameCenterX(TransformComponent tdc)
        {
            float maxX = getBoundsMaxX(tdc);
            float minX = getBoundsMinX(tdc);
            return tdc.PosX + maxX - (maxX - minX) / 2.0F;
        }

        public float getFrameCenterY(TransformComponent tdc)
        {
            float maxY = getBoundsMaxY(tdc);
            float minY = getBoundsMinY(tdc);
            return tdc.PosY + maxY - (maxY - minY) / 2.0F;
        }

        public float getFrameWidth(TransformComponent tdc)
        {
            return getBoundsMaxX(tdc) - getBoundsMinX(tdc);
        }

        public float getFrameHeight(TransformComponent tdc)
        {
            return getBoundsMaxY(tdc) - getBoundsMinY(tdc);
        }

        /// <summary>
        /// The setter calls the _sys_setEnabled hook so subclasses can apply visibility.
        /// </summary>
        public bool Visible
        {
            get
            {
                return myVisible;
            }
            set
            {
                myVisible = value;
                _sys_setEnabled();
            }
        }

        private bool myVisible = true;
        private bool myEnabled = true;

        /// <summary>
        /// The collider follows the enabled flag, so a disabled object stops receiving hits, and
        /// then the hook runs.
        /// </summary>
        public virtual void setEnabled(bool isEnabled)
        {
            myEnabled = isEnabled;
            if (myCollider != null)
            {
                myCollider.enabled = myEnabled;
            }
            _sys_setEnabled();
        }

        public virtual bool isEnabled()
        {
            return myEnabled;
        }

        protected virtual void _sys_setEnabled()
        {

        }

        public virtual Str getAnimatorType()
        {
            return null;
        }

        public virtual bool _sys_stopFinalization(Callback endOfAnimation, SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal)
        {
            return true;
        }

        /// <summary>
        /// Checks both orders so the result does not depend on which box is passed first.
        /// </summary>
        public static bool areIntersected(Vector2 pos1, Bounds bounds1, Vector2 pos2, Bounds bounds2)
        {
            return _areIntersected(pos1, bounds1, pos2, bounds2) || _areIntersected(pos2, bounds2, pos1, bounds1);
        }

        /// <summary>
        /// Boxes are shifted by their positions. Edges count as inclusive, so boxes 0..10 and
        /// 10..20 on x with overlapping y are intersecting; the last line is the general overlap
        /// test.
        /// </summary>
        private static bool _areIntersected(Vector2 pos1, Bounds bounds1, Vector2 pos2, Bounds bounds2)
        {
            float minX1 = bounds1.min.x + pos1.x;
            float maxX1 = bounds1.max.x + pos1.x;
            float minY1 = bounds1.min.y + pos1.y;
            float maxY1 = bounds1.max.y + pos1.y;

            float minX2 = bounds2.min.x + pos2.x;
            float maxX2 = bounds2.max.x + pos2.x;
            float minY2 = bounds2.min.y + pos2.y;
            float maxY2 = bounds2.max.y + pos2.y;

            bool bMinXInRange = minX1 >= minX2 && minX1 <= maxX2;
            bool bMinYInRange = minY1 >= minY2 && minY1 <= maxY2;
            if (bMinXInRange && bMinYInRange)
            {
                return true;
            }

            bool bMaxXInRange = maxX1 >= minX2 && maxX1 <= maxX2;
            bool bMaxYInRange = maxY1 >= minY2 && maxY1 <= maxY2;
            if (bMaxXInRange && bMaxYInRange)
            {
                return true;
            }

            if (bMinXInRange && bMaxYInRange || bMaxXInRange && bMinYInRange)
            {
                return true;
            }

            return minX1 <= maxX2 && maxX1 >= minX2 && minY1 <= maxY2 && maxY1 >= minY2;
        }

        /// <summary>
        /// Uses the renderer on this object's own transform with a visibility predicate that
        /// returns true, and links the holder into the entity's colour settings.
        /// </summary>
        public void initializeRendererHolder()
        {
            rendererHolder = new RendererHolder(transform.GetComponent<Renderer>(), TransformDataComponent, () =>
            {
                return true;
            });
            myEntity.getComponent<RendererColorSettings>(RendererColorSettings.TypeId).Renderer = rendererHolder;
        }

        /// <summary>
        /// Bisection: a ray from the midpoint along +z decides whether the part is opaque there. p1
        /// moves to the midpoint when it is, p0 when it is not, until the gap drops below 0.05: a
        /// gap of 1.6 takes six halvings and ends at 0.025.
        /// </summary>
        private static Vector2 findPartBoundsIntersection(BaseObject part, Vector2 p0, Vector2 p1)
        {
            while (true)
            {
                Vector2 diff = p1 - p0;
                if (diff.magnitude < 0.05f)
                {
                    return p1;
                }
                Vector2 th = p0 + diff / 2;
                int raycastHitsCount = Physics.RaycastNonAlloc(new Vector3(th.x, th.y, 0), DIRECTION, raycastHitsBuffer, Mathf.Infinity);
                if (part.testAlphaForHit(raycastHitsBuffer, raycastHitsCount))
                {
                    p1 = th;
                }
                else
                {
                    p0 = th;
                }
            }
        }

        /// <summary>
        /// For each bounds-type part, every bounds-type part of the actor is tested for overlap. On
        /// overlap, bisection finds the actor's opaque edge and checks this part there; if that
        /// point is opaque, offsetPoint is the gap to this part's own edge.
        /// </summary>
        public bool areBoundsIntersects(BaseObject actor, out bool bCheckedByBounds, out Vector2 offsetPoint)
        {
            bCheckedByBounds = false;
            offsetPoint = Vector2.zero;
            List<SequencePart> sequenceParts = getParts();
            for (int i = 0; i < sequenceParts.Count; ++i)
            {
                BaseObject part = sequenceParts[i].mySequencePart;
                if (part.PartType == PartTypeEnum.bounds)
                {
                    bCheckedByBounds = true;
                    Bounds curPartBounds = part.calculateMaxAABB();
                    List<SequencePart> actorSequenceParts = actor.getParts();
                    for (int j = 0; j < actorSequenceParts.Count; ++j)
                    {
                        BaseObject actorPart = actorSequenceParts[j].mySequencePart;
                        if (actorPart.PartType == PartTypeEnum.bounds)
                        {
                            Bounds actorBounds = actorPart.calculateMaxAABB();
                            Vector2 actorPosition = actorPart.transform.position;
                            Vector2 partPosition = part.transform.position;
                            if (areIntersected(actorPosition, actorBounds, partPosition, curPartBounds))
                            {
                                Vector2 intersection = findPartBoundsIntersection(actorPart, partPosition, actorPosition);
                                int raycastHitsCount = Physics.RaycastNonAlloc(new Vector3(intersection.x, intersection.y, 0), DIRECTION, raycastHitsBuffer, Mathf.Infinity);
                                if (part.testAlphaForHit(raycastHitsBuffer, raycastHitsCount))
                                {

                                    Vector2 partIntersection = findPartBoundsIntersection(part, actorPosition, partPosition);
                                    offsetPoint = intersection - partIntersection;
                                    return true;
                                }
                            }
                        }
                        bool bCheckedByBoundsTemp;
                        // Recursive calls write offsetPoint even when they find nothing, so only a
                        // true result gives a meaningful offset.
                        bool bIntersect = areBoundsIntersects(actorPart, out bCheckedByBoundsTemp, out offsetPoint);
                        if (!bCheckedByBounds && bCheckedByBoundsTemp)
                        {
                            bCheckedByBounds = true;
                        }
                        if (bIntersect)
                        {
                            return true;
                        }
                    }
                }
                bool bChildCheckedByBounds;
                // The search then goes into each part's own parts; bCheckedByBounds reports
                // whether any bounds-type part was met anywhere.
                bool bChildIntersect = part.areBoundsIntersects(actor, out bChildCheckedByBounds, out offsetPoint);
                if (!bCheckedByBounds && bChildCheckedByBounds)
                {
                    bCheckedByBounds = true;
                }
                if (bChildIntersect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empty capture and bubble hooks for wheel events.
        /// </summary>
        public virtual void captureWheelEvent(float wheelValue, ni.ui.IEvent evt)
        {

        }

        public virtual void bubbleWheelEvent(float wheelValue, ni.ui.IEvent evt)
        {

        }
    }
}
