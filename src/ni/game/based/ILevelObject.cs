/*
 * Saves and loads by string path, loads from Str paths in two ways, and prepares the object for
 * the editor with an x and y size.
 */
namespace ni.game.based {

  public interface ILevelObject {

    void save(string path);

    void load(string path);

    void loadFromFile(ni.utils.str.Str path);

    void loadFromDirectFile(ni.utils.str.Str path);

    void prepareForEditor(int xSize, int ySize);
  }
}
