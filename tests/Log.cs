using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using Xunit;

// The tests share the log file and the stand-ins' ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TordaDor.Tests
{
    /// <summary>
    /// Outside ASP.NET the App_Data log is this file in the working directory.
    /// </summary>
    public static class Log
    {
        public const string Path = @"\App_Data\LeadsMelmevikComLog.txt";

        /// <summary>
        /// Under Mono, the first use of HttpRuntime (for the log's path) hands ConfigurationManager
        /// over to the web configuration, which outside ASP.NET holds none of App.config's
        /// settings. So HttpRuntime is started here first and App.config handed back.
        /// </summary>
        static Log()
        {
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object appConfig = configSystem.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            configSystem.SetValue(null, appConfig);
        }

        public static void Delete()
        {
            File.Delete(Path);
        }
    }
}
