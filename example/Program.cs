using System;
using WifiSync.Data;

namespace WifiSync.Example
{
    /// <summary>
    /// A host's start: parses the start-up arguments, opens the card database they name, gives
    /// unsynced cards their IDs and lists the sync entries.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            YMInput ym = new ArgsParser().Parse(args);
            if (ym == null)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- /d cards.db [/p password]");
                return 1;
            }

            using (CardDatabase db = new CardDatabase(ym.DatabasePath, ym.Password))
            {
                db.FixParentSyncs();
                Console.WriteLine(db.GetPriority(CardDatabase.ServerWifi));
                foreach (Sync sync in db.SyncList)
                {
                    Console.WriteLine(string.Join("\t", sync.Id, sync.ContactID, sync.DisplayName,
                                                  sync.DisplayCompany));
                }
            }

            return 0;
        }
    }
}
