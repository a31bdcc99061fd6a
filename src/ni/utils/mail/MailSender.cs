using UnityEngine;

namespace ni.utils.mail
{
    /// <summary>
    /// Stand-in for the mail to the developers: there is no mail server here, so a report is only written to the log.
    /// </summary>
    public static class MailSender
    {
        public static void sendExceptionToDevelopers(string text)
        {
            Debug.LogWarning((object)("Exception report for the developers (not mailed):\n" + text));
        }
    }
}
