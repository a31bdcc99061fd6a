/*
 * Message window whose head and info texts are set through named text children. The OK button
 * calls the closed delegate, if one is set, and then destroys the window.
 */
using Callbacks;
using ni.game.based.ui;

namespace ni.ui
{
   public class InfoWindow : UIWindowBase
   {
      private Callback myClosedDelegate;

      override protected void onCreated()
      {
         base.onCreated();

         NIButtonMesh okButton = getChildByName<NIButtonMesh>("OK_button");
         if (okButton != null)
         {
            okButton.addListener(delegate(NIButtonBaseMesh btn)
            {
              if (myClosedDelegate != null)
              {
                myClosedDelegate();
              }

              destroy();
            });
         }
      }

      public void setHeadText(string text)
      {
         setText("headText", text);
      }

      public void setInfoText(string text)
      {
         setText("infoText", text);
      }

      public void setClosedDelegate(Callback closedDelegate)
      {
         myClosedDelegate = closedDelegate;
      }
   }
}
