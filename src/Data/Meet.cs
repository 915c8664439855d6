/*
 * Meet holds five free-text fields, Date included, all as strings that start empty; Date is stored
 * as text and not parsed or checked here.
 */
namespace WifiSync.Data
{
    public class Meet
    {
        public Meet()
        {
            this.Date = "";
            this.Place = "";
            this.Subject = "";
            this.Remark = "";
            this.Memo = "";
        }

        public string Date { get; set; }
        public string Place { get; set; }
        public string Subject { get; set; }
        public string Remark { get; set; }
        public string Memo { get; set; }
    }
}
