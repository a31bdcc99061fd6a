/*
 * Eight part kinds; normal is 0 and therefore the default value.
 */
namespace ni.game.based {

  public enum PartTypeEnum {

    normal,
    shadow,
    hotzone,
    particle,
    indicator,
    bounds,
    up,
    fup
  }
}
