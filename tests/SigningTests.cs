using System.Collections.Generic;
using Xunit;

namespace TordaDor.Tests
{
    public class SigningTests
    {
        /// <summary>
        /// The expected value was computed apart from the code, by RFC 5849 sections 3.4.1 and
        /// 3.4.2 with python3's hmac, over POST, the URL below, timestamp 1700000000, nonce
        /// 123456789 and App.config's keys and secrets; then percent-escaped.
        /// </summary>
        [Fact]
        public void SignatureMatchesRfc5849()
        {
            string signature = new NetSuiteService().generateSignature("POST", "1700000000", "123456789",
                new SortedDictionary<string, string>(), "http://127.0.0.1:8091/services/rest/record/v1/customer");

            Assert.Equal("l739VsSM7%2Bnww%2FnWwJS27sqYqTLn6TLmHl5EuvuUBDM%3D", signature);
        }
    }
}
