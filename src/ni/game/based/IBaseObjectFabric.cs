/*
 * Creates and destroys BaseObject instances and reports their Type and whether they need loading
 * from a file.
 */
namespace ni.game.based {

  public interface IBaseObjectFabric {

    bool needLoadFromFile();

    BaseObject createInstance();

    System.Type getType();

    void destroyInstance(BaseObject bo);
  }
}
