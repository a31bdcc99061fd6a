/*
 * Callback that receives one RendererHolder and returns nothing.
 */
namespace ni.game.based {

  public delegate void PartDelegate(ni.animation.RendererHolder rendererHolder);
}
