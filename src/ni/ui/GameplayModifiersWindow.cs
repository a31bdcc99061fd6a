/*
 * Window that hides its "UpdateButton" child, if one exists, when it is created.
 */
using ni.game.based.ui;

namespace ni.ui
{
   public class GameplayModifiersWindow : UIWindowBase
   {
      private NIButtonMesh myUpdateButton;

      override protected void onCreated()
      {
         base.onCreated();

         myUpdateButton = getChildByName<NIButtonMesh>("UpdateButton");
         if (myUpdateButton != null)
         {
            myUpdateButton.setActive(false);
         }
      }
   }
}
