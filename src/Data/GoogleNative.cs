/*
 * GoogleNative pairs an integer Position with an XML string; a new one starts at Position
 * GN_ENTRY, which is 0, with an empty XML string.
 */
namespace WifiSync.Data
{
    public class GoogleNative
    {
        public GoogleNative()
        {
            this.Position = GN_ENTRY;
            this.XML = "";
        }

        private static readonly int GN_ENTRY       = 0;
        private static readonly int GN_GD_NAME     = 1;
        private static readonly int GN_GD_ADDRESS_1A = 2;
        private static readonly int GN_GD_ADDRESS_2A = 3;
        private static readonly int GN_GD_ADDRESS_1B = 4;
        private static readonly int GN_GD_ADDRESS_2B = 5;

        /// <summary>
        /// Position is a plain int, so any value can be set; the GN_ constants are private and
        /// cannot be referred to from outside this class.
        /// </summary>
        public int Position { get; set; }
        public string XML { get; set; }
    }
}
