/*
 * Event fired through Game2.Events that carries whether darken mode was switched on or off.
 */
using ni.events;
using ni.utils;

namespace ni.manuscript.expressions.functions
{
    public class DarkenEvent : AbstractEvent
    {
        public readonly bool isDarken;

        public DarkenEvent( bool isDarken )
        {
            this.isDarken = isDarken;
        }
    }
}
