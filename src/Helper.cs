/*
 * Sends a ready mail message through the SMTP host, port, SSL flag and credentials read from the
 * system.net/mailSettings/smtp configuration section. Any exception, from reading settings to
 * delivery, is caught and appended to a log file under App_Data, so callers get no sign that
 * sending failed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Configuration;
using System.Configuration;

namespace TordaDor
{
    /// <summary>
    /// general always used methods e.g. all emails are going to be 
    /// sent from here for ease of access and change and I guess clarity.
    /// </summary>
    public class Helper
    {
        public void SendEmail(MailMessage msg)
        {
            try
            {
                string webServiceCallEnv = ConfigurationManager.AppSettings["WebServiceCallEnv"].ToUpper();
                // The setting is upper-cased first, so "dev" also matches, and a subject "New
                // lead" goes out as "DEV: New lead"; a missing setting throws here and is only
                // logged.
                if (webServiceCallEnv == "DEV")
                {
                    msg.Subject = webServiceCallEnv + ": " + msg.Subject;
                }

                SmtpSection smtpSection = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                SmtpClient client = new SmtpClient
                {
                    Host = smtpSection.Network.Host,
                    EnableSsl = smtpSection.Network.EnableSsl
                };

                NetworkCredential credential = new NetworkCredential(smtpSection.Network.UserName, smtpSection.Network.Password);

                // Credentials is assigned after UseDefaultCredentials, so the configured user name
                // and password are what the client keeps.
                client.UseDefaultCredentials = smtpSection.Network.DefaultCredentials;
                client.Credentials = credential;
                client.Port = smtpSection.Network.Port;
                using (client)
                {
                    client.Send(msg);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(System.Web.HttpRuntime.AppDomainAppPath + @"\App_Data\LeadsMelmevikComLog.txt", "SendEmail FAILED: " + ex.Message);
            }

        }
    }
}
