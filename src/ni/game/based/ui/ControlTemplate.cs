/*
 * Empty UIWindowBaseObject subclass serving as a base type; it adds no members.
 */
using ni.ui;

namespace ni.game.based.ui
{
    public class ControlTemplate: UIWindowBaseObject
    {
    }
}
