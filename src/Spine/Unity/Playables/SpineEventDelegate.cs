/*
 * Delegate that receives a single Event and returns nothing.
 */
namespace Spine.Unity.Playables {
    public delegate void SpineEventDelegate(Event e);
}
