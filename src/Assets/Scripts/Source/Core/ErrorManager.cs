/*
 * Collects reported exceptions in two lists: one keeps every exception, the other only those since
 * the last clear. In debug mode it also mails each distinct report to the developers once. Callers
 * read the lists through the getters and reset the new list with clearExceptions.
 */
using System;
using System.Collections.Generic;
using ni.game.based;
using ni.utils.mail;
using Application;

namespace ni.core
{
    public class ErrorManager
    {
        private readonly List<Exception> myNewExceptions = new List<Exception>();
        private readonly List<Exception> myAllExceptions = new List<Exception>();

        /// <summary>
        /// Holds report texts that were already mailed. The level number is part of the text, so
        /// the same exception on another level is mailed again.
        /// </summary>
        private HashSet<string> mySentExceptions = new HashSet<string>();
        public void registerException(Exception exception, string contextMessage = "")
        {
            myNewExceptions.Add(exception);
            myAllExceptions.Add(exception);
            if (Configuration.GetDebugMode())
            {
                // Uses -1 when no level object exists.
                var levelNumber = LevelObject.getLevelObject() != null ? LevelObject.getLevelObject().getLevelNum() : -1;

                string exceptionToSend = "Level=" + levelNumber + "\n"
                                            + exception.Message + "\n"
                    + exception.StackTrace + "\n"
                    + exception.GetType().ToString() + "\n";
                
                if (!mySentExceptions.Contains(exceptionToSend))
                {
                    MailSender.sendExceptionToDevelopers(exceptionToSend);
                    mySentExceptions.Add(exceptionToSend);
                }
            }
        }

        public void addException(Exception exception, string contextMessage, string solution)
        {
            registerException(exception, contextMessage);
        }

        public List<Exception> getAllExceptions()
        {
            return myAllExceptions;
        }

        public List<Exception> getNewExceptions()
        {
            return myNewExceptions;
        }

        public void clearExceptions()
        {
            // Only the new list is cleared; the full history keeps growing.
            myNewExceptions.Clear();
        }
    }
}
