/*
 * Internal holder that reports whether it is alive, invokes with an event, and matches a ulong id.
 */
namespace ni.events {

  internal interface IEventCallbackHolder<T> where T : AbstractEvent {

    bool isAlive();

    void invoke(T evt);

    bool equals(ulong id);
  }
}
