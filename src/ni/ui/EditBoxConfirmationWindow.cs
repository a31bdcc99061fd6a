/*
 * Confirmation window that returns the text of its "TextField" edit box, or an empty string when
 * that child is missing.
 */
using ni.game.based.ui;

namespace ni.ui
{
   public class EditBoxConfirmationWindow : ConfirmationWindowMesh
   {
      protected NIEditBox myTextField;

      override protected void onCreated()
      {
         base.onCreated();

         myTextField = getChildByName<NIEditBox>("TextField");
         if (myTextField != null)
         {
            myTextField.getValue();
         }
      }

      public string getTextFieldValue()
      {
         if (myTextField != null)
         {
            return myTextField.getValue();
         }

         return string.Empty;
      }
   }
}
