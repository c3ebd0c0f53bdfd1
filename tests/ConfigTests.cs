/*
 * Checks the values Config exposes: the CMS connection string and the commercial email subject
 * verbatim, and null for OracleRestUrl.
 */
using Xunit;

namespace TordaDor.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ReadsConnectionStringsAndAppSettings()
        {
            Assert.Equal("Data Source=127.0.0.1,14330;Initial Catalog=CMS;User ID=web;Password=web;Encrypt=false", Config.CMSConnectionString);
            Assert.Equal("New commercial lead", Config.CommercialEmailSubject);
            Assert.Null(Config.OracleRestUrl);
        }
    }
}
