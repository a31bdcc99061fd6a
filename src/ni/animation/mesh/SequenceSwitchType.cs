/*
 * Four switch modes; Normal is 0, which callers use as their optional default.
 */
namespace ni.animation.mesh {

  public enum SequenceSwitchType {

    Normal,

    Force,

    New,

    Del
  }
}
