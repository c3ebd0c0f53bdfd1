/*
 * Creates a lead on a remote ERP REST endpoint by posting a hand-built JSON body with an OAuth 1.0
 * style Authorization header signed by HMAC-SHA256. The constructor copies keys, secrets, realm,
 * status id and endpoint URL from appSettings into private properties; CreateNetSuiteLead hands
 * off to PostCustomer, which sets a fresh timestamp and nonce, signs, builds the header and sends.
 * The body comes from PayLoad, which reads a NetSuiteRoot filled by netSuiteRoot from the request,
 * configured defaults and a stored-procedure lookup of the interest code. Timestamp, nonce and
 * signature live in instance properties rewritten on every post.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TordaDor
{
    /// <summary>
    /// Should contain all netsuite communication methods and classes
    /// </summary>
    public class NetSuiteService
    {
        /// <summary>
        /// Reads each setting once; a missing key leaves null here and only surfaces later, e.g. a
        /// null entityStatus_id makes int.Parse in netSuiteRoot throw, and the post returns false.
        /// </summary>
        public NetSuiteService()
        {
            oauth_consumer_key = ConfigurationManager.AppSettings["oauth_consumer_key"];
            oauth_token = ConfigurationManager.AppSettings["oauth_token"];
            OAuth_realm = ConfigurationManager.AppSettings["OAuth_realm"];
            oauth_signature_method = ConfigurationManager.AppSettings["oauth_signature_method"];
            oauth_version = ConfigurationManager.AppSettings["oauth_version"];
            consumer_secret = ConfigurationManager.AppSettings["consumer_secret"];
            token_secret = ConfigurationManager.AppSettings["token_secret"];
            entityStatus_id = ConfigurationManager.AppSettings["entityStatus_id"];
            urlPost = ConfigurationManager.AppSettings["urlPost"];


        }
        /// <summary>
        /// Returns true only when the ERP answered with "No Content", even when the success log
        /// cannot be written. Every other outcome, including exceptions, returns false.
        /// </summary>
        public bool CreateNetSuiteLead(RequestData leadRoot, string dealerTitle, int subsidiary)
        {
            return PostCustomer(leadRoot, dealerTitle, subsidiary);
        }
        private bool PostCustomer(RequestData leadRoot, string dealerTitle, int subsidiary)
        {
            bool returnFlag = false;
            try
            {
               

                // Timestamp and nonce go into both the signature base string and the header, so
                // they are set before generateSignature runs and stay unchanged until the header
                // is built.
                oauth_timestamp = GenerateTimeStamp();
                oauth_nonce = GenerateNonce(12);
                SortedDictionary<string, string> data = new SortedDictionary<string, string>();
                // Building the payload calls netSuiteRoot, which queries the database, so with the
                // second build below each post runs the interest lookup twice.
                data.Add("q", PayLoad(leadRoot, dealerTitle, subsidiary));



                // The signature comes back already percent-encoded, which is the form the header
                // carries; a Base64 '+' or '/' arrives as %2B or %2F.
                string signature = generateSignature("POST", oauth_timestamp, oauth_nonce, data, urlPost);
                if (signature.Contains('+'))
                {
                    signature = signature.Replace("+", "%2B");
                }
                oauth_signature = signature;

                RestClient client = new RestClient(urlPost);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                var authorizationHeader = new StringBuilder();
                // Parameters are comma-separated with quoted values and the signature comes last
                // with no trailing comma; configured values are inserted as they are, with no
                // escaping.
                authorizationHeader.AppendFormat("OAuth realm=\"{0}\",", OAuth_realm);
                authorizationHeader.AppendFormat("oauth_consumer_key=\"{0}\",", oauth_consumer_key);
                authorizationHeader.AppendFormat("oauth_token=\"{0}\",", oauth_token);
                authorizationHeader.AppendFormat("oauth_signature_method=\"{0}\",", oauth_signature_method);
                authorizationHeader.AppendFormat("oauth_timestamp=\"{0}\",", oauth_timestamp);
                authorizationHeader.AppendFormat("oauth_nonce=\"{0}\",", oauth_nonce);
                authorizationHeader.AppendFormat("oauth_version=\"{0}\",", oauth_version);
                authorizationHeader.AppendFormat("oauth_signature=\"{0}\"", oauth_signature);



                request.AddHeader("Authorization", authorizationHeader.ToString());
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Cookie", "NS_ROUTING_VERSION=LAGGING");

                // Both builds see the same inputs, so they yield the same JSON unless the interest
                // lookup returns a different code between the two calls.
                string payload = PayLoad(leadRoot, dealerTitle, subsidiary);
                request.AddParameter("application/json", payload, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);


                string statusDescription = response.StatusDescription;

                // Success is judged by the reason phrase, not the numeric code: only "No Content"
                // in any letter case (HTTP 204) counts, so a 200 or 201 returns false, and a null
                // description throws inside the try and also ends as false.
                if (statusDescription.ToLower() == "no content")
                {
                    returnFlag = true;

                    // write log to file Only with success
                    File.AppendAllText(System.Web.HttpRuntime.AppDomainAppPath + @"\App_Data\LeadsMelmevikComLog.txt", "TordaDor.Service_AddLead:Success Netsuite - Json Payload: " + payload + "   " + DateTime.Now.ToLongTimeString() + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // returnFlag stays true when NetSuite took the lead and only the log write failed.
            }
            return returnFlag;
        }
        /// <summary>
        /// Builds the base string METHOD&amp;URL&amp;PARAMS from the six oauth values only, relying
        /// on SortedDictionary's key order to list them alphabetically, then signs it with
        /// HMAC-SHA256 whatever oauth_signature_method names.
        /// </summary>
        public string generateSignature(string httpMethod, string timestamp, string nonce, SortedDictionary<string, string> data, string url)
        {


            SortedDictionary<string, string> signData = new SortedDictionary<string, string>{
                   {"oauth_consumer_key", oauth_consumer_key},
                   {"oauth_token", oauth_token},
                   {"oauth_signature_method", oauth_signature_method},
                   {"oauth_timestamp", timestamp},
                   {"oauth_nonce", nonce},
                   {"oauth_version", oauth_version}
             };

            var finalSignSB = new StringBuilder();
            // Upper-casing means "post" and "POST" sign the same way.
            finalSignSB.Append(httpMethod.ToUpper());
            finalSignSB.Append("&");
            var encodedUrl = Uri.EscapeDataString(url);
            finalSignSB.Append(encodedUrl);
            finalSignSB.Append("&");
            bool isFirst = true;
            foreach (var item in signData)
            {
                if (isFirst)
                {
                    // Each pair is escaped together with its leading '&', so a later entry such as
                    // oauth_nonce=123 is appended as "%26oauth_nonce%3D123"; the first pair has no
                    // separator.
                    finalSignSB.Append(Uri.EscapeDataString(item.Key + "=" + item.Value));
                    isFirst = false;
                }
                else
                {
                    finalSignSB.Append(Uri.EscapeDataString("&" + item.Key + "=" + item.Value));
                }

            }
            var finalData = finalSignSB.ToString();



            // The signing key is the two secrets joined by '&', in that order and unescaped.
            var key = consumer_secret + "&" + token_secret;

            string signature = "";

            // After escaping the base string is plain ASCII; a non-ASCII character in either
            // secret would become '?' before hashing.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(key);
            byte[] messageBytes = encoding.GetBytes(finalData);

            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                // The 32-byte HMAC becomes 44 Base64 characters ending in one '=', which escaping
                // turns into %3D, along with any '+' or '/'.
                signature = Uri.EscapeDataString(Convert.ToBase64String(hmacsha256.ComputeHash(messageBytes)));
            }
            return signature;


        }
        public string GenerateTimeStamp()
        {

            // Default implementation of UNIX time of the current UTC time
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1);

            // The cast drops fractional seconds, e.g. 90.9 seconds gives "90", so two posts in the
            // same second share a timestamp and only the nonce tells them apart.
            int intValue = (int)ts.TotalSeconds;
            return intValue.ToString();
        }
        // Generate nonce 
        public string GenerateNonce(int length)
        {
            // Twenty random bytes are drawn, but only the first four form the nonce: read as an
            // int and passed through Math.Abs, they give a decimal string of up to ten digits.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] tokenData = new byte[20];
            rng.GetBytes(tokenData);
            int id = Math.Abs(BitConverter.ToInt32(tokenData, 0));
            return id.ToString();
        }

        /// <summary>
        /// Merges the request with appSettings defaults: preferred method, purpose and area of
        /// interest take the request value only when non-empty, while receivepromotions always
        /// comes from configuration.
        /// </summary>
        private NetSuiteRoot netSuiteRoot(RequestData leadRoot, string dealerTitle, int subsidiary)
        {
            string defaultPreferredMethodofCommunication = ConfigurationManager.AppSettings["PreferredMethodofCommunication"];
            string defaultPurpose = ConfigurationManager.AppSettings["Purpose"];
            string defaultAreaofInterest = ConfigurationManager.AppSettings["AreaofInterest"];
            string defaultreceivepromotions = ConfigurationManager.AppSettings["receivepromotions"];

            if (!String.IsNullOrEmpty(leadRoot.PreferredMethodofCommunication))
                defaultPreferredMethodofCommunication = leadRoot.PreferredMethodofCommunication;

            if (!String.IsNullOrEmpty(leadRoot.Purpose))
                defaultPurpose = leadRoot.Purpose;

            if (!String.IsNullOrEmpty(leadRoot.AreaofInterest))
                defaultAreaofInterest = leadRoot.AreaofInterest;

            // Interest is checked after AreaofInterest, so it wins when both are set, e.g.
            // AreaofInterest "Water Testing" and Interest "Water Filtration" resolve to "Water
            // Filtration".
            if (!String.IsNullOrEmpty(leadRoot.Interest))
                defaultAreaofInterest = leadRoot.Interest;

            // Country is fixed to "United States", category to 1 and both address-book defaults to
            // true; the description chosen above is turned into its numeric code here.
            return new NetSuiteRoot
            {
                entityStatus_id = int.Parse(entityStatus_id),
                firstName = leadRoot.FirstName,
                lastName = leadRoot.LastName,
                email = leadRoot.EmailAddress,
                phone = leadRoot.Phone,
                addressline1 = leadRoot.Address,
                addressline2 = "",
                zipcode = leadRoot.PostalCode,
                category = 1,
                subsidiary = subsidiary,
                receivepromotions = defaultreceivepromotions,
                Purpose = defaultPurpose,
                SelectaProduct = "",
                AreaofInterest = getInterestTypeValue(defaultAreaofInterest),
                PreferredMethodofCommunication = defaultPreferredMethodofCommunication,
                message = leadRoot.Notes,
                SserviceDate = "",
                SserviceTime = "",
                addressBook_addr1 = leadRoot.Address,
                addressBook_city = leadRoot.City,
                addressBook_refName = "United States",
                addressBook_state = leadRoot.State,
                addressBook_zip = leadRoot.PostalCode,
                addressBook_defaultBilling = true,
                addressBook_defaultShipping = true
            };
        }
        /// <summary>
        /// Hand-built JSON. The entityStatus id 6 is a literal, so the entityStatus_id setting
        /// prepared in netSuiteRoot is not sent.
        /// </summary>
        private String PayLoad(RequestData leadRoot, string dealerTitle, int subsidiary)
        {
            // Every string field passes through JsonEscape so quotes, backslashes and control
            // characters keep the JSON valid, while numbers and booleans are written bare. The
            // sent names differ from NetSuiteRoot's in places: AreaofInterest goes out as
            // custentityprimary_interest and message as custentity_questioncomment.
            NetSuiteRoot marketingRequestRoot = netSuiteRoot(leadRoot, dealerTitle, subsidiary);
            // bool.ToString gives "True" or "False"; lower-casing yields the JSON literals true
            // and false.
            string billingAddress = Convert.ToString(marketingRequestRoot.addressBook_defaultBilling).ToLower();
            string shippingAddress = Convert.ToString(marketingRequestRoot.addressBook_defaultShipping).ToLower();


            // Newlines and indentation inside the verbatim pieces are insignificant JSON
            // whitespace; when editing, only the quotes, colons, commas and braces matter. The
            // interest code is an int but is wrapped in quotes, so code 8 is sent as "8".
            string jsonPayload = @"{
            " +
                     @"
            """ + "entityStatus" + @""": {
            " +
                     @"      """ + "id" + @""": 6 
            " +
                     @"    },
            " +
                     @" """ + "firstName" + @""": """ + JsonEscape(marketingRequestRoot.firstName) + @""", 
            " +
                     @"    """ + "lastName" + @""":  """ + JsonEscape(marketingRequestRoot.lastName) + @""", 
            " +
                     @"    """ + "email" + @""":  """ + JsonEscape(marketingRequestRoot.email) + @""", 
            " +
                     @"    """ + "phone" + @""":  """ + JsonEscape(marketingRequestRoot.phone) + @""", 
            " +
                     @"    """ + "addressline1" + @""":  """ + JsonEscape(marketingRequestRoot.addressline1) + @""", 
            " +
                     @"    """ + "addressline2" + @""": """", 
            " +
                     @"    """ + "zipcode" + @""":  """ + JsonEscape(marketingRequestRoot.zipcode) + @""", 
            " +
                     @"    """ + "category" + @""":  " + marketingRequestRoot.category + @", 
            " +
                     @"    """ + "subsidiary" + @""": " + marketingRequestRoot.subsidiary + @", 
            " +
                     @"    """ + "receivepromotions" + @""":  """ + JsonEscape(marketingRequestRoot.receivepromotions) + @""", 
            " +
                     @"    """ + "Purpose" + @""": """ + JsonEscape(marketingRequestRoot.Purpose) + @""", 
            " +
                     @"    """ + "SelectaProduct" + @""": """", 
            " +
                     @"    """ + "custentityprimary_interest" + @""":  """ + marketingRequestRoot.AreaofInterest + @""", 
            " +
                     @"    """ + "PreferredMethodofCommunication" + @""": """ + JsonEscape(marketingRequestRoot.PreferredMethodofCommunication) + @""", 
            " +
                     @"    """ + "custentity_questioncomment" + @""":  """ + JsonEscape(marketingRequestRoot.message) + @""", 
            " +
                     @"    """ + "SserviceDate" + @""":"""", 
            " +
                     @"    """ + "SserviceTime" + @""":"""", 
            " +
                     @"    """ + "addressBook" + @""":{
            " +
                     @"        """ + "items" + @""": [ {
            " +
                     @"            """ + "addressBookAddress" + @""": {
            " +
                     @"       """ + "addr1" + @""": """ + JsonEscape(marketingRequestRoot.addressBook_addr1) + @""", 
            " +
                     @"       """ + "city" + @""": """ + JsonEscape(marketingRequestRoot.addressBook_city) + @""", 
            " +
                     @"       """ + "country" + @""": {
            " +
                     @"         """ + "refName" + @""": """ + JsonEscape(marketingRequestRoot.addressBook_refName) + @"""
            " +
                     @"       },
            " +
                     @"       """ + "state" + @""": """ + JsonEscape(marketingRequestRoot.addressBook_state) + @""", 
            " +
                     @"       """ + "zip" + @""": """ + JsonEscape(marketingRequestRoot.addressBook_zip) + @"""
            " +
                     @"         },
            " +
                     @"         """ + "defaultBilling" + @""": " + billingAddress + @", 
            " +
                     @"         """ + "defaultShipping" + @""": " + shippingAddress + @"
            " +
                     @"        }]
            " +
                     @"    }
            " +
                     @"}";

            return jsonPayload;
        }

        /// <summary>
        /// JsonConvert.ToString returns a quoted JSON literal; cutting its first and last
        /// characters leaves only the escaped content, e.g. He said "hi" becomes He said \"hi\".
        /// Null becomes empty, so a missing field is sent as "".
        /// </summary>
        private static string JsonEscape(string value)
        {
            string quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }

        private System.Data.DataSet GetNetSuiteDealerInterestType(string InterestDescription)
        {
            // If Fill throws, the connection is still closed and the exception falls through to
            // the caller's catch.
            SqlConnection sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["CPORTConnectionString"].ToString());
            SqlCommand sqlCmd = new SqlCommand();
            // The procedure is called by name with one parameter, whose SQL type AddWithValue
            // infers from the .NET string.
            sqlCmd.CommandText = "Melmevik_SP_Get_NetSuite_Dealer_InterestType";
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Connection = sqlConn;

            sqlCmd.Parameters.AddWithValue("@InterestDescription", InterestDescription);

            // Open sits outside the try, so a failed connection throws without needing the
            // finally; the caller's catch turns either failure into the configured default.
            sqlConn.Open();
            SqlDataAdapter sqlAdapter = new SqlDataAdapter();
            sqlAdapter.SelectCommand = sqlCmd;
            DataSet ds = new DataSet();
            try
            {
                sqlAdapter.Fill(ds);
            }
            finally
            {
                sqlConn.Close();
            }

            return ds;
        }
        /// <summary>
        /// Starts from the configured interestValue and replaces it with the InterestValue column
        /// of the first result table; with no rows the default stays.
        /// </summary>
        private int getInterestTypeValue(string InterestDescription)
        {
            // This parse is outside the try, so a missing or non-numeric interestValue setting
            // throws up through netSuiteRoot, and PostCustomer then returns false.
            int interestValue = int.Parse(ConfigurationManager.AppSettings["interestValue"]);

            try
            {
                System.Data.DataSet ds = GetNetSuiteDealerInterestType(InterestDescription);

                // Tables[0] throws when the procedure returns no result set, which also lands in
                // the catch.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (System.Data.DataRow item in ds.Tables[0].Rows)
                    {
                        // With several rows the last one wins. The cast unboxes, so a NULL, bigint
                        // or smallint column throws and falls back to the default.
                        interestValue = (int)item["InterestValue"];
                    }
                }
            }
            catch (Exception)
            {
                // Resetting matters because an earlier row may already have set a value before a
                // later row failed.
                interestValue = int.Parse(ConfigurationManager.AppSettings["interestValue"]);

            }

            return interestValue;
        }
        /// <summary>
        /// Maps an exact, case-sensitive description to its code, defaulting to 2, e.g. "Water
        /// Filtration" gives 8 and "water filtration" gives 2. The descriptions are distinct, so at
        /// most one check matches; a null input throws at the first Equals.
        /// </summary>
        private int getFixedInterestTypeValue(string input)
        {
            /* 
             * 1	Water Softening and Salt-Free Conditioner
               2	Drinking Water System
               3	Bottled Water
               4	Commercial / Indsutrial
               5	Billing, Customer Service, Repair, Salt
               6	Existing Customer-Service or Delivery
               7	Water Testing
               8	Water Filtration
               9	Water Softening
               10	Water Delivery/Water Coolers
               11	Bottleless Water Coolers
               12	Other, Please explain below
             */
            int interestValue = 2;
            if (input.Equals("Water Softening and Salt-Free Conditioner"))
                interestValue = 1;
            if (input.Equals("Drinking Water System"))
                interestValue = 2;
            if (input.Equals("Bottled Water"))
                interestValue = 3;
            if (input.Equals("Commercial / Indsutrial"))
                interestValue = 4;
            if (input.Equals("Billing, Customer Service, Repair, Salt"))
                interestValue = 5;
            if (input.Equals("Existing Customer-Service or Delivery"))
                interestValue = 6;
            if (input.Equals("Water Testing"))
                interestValue = 7;
            if (input.Equals("Water Filtration"))
                interestValue = 8;
            if (input.Equals("Water Softening"))
                interestValue = 9;
            if (input.Equals("Water Delivery/Water Coolers"))
                interestValue = 10;
            if (input.Equals("Bottleless Water Coolers"))
                interestValue = 11;
            if (input.Equals("Other, Please explain below"))
                interestValue = 12;
            return interestValue;
        }

        /// <summary>
        /// Per-request values, rewritten by PostCustomer on every call before signing.
        /// </summary>
        private string oauth_timestamp { get; set; }

        private string oauth_nonce { get; set; }

        private string oauth_signature { get; set; }

        /// <summary>
        /// Settings loaded once by the constructor and reused for every post.
        /// </summary>
        private string oauth_consumer_key { get; set; }

        private string oauth_token { get; set; }

        private string OAuth_realm { get; set; }

        private string oauth_signature_method { get; set; }

        private string oauth_version { get; set; }

        /// <summary>
        /// Public and read at signing time, so a value assigned after construction is used by the
        /// next signature.
        /// </summary>
        public string consumer_secret { get; set; }

        private string token_secret { get; set; }

        /// <summary>
        /// Kept as text; netSuiteRoot parses it for every lead.
        /// </summary>
        private string entityStatus_id { get; set; }

        /// <summary>
        /// Used both as the request target and, escaped, inside the signature base string, so the
        /// two always match.
        /// </summary>
        private string urlPost { get; set; }
    }

    /// <summary>
    /// Intermediate lead model filled by netSuiteRoot; PayLoad copies its fields one by one into
    /// hand-written JSON, so these property names need not match the names sent.
    /// </summary>
    public class NetSuiteRoot
    {

        public int entityStatus_id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string addressline1 { get; set; }
        public string addressline2 { get; set; }
        public string zipcode { get; set; }
        public int category { get; set; }
        public int subsidiary { get; set; }
        public string receivepromotions { get; set; }
        public string Purpose { get; set; }
        public string SelectaProduct { get; set; }
        /// <summary>
        /// Holds the numeric code returned by getInterestTypeValue, not the description.
        /// </summary>
        public int AreaofInterest { get; set; }
        public string PreferredMethodofCommunication { get; set; }
        public string message { get; set; }
        public string SserviceDate { get; set; }
        public string SserviceTime { get; set; }
        public string addressBook_addr1 { get; set; }
        public string addressBook_city { get; set; }
        public string addressBook_refName { get; set; }
        public string addressBook_state { get; set; }
        public string addressBook_zip { get; set; }
        public bool addressBook_defaultBilling { get; set; }
        public bool addressBook_defaultShipping { get; set; }
    }
}
