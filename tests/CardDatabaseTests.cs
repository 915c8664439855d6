/*
 * Runs CardDatabase against its own SQLite file, made by a separate raw connection before
 * CardDatabase opens it with a password. The tests write cards with AddCard and UpdateCard and
 * read them back with GetCard, GetCardForNI and SyncList. The Execute helper both alters rows
 * behind CardDatabase's back and counts the rows it wrote. Other tests cover TrashCard,
 * DeleteCard, GetPriority, the account and refresh-token accessors, and FixParentSyncs.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using WifiSync.Data;
using Xunit;

namespace WifiSync.Tests
{
    /// <summary>
    /// Each test gets a new database made from src/schema.sql; cards are numbered from 1.
    /// </summary>
    public class CardDatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh GUID-named file in
        /// the temp folder.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly CardDatabase db;

        public CardDatabaseTests()
        {
            // The schema must be in place before CardDatabase opens, because its Open throws when
            // the file does not exist. Execute's connection creates the file on first use.
            // schema.sql is read from the working directory.
            Execute(File.ReadAllText("schema.sql"));
            db = new CardDatabase(path, "secret");
        }

        public void Dispose()
        {
            db.Dispose();
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // the file is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(path);
        }

        /// <summary>
        /// Runs the SQL beside CardDatabase's connection and gives the first value it selects.
        /// </summary>
        private object Execute(string sql)
        {
            // Each call opens and closes its own connection, so its writes are finished before
            // CardDatabase next reads.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                SqliteCommand cmd = connection.CreateCommand();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Fills most parts of a card with distinct values, so a round trip can catch a field
        /// written to or read from the wrong column. The reading fields are derived from LName and
        /// FName.
        /// </summary>
        private static Card NewCard(string lName, string fName)
        {
            Card card = new Card();
            card.Main.LName = lName;
            card.Main.FName = fName;
            card.Main.LNameR = lName + "-r";
            card.Main.FNameR = fName + "-r";
            card.Main.CName = "Acme";
            card.Main.CNameR = "acme";
            card.Main.Assign = "Sales";
            card.Main.Title = "Manager";
            card.Main.GroupName = "Clients";
            card.Main.Check = true;
            card.AccessA.Place = "Head office";
            card.AccessA.Zip = "100-0001";
            card.AccessA.Address1 = "1 Main St";
            card.AccessA.Tel4 = "03-0000";
            card.AccessA.Email = "a@acme.test";
            card.AccessA.AddressOrder = 2;
            card.AccessB.Address2 = "2 Side St";
            card.AccessB.Fax = "06-0000";
            card.Other.Skype = "skype.id";
            card.Other.Mark2 = true;
            card.Other.Mark8 = true;
            card.Other.Cocoa = true;
            card.Other.Android = true;
            card.Other.Rank = 4;
            // UpdateDate carries 890 milliseconds, while RegisterDate has none. AddCardThenGetCard
            // expects the milliseconds dropped on read-back.
            card.Other.UpdateDate = new DateTime(2026, 3, 4, 5, 6, 7, 890);
            card.Other.RegisterDate = new DateTime(2025, 1, 2, 3, 4, 5);
            card.Meet.Date = "2026/03/04";
            card.Meet.Place = "Tokyo";
            card.Meet.Subject = "Fair";
            card.Front.Data = "front-image";
            card.Front.Deg = 90;
            card.RcgData = "rcg";
            return card;
        }

        [Fact]
        public void AddCardThenGetCard()
        {
            db.AddCard(NewCard("Yamada", "Taro"));
            Card plain = new Card();
            plain.Main.LName = "Sato";
            db.AddCard(plain);

            Card card = db.GetCard(1);
            Assert.Equal("Yamada", card.Main.LName);
            Assert.Equal("Taro", card.Main.FName);
            Assert.Equal("Yamada-r", card.Main.LNameR);
            Assert.Equal("Taro-r", card.Main.FNameR);
            Assert.Equal("Acme", card.Main.CName);
            Assert.Equal("acme", card.Main.CNameR);
            Assert.Equal("Sales", card.Main.Assign);
            Assert.Equal("Manager", card.Main.Title);
            Assert.Equal("Clients", card.Main.GroupName);
            Assert.True(card.Main.Check);
            Assert.Equal("Head office", card.AccessA.Place);
            Assert.Equal("100-0001", card.AccessA.Zip);
            Assert.Equal("1 Main St", card.AccessA.Address1);
            Assert.Equal("03-0000", card.AccessA.Tel4);
            Assert.Equal("a@acme.test", card.AccessA.Email);
            Assert.Equal(2, card.AccessA.AddressOrder);
            Assert.Equal("2 Side St", card.AccessB.Address2);
            Assert.Equal("06-0000", card.AccessB.Fax);
            // Fields never set come back as empty strings, not null.
            Assert.Equal("", card.AccessB.Place);
            Assert.Equal("skype.id", card.Other.Skype);
            Assert.Equal("2026/03/04", card.Meet.Date);
            Assert.Equal("Tokyo", card.Meet.Place);
            Assert.Equal("Fair", card.Meet.Subject);
            // Only Mark2 and Mark8 were set, so this shows each of the eight flags keeps its own
            // column.
            Assert.Equal(new[]{false, true, false, false, false, false, false, true},
                         new[]{card.Other.Mark1, card.Other.Mark2, card.Other.Mark3, card.Other.Mark4,
                               card.Other.Mark5, card.Other.Mark6, card.Other.Mark7, card.Other.Mark8});
            Assert.True(card.Other.Cocoa);
            Assert.False(card.Other.Tokai);
            Assert.True(card.Other.Android);
            Assert.False(card.Other.IPhone);
            Assert.Equal(4, card.Other.Rank);
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), card.Other.UpdateDate);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), card.Other.RegisterDate);
            Assert.Equal("front-image", card.Front.Data);
            Assert.Equal(90, card.Front.Deg);
            Assert.Equal("", card.Back.Data);
            Assert.Equal("rcg", card.RcgData);

            Card second = db.GetCard(2);
            // The second card never set GroupName, and it reads back with this fixed group name.
            Assert.Equal("グループ未設定", second.Main.GroupName);
            Assert.Equal("", second.Other.Skype);
            Assert.True(second.AccessA.IsEmpty());
            // SQLite returns COUNT(*) as a 64-bit integer, hence 0L. A zero count shows no address
            // row was written for a card whose address blocks are both empty.
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM AddressTable WHERE RecNo=2"));
        }

        [Fact]
        public void UpdateCardWritesChangesAndClearsAddress()
        {
            db.AddCard(NewCard("Yamada", "Taro"));
            Card card = db.GetCard(1);
            card.Main.LName = "Suzuki";
            card.Main.GroupName = "Partners";
            card.AccessB.Address2 = "";
            card.AccessB.Fax = "";
            card.Meet.Subject = "Follow-up";
            card.Other.Cocoa = false;
            card.Other.Tokai = true;
            card.Other.Android = false;
            card.Other.IPhone = true;
            db.UpdateCard(card);

            Card read = db.GetCard(1);
            Assert.Equal("Suzuki", read.Main.LName);
            Assert.Equal("Partners", read.Main.GroupName);
            Assert.Equal("Follow-up", read.Meet.Subject);
            Assert.Equal("1 Main St", read.AccessA.Address1);
            // Clearing every AccessB field leaves no row at all for it. The test takes PageNo 2 to
            // be AccessB's row.
            Assert.True(read.AccessB.IsEmpty());
            Assert.Equal(0L, Execute("SELECT COUNT(*) FROM AddressTable WHERE RecNo=1 AND PageNo=2"));
            Assert.False(read.Other.Cocoa);
            Assert.True(read.Other.Tokai);
            Assert.False(read.Other.Android);
            Assert.True(read.Other.IPhone);
        }

        [Fact]
        public void GetCardForNIReadsCardWithoutSyncRow()
        {
            db.AddCard(NewCard("Yamada", "Taro"));
            // With every sync row deleted, GetCard throws, while GetCardForNI still reads the
            // card's other parts.
            Execute("DELETE FROM CardSyncTable");

            Assert.Throws<ApplicationException>(() => db.GetCard(1));
            Card card = db.GetCardForNI(1);
            Assert.Equal("Yamada", card.Main.LName);
            Assert.Equal("Clients", card.Main.GroupName);
            Assert.Equal("1 Main St", card.AccessA.Address1);
        }

        [Fact]
        public void TrashCardAndDeleteCard()
        {
            db.AddCard(NewCard("Yamada", "Taro"));
            db.AddCard(NewCard("Yamada", "Back"));
            db.AddCard(NewCard("Sato", "Jiro"));
            // FrontRecNo makes card 2 the back of card 1.
            Execute("UPDATE CardTable SET FrontRecNo=1 WHERE RecNo=2");

            // TrashCard only flags the sync row; the card stays readable through GetCard.
            db.TrashCard(3);
            Assert.True(db.GetCard(3).Sync.Trash);
            Assert.False(db.GetCard(1).Sync.Trash);

            // Deleting card 1 also deletes card 2, whose FrontRecNo points at it, while card 3 is
            // untouched.
            db.DeleteCard(1);
            Assert.Throws<ApplicationException>(() => db.GetCard(1));
            Assert.Throws<ApplicationException>(() => db.GetCard(2));
            Assert.Equal("Sato", db.GetCard(3).Main.LName);
        }

        [Fact]
        public void SyncListListsFrontCards()
        {
            Card first = NewCard("Yamada", "Taro");
            first.Sync.ContactID = "contact-1";
            first.Sync.FrontFileId = "file-1";
            first.Sync.BackImageId = "image-2";
            db.AddCard(first);
            Card second = NewCard("Sato", "");
            second.Main.NameOrder = 1;
            second.Main.CName = "";
            db.AddCard(second);
            Card given = NewCard("Suzuki", "Hanako");
            given.Main.NameOrder = 1;
            db.AddCard(given);
            db.AddCard(NewCard("Yamada", "Back"));
            // Card 4 becomes the back of card 1, so SyncList leaves it out and holds three
            // entries.
            Execute("UPDATE CardTable SET FrontRecNo=1 WHERE RecNo=4");

            SyncList list = db.SyncList;

            Assert.Equal(3, list.Size);
            // The indexer takes either a ContactID string or a position.
            Sync sync = list["contact-1"];
            Assert.Equal(1, sync.Id);
            Assert.Equal("Yamada Taro", sync.DisplayName);
            Assert.Equal("Acme", sync.DisplayCompany);
            Assert.Equal("file-1", sync.FrontFileId);
            // Image and file IDs left unset read back as empty strings.
            Assert.Equal("", sync.FrontImageId);
            Assert.Equal("image-2", sync.BackImageId);
            Assert.Equal("", sync.BackFileId);
            // With NameOrder 1 and an empty given name, only the family name shows, with no stray
            // space.
            Assert.Equal("Sato", list[1].DisplayName);
            // An empty company name shows as null in DisplayCompany, not as an empty string.
            Assert.Null(list[1].DisplayCompany);
            // NameOrder 1 puts the given name first.
            Assert.Equal("Hanako Suzuki", list[2].DisplayName);
        }

        [Fact]
        public void SyncListRemovesAndSortsEntries()
        {
            SyncList list = new SyncList();
            SyncOperation[] operations = {
                SyncOperation.UpdateB, SyncOperation.AddA, SyncOperation.No,
                SyncOperation.AddB, SyncOperation.UpdateA};
            for (int i = 0; i < operations.Length; i++)
            {
                Sync sync = new Sync();
                sync.ContactID = "c" + i;
                sync.SyncOperation = operations[i];
                list.Add(sync);
            }
            // This sixth entry has nothing set. It must carry SyncOperation.No for the sorted
            // positions below to hold.
            list.Add(new Sync());

            // Position 0 is c0, the UpdateB entry, so five entries remain and no UpdateB is left.
            list.RemoveAt(0);
            Assert.False(list.HasContactID("c0"));
            Assert.True(list.HasContactID("c1"));
            Assert.Equal(5, list.Size);

            // After Sort, the two No entries come first, then AddA and UpdateA in either order,
            // then AddB.
            list.Sort();
            Assert.Equal(SyncOperation.No, list[0].SyncOperation);
            Assert.Equal(SyncOperation.No, list[1].SyncOperation);
            Assert.Contains(list[2].SyncOperation, new[]{SyncOperation.AddA, SyncOperation.UpdateA});
            Assert.Contains(list[3].SyncOperation, new[]{SyncOperation.AddA, SyncOperation.UpdateA});
            Assert.Equal(SyncOperation.AddB, list[4].SyncOperation);
        }

        [Fact]
        public void GetPriorityMapsConflictMode()
        {
            // A fresh schema maps the wifi server to Update. Mode 1 maps to Parent, mode 7 to
            // Child, and an unknown server name throws.
            Assert.Equal(Priority.Update, db.GetPriority(CardDatabase.ServerWifi));
            Execute("UPDATE SynchronizeInfoTable SET SynchronizeConflictMode=1 WHERE SynchronizeServer='wifi'");
            Execute("UPDATE SynchronizeInfoTable SET SynchronizeConflictMode=7 WHERE SynchronizeServer='google'");
            Assert.Equal(Priority.Parent, db.GetPriority(CardDatabase.ServerWifi));
            Assert.Equal(Priority.Child, db.GetPriority(CardDatabase.ServerGoogle));
            Assert.Throws<ApplicationException>(() => db.GetPriority("none"));
        }

        [Fact]
        public void SynchronizeAccountAndRefreshToken()
        {
            // Both accessors return empty strings on a fresh schema.
            Assert.Equal("", db.GetSynchronizeAccount(CardDatabase.ServerWifi));
            Assert.Equal("", db.GetSynchronizeRefreshToken(CardDatabase.ServerGoogle));

            db.SetSynchronizeAccount(CardDatabase.ServerWifi, "user@wifi.test");
            db.SetSynchronizeAccountAndRefreshToken(CardDatabase.ServerGoogle, "user@google.test", "token-1");

            Assert.Equal("user@wifi.test", db.GetSynchronizeAccount(CardDatabase.ServerWifi));
            Assert.Equal("user@google.test", db.GetSynchronizeAccount(CardDatabase.ServerGoogle));
            Assert.Equal("token-1", db.GetSynchronizeRefreshToken(CardDatabase.ServerGoogle));
            // Writing the plain token straight into the column makes the getter return empty. So
            // the column holds a transformed form that only the setter produces, not the token
            // text itself.
            Execute("UPDATE SynchronizeInfoTable SET SynchronizeRefreshToken='token-1' WHERE SynchronizeServer='google'");
            Assert.Equal("", db.GetSynchronizeRefreshToken(CardDatabase.ServerGoogle));
            Assert.Throws<ApplicationException>(() => db.GetSynchronizeAccount("none"));
        }

        [Fact]
        public void FixParentSyncsGivesIdsToUnsyncedCards()
        {
            db.AddCard(NewCard("Yamada", "Taro"));
            Card synced = NewCard("Sato", "Jiro");
            synced.Sync.ContactID = "kept";
            synced.Sync.Etag = "etag";
            db.AddCard(synced);

            // FixParentSyncs fills ContactID, Etag and FrontImageId only on the card that had
            // none, and leaves BackImageId empty. The card that already had a ContactID and Etag
            // keeps both.
            db.FixParentSyncs();

            Sync fixedSync = db.GetCard(1).Sync;
            Assert.NotEqual("", fixedSync.ContactID);
            Assert.NotEqual("", fixedSync.Etag);
            Assert.NotEqual("", fixedSync.FrontImageId);
            Assert.Equal("", fixedSync.BackImageId);
            Assert.Equal("kept", db.GetCard(2).Sync.ContactID);
            Assert.Equal("etag", db.GetCard(2).Sync.Etag);
        }
    }
}
