/*
 * Runs the new-player dialog. As the user types, characters the font cannot draw are stripped from
 * the name. A repeating job shows correct or incorrect markers based on the current validation
 * result. The create button validates the name again, asks persistence to create the player and
 * selects the newest player. It then calls the closed delegate and destroys the window. Error
 * messages are cleared by a delayed job, and the handle of that job is kept so a newer message can
 * cancel it.
 */
using Application;
using Callbacks;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.utils;
using ni.utils.str;
using System.Linq;
using UnityEngine;

namespace ni.ui
{
   public class CreatePlayerWindow : UIWindowBase
   {
      private InputFieldObject myUserNameInputField;
      private TextObjectTMP myErrorText;
      private TextObjectTMP myCharsLimitText;
      /// <summary>
      /// Holds the pending job that clears the error text; setErrorText removes it before
      /// scheduling a replacement.
      /// </summary>
      private Job myCancelShowErrorTextJob;
      private static readonly Str NEW_PLAYER_NAME = Str.create("%new_player_name%");
      private static readonly Str PLAYER_ALREADY_EXISTS = Str.create("%player_already_exists%");
      private MeshAnimatorObject myCorrectFieldL;
      private MeshAnimatorObject myCorrectFieldR;
      private MeshAnimatorObject myIncorrectFieldL;
      private MeshAnimatorObject myIncorrectFieldR;
      /// <summary>
      /// Polling job that refreshes the markers; the destroy handler removes it.
      /// </summary>
      private Job myDisplayInputCorrectnessJob;
      private Callback myClosedDelegate;

      public void setClosedDelegate(Callback closedDelegate)
      {
         myClosedDelegate = closedDelegate;
      }

      override protected void onCreated()
      {
         base.onCreated();
         myUserNameInputField = getChildByName<InputFieldObject>("UserNameInputField");
         myUserNameInputField.setText(Game2.LocaleSource.translate(NEW_PLAYER_NAME));
         myCorrectFieldL = getChildByName<MeshAnimatorObject>("correctFieldL");
         myCorrectFieldR = getChildByName<MeshAnimatorObject>("correctFieldR");
         myIncorrectFieldL = getChildByName<MeshAnimatorObject>("incorrectFieldL");
         myIncorrectFieldR = getChildByName<MeshAnimatorObject>("incorrectFieldR");

         myErrorText = getChildByName<TextObjectTMP>("TEXT_INCORRECT_ENTER");
         if (myErrorText != null)
         {
           myErrorText.setText(string.Empty);
         }

         myCharsLimitText = getChildByName<TextObjectTMP>("TEXT_CHARS_LIMIT");
         // The input field enforces this limit, and getInputError checks the same configured value
         // again on its own.
         myUserNameInputField.setCharacterLimit(Configuration.GetMaxPlayerNameLength());

         myUserNameInputField.setOnValueChangedDelegate(delegate()
         {
            string text = myUserNameInputField.getText();
            // Both forms of ё are mapped to е before the font check, so they are substituted
            // rather than removed.
            string updatedText = text.Replace('ё', 'е').Replace('Ё', 'Е');
            // removing of unsupported chars
            bool needToRepeatCheck = true;
            // The scan restarts after each removal, so each pass removes at most one character.
            // For "a#b$" with '#' and '$' missing from the font, pass 1 gives "ab$", pass 2 gives
            // "ab", and pass 3 finds nothing.
            while (needToRepeatCheck)
            {
              needToRepeatCheck = false;
              for (int i = 0; i < updatedText.Length; i++)
              {
                char c = updatedText[i];
                if (!myUserNameInputField.isCharExistsInFont(c))
                {
                  updatedText = updatedText.Remove(i, 1);
                  needToRepeatCheck = true;
                  break;
                }
              }
            }

            // The text is written back only when something was removed or substituted; an
            // unchanged value leads to no setText call.
            if (text != updatedText)
            {
              myUserNameInputField.setText(updatedText);
            }
         });

         NIButtonMesh createButton = getChildByName<NIButtonMesh>("CreatePlayer_button");
         if (createButton != null)
         {
            createButton.addListener(delegate(NIButtonBaseMesh btn)
            {
               // The click validates on its own and does not rely on the state of the polling job.
               string inputError = getInputError();
               if (inputError == string.Empty)
               {
                  string playerName = myUserNameInputField.getText();
                  // A false result is always reported as an existing-player error, with the
                  // entered name formatted into the translated message.
                  bool success = Game2.Persistence.createNewPlayer(playerName);
                  if (success)
                  {
                    // select the newly created player
                    Game2.Persistence.setCurrentPlayerIndex(Game2.Persistence.getPlayersCount() - 1);
                    // The closed delegate runs before destroy, while the window is still alive.
                    if (myClosedDelegate != null)
                    {
                      myClosedDelegate();
                    }

                    destroy();
                  } else
                  {
                    setErrorText(string.Format(Game2.LocaleSource.translate(PLAYER_ALREADY_EXISTS), playerName));
                  }
               } else
               {
                  setErrorText(inputError);
               }
            });
         }

         // The markers are refreshed by polling, not from the value-changed delegate.
         myDisplayInputCorrectnessJob = Game2.UpdateLoop.addJob(200, displayInputCorrectness, "DisplayInputCorrectnessJob", true);
         addDestroyHandler(delegate
         {
            if (myDisplayInputCorrectnessJob != null)
            {
               Game2.UpdateLoop.removeJob(myDisplayInputCorrectnessJob);
            }
         });

         NIButtonMesh cancelButton = getChildByName<NIButtonMesh>("Back_button");
         if (cancelButton != null)
         {
            cancelButton.addListener(delegate(NIButtonBaseMesh btn)
            {
              // Back destroys the window without calling the closed delegate.
              destroy();
            });
         }
      }

      /// <summary>
      /// The two marker pairs are always set opposite to each other. Each one is null-checked
      /// because its child may be missing from the window.
      /// </summary>
      private void displayInputCorrectness()
      {
         if (getInputError() == string.Empty)
         {
            if (myIncorrectFieldL != null)
            {
               myIncorrectFieldL.setActive(false);
            }

            if (myIncorrectFieldR != null)
            {
               myIncorrectFieldR.setActive(false);
            }

            if (myCorrectFieldL != null)
            {
               myCorrectFieldL.setActive(true);
            }

            if (myCorrectFieldR != null)
            {
               myCorrectFieldR.setActive(true);
            }
         } else
         {
            if (myIncorrectFieldL != null)
            {
               myIncorrectFieldL.setActive(true);
            }

            if (myIncorrectFieldR != null)
            {
               myIncorrectFieldR.setActive(true);
            }

            if (myCorrectFieldL != null)
            {
               myCorrectFieldL.setActive(false);
            }

            if (myCorrectFieldR != null)
            {
               myCorrectFieldR.setActive(false);
            }
         }
      }

      /// <summary>
      /// Returns a %-wrapped locale key for the first failed rule, or an empty string if the name
      /// is valid. Rules are checked in order: empty, whitespace only, too long, then
      /// letters/digits drawable by the font. For example, "ab c" passes the first three and fails
      /// the last, because a space is neither a letter nor a digit.
      /// </summary>
      private string getInputError()
      {
        int maxPlayerNameLength = Configuration.GetMaxPlayerNameLength();
         string name = myUserNameInputField.getText();

         if (string.IsNullOrEmpty(name))
         {
            return "%EMPTY_PLAYER_NAME%";
         }

         if (name.Trim().Length == 0)
         {
            return "%NAME_CANT_CONSIST_ONLY_SPACES%";
         }

         if (name.Length > maxPlayerNameLength)
         {
            return "%LONG_PLAYER_NAME%";
         }

         if (!name.All(char.IsLetterOrDigit) || !name.All(c => myUserNameInputField.isCharExistsInFont(c)))
         {
            return "%NAME_MUST_CONSIST_ONLY_LETTERS_AND_NUMBERS%";
         }

         return string.Empty;
      }

      /// <summary>
      /// Cancelling the previous clear job gives each new message its full display time; the clear
      /// job also shows the chars-limit text again.
      /// </summary>
      private void setErrorText(string text)
      {
         if (myCancelShowErrorTextJob != null)
         {
            Game2.UpdateLoop.removeJob(myCancelShowErrorTextJob);
         }

         if (myErrorText != null)
         {
           myErrorText.setText(text);
           // The chars-limit text is hidden only while a non-empty message is shown.
           if (!string.IsNullOrEmpty(text))
           {
              myCharsLimitText.setActive(false);
           }

           myCancelShowErrorTextJob = Game2.UpdateLoop.addJob(2000, delegate
           {
              myErrorText.setText(string.Empty);
              myCharsLimitText.setActive(true);
           }, "CancelShowErrorTextJob", false);
         }
      }
   }
}
