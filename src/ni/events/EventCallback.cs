/*
 * Generic handler that receives one event, where T must derive from AbstractEvent.
 */
namespace ni.events {

  public delegate void EventCallback<T>(T anEvent) where T : AbstractEvent;
}
