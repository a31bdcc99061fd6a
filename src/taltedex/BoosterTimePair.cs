/*
 * Mutable struct pairing a booster name with a float enable time.
 */
namespace taltedex {
  public struct BoosterTimePair {
    public ni.utils.str.Str boosterName;
    public float timeToEnable;
  }
}
