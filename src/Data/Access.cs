/*
 * Holds one address block of a card as fourteen strings and an order number. The constructor
 * starts every string at empty rather than null, and IsEmpty depends on that because it reads
 * Length with no null check.
 */
namespace WifiSync.Data
{
    /// <summary>
    /// One address block of a card; every string starts empty and AddressOrder at 0.
    /// </summary>
    public class Access
    {
        public Access()
        {
            this.Place = "";
            this.Zip = "";
            this.Country = "";
            this.Address1 = "";
            this.Address2 = "";
            this.Address3 = "";
            this.Address4 = "";
            this.Tel1 = "";
            this.Tel2 = "";
            this.Tel3 = "";
            this.Tel4 = "";
            this.Fax = "";
            this.Email = "";
            this.Url = "";
            this.AddressOrder = 0;
        }

        public string Place { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Tel3 { get; set; }
        public string Tel4 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }
        public int AddressOrder { get; set; }

        /// <summary>
        /// True when every string is empty; AddressOrder is not looked at.
        /// </summary>
        public bool IsEmpty()
        {
            // This array must name every string property; a property left out here is ignored when
            // deciding emptiness.
            string[] values = {
                Place, Zip, Country, Address1, Address2, Address3, Address4,
                Tel1, Tel2, Tel3, Tel4, Fax, Email, Url
            };
            foreach (var value in values)
            {
                // A property set to null after construction throws NullReferenceException here
                // instead of counting as empty.
                if (value.Length != 0) return false;
            }
            return true;
        }
    }
}
