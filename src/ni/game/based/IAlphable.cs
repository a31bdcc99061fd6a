/*
 * Gets and sets a single float alpha value on an object.
 */
namespace ni.game.based {

  public interface IAlphable {

    void setAlpha(float value);

    float getAlpha();
  }
}
