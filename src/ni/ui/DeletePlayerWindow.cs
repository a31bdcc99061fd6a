/*
 * Confirmation window that deletes the player at the stored index. With a negative index the
 * action only closes the window. After a deletion, the closed delegate is replaced so closing
 * switches to player 0. setPlayerIndex shows the player's name only for non-negative indexes.
 */
using Application;

namespace ni.ui
{
   public class DeletePlayerWindow : ConfirmationWindowMesh
   {
      private int myPlayerIndex = -1;

      override protected void onCreated()
      {
         base.onCreated();

         setFirstText("%DELETE_PLAYER?%");
         setActionButtonText("%DELETE_BTN%");
         setActionDelegate(delegate
         {
            if (myPlayerIndex >= 0)
            {
               Game2.Persistence.deletePlayer(myPlayerIndex);
               setClosedDelegate(delegate
               {
                  ni.core.BaseBootManager.tryToChangePlayer(0, null);
               });
            }

            closeWindow();
         });
      }

      public void setPlayerIndex(int index)
      {
         myPlayerIndex = index;
         if (index >= 0)
         {
            setSecondText(Game2.Persistence.getPlayerName(index));
         }
      }
   }
}
