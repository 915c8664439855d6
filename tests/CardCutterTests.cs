/*
 * Checks that CardCutter.Cut shortens each text field of every Card part to a fixed length. It
 * sets and reads the fields by reflection, using the property names in the limit tables.
 */
using System.Collections.Generic;
using WifiSync.Data;
using Xunit;

namespace WifiSync.Tests
{
    public class CardCutterTests
    {
        /// <summary>
        /// These are maximum lengths in characters for the Main part's fields. Cut must leave
        /// exactly this many of the 400 characters set below.
        /// </summary>
        private static readonly Dictionary<string, int> MainLimits = new Dictionary<string, int>{
            {"LName", 50}, {"FName", 50}, {"LNameR", 50}, {"FNameR", 50}, {"CName", 100},
            {"CNameR", 100}, {"Assign", 150}, {"Title", 150}, {"GroupName", 50}};
        /// <summary>
        /// AccessA and AccessB share this table.
        /// </summary>
        private static readonly Dictionary<string, int> AccessLimits = new Dictionary<string, int>{
            {"Place", 50}, {"Zip", 20}, {"Country", 50}, {"Address1", 200}, {"Address2", 200},
            {"Address3", 200}, {"Address4", 200}, {"Tel1", 100}, {"Tel2", 100}, {"Tel3", 100},
            {"Tel4", 100}, {"Fax", 100}, {"Email", 150}, {"Url", 100}};
        private static readonly Dictionary<string, int> MeetLimits = new Dictionary<string, int>{
            {"Date", 21}, {"Place", 50}, {"Subject", 300}, {"Remark", 100}, {"Memo", 200}};
        private static readonly Dictionary<string, int> OtherLimits = new Dictionary<string, int>{
            {"Skype", 100}, {"Creator", 140}, {"Prefix", 50}};

        [Fact]
        public void CutKeepsEachFieldToItsLength()
        {
            Card card = new Card();
            // Parts and limit tables are paired by index, so the two arrays must stay in the same
            // order.
            object[] parts = {card.Main, card.AccessA, card.AccessB, card.Meet, card.Other};
            Dictionary<string, int>[] limits = {MainLimits, AccessLimits, AccessLimits, MeetLimits, OtherLimits};
            for (int i = 0; i < parts.Length; i++)
            {
                foreach (var limit in limits[i])
                {
                    // 400 characters exceed every limit listed, so every field must be cut. The
                    // check below therefore asks for a length equal to the limit, not merely at
                    // most it.
                    parts[i].GetType().GetProperty(limit.Key).SetValue(parts[i], new string('x', 400));
                }
            }

            CardCutter.Cut(card);

            for (int i = 0; i < parts.Length; i++)
            {
                foreach (var limit in limits[i])
                {
                    string value = (string) parts[i].GetType().GetProperty(limit.Key).GetValue(parts[i]);
                    Assert.True(limit.Value == value.Length, limit.Key + " has " + value.Length);
                }
            }
            // A string already at its limit comes back unchanged.
            Assert.Equal("ab", CardCutter.Cut("ab", 2));
        }
    }
}
