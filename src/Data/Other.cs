/*
 * Other holds a card's remaining settings: eight Mark flags, four further flags, Creator, Prefix,
 * Skype, two timestamps and a Rank. Every flag starts false, every string empty, and both
 * timestamps at the Unix epoch in UTC.
 */
using System;

namespace WifiSync.Data
{
    public class Other
    {
        public Other()
        {
            Mark1 = false;
            Mark2 = false;
            Mark3 = false;
            Mark4 = false;
            Mark5 = false;
            Mark6 = false;
            Mark7 = false;
            Mark8 = false;
            Creator = "";
            Prefix = "";
            // The epoch serves as the default for both dates, the same default Sync uses for
            // LastModified.
            UpdateDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            RegisterDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Rank is the one numeric field with a non-zero default, 2; it is a plain int with no
            // range check.
            Rank = 2;
            Skype = "";
            Cocoa = false;
            IPhone = false;
            Android = false;
            Tokai = false;
        }

        public bool Mark1 { get; set; }
        public bool Mark2 { get; set; }
        public bool Mark3 { get; set; }
        public bool Mark4 { get; set; }
        public bool Mark5 { get; set; }
        public bool Mark6 { get; set; }
        public bool Mark7 { get; set; }
        public bool Mark8 { get; set; }
        public string Creator { get; set; }
        public string Prefix { get; set; }
        public DateTime UpdateDate { get; set; }
        public DateTime RegisterDate { get; set; }
        public int Rank { get; set; }
        public string Skype { get; set; }
        public bool Cocoa { get; set; }
        public bool IPhone { get; set; }
        public bool Android { get; set; }
        public bool Tokai { get; set; }
    }
}
