/*
 * Base for level scenes. It loads and saves itself as JSON (properties, the gridground layer, and
 * scenario scripts picked by window name), keeps a lazily created property list, and scrolls one
 * chosen layer by mouse position. onCreated registers for per-frame updates and screen-resolution
 * events. onUpdateEvent then calls updateScroll, which pushes the layer when the mouse is outside
 * a still zone, and setScrollableLayerPosition clamps, moves and fires LayerScrolledEvent.
 * Scrolling stays idle until setLayerScrollable supplies a layer and positive area sizes.
 */
using System;
using System.Collections.Generic;
using App.Events;
using App.Trees;
using Application;
using Game;
using ni.camera;
using ni.events;
using ni.game.briefings;
using ni.manuscript;
using ni.serialization;
using ni.utils.calc;
using ni.utils.debug;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based
{
    public abstract class SceneBaseObject : BaseObject, ILevelObject
    {
        private readonly Dictionary<string, Dialog> myDialogs = new Dictionary<string, Dialog>();
        private KeyValueMap<Str, Comics> myComics = new KeyValueMap<Str, Comics>();
        private DisplayObject myGridgroundLayer;
        private VariablesList myPropertyValues;
        protected readonly List<Manuscript> myScripts = new List<Manuscript>();
        private Str myPath;

        /// <summary>
        /// Scroll tuning in world units: the mouse must pass ±5.4 in X or ±3.6 in Y from the world
        /// origin before the layer moves, and speed is scaled by SCROLL_MAX_SPEED.
        /// </summary>
        private const float SCROLL_MAX_SPEED = 1f;
        private const float SCROLL_STILL_ZONE_X = 5.4f;
        private const float SCROLL_STILL_ZONE_Y = 3.6f;

        private float myScrollableAreaSizeX;
        private float myScrollableAreaSizeY;
        private float myScrollAvailableOffsetX;
        private float myScrollAvailableOffsetY;

        /// <summary>
        /// Last position applied by setScrollableLayerPosition, used both to skip repeated moves
        /// and to restore the layer after a resolution change.
        /// </summary>
        private float myScrollableLayerLastPositionX;
        private float myScrollableLayerLastPositionY;

        /// <summary>
        /// Set after setScrollableLayerPosition moves the layer; updateScroll clears it when the
        /// computed position equals the last one.
        /// </summary>
        private bool myIsScrollableLayerWasMoved;
        private bool myIsScrollableLayerScrollLocked;
        private BaseObject myScrollableLayer;


        protected SceneBaseObject()
        {
            DispatchChildren = true;
        }

        protected override void onCreated()
        {
            base.onCreated();

            registerForUpdates();

            listenEvents<ScreenResolutionAppliedEvent>(onChangeScreenSize);
        }

        public DisplayObject GridgroundLayer
        {
            get => myGridgroundLayer;
            set { myGridgroundLayer = value; }
        }

        public void addScript(Manuscript script)
        {
            myScripts.Add(script);
        }

        public void save(string path)
        {
            JsonSerializer serializer = new JsonSerializer();
            serialize(serializer);

            TextFile levelFile = new TextFile(path);
            levelFile.WriteAll(serializer.serialize());
        }

        public virtual void load(string path)
        {
            loadFromFile(Str.create(path));
        }

        public void loadFromFile(Str path)
        {
            // myPath is set before parsing, in both loaders, so getPath names the file even if
            // unSerialize fails.
            myPath = path;
            JsonSerializer serializer = JsonSerializer.createFromTextFile(path, true);
            unSerialize(serializer);
        }

        public void loadFromDirectFile(Str path)
        {
            myPath = path;
            JsonSerializer serializer = JsonSerializer.create(path.String, false);
            unSerialize(serializer);
        }

        public Str getPath()
        {
            return myPath;
        }


        public virtual void prepareForEditor(int xSize, int ySize)
        {
        }

        public override void serialize(JsonSerializer serializer)
        {
            // Properties are written only when some were set or loaded. GridgroundLayer must be
            // non-null here and in _unSerializeImpl, which reads into the existing layer object
            // rather than creating one.
            if (myPropertyValues != null)
            {
                JsonSerializer propsSerializer = serializer.addObject("properties");
                myPropertyValues.serialize(propsSerializer);
            }

            JsonSerializer layerSer = serializer.addObject("gridground");
            GridgroundLayer.serialize(layerSer);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            myName = serializer.getStr("name");

            // Scenario scripts are appended to myScripts, which is not cleared here.
            unSerializeScenarios();

            JsonSerializer propsSerializer = serializer.getObject("properties");

            // Without a "properties" object, the earlier myPropertyValues, if any, is kept.
            if (propsSerializer != null)
            {
                myPropertyValues = new VariablesList();
                myPropertyValues.unSerialize(propsSerializer);
            }

            myGridgroundLayer.unSerialize(serializer.getObject("gridground"));

            if (callOnCreate)
            {
                onCreated();
            }
        }

        public virtual Str getWindowName()
        {
            // Scenes that do not override this return empty, and unSerializeScenarios then loads
            // no scripts.
            Game2.GetWindowLogger(LogCategories.Debug)?.log("Method 'getWindowName' not Overrided");
            return Str.Empty;
        }

        protected void unSerializeScenarios()
        {
            Str windowName = getWindowName();

            if (!Str.isNullOrEmpty(windowName))
            {
                JsonSerializer.Array scenarios = Game2.GetBootManager().getGameDataModel()
                    .getLevelScenarios(windowName);
                if (scenarios != null)
                {
                    for (int i = 0; i < scenarios.size(); ++i)
                    {
                        JsonSerializer buildScenarioSerializer = scenarios.getItem(i);
                        
                        // A scenario is skipped only when all three hold: debug mode is on,
                        // ShowComicsAndDialogs is false (its default is true), and its name starts
                        // with "dialog_".
                        if (!Configuration.GetDebugMode() || DebugConfig.getBool("ShowComicsAndDialogs", true) || !buildScenarioSerializer.getString("name", "").StartsWith("dialog_"))
                        {
                            Manuscript script = ManuscriptEngine.loadScript(buildScenarioSerializer);
                            myScripts.Add(script);
                        }
                    }
                }
            }
        }

        public void setPropertyValue(Str key, IComparable value)
        {
            // The list is created on first use by any accessor, so reads on a fresh scene never
            // meet a null list.
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }

            myPropertyValues.addVariable(new Variable(key, value));
        }

        public object getPropertyValue(Str key)
        {
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }

            return myPropertyValues.getVariableValue(key);
        }

        public List<Variable> getProperties()
        {
            if (myPropertyValues == null)
            {
                myPropertyValues = new VariablesList();
            }

            return myPropertyValues.getVariablesList();
        }
        
        protected virtual void onChangeScreenSize(ScreenResolutionAppliedEvent evt)
        {
            // After a resolution change the allowed range shrinks or grows; re-applying the last
            // position clamps it into the new range.
            if (isScrollInitialized())
            {
                calculateAvailableOffsets();
                setScrollableLayerPosition(myScrollableLayerLastPositionX, myScrollableLayerLastPositionY);
            }
        }
        
        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            updateScroll();
        }

        private void updateScroll()
        {
            // Nothing happens while scrolling is locked, before setLayerScrollable, or when the
            // window may not take events.
            if (myIsScrollableLayerScrollLocked || !isScrollInitialized())
                return;

            if (!Game2.Windows.isWindowAccessibleForEvents(this))
                return;

            var mousePos = Game2.GameCamera().ScreenToWorldPoint(Input.mousePosition);

            float mx = mousePos.x;
            float my = mousePos.y;

            float shiftX = myScrollableLayer.TransformDataComponent.PosX;
            float shiftY = myScrollableLayer.TransformDataComponent.PosY;

            // Speed grows with distance past the still zone: with mx = 6.4 and deltaTime 0.02,
            // amount = (6.4 - 5.4) * 0.02 = 0.02, and the layer moves 0.02 left, so content to the
            // right comes into view.
            float dt = Time.deltaTime * SCROLL_MAX_SPEED;

            if (mx > SCROLL_STILL_ZONE_X)
            {
                float amount = (mx - SCROLL_STILL_ZONE_X) * dt;
                shiftX -= amount;
            }
            else if (-SCROLL_STILL_ZONE_X > mx)
            {
                float amount = (-mx - SCROLL_STILL_ZONE_X) * dt;
                shiftX += amount;
            }

            if (my > SCROLL_STILL_ZONE_Y)
            {
                float amount = (my - SCROLL_STILL_ZONE_Y) * dt;
                shiftY -= amount;
            }
            else if (-SCROLL_STILL_ZONE_Y > my)
            {
                float amount = (-my - SCROLL_STILL_ZONE_Y) * dt;
                shiftY += amount;
            }

            // This is an exact comparison with the stored last position; equal means no push this
            // frame, so the moved flag is cleared.
            if (shiftX != myScrollableLayerLastPositionX || shiftY != myScrollableLayerLastPositionY)
            {
                setScrollableLayerPosition(shiftX, shiftY);
            }
            else
            {
                myIsScrollableLayerWasMoved = false;
            }
        }

        public void setLayerScrollable(BaseObject scrollableLayer, float scrollableAreaSizeX,
            float scrollableAreaSizeY)
        {
            myScrollableLayer = scrollableLayer;
            // The layer's transform data is switched on, since setScrollableLayerPosition moves
            // the layer through it.
            myScrollableLayer.TransformDataComponent.IsEnabled = true;
            myScrollableAreaSizeX = scrollableAreaSizeX;
            myScrollableAreaSizeY = scrollableAreaSizeY;

            calculateAvailableOffsets();
        }

        private void calculateAvailableOffsets()
        {
            // Each offset is half the area minus the CameraUtils maximum, held between 0 and half
            // the area: an area 20 wide with getMaxX() = 6 gives ±4, while an area no wider than
            // twice the maximum gives 0 and cannot scroll that way.
            myScrollAvailableOffsetX =
                Mathf.Clamp(myScrollableAreaSizeX / 2 - CameraUtils.getMaxX(), 0, myScrollableAreaSizeX / 2);
            myScrollAvailableOffsetY =
                Mathf.Clamp(myScrollableAreaSizeY / 2 - CameraUtils.getMaxY(), 0, myScrollableAreaSizeY / 2);
        }

        protected void setScrollLocked(bool isLocked)
        {
            myIsScrollableLayerScrollLocked = isLocked;
        }

        public bool isScrollableLayerWasMoved()
        {
            return myIsScrollableLayerWasMoved;
        }

        public void setScrollableLayerPosition(float newX, float newY)
        {
            // Positions are clamped first, so callers may pass any value. If both clamped values
            // equal the last ones per NIMathUtils.equal, nothing moves, the flag keeps its value
            // and no event fires.
            newX = Mathf.Clamp(newX, -myScrollAvailableOffsetX, myScrollAvailableOffsetX);
            newY = Mathf.Clamp(newY, -myScrollAvailableOffsetY, myScrollAvailableOffsetY);

            if (NIMathUtils.equal(newX, myScrollableLayerLastPositionX)
                && NIMathUtils.equal(newY, myScrollableLayerLastPositionY))
                return;

            myIsScrollableLayerWasMoved = true;
            myScrollableLayerLastPositionX = newX;
            myScrollableLayerLastPositionY = newY;
            myScrollableLayer.TransformDataComponent.SetPositionXY(newX, newY);
            Game2.Events.fireEvent<LayerScrolledEvent>(new LayerScrolledEvent(myScrollableLayer));
        }

        private bool isScrollInitialized()
        {
            // Both sizes must be positive; this also means myScrollableLayer has been set by
            // setLayerScrollable.
            return myScrollableAreaSizeX > 0 && myScrollableAreaSizeY > 0;
        }
    }

    
    /// <summary>
    /// Fired by setScrollableLayerPosition each time the layer actually moves; scrollableLayer is
    /// the layer that moved.
    /// </summary>
    public class LayerScrolledEvent : AbstractEvent
    {
        public BaseObject scrollableLayer;

        public LayerScrolledEvent(BaseObject scrollableLayer)
        {
            this.scrollableLayer = scrollableLayer;
        }
    }
    
    
}
