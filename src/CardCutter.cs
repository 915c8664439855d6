/*
 * Truncates the text fields of a Data.Card in place so that each fits a fixed maximum length, with
 * Cut(string,int) doing the work for every field. Both AccessA and AccessB get the same limits,
 * while the meeting and other sections each have their own.
 */
using System.Collections.Generic;
using System.Linq;

namespace WifiSync
{
    public class CardCutter
    {
        /// <summary>
        /// Every listed field must be non-null, and so must AccessA, AccessB, Meet and Other
        /// themselves, because Cut reads Length and each section is dereferenced directly.
        /// </summary>
        public static void Cut(Data.Card card)
        {
            card.Main.LName = Cut(card.Main.LName, 50);
            card.Main.FName = Cut(card.Main.FName, 50);
            card.Main.LNameR = Cut(card.Main.LNameR, 50);
            card.Main.FNameR = Cut(card.Main.FNameR, 50);
            card.Main.CName = Cut(card.Main.CName, 100);
            card.Main.CNameR = Cut(card.Main.CNameR, 100);
            card.Main.Assign = Cut(card.Main.Assign, 150);
            card.Main.Title = Cut(card.Main.Title, 150);
            card.Main.GroupName = Cut(card.Main.GroupName, 50);

            Data.Access[] accesses = {card.AccessA,card.AccessB};
            foreach (var access in accesses)
            {
                access.Place = Cut(access.Place, 50);
                access.Zip = Cut(access.Zip, 20);
                access.Country = Cut(access.Country, 50);
                access.Address1 = Cut(access.Address1, 200);
                access.Address2 = Cut(access.Address2, 200);
                access.Address3 = Cut(access.Address3, 200);
                access.Address4 = Cut(access.Address4, 200);
                access.Tel1 = Cut(access.Tel1, 100);
                access.Tel2 = Cut(access.Tel2, 100);
                access.Tel3 = Cut(access.Tel3, 100);
                access.Tel4 = Cut(access.Tel4, 100);
                access.Fax = Cut(access.Fax, 100);
                access.Email = Cut(access.Email, 150);
                access.Url = Cut(access.Url, 100);
            }

            var meet = card.Meet;
            meet.Date = Cut(meet.Date,21);
            meet.Place = Cut(meet.Place,50);
            meet.Subject = Cut(meet.Subject,300);
            meet.Remark = Cut(meet.Remark,100);
            meet.Memo = Cut(meet.Memo, 200);

            var other = card.Other;
            other.Skype = Cut(other.Skype, 100);
            other.Creator = Cut(other.Creator, 140);
            other.Prefix = Cut(other.Prefix, 50);
        }

        /// <summary>
        /// Keeps the first max characters, counted in UTF-16 chars. A 60-character name with max 50
        /// comes back as its first 50 characters, and a string of max or fewer characters is
        /// returned unchanged.
        /// </summary>
        public static string Cut(string str,int max)
        {
            if(str.Length>max)
            {
                return str.Remove(max);
            }

            return str;
        }
         
    }
}
