/*
 * Base event data: a stop flag read by the dispatch loops, and a target that subclasses set.
 */
using JetBrains.Annotations;

using ni.game.based;

namespace ni.ui
{
   public class IEvent
   {
      [UsedImplicitly]
      public bool stopPropagation;
      protected BaseObject myTarget;

      public BaseObject Target
      {
         get
         {
            return myTarget;
         }
      }
   }
}
