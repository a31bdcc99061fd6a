/*
 * Wraps UI events so they can be sent through a list of objects in two passes. dispatch sets the
 * event's target to the list's first element. The capture pass then walks from the last element
 * down to index 0, and the bubble pass walks back up from index 0. Either pass ends as soon as a
 * handler sets stopPropagation. An exception thrown by one handler is registered and the loop
 * moves on to the next object.
 */
using App.Trees;
using Application;
using ni.game.based;
using ni.ui;

namespace ni.ui
{
   public static class EventDispatcher
   {
      /// <summary>
      /// A single shared instance, so every wheelEvent call returns the same object and overwrites
      /// the value set by any earlier call.
      /// </summary>
      private static readonly WheelEvent _wheelEvent = new WheelEvent();

      public static Event wheelEvent(float wheel)
      {
         _wheelEvent.myWheelValue = wheel;
         return _wheelEvent;
      }

      public class Event : IEvent
      {
         public void setTarget(BaseObject target)
         {
            myTarget = target;
         }

         public virtual void capture(BaseObject baseObject)
         {
         }

         public virtual void bubble(BaseObject baseObject)
         {
         }
      }

      private class WheelEvent: Event
      {
         public float myWheelValue;

         override public void capture(BaseObject baseObject)
         {
            baseObject.captureWheelEvent(myWheelValue, this);
         }

         override public void bubble(BaseObject baseObject)
         {
            baseObject.bubbleWheelEvent(myWheelValue, this);
         }
      }

      public static void dispatch(IndexedList<BaseObject> objects, Event eventObject)
      {
         // The flag is reset first because the WheelEvent instance is reused, and a stop from the
         // previous dispatch would otherwise skip both loops.
         eventObject.stopPropagation = false;
         eventObject.setTarget(objects.get(0));
         for (int i = objects.count() - 1; i >= 0 && !eventObject.stopPropagation; i--)
         {
            try
            {
               eventObject.capture(objects.get(i));
            } catch (System.Exception e)
            {
               Game2.Errors.registerException(e);
            }
         }

         for (int i = 0; i < objects.count() && !eventObject.stopPropagation; i++)
         {
            try
            {
               eventObject.bubble(objects.get(i));
            } catch (System.Exception e)
            {
               Game2.Errors.registerException(e);
            }
         }
      }
   }
}
