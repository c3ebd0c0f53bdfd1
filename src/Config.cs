/*
 * Exposes named application settings and connection strings from the executable's configuration
 * file as static read-only properties. Each getter looks its key up through ConfigurationManager
 * when it is called, and the class keeps no fields or state of its own. Plain settings are
 * returned as raw strings; connection string entries are converted to their connection text.
 */
using System.Configuration;

namespace TordaDor
{
    /// <summary>
    /// The class is static and stores nothing, so every property access repeats the configuration
    /// lookup instead of reading a saved value.
    /// </summary>
    public static class Config
    {
        public static string CMSConnectionString
        {
            get
            {
                // If no connection string has this name, the indexer returns null and ToString
                // throws a NullReferenceException. When the entry exists, ToString returns its
                // connection string text.
                return ConfigurationManager.ConnectionStrings["CMSConnectionString"].ToString();
            }
        }

        public static string OracleRestUrl
        {
            get
            {
                // A missing key in appSettings gives null rather than an exception, so callers
                // must handle null themselves.
                return ConfigurationManager.AppSettings["OracleRestUrl"];
            }
        }

        public static string OracleCRMUserName
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleCRMUserName"];
            }
        }

        public static string OracleCRMPassword
        {
            get
            {
                // The credential is read as an ordinary appSettings string, with no decoding or
                // decryption.
                return ConfigurationManager.AppSettings["OracleCRMPassword"];
            }
        }

        public static string OracleTaskIndustrialRSM
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleTaskIndustrialRSM"];
            }
        }

        public static string OracleTaskIndustrialAssignedTo
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleTaskIndustrialAssignedTo"];
            }
        }

        public static string OracleTaskAssignedTo
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleTaskAssignedTo"];
            }
        }

        public static string OracleErrorEmailSubject
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleErrorEmailSubject"];
            }
        }

        public static string OracleErrorEmailFrom
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleErrorEmailFrom"];
            }
        }

        public static string OracleErrorEmailTo
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleErrorEmailTo"];
            }
        }

        public static string Commercial
        {
            get
            {
                // The value is returned as raw text and is not parsed, so callers that compare or
                // convert it must do that work.
                return ConfigurationManager.AppSettings["Commercial"];
            }
        }

        public static string Industrial
        {
            get
            {
                return ConfigurationManager.AppSettings["Industrial"];
            }
        }

        public static string OracleCommercialRecipientEmail
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleCommercialRecipientEmail"];
            }
        }

        public static string OracleSenderEmail
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleSenderEmail"];
            }
        }
        public static string OracleDeveloperEmail
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleDeveloperEmail"];
            }
        }

        public static string OracleIndustrialRecipientEmail
        {
            get
            {
                return ConfigurationManager.AppSettings["OracleIndustrialRecipientEmail"];
            }
        }

        public static string CommercialEmailSubject
        {
            get
            {
                return ConfigurationManager.AppSettings["CommercialEmailSubject"];
            }
        }

        public static string IndustrialEmailSubject
        {
            get
            {
                return ConfigurationManager.AppSettings["IndustrialEmailSubject"];
            }
        }

        public static string CPortConnectionString
        {
            get
            {
                // The configuration key is spelled CPORTConnectionString, which does not match the
                // property name's casing. A missing entry throws here in the same way as the CMS
                // connection string.
                return ConfigurationManager.ConnectionStrings["CPORTConnectionString"].ToString();
            }
        }

    }
}
