using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TordaDor.Stubs;
using Xunit;

namespace TordaDor.Tests
{
    /// <summary>
    /// Adds leads through the web service, with the NetSuite and CPORT stand-ins on App.config's
    /// addresses.
    /// </summary>
    public class LeadTests : IDisposable
    {
        private readonly NetSuiteStub netSuite = new NetSuiteStub();
        private readonly SqlServerStub cport = new SqlServerStub();

        public LeadTests()
        {
            // Clears any log left by an earlier test, so the log checks see only this test's
            // writes.
            Log.Delete();
            netSuite.Start();
            cport.Start();
        }

        public void Dispose()
        {
            netSuite.Dispose();
            cport.Dispose();
        }

        private static RequestData Lead(string interest, string areaofInterest)
        {
            // The quotes in FirstName force the JSON payload to escape them; the first test checks
            // that they come back intact.
            return new RequestData { FirstName = "Ann \"Nan\"", LastName = "Lee", EmailAddress = "ann@localhost", Phone = "555-0100",
                Address = "1 Main St", City = "Troy", State = "NY", PostalCode = "12180", Notes = "Call me", Interest = interest, AreaofInterest = areaofInterest };
        }

        private string AddLeadAndReadInterest(RequestData lead)
        {
            Assert.True(new Service().AddLead(lead, "Dealer", 3));
            // Single throws unless exactly one record reached the stub, so each call also checks
            // that the lead was posted once.
            return (string)netSuite.Records.Single()["custentityprimary_interest"];
        }

        [Fact]
        public void AddLeadPostsTheSignedLeadAndLogsIt()
        {
            Assert.Equal("7", AddLeadAndReadInterest(Lead("Water Testing", null)));

            JObject record = netSuite.Records.Single();
            Assert.Equal("Ann \"Nan\"", (string)record["firstName"]);
            Assert.Equal("Lee", (string)record["lastName"]);
            Assert.Equal("ann@localhost", (string)record["email"]);
            Assert.Equal(3, (int)record["subsidiary"]);
            Assert.Contains("TordaDor.Service_AddLead:Success Netsuite - Json Payload: {", File.ReadAllText(Log.Path));
        }

        [Fact]
        public void AddLeadFailsWhenNetSuiteRefusesTheSignature()
        {
            // The client still signs with App.config's secret, so the stub's signature differs and
            // it answers 401. AddLead must then return false, store nothing and leave no log.
            netSuite.TokenSecret = "othersecret";

            Assert.False(new Service().AddLead(Lead("Water Testing", null), "Dealer", 3));
            Assert.Empty(netSuite.Records);
            Assert.False(File.Exists(Log.Path));
        }

        [Fact]
        public void AddLeadSucceedsWhenTheLogCannotBeWritten()
        {
            // A directory at the log's path makes writing the log file fail; the lead must still
            // post and return true.
            Directory.CreateDirectory(Log.Path);
            try
            {
                Assert.Equal("7", AddLeadAndReadInterest(Lead("Water Testing", null)));
            }
            finally
            {
                Directory.Delete(Log.Path);
            }
        }

        [Theory]
        [InlineData("Water Testing", "Bottled Water", "7")]
        [InlineData(null, null, "2")]
        [InlineData("Unknown interest", null, "12")]
        public void InterestComesFromCportOrTheSettings(string interest, string areaofInterest, string code)
        {
            Assert.Equal(code, AddLeadAndReadInterest(Lead(interest, areaofInterest)));
        }

        [Fact]
        public void InterestFallsBackToTheSettingWithoutTheDatabase()
        {
            // With the CPORT listener stopped, the interest falls back to 12, the same code that
            // an unmatched interest gets.
            cport.Dispose();

            Assert.Equal("12", AddLeadAndReadInterest(Lead("Water Testing", null)));
        }
    }
}
