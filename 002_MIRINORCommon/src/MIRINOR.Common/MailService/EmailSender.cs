/*
 * Sends one message per call to the given address through the static Host, Port and From. These
 * default to a local server on port 25 and may be changed beforehand. Any failure, from a
 * malformed address to an SMTP error, is logged and gives false instead of an exception.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;

namespace MIRINOR.Common.MailService
{
    /// <summary>
    /// Sends the passphrase-encrypted Wi-Fi profile by SMTP, attached as configuration.txt.
    /// </summary>
    public class EmailSender
    {
        public static string Host = "localhost";
        public static int Port = 25;
        public static string From = "wirelesssg@localhost";

        public static bool SendEmail(string email, string enc)
        {
            try
            {
                using (var message = new MailMessage(From, email))
                using (var client = new SmtpClient(Host, Port) { Timeout = 10000 })
                {
                    message.Subject = "Wireless@SG Configuration";
                    message.Body = "Your Wireless@SGx connection profile is attached. Open it with the Wireless@SG app and your passphrase.";
                    // Disposing the message also disposes this attachment and its stream.
                    message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(enc)), "configuration.txt", "text/plain"));
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log("SendEmail Exception: " + ex.Message, DebugLogLevel.ERROR);
                return false;
            }
        }
    }
}
