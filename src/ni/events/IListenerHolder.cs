/*
 * Two parameterless calls, listen and its counterpart unlisten.
 */
namespace ni.events {

  public interface IListenerHolder {

    void listen();

    void unlisten();
  }
}
