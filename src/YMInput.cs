/*
 * YMInput holds the values for one run: database and setting paths, a Function name, CSV, X and Y,
 * a Password and three flags.
 */
namespace WifiSync
{
    public class YMInput
    {
        /// <summary>
        /// X and Y start at 0 and the three flags at false; DatabasePath, SettingDir, Function and
        /// CSV are not set here and so start as null.
        /// </summary>
        public YMInput()
        {
            this.X = 0;
            this.Y = 0;
            this.Password = "PASSWORD_PLACEHOLDER";
            this.USB = false;
            this.ChangeAccount = false;
            this.Gmail = false;
        }

        public string DatabasePath { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public string SettingDir { get; set; }
        public string Function { get; set; }
        public bool USB { get; set; }
        public string CSV { get; set; }
        public string Password { get; set; }
        public bool ChangeAccount { get; set; }
        public bool Gmail { get; set; }
    }
}
