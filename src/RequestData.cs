/*
 * Carries one lead's contact details, notes and interest fields as unchecked string properties.
 * Service.AddLead passes it, along with the dealer title and subsidiary, straight to
 * NetSuiteService.CreateNetSuiteLead. Some tests leave Interest or AreaofInterest null.
 */
namespace TordaDor
{
    /// <summary>
    /// The lead as the web site sends it to AddLead.
    /// </summary>
    public class RequestData
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Notes { get; set; }
        public string Purpose { get; set; }
        public string AreaofInterest { get; set; }
        public string Interest { get; set; }
        public string PreferredMethodofCommunication { get; set; }
    }
}
