/*
 * Declares the contracts for window kinds, gates, localization, spot grids, spot listeners and
 * per-frame updaters. Every default member here forwards to one abstract member under another
 * name. An implementer writes only the abstract members, and the forwarding defaults make the
 * other spellings work.
 */
namespace Game {
    public enum WindowKind {
        Main = 0,
        Popup = 1,
        Dialog = 2,
        Overlay = 3,
        // The level editor's additional window (EditorMainWindow.SetAdditionalWindow); the other spellings are the same windows.
        None = 4,
        Properties = 5,
        ObjectInfo = Properties,
        PROPERTIES = Properties,
        Layers = 6,
        LAYERS = Layers,
        B = Layers,
        Globals = 7,
        GLOBALS = Globals
    }

    public interface GateSource {

        bool IsOpen();

        /// <summary>
        /// Another name for IsOpen().
        /// </summary>
        bool A() { return IsOpen(); }

    }

    public interface ISpotEvents {
        bool IsLoaded();

        void SetLocaleByKey(
          ni.utils.str.Str key);

        ResourceCache CurrentLocale();

        string Lookup(
          ni.utils.str.Str key);

        string Translate(
          string text);

        void ExportLocale();

        // The other names callers use: a key (Str) is looked up, a text (string) is translated.
        ResourceCache GetLocaleCache() { return CurrentLocale(); }
        ResourceCache a() { return CurrentLocale(); }
        void setLocale(ni.utils.str.Str key) { SetLocaleByKey(key); }
        /// <summary>
        /// The two A overloads do different things. A Str argument sets the locale, while a string
        /// argument returns a translation, so the argument's static type picks the action.
        /// </summary>
        void A(ni.utils.str.Str key) { SetLocaleByKey(key); }
        string A(string text) { return Translate(text); }
        string localize(ni.utils.str.Str key) { return Lookup(key); }
        string Localize(ni.utils.str.Str key) { return Lookup(key); }
        string translate(ni.utils.str.Str key) { return Lookup(key); }
        string getText(ni.utils.str.Str key) { return Lookup(key); }
        string GetTextByKey(ni.utils.str.Str key) { return Lookup(key); }
        /// <summary>
        /// getValue and getString also split on argument type: a Str goes through Lookup and a
        /// string through Translate. A string argument matches the string overload exactly, so
        /// passing text where a key was meant gives a translation, not a lookup.
        /// </summary>
        string getValue(ni.utils.str.Str key) { return Lookup(key); }
        string getValue(string text) { return Translate(text); }
        string getString(ni.utils.str.Str key) { return Lookup(key); }
        string getString(string text) { return Translate(text); }
        string GetText(string text) { return Translate(text); }
        string get(string text) { return Translate(text); }
    }

    public interface ISpotGrid {
        global::App.Trees.IndexedList<ni.game.based.Spot> GetSpotPool();

        void ClearSelectedDot();

        void RemoveSpot(
          ni.game.spots.Dot dot);

        ni.game.based.Spot FindSpotForDot(
          ni.game.spots.Dot dot);

        void updateSpotForDotColor(ni.game.spots.Dot dot);

        int GetSpotFrameForDot(
          ni.game.spots.Dot dot);

        void AddDot(
          EntityHandle entity,
          ni.game.spots.Dot dot);

        /// <summary>
        /// Short name for AddDot, with the same arguments.
        /// </summary>
        void a(EntityHandle entity, ni.game.spots.Dot dot) { AddDot(entity, dot); }

        void RemoveDot(
          EntityHandle entity,
          ni.game.spots.Dot dot);

        void PlaceDot(
          EntityHandle entity,
          ni.game.based.Spot spot,
          ni.game.spots.Dot dot);

        void SelectDot(
          ni.game.spots.Dot dot);

        /// <summary>
        /// Returns a Callback rather than void, so the move is handed back to the caller as a
        /// delegate.
        /// </summary>
        global::Callbacks.Callback CreateMoveCallback(
          EntityHandle entity,
          ni.game.spots.Dot dot,
          ni.game.based.Spot spot);
    }

    public interface ISpotListener {
        void entityAdded(
          EntityHandle entity);

        void entityRemoved(
          EntityHandle entity);
    }

    public interface ISpotDotHandler {
        void AttachDot(
          SpotDot dot);

        void DetachDot(
          SpotDot dot);
    }

    public interface ISpotUpdater {
        void update(
          float deltaTime,
          float gameplayDeltaTime);

        /// <summary>
        /// sequenceSwitchType defaults to Normal, the first SequenceSwitchType value, and the
        /// method returns a bool.
        /// </summary>
        bool _sys_stopFinalization(
          global::Callbacks.Callback endOfAnimation,
          ni.animation.mesh.SequenceSwitchType sequenceSwitchType = ni.animation.mesh.SequenceSwitchType.Normal);

        global::Gameplay.AnimationComponent Animation { get; }

        /// <summary>
        /// Another name for the Animation property.
        /// </summary>
        global::Gameplay.AnimationComponent B() { return Animation; }

        bool isActive();

        bool isActiveDeeply();
    }
}
