/*
 * Declares the shared delegate signatures and two small interfaces used across other namespaces.
 * Most handlers return void. BoolDelegate, DotPredicate, ChildPredicate and IntPredicate return
 * bool, while FloatDelegate, IntProvider, StringProvider and StepFunc return a value. The
 * sender-and-args delegates follow the usual .NET event shape.
 */
namespace Callbacks {
    public delegate void ResourceEventHandler(object sender, global::Database.ResourceEventArgs e);

    public delegate void ResourceItemHandler(object sender, global::Database.PropertyEventArgs e);

    public delegate void LinkQueryEventHandler(object sender, LinkQueryEventArgs e);

    public delegate void ExceptionHandler(
      System.Exception exception);

    public delegate bool BoolDelegate();

    public delegate float FloatDelegate();

    public delegate void EntityHandler(
      global::Game.EntityHandle entity);

    public delegate void BaseObjectHandler(
      ni.game.based.BaseObject baseObject);

    public delegate bool DotPredicate(
      ni.game.spots.Dot dot);

    public delegate void TextLineHandler(
      string line);

    public delegate void ColorChangedDelegate(
      UnityEngine.Color color);

    /// <summary>
    /// Because state is optional, a call made through this delegate type may omit the argument and
    /// pass null.
    /// </summary>
    public delegate void StepCallback(object state = null);

    /// <summary>
    /// Pairs a liveness check with destroy on a single object.
    /// </summary>
    public interface IDestroyable {
        bool isAlive();

        void destroy();
    }

    public delegate void StoreChangedHandler(object sender, global::Database.ResourceIdEventArgs e);

    public delegate void ResourceMovedHandler(object sender, global::Database.LinkEventArgs e);

    public delegate void ResourceLinkHandler(object sender, LinkChangeEventArgs e);

    public delegate void EditorHookHandler(
      float value);

    public delegate void Callback();

    public delegate int IntProvider();

    public delegate ni.utils.str.Str StringProvider();

    public delegate void BindDelegate(
      ni.game.logic.GameObjectDescriptor descriptor);

    public delegate bool ChildPredicate(
      ni.game.based.BaseObject child);

    public delegate void FloatHandler(
      float value);

    public delegate void FrameDelegate(
      int frame);

    public delegate bool IntPredicate(
      int value);

    public delegate void VoidCallback();

    /// <summary>
    /// Receives a state object and a JobContext and returns a plain object, so the caller must cast
    /// the result.
    /// </summary>
    public delegate object StepFunc(
      object state,
      JobContext context);

    /// <summary>
    /// Receives two StepFunc steps; how they are run is up to the method bound to it.
    /// </summary>
    public delegate void ChainBody(
      StepFunc first,
      StepFunc second);

    public interface IValueHolder {
        int Value { get; set; }
    }
}
