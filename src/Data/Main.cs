/*
 * Main holds a card's name and company fields as plain strings that all start empty, so reading or
 * measuring them on a new card needs no null check.
 */
namespace WifiSync.Data
{
    public class Main
    {
        public Main()
        {
            this.Name = "";
            this.NameR = "";
            this.LName = "";
            this.FName = "";
            this.LNameR = "";
            this.FNameR = "";
            // NameOrder starts at 0 and Check at false; nothing here limits which values NameOrder
            // may take.
            this.NameOrder = 0;
            this.CName = "";
            this.CNameR = "";
            this.Assign = "";
            this.Title = "";
            this.GroupName = "";
            this.Check = false;
        }

        public string Name { get; set; }
        public string NameR { get; set; }
        public string LName { get; set; }
        public string FName { get; set; }
        public string LNameR { get; set; }
        public string FNameR { get; set; }
        public int NameOrder { get; set; }
        public string CName { get; set; }
        public string CNameR { get; set; }
        public string Assign { get; set; }
        public string Title { get; set; }
        public string GroupName { get; set; }
        public bool Check { get; set; }
    }
}
