namespace WifiSync
{
    public class WSUtils
    {
        /// <summary>
        /// NameOrder 0 puts the family name first ("lName fName"), any other value the given name
        /// first ("fName lName"); an empty part leaves no space behind.
        /// </summary>
        public static string ConnectName(int nameOrder, string lName, string fName)
        {
            string first = nameOrder == 0 ? lName : fName;
            string second = nameOrder == 0 ? fName : lName;
            if (first.Length == 0) return second;
            if (second.Length == 0) return first;
            return first + " " + second;
        }
    }
}
