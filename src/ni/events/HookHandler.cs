/*
 * A parameterless callback that returns nothing.
 */
namespace ni.events {

  public delegate void HookHandler();
}
