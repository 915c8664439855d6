/*
 * Stores and loads business-card records in a password-protected Jet database, using one
 * OleDbConnection that the constructor opens and Dispose releases. A card is spread over a
 * CardTable row, up to two AddressTable rows keyed by RecNo and PageNo, a VisitTable row and a
 * CardSyncTable row. AddCard and UpdateCard write all of these inside one transaction, and GetCard
 * and GetCardForNI read them back by column position into a Card. SyncList and FixParentSyncs work
 * on the sync rows, and the SynchronizeInfoTable methods keep per-server conflict mode, account
 * and refresh-token settings. Image ids and refresh tokens that carry a "gd:" prefix are split
 * apart on read and prefixed again on write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text; //string処理で使用
using System.Data;
using System.Data.OleDb;
using WifiSync.Data;

namespace WifiSync
{
    /// <summary>
    /// Holds one open connection for its whole lifetime. Every member below issues its commands on
    /// that connection, and Dispose closes it.
    /// </summary>
    public class CardDatabase : IDisposable
    {
        //クラス内定数
        private static readonly string RecNo = "RecNo";
        private static readonly string ContactID = "ContactsID"; //ContactIDだとKeyIDと被る
        private static readonly string Etag = "Etag";
        private static readonly string LastModified = "LastModified";
        private static readonly string ModifiedFlag = "ModifiedFlag";
        private static readonly string IMAGE1_ModifiedFlag = "IMAGE1_ModifiedFlag";
        private static readonly string IMAGE2_ModifiedFlag = "IMAGE2_ModifiedFlag";
        /// <summary>
        /// The database column is IMAGE1_AlbamID. SQL only ever sees the constant's value, so the
        /// spelling of the string is what must match the schema.
        /// </summary>
        private static readonly string IMAGE1_AlbumID = "IMAGE1_AlbamID";
        private static readonly string IMAGE2_AlbumID = "IMAGE2_AlbamID";
        private static readonly string IMAGE1_ImageID = "IMAGE1_ImageID";
        private static readonly string IMAGE2_ImageID = "IMAGE2_ImageID";
        private static readonly string Trash = "Trash";
        
        /// <summary>
        /// Column set to true on every CardTable insert or update made through ToDictionary(Card,
        /// int).
        /// </summary>
        private static readonly string SyncModified = "SyncModified";
 
        /// <summary>
        /// CardTable column. Rows written by this class always get 0 here, SyncList lists only rows
        /// where it is 0, and DeleteCard also removes rows whose value equals the RecNo being
        /// deleted.
        /// </summary>
        private static readonly string FrontRecNo = "FrontRecNo";
        
        /// <summary>
        /// Column read into Sync.Deleted and written back from it, in both CardTable and the sync
        /// queries.
        /// </summary>
        private static readonly string DeleteSyncReserve = "DeleteSyncReserve";
        
        /// <summary>
        /// Holds one row per card and page: PageNo 1 is filled from Card.AccessA, and PageNo 2 from
        /// Card.AccessB.
        /// </summary>
        private static readonly string AddressTable = "AddressTable";

        private static readonly string GroupTable = "GroupTable";
        
        private static readonly string LName = "LName";
        private static readonly string FName = "FName";
        private static readonly string LNameR = "LNameR";
        private static readonly string FNameR = "FNameR";
        private static readonly string NameOrder = "NameOrder";
        private static readonly string Name = "Name"; //非推奨
        private static readonly string CName = "CName";
        private static readonly string CNameR = "CNameR";
        private static readonly string Assign = "Assign";
        private static readonly string Title = "Title";
        private static readonly string GroupNo = "GroupNo";
        /// <summary>
        /// GroupTable's name column. Its text is the same as Name's, and queries that use it name
        /// only GroupTable, so it is never ambiguous.
        /// </summary>
        private static readonly string GroupName = "Name";
        private static readonly string Check = "Check";
        
        
        private static readonly string PageNo = "PageNo";
        private static readonly string Place = "Place";
        private static readonly string Zip = "Zip";
        private static readonly string Country = "Country";
        private static readonly string Address1 = "Address_1";
        private static readonly string Address2 = "Address_2";
        private static readonly string Address3 = "Address_3";
        private static readonly string Address4 = "Address_4";
        private static readonly string AddressOrder = "AddressOrder";
        private static readonly string Tel1 = "Tel1";
        private static readonly string Tel2 = "Tel2";
        private static readonly string Tel3 = "Tel3";
        private static readonly string Tel4 = "Tel4";
        private static readonly string Fax = "Fax";
        private static readonly string Email = "Email";
        private static readonly string Url = "Url";

        private static readonly string Date = "Date";
        /// <summary>
        /// VisitTable's place column. Its text equals Place's (the AddressTable column), so GetCard
        /// writes it qualified as VisitTable.Place.
        /// </summary>
        private static readonly string MeetPlace = "Place";
        private static readonly string Subject = "Subject";
        private static readonly string Remark = "Remark";
        private static readonly string Memo = "Memo";
        
        private static readonly string Mark1 = "Mark1";
        private static readonly string Mark2 = "Mark2";
        private static readonly string Mark3 = "Mark3";
        private static readonly string Mark4 = "Mark4";
        private static readonly string Mark5 = "Mark5";
        private static readonly string Mark6 = "Mark6";
        private static readonly string Mark7 = "Mark7";
        private static readonly string Mark8 = "Mark8";
        private static readonly string Creator = "Creator";
        private static readonly string Prefix = "Prefix";
        private static readonly string UpdateDate = "CreateDate";     //SQL-Server ではUpdateDateが予約語
        /// <summary>
        /// Column read into Other.RegisterDate and written from it after whole-second truncation.
        /// </summary>
        private static readonly string RegisterDate = "OfficialDate";
        private static readonly string Rank = "Rank";
        private static readonly string Skype = "Skype";

        /// <summary>
        /// SendCheck1 and SendCheck2 hold 0 or 1 for Other.Cocoa and Other.Tokai. SendCheck3 packs
        /// two flags as bits, 2 for Android and 1 for IPhone, so 3 means both.
        /// </summary>
        private static readonly string SendCheck1 = "SendCheck1";
        private static readonly string SendCheck2 = "SendCheck2";
        private static readonly string SendCheck3 = "SendCheck3";
        
        private static readonly string ImageCompress = "ImageCompress";
        private static readonly string ImageType = "ImageType";
        private static readonly string RecSide = "RecSide";
        private static readonly string RecLanguage = "RecLanguage";
        private static readonly string RCG_DATA = "RCG_DATA";
        private static readonly string IMAGE1_DATA = "IMAGE1_DATA";
        private static readonly string IMAGE2_DATA = "IMAGE2_DATA";
        private static readonly string IMAGE1_DEG = "IMAGE1_DEG";
        private static readonly string IMAGE2_DEG = "IMAGE2_DEG";

        /// <summary>
        /// The table names are plain instance fields, unlike the static column names. The query
        /// text below reads these fields, though some statements also write CardTable, VisitTable
        /// and GroupTable literally.
        /// </summary>
        private string TableSynchronizeInfo = "SynchronizeInfoTable";
        private string CardSyncTable = "CardSyncTable";
        private string CardTable = "CardTable";
        private string VisitTable = "VisitTable";

        /// <summary>
        /// Columns of SynchronizeInfoTable. Rows are found by their SynchronizeServer value, and
        /// each reader uses only the first row returned.
        /// </summary>
        private static readonly string SynchronizeServer = "SynchronizeServer";
        private static readonly string SynchronizeConflictMode = "SynchronizeConflictMode";
        private static readonly string SynchronizeAccount = "SynchronizeAccount";
        /// <summary>
        /// Stored with a "gd:" prefix by SetSynchronizeAccountAndRefreshToken.
        /// GetSynchronizeRefreshToken strips that prefix and treats any value without it as empty.
        /// </summary>
        private static readonly string SynchronizeRefreshToken = "SynchronizeRefreshToken";

        /// <summary>
        /// Public server keys that can be passed as the server argument of the SynchronizeInfoTable
        /// methods. They are matched against the SynchronizeServer column.
        /// </summary>
        public static readonly string ServerWifi = "wifi";
        public static readonly string ServerGoogle = "google";
        
        /// <summary>
        /// Opened in the constructor and used by every command, with or without a transaction,
        /// until Dispose.
        /// </summary>
        private OleDbConnection db;
         
        /// <summary>
        /// Group name put on a card whose group name is empty before AddCard or UpdateCard resolves
        /// its GroupNo.
        /// </summary>
        private static readonly string DEFAULT_GROUP = "グループ未設定";
        
        /// <summary>
        /// Opens the connection right away, so a bad path, password or provider makes the
        /// constructor throw, and no half-built instance is returned.
        /// </summary>
        public CardDatabase(string dbPath, string password)
        {
            // The path is wrapped in double quotes and the password is added unquoted as the last
            // item of the connection string.
            StringBuilder buf = new StringBuilder();
            buf.Append("Provider = Microsoft.Jet.OLEDB.4.0;");
            buf.Append("Data Source = \"");
            buf.Append(dbPath);
            buf.Append("\";");
            buf.Append("Jet OLEDB:Database Password = ");
            buf.Append(password);

            db = new OleDbConnection();
            db.ConnectionString = buf.ToString();
            db.Open();
            
            // Starts false, so album ids are left out of sync writes until a caller sets the flag.
            AllFieldsFlag = false;
        }

        /// <summary>
        /// The setter is public and the getter private. Only ToDictionary(int, Sync) reads it, to
        /// decide whether album id columns are written.
        /// </summary>
        public bool AllFieldsFlag{
            set; private get; }
        
        /// <summary>
        /// Builds a fresh list on each access from every CardTable row with FrontRecNo 0 that has a
        /// matching CardSyncTable row. Each row becomes a Sync with its ids, flags, display name
        /// and company.
        /// </summary>
        public SyncList SyncList
        {
            get
            {
                SyncList list = new SyncList();
                
                StringBuilder buf = new StringBuilder();
                buf.Append("SELECT ");

                // The order here fixes each column's position in the reader. Index n in this array
                // arrives at objs[n+1], because RecNo is selected in front of it.
                string[] items = new string[]{
                    ContactID,
                    Etag,
                    LastModified,
                    DeleteSyncReserve,
                    ModifiedFlag,
                    IMAGE1_ModifiedFlag,
                    IMAGE2_ModifiedFlag,
                    IMAGE1_AlbumID,
                    IMAGE2_AlbumID,
                    IMAGE1_ImageID,
                    IMAGE2_ImageID,
                    Trash,
                    LName,
                    FName,
                    CName,
                    NameOrder

                };

                //RecNo is conflict format
                buf.AppendFormat("{0}.{1},", CardSyncTable, RecNo);
                // Every column name is bracketed. Unqualified names must therefore be unique
                // across the two joined tables, which is why RecNo alone is written with its table
                // prefix.
                buf.Append(MakeCSV(items, true));
                buf.Append(" FROM ");
                // The two tables are listed with commas, without brackets, which forms a cross
                // join. The WHERE clause below then narrows it to pairs with equal RecNo.
                buf.Append(MakeCSV(new string[]{CardTable,
                    CardSyncTable}, false));
                buf.Append(" WHERE ");
                buf.AppendFormat("{0}.{1}={2}.{3}",
                                 CardTable,
                                 RecNo,
                                 CardSyncTable,
                                 RecNo);
                buf.Append(" AND ");
                // Only rows with FrontRecNo 0 are listed. Every card written through
                // ToDictionary(Card, int) gets 0, so other values can only come from rows written
                // elsewhere.
                buf.AppendFormat("{0}=0", FrontRecNo);

                OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
                using (OleDbDataReader reader = cmd.ExecuteReader()){
                    while (reader.Read()){
                        Sync sync = new Sync();
                        string lName = "";
                        string fName = "";
                        int nameOrder = 0;
                        
                        // One slot more than items, because objs[0] holds CardSyncTable.RecNo.
                        object[] objs = new object[items.Length+1];
                        reader.GetValues(objs);

                        // RecNo is cast without a null check, because it is the join key and
                        // therefore present on every joined row.
                        sync.Id = (int) objs[0];
                        if(objs[1] != DBNull.Value){
                            sync.ContactID = (string) objs[1];
                        }
                        if(objs[2] != DBNull.Value){
                            sync.Etag = (string) objs[2];
                        }
                        if(objs[3] != DBNull.Value){
                            sync.LastModified = (DateTime) objs[3];
                        }
                        if(objs[4] != DBNull.Value){
                            // The DeleteSyncReserve column fills Sync.Deleted, not Trash. Trash
                            // comes from objs[12].
                            sync.Deleted = (bool) objs[4];
                        }
                        if(objs[5] != DBNull.Value){
                            sync.ModifiedFlag = (bool) objs[5];
                        }
                        if(objs[6] != DBNull.Value){
                            sync.FrontModifiedFlag = (bool) objs[6];
                        }
                        if(objs[7] != DBNull.Value){
                            sync.BackModifiedFlag = (bool) objs[7];
                        }
                        if(objs[8] != DBNull.Value){
                            sync.FrontAlbumId = (string) objs[8];
                        }
                        if(objs[9] != DBNull.Value){
                            sync.BackAlbumId = (string) objs[9];
                        }
                        if(objs[10] != DBNull.Value){
                            sync.FrontImageId = (string) objs[10];
                        }
                        if(objs[11] != DBNull.Value){
                            sync.BackImageId = (string) objs[11];
                        }
                        if(objs[12] != DBNull.Value){
                            sync.Trash = (bool) objs[12];
                        }
                        if(objs[13] != DBNull.Value){
                            lName = (string) objs[13];
                        }
                        if(objs[14] != DBNull.Value){
                            fName = (string) objs[14];
                        }
                        if(objs[15] != DBNull.Value){
                            // CName is taken as the company shown for the entry.
                            sync.DisplayCompany = (string) objs[15];
                        }
                        if(objs[16] != DBNull.Value){
                            nameOrder = (int) objs[16];
                        }
                        // When the name columns are NULL, empty strings and order 0 are passed
                        // instead.
                        sync.DisplayName = WSUtils.ConnectName(nameOrder, lName,
                                                               fName);
                        
                        // Moves any "gd:"-prefixed image id into the matching FileId before the
                        // entry is added.
                        SetFileId(sync);
                        
                        list.Add(sync);
                        
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Lists the RecNo of each CardSyncTable row whose contact id is an empty string or NULL.
        /// FixParentSyncs walks this list and gives each such row fresh ids.
        /// </summary>
        private List<int> InvalidSyncList
        {
            get
            {
                List<int> list = new List<int>();
                
                StringBuilder buf = new StringBuilder();
                string[] items = new string[]{
                    RecNo
                };
                buf.Append("SELECT ");
                buf.Append(MakeCSV(items, true));
                buf.Append(" FROM ");
                buf.Append(CardSyncTable);
                buf.Append(" WHERE ");
                // Both conditions are needed, because an empty string and NULL are different
                // values to the query. Example: a row with ContactsID = "" and a row with
                // ContactsID NULL are both returned.
                buf.AppendFormat("{0}=\"\" OR {0} IS NULL", ContactID);

                OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
                using (OleDbDataReader reader = cmd.ExecuteReader()){
                    while (reader.Read()){
                        list.Add(reader.GetInt32(0));
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Reads the conflict mode of the first SynchronizeInfoTable row for the server, and throws
        /// ApplicationException when no row matches.
        /// </summary>
        public Priority GetPriority(string server)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(SynchronizeConflictMode);
            buf.Append(" FROM ");
            buf.Append(TableSynchronizeInfo);
            buf.Append(" WHERE ");
            buf.Append(SynchronizeServer);
            buf.Append("=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            // OleDb binds parameters by position to each "?", so the "@p1" name is only a label.
            // The order of AddWithValue calls is what counts.
            cmd.Parameters.AddWithValue("@p1", server);

            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if (reader.Read()){
                    // 0 maps to Update and 1 to Parent. Every other number, for example 2 or -1,
                    // falls through to Child. A NULL column makes GetInt32 throw.
                    int pr = reader.GetInt32(0);
                    if(pr == 0){
                        return Priority.Update;
                    }else if(pr == 1){
                        return Priority.Parent;
                    }else {
                        return Priority.Child;
                    }
                }
            }

            throw new ApplicationException("同期用の設定がありません。");
        }
        
        /// <summary>
        /// Inserts a new card and its address, visit and sync rows as one unit, resolving or
        /// creating its group first. The new RecNo comes from the database, not from card.Sync.Id.
        /// </summary>
        public void AddCard(Card card)
        {
            // CardCutter.Cut runs before anything else, so the group check and all written values
            // see the card as it stands after that call.
            CardCutter.Cut(card);
            

            // An empty group name is replaced before the lookup, so every card ends up with a
            // GroupNo. A null GroupName would throw here, because Length is read.
            if(card.Main.GroupName.Length == 0){
                card.Main.GroupName = DEFAULT_GROUP;
            }
            
            //Transaction
            using(OleDbTransaction transaction = db.BeginTransaction()){
                // Any failure in the steps below rolls back every insert made so far, including a
                // newly created group, and the original exception is rethrown.
                try{
                    //Get groupID
                    int groupID;
                    // Looks up the group, inserts it if it is missing, then looks it up again to
                    // get its number. A second miss aborts the transaction.
                    if(!GetGroupID(transaction, card.Main.GroupName, out groupID)){
                        AddGroup(transaction, card.Main.GroupName);
                        if(!GetGroupID(transaction, card.Main.GroupName, out groupID)){
                            throw new ApplicationException("グループ作成に失敗しました。");
                        }
                    }

                    IDictionary<string, object> map = ToDictionary(card, groupID);
                    AddRecord(transaction, CardTable, map);

                    Console.WriteLine("After AddRecord");

                    // @@IDENTITY holds the last auto-number made on this connection. It is read
                    // straight after the CardTable insert so that it gives that card's RecNo,
                    // which keys the later rows.
                    int lastId = GetLastModifiedId(transaction);
                    
                    // Page 1 carries the card's Skype value. Page 2 gets an empty one, which
                    // ConvertEmpty stores as NULL. AddAccess writes nothing for an empty Access.
                    AddAccess(transaction, lastId, true, card.AccessA,
                              card.Other.Skype);
                    AddAccess(transaction, lastId, false, card.AccessB, "");

                    // The visit row is always inserted, even when every Meet field is empty, so
                    // GetCard's three-table join finds this card.
                    AddMeet(transaction, lastId, card.Meet);

                    // The sync row is also always inserted. Without it GetCard would throw for
                    // this card, and SyncList would skip it.
                    AddSync(transaction, lastId, card.Sync);
                    
                    transaction.Commit();
                }catch(Exception){
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads one card by RecNo. It needs rows with that RecNo in CardTable, VisitTable and
        /// CardSyncTable, and throws ApplicationException when the join yields none. Group,
        /// addresses and file ids are filled afterwards.
        /// </summary>
        public Card GetCard(int id)
        {
            Card card = new Card();
            card.Sync.Id = id;

            // Each column's position here is the index tested in the loop below. Inserting or
            // reordering an entry means renumbering every later branch. For example, ContactID
            // sits at index 42.
            string[] mainItems = new string[]{
                CNameR,
                UpdateDate,
                RegisterDate,
                GroupNo,
                Rank,
                Check,
                Trash,
                CName,
                Prefix,
                Assign,
                Title,
                Creator,
                Mark1,
                Mark2,
                Mark3,
                Mark4,
                Mark5,
                Mark6,
                Mark7,
                Mark8,

                RCG_DATA,
                IMAGE1_DATA,
                IMAGE2_DATA,
                IMAGE1_DEG,
                IMAGE2_DEG,

                SendCheck1,
                SendCheck2,
                SendCheck3,

                RecLanguage,
                FName,
                LName,
                FNameR,
                LNameR,
                NameOrder,

                ImageType,
                RecSide,
                ImageCompress,

                Date,
                VisitTable + "." + MeetPlace,
                Subject,
                Remark,
                Memo,

               
                ContactID,
                LastModified,
                Etag,
                IMAGE1_ImageID,
                IMAGE2_ImageID,
                DeleteSyncReserve,

                ModifiedFlag,
                IMAGE1_ModifiedFlag,
                IMAGE2_ModifiedFlag,
                IMAGE1_AlbumID,
                IMAGE2_AlbumID
            };

            // Comma-listed tables make a cross join. The three RecNo conditions below cut it down
            // to at most one row per card.
            string[] tables = new string[]{
                    CardTable,
                    VisitTable,
                    CardSyncTable
            };

            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(MakeCSV(mainItems, true));
            buf.Append(" FROM ");
            buf.Append(MakeCSV(tables, false));
            buf.Append(" WHERE ");
            // The int id is formatted straight into the statement text rather than bound as a
            // parameter.
            buf.AppendFormat("CardTable.RecNo={0} ", id);
            buf.AppendFormat("AND CardSyncTable.RecNo={0} ", id);
            buf.AppendFormat("AND VisitTable.RecNo={0} ", id);
            
            int groupNo = 0;
            
            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            using (OleDbDataReader reader = cmd.ExecuteReader()){
                // Only the first row is read. Columns that are NULL leave the Card's own values in
                // place, because every assignment is skipped for DBNull.
                if(reader.HasRows){
                    reader.Read();
                    object[] items = new object[mainItems.Length];
                    reader.GetValues(items);

                    for(int i = 0; i < items.Length; i++){
                        object item = items[i];
                        if(item != DBNull.Value){
                            if(i == 0){
                                card.Main.CNameR = (string) item;
                            }else if(i == 1){
                                card.Other.UpdateDate = (DateTime) item;
                            }else if(i == 2){
                                card.Other.RegisterDate = (DateTime) item;
                            }else if(i == 3){
                                groupNo = (int) item;
                            }else if(i == 4){
                                card.Other.Rank = (int) item;
                            }else if(i == 5){
                                card.Main.Check = (bool) item;
                            }else if(i == 6){
                                card.Sync.Trash = (bool) item;
                            }else if(i == 7){
                                card.Main.CName = (string) item;
                            }else if(i == 8){
                                card.Other.Prefix = (string) item;
                            }else if(i == 9){
                                card.Main.Assign = (string) item;
                            }else if(i == 10){
                                card.Main.Title = (string) item;
                            }else if(i == 11){
                                card.Other.Creator = (string) item;
                            }else if(i == 12){
                                card.Other.Mark1 = (bool) item;
                            }else if(i == 13){
                                card.Other.Mark2 = (bool) item;
                            }else if(i == 14){
                                card.Other.Mark3 = (bool) item;
                            }else if(i == 15){
                                card.Other.Mark4 = (bool) item;
                            }else if(i == 16){
                                card.Other.Mark5 = (bool) item;
                            }else if(i == 17){
                                card.Other.Mark6 = (bool) item;
                            }else if(i == 18){
                                card.Other.Mark7 = (bool) item;
                            }else if(i == 19){
                                card.Other.Mark8 = (bool) item;
                            }else if(i == 20){
                                card.RcgData = (string) item;
                            }else if(i == 21){
                                card.Front.Data = (string) item;
                            }else if(i == 22){
                                card.Back.Data = (string) item;
                            }else if(i == 23){
                                card.Front.Deg = (int) item;
                            }else if(i == 24){
                                card.Back.Deg = (int) item;
                            }else if(i == 25){
                                // SendCheck1 and SendCheck2 become flags by testing for non-zero,
                                // so a stored 2 also reads as true.
                                card.Other.Cocoa = (int) item != 0;
                            }else if(i == 26){
                                card.Other.Tokai = (int) item != 0;
                            }else if(i == 27){
                                // Splits the bit set written by ToDictionary(Card, int). Example:
                                // 2 gives Android true and IPhone false, and 3 gives both true.
                                card.Other.Android = (((int) item) & 2 ) != 0;
                                card.Other.IPhone = (((int) item) & 1) != 0;
                                
                            }else if(i == 28){
                                card.RecLanguage = (int) item;
                            }else if(i == 29){
                                card.Main.FName = (string) item;
                            }else if(i == 30){
                                card.Main.LName = (string) item;
                            }else if(i == 31){
                                card.Main.FNameR = (string) item;
                            }else if(i == 32){
                                card.Main.LNameR = (string) item;
                            }else if(i == 33){
                                card.Main.NameOrder = (int) item;
                            }else if(i == 34){
                                card.ImageType = (int) item;
                            }else if(i == 35){
                                card.RecSide = (int) item;
                            }else if(i == 36){
                                card.ImageCompress = (bool) item;
                            }else if(i == 37){
                                card.Meet.Date = (string) item;
                            }else if(i == 38){
                                card.Meet.Place = (string) item;
                            }else if(i == 39){
                                card.Meet.Subject = (string) item;
                            }else if(i == 40){
                                card.Meet.Remark = (string) item;
                            }else if(i == 41){
                                card.Meet.Memo = (string) item;
                            }else if(i == 42){
                                card.Sync.ContactID = (string) item;
                            }else if(i == 43){
                                card.Sync.LastModified = (DateTime) item;
                            }else if(i == 44){
                                card.Sync.Etag = (string) item;
                            }else if(i == 45){
                                card.Sync.FrontImageId = (string) item;
                            }else if(i == 46){
                                card.Sync.BackImageId = (string) item;
                            }else if(i == 47){
                                card.Sync.Deleted = (bool) item;
                            }else if(i == 48){
                                card.Sync.ModifiedFlag = (bool) item;
                            }else if(i == 49){
                                card.Sync.FrontModifiedFlag = (bool) item;
                            }else if(i == 50){
                                card.Sync.BackModifiedFlag = (bool) item;
                            }else if(i == 51){
                                card.Sync.FrontAlbumId = (string) item;
                            }else if(i == 52){
                                card.Sync.BackAlbumId = (string) item;
                            }
                            
                        }

                    }
                    

                   
                    
                }else{
                    throw new ApplicationException("RecNo=" + id +
                                                   " のレコードは存在しません。");
                }
            }

            // These lookups run after the reader is disposed, each as its own query. A missing
            // group or address row leaves the matching fields as they were.
            GetGroup(groupNo, card.Main);
            // Only page 1 receives Other, so only page 1's Skype column can reach the card.
            GetAccess(id, true, card.AccessA, card.Other);
            GetAccess(id, false, card.AccessB, null);
            
            // Stored image ids with the "gd:" prefix are turned into FrontFileId or BackFileId,
            // and the ImageId fields are cleared.
            SetFileId(card.Sync);
            
            return card;
        }

        /// <summary>
        /// Same as GetCard but without the sync table. It reads no meeting or sync columns, only
        /// needs CardTable and VisitTable rows, and does not call SetFileId.
        /// </summary>
        public Card GetCardForNI(int id)
        {
            Card card = new Card();
            card.Sync.Id = id;

            string[] mainItems = new string[]{
                CNameR,
                UpdateDate,
                RegisterDate,
                GroupNo,
                Rank,
                Check,
                Trash,
                CName,
                Prefix,
                Assign,
                Title,
                Creator,
                Mark1,
                Mark2,
                Mark3,
                Mark4,
                Mark5,
                Mark6,
                Mark7,
                Mark8,

                RCG_DATA,
                IMAGE1_DATA,
                IMAGE2_DATA,
                IMAGE1_DEG,
                IMAGE2_DEG,

                SendCheck1,
                SendCheck2,
                SendCheck3,

                RecLanguage,
                FName,
                LName,
                FNameR,
                LNameR,
                NameOrder,

                ImageType,
                RecSide,
                ImageCompress
            };

            // Joining VisitTable still requires a visit row to exist, even though none of its
            // columns are selected. A card without one throws below.
            string[] tables = new string[]{
                    CardTable,
                    VisitTable
            };

            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(MakeCSV(mainItems, true));
            buf.Append(" FROM ");
            buf.Append(MakeCSV(tables, false));
            buf.Append(" WHERE ");
            buf.AppendFormat("CardTable.RecNo={0} ", id);
            buf.AppendFormat("AND VisitTable.RecNo={0} ", id);

            int groupNo = 0;
            
            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if(reader.HasRows){
                    reader.Read();
                    object[] items = new object[mainItems.Length];
                    reader.GetValues(items);

                    for(int i = 0; i < items.Length; i++){
                        object item = items[i];
                        if(item != DBNull.Value){
                            if(i == 0){
                                card.Main.CNameR = (string) item;
                            }else if(i == 1){
                                card.Other.UpdateDate = (DateTime) item;
                            }else if(i == 2){
                                card.Other.RegisterDate = (DateTime) item;
                            }else if(i == 3){
                                groupNo = (int) item;
                            }else if(i == 4){
                                card.Other.Rank = (int) item;
                            }else if(i == 5){
                                card.Main.Check = (bool) item;
                            }else if(i == 6){
                                card.Sync.Trash = (bool) item;
                            }else if(i == 7){
                                card.Main.CName = (string) item;
                            }else if(i == 8){
                                card.Other.Prefix = (string) item;
                            }else if(i == 9){
                                card.Main.Assign = (string) item;
                            }else if(i == 10){
                                card.Main.Title = (string) item;
                            }else if(i == 11){
                                card.Other.Creator = (string) item;
                            }else if(i == 12){
                                card.Other.Mark1 = (bool) item;
                            }else if(i == 13){
                                card.Other.Mark2 = (bool) item;
                            }else if(i == 14){
                                card.Other.Mark3 = (bool) item;
                            }else if(i == 15){
                                card.Other.Mark4 = (bool) item;
                            }else if(i == 16){
                                card.Other.Mark5 = (bool) item;
                            }else if(i == 17){
                                card.Other.Mark6 = (bool) item;
                            }else if(i == 18){
                                card.Other.Mark7 = (bool) item;
                            }else if(i == 19){
                                card.Other.Mark8 = (bool) item;
                            }else if(i == 20){
                                card.RcgData = (string) item;
                            }else if(i == 21){
                                card.Front.Data = (string) item;
                            }else if(i == 22){
                                card.Back.Data = (string) item;
                            }else if(i == 23){
                                card.Front.Deg = (int) item;
                            }else if(i == 24){
                                card.Back.Deg = (int) item;
                            }else if(i == 25){
                                card.Other.Cocoa = ((int) item) != 0;
                            }else if(i == 26){
                                card.Other.Tokai = ((int) item) != 0;
                            }else if(i == 27){
                                card.Other.Android = (((int) item) & 2) != 0;
                                card.Other.IPhone = (((int) item) & 1) != 0;
                            }else if(i == 28){
                                card.RecLanguage = (int) item;
                            }else if(i == 29){
                                card.Main.FName = (string) item;
                            }else if(i == 30){
                                card.Main.LName = (string) item;
                            }else if(i == 31){
                                card.Main.FNameR = (string) item;
                            }else if(i == 32){
                                card.Main.LNameR = (string) item;
                            }else if(i == 33){
                                card.Main.NameOrder = (int) item;
                            }else if(i == 34){
                                card.ImageType = (int) item;
                            }else if(i == 35){
                                card.RecSide = (int) item;
                            }else if(i == 36){
                                card.ImageCompress = (bool) item;
                            }
                        }

                    }
                   
                }else{
                    throw new ApplicationException("RecNo=" + id +
                                                   " のレコードは存在しません。");
                }
            }

            // Card.Sync keeps only Id and Trash, because no other sync fields are loaded here.
            GetGroup(groupNo, card.Main);
            GetAccess(id, true, card.AccessA, card.Other);
            GetAccess(id, false, card.AccessB, null);
            
            return card;
        }

        /// <summary>
        /// Rewrites an existing card, found by card.Sync.Id, in one transaction: the card row, both
        /// address pages, the visit row and the sync row. Group handling matches AddCard.
        /// </summary>
        public void UpdateCard(Card card){
            CardCutter.Cut(card);

            if(card.Main.GroupName.Length == 0){
                card.Main.GroupName = DEFAULT_GROUP;
            }
            //Transaction
            using(OleDbTransaction transaction = db.BeginTransaction()){
                try{
                    int groupID;
                    if(!GetGroupID(transaction, card.Main.GroupName, out groupID)){
                        AddGroup(transaction, card.Main.GroupName);
                        if(!GetGroupID(transaction, card.Main.GroupName, out groupID)){
                            throw new ApplicationException("グループ作成に失敗しました。");
                        }
                    }

                    IDictionary<string, object> map = ToDictionary(card, groupID);
                    int id = card.Sync.Id;
                    // The whole card map is written, so FrontRecNo is set back to 0 and
                    // SyncModified to true on every update.
                    UpdateRecord(transaction, CardTable, map, RecNo + "=" + id);
                    
                    // Both address pages are deleted before being written again. An Access that is
                    // now empty therefore ends with no row, instead of keeping its old values.
                    DeleteAccess(transaction, id, true);
                    DeleteAccess(transaction, id, false);
                    
                    AddAccess(transaction, id, true, card.AccessA,
                              card.Other.Skype);
                    AddAccess(transaction, id, false, card.AccessB, "");

                    // Updates rather than inserts, so a missing visit row stays missing.
                    // UpdateRecord changes zero rows without raising an error.
                    UpdateMeet(transaction, id, card.Meet);

                    // The sync row is updated in place. When AllFieldsFlag is false, the stored
                    // album ids are not touched.
                    UpdateSync(transaction, id, card.Sync);
                    
                    transaction.Commit();
                }catch(Exception){
                    transaction.Rollback();
                    throw;
                }
            }
            

        }

        /// <summary>
        /// Sets only CardTable.Trash to true for this RecNo. No other table is changed, and an
        /// unknown id updates nothing.
        /// </summary>
        public void TrashCard(int id)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("UPDATE ");
            buf.Append(CardTable);
            buf.Append(" SET ");
            buf.Append(Trash);
            buf.Append("=?");
            buf.Append(" WHERE RecNo=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", true);
            cmd.Parameters.AddWithValue("@p2", id);
            
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes CardTable rows whose RecNo is id, together with rows whose FrontRecNo points at
        /// id. Only CardTable is named in the statement.
        /// </summary>
        public void DeleteCard(int id)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("DELETE FROM ");
            buf.Append(CardTable);
            buf.Append(" WHERE RecNo=?");
            buf.Append(" OR FrontRecNo=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", id);
            cmd.Parameters.AddWithValue("@p2", id);
            cmd.ExecuteNonQuery();

        }
        
        /// <summary>
        /// Returns the account stored for the server, or an empty string when the column is NULL.
        /// Throws ApplicationException when no SynchronizeInfoTable row matches.
        /// </summary>
        public string GetSynchronizeAccount(string server){
            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(SynchronizeAccount);
            buf.Append(" FROM ");
            buf.Append(TableSynchronizeInfo);
            buf.Append(" WHERE ");
            buf.Append(SynchronizeServer);
            buf.Append("=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", server);

            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if (reader.Read()){
                    object obj = reader.GetValue(0);
                    if(obj == DBNull.Value){
                        return "";
                    }else{
                        return (string) obj;
                    }
                }
            }

            throw new ApplicationException("同期用の設定がありません。");


        }

        /// <summary>
        /// Overwrites the account of every row matching the server. When no row matches, nothing
        /// changes and no error is raised.
        /// </summary>
        public void SetSynchronizeAccount(string server, string account)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("UPDATE ");
            buf.Append(TableSynchronizeInfo);
            buf.Append(" ");
            buf.Append(" SET ");
            buf.Append(SynchronizeAccount);
            buf.Append("=?");
            buf.Append(" WHERE ");
            buf.Append(SynchronizeServer);
            buf.Append("=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", account);
            cmd.Parameters.AddWithValue("@p2", server);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the account and the refresh token in one statement. The token is stored with the
        /// "gd:" prefix that GetSynchronizeRefreshToken expects.
        /// </summary>
        public void SetSynchronizeAccountAndRefreshToken(string server,
                                                         string account,
                                                         string refreshToken){
            StringBuilder buf = new StringBuilder();
            buf.Append("UPDATE ");
            buf.Append(TableSynchronizeInfo);
            buf.Append(" ");
            buf.Append(" SET ");
            buf.Append(SynchronizeAccount);
            buf.Append("=?, ");
            buf.Append(SynchronizeRefreshToken);
            buf.Append("=?");
            buf.Append(" WHERE ");
            buf.Append(SynchronizeServer);
            buf.Append("=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", account);
            // The parameter order follows the "?" order in the text: account, then token, then
            // server in the WHERE clause.
            cmd.Parameters.AddWithValue("@p2", "gd:" + refreshToken);
            cmd.Parameters.AddWithValue("@p3", server);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the stored token without its prefix. Returns an empty string for NULL or for any
        /// value not starting with "gd:". Throws ApplicationException when the server has no row.
        /// </summary>
        public string GetSynchronizeRefreshToken(string server){
            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(SynchronizeRefreshToken);
            buf.Append(" FROM ");
            buf.Append(TableSynchronizeInfo);
            buf.Append(" WHERE ");
            buf.Append(SynchronizeServer);
            buf.Append("=?");

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.Parameters.AddWithValue("@p1", server);

            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if (reader.Read()){
                    object obj = reader.GetValue(0);
                    if(obj == DBNull.Value){
                        return "";
                    }else{
                        string str = (string) obj;
                        // Example: a stored "gd:xyz" returns "xyz", while a stored "xyz" returns
                        // an empty string.
                        if(str.StartsWith("gd:")){
                            return str.Substring(3);
                        }else{
                            return "";
                        }
                    }
                }
            }

            throw new ApplicationException("同期用の設定がありません。");


        }

        /// <summary>
        /// Gives new identities to sync rows that have an empty or NULL contact id. Each card gets
        /// a new contact id, a new etag and the current time, and image ids only for images that
        /// have data.
        /// </summary>
        public void FixParentSyncs()
        {
            List<int> list = InvalidSyncList ;
            foreach(int id in list){
                // The full card is loaded only to check its image data. A card missing its
                // CardTable or VisitTable row makes GetCard throw and stops the loop.
                Card card = GetCard(id);
                
                // A fresh Sync replaces the stored one. Flags and file ids keep whatever defaults
                // Sync gives them, and UpdateSync writes those values over the old ones.
                Sync sync = new Sync();
                sync.ContactID = Guid.NewGuid().ToString();
                sync.Etag = Guid.NewGuid().ToString();
                // An image with no data keeps the fresh Sync's default image id, so only images
                // that exist receive a new id.
                if(card.Front.Data.Length >= 1){
                    sync.FrontImageId = Guid.NewGuid().ToString();
                }
                if(card.Back.Data.Length >= 1){
                    sync.BackImageId = Guid.NewGuid().ToString();
                }
                sync.LastModified = DateTime.Now;

                // Each card is committed on its own. If a later card fails, the cards already
                // fixed stay fixed.
                using(OleDbTransaction transaction = db.BeginTransaction()){
                    try{
                        UpdateSync(transaction, id, sync);
                        transaction.Commit();
                    }catch(Exception){
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one address page for a card: ab true gives PageNo 1, false gives PageNo 2.
        /// Nothing is written when the Access reports itself empty.
        /// </summary>
        private void AddAccess(OleDbTransaction transaction,
                               int id, bool ab, Access a, string skype)
        {
            // Skipping empty pages means GetAccess later finds no row and leaves the Access
            // untouched.
            if(a.IsEmpty()) return;
            
            IDictionary<string, object> map = ToDictionary(id, ab, a, skype);
            
            AddRecord(transaction, AddressTable, map);
        }
        
        /// <summary>
        /// Removes the address row of one page for a card. The WHERE text is built from the int id,
        /// for example "RecNo=5 AND PageNo=1".
        /// </summary>
        private void DeleteAccess(OleDbTransaction transaction,
                               int id, bool ab)
        {
            String ws = RecNo+"=" + id + " AND " ;
            if(ab){
                ws += PageNo + "=" + 1;
            }else{
                ws += PageNo + "=" + 2;
            }
            
            DeleteRecord(transaction, AddressTable, ws);
        }
        /// <summary>
        /// Inserts the visit row for a card, with empty Meet strings stored as NULL.
        /// </summary>
        private void AddMeet(OleDbTransaction transaction, int id, Meet meet)
        {
            

            IDictionary<string, object> map = ToDictionary(id, meet);
            
            AddRecord(transaction, VisitTable, map);
        }

        /// <summary>
        /// RecNo is taken out of the map so it is not in the SET list. It only appears in the WHERE
        /// clause, so the key itself is never rewritten.
        /// </summary>
        private void UpdateMeet(OleDbTransaction t, int id, Meet meet){
            IDictionary<string, object> map = ToDictionary(id, meet);
            map.Remove(RecNo);
            
            UpdateRecord(t, VisitTable, map, RecNo + "=" + id);
        }
        
        /// <summary>
        /// Inserts the sync row. The map includes RecNo, so the row is linked to the card given by
        /// id.
        /// </summary>
        private void AddSync(OleDbTransaction transaction, int id, Sync sync)
        {
            IDictionary<string, object> map = ToDictionary(id, sync);
            
            AddRecord(transaction, CardSyncTable, map);
        }

        /// <summary>
        /// Same removal of RecNo as UpdateMeet. The remaining sync columns are overwritten for the
        /// row with this RecNo.
        /// </summary>
        private void UpdateSync(OleDbTransaction t, int id, Sync sync){
            IDictionary<string, object> map = ToDictionary(id, sync);
            map.Remove(RecNo);
            UpdateRecord(t, CardSyncTable, map, RecNo + "=" + id);
        }

        /// <summary>
        /// Builds an INSERT from the map's keys as bracketed column names, one "?" per key, and
        /// binds the values in that same key order inside the given transaction.
        /// </summary>
        private void AddRecord(OleDbTransaction transaction, string table,
                               IDictionary<string, object> map){
            
            StringBuilder buf = new StringBuilder();
            buf.Append ("INSERT INTO " + table + " (");
            string[] keys = map.Keys.ToArray();
            buf.Append(MakeCSV(keys, true));
            buf.Append(") VALUES (");
            // Example: keys RecNo, Date and Memo give "INSERT INTO VisitTable
            // ([RecNo],[Date],[Memo]) VALUES (?,?,?)".
            buf.Append(MakeQuestion(keys.Length));
            buf.Append(")");
            Console.WriteLine(buf.ToString());
            
            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db, transaction);
            
            int i = 1;
            // Parameters are added by walking the same keys array that produced the column list.
            // This keeps each value in line with its column, because OleDb binds by position.
            foreach(string key in keys){
                object value = map[key];
                cmd.Parameters.AddWithValue("@p" + i, value);
                i++;
            }

            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Builds "UPDATE table SET [k1]=?,[k2]=? WHERE where" and binds values in key order. The
        /// where text is inserted exactly as given.
        /// </summary>
        private void UpdateRecord(OleDbTransaction transaction, string table,
                               IDictionary<string, object> map, string where){
            
            StringBuilder buf = new StringBuilder();
            buf.Append("UPDATE ");
            buf.Append(table);
            buf.Append(" SET ");
            string[] keys = map.Keys.ToArray();
            
            int i;
            for(i = 0; i < keys.Length; i++){
                string key = keys[i];
                
                // Brackets let reserved or ambiguous column names, such as Date or Name, be used
                // as column identifiers.
                buf.Append("[");
                buf.Append(key);
                buf.Append("]=?");
                
                if(i < keys.Length - 1){
                    buf.Append(",");
                }
            }
            buf.Append(" WHERE ");
            buf.Append(where);

            
            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db,
                                                transaction);
            // The counter is reset so parameter labels start at @p1 again. The same keys array
            // keeps the values in the order of the SET list.
            i = 1;
            foreach(string key in keys){
                object value = map[key];
                cmd.Parameters.AddWithValue("@p" + i, value);
                i++;
            }
            
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Maps a card to CardTable columns. groupID must already exist in GroupTable. FrontRecNo
        /// is forced to 0 and SyncModified to true, so every written card counts as a front row
        /// that has changed.
        /// </summary>
        private IDictionary<string, object> ToDictionary(Card card, int groupID)
        {
            // Packs the send flags back into integers, the reverse of what GetCard reads. Example:
            // Android true and IPhone false give SendCheck3 = 2.
            int sendCheck1 = card.Other.Cocoa ? 1 : 0;
            int sendCheck2 = card.Other.Tokai ? 1 : 0;
            int sendCheck3 = (card.Other.Android ? 2 : 0)
                           + (card.Other.IPhone ? 1 : 0);

            Dictionary<string, object> map = new Dictionary<string, object>();

            // ConvertEmpty stores empty strings as NULL. These fields therefore come back
            // unchanged from GetCard, which skips NULL columns.
            map[CName]              = ConvertEmpty(card.Main.CName);
            map[CNameR]             = ConvertEmpty(card.Main.CNameR);
            // Dates are truncated to whole seconds before they are stored.
            map[UpdateDate]         = RemoveMillsecond(card.Other.UpdateDate);
            map[RegisterDate]       = RemoveMillsecond(card.Other.RegisterDate);
            map[GroupNo]            = groupID;
            map[Rank]               = card.Other.Rank;
            map[Check]              = card.Main.Check;
            map[Trash]              = card.Sync.Trash;
            map[Prefix]             = ConvertEmpty(card.Other.Prefix);
            map[Assign]             = ConvertEmpty(card.Main.Assign);
            map[Title]              = ConvertEmpty(card.Main.Title);
            map[Creator]            = ConvertEmpty(card.Other.Creator);
            map[Mark1]              = card.Other.Mark1;
            map[Mark2]              = card.Other.Mark2;
            map[Mark3]              = card.Other.Mark3;
            map[Mark4]              = card.Other.Mark4;
            map[Mark5]              = card.Other.Mark5;
            map[Mark6]              = card.Other.Mark6;
            map[Mark7]              = card.Other.Mark7;
            map[Mark8]              = card.Other.Mark8;
            map[RCG_DATA]           = ConvertEmpty(card.RcgData);
            map[IMAGE1_DATA]        = ConvertEmpty(card.Front.Data);
            map[IMAGE2_DATA]        = ConvertEmpty(card.Back.Data);
            map[IMAGE1_DEG]         = card.Front.Deg;
            map[IMAGE2_DEG]         = card.Back.Deg;
            map[SendCheck1]         = sendCheck1;
            map[SendCheck2]         = sendCheck2;
            map[SendCheck3]         = sendCheck3;
            map[RecLanguage]        = card.RecLanguage;
            // The name fields are written as they are, without ConvertEmpty, so an empty name is
            // stored as an empty string, not NULL.
            map[FName]              = card.Main.FName;
            map[LName]              = card.Main.LName;
            map[FNameR]             = card.Main.FNameR;
            map[LNameR]             = card.Main.LNameR;
            map[NameOrder]          = card.Main.NameOrder;

            //Sync
            map[FrontRecNo] = 0;
            // Sync.Deleted is written to the CardTable column of the same name that SyncList and
            // GetCard read it from.
            map[DeleteSyncReserve] = card.Sync.Deleted;

            map[ImageType] = card.ImageType;
            map[RecSide] = card.RecSide;
            map[ImageCompress] = card.ImageCompress;

            map[SyncModified] = true;

            return map;
        }

        /// <summary>
        /// Maps one Access to an AddressTable row keyed by RecNo and PageNo. The Skype value goes
        /// into the same row.
        /// </summary>
        private IDictionary<string, object> ToDictionary(int id, bool ab,
                                                         Access a, string skype)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();

            map[RecNo]          = id;
            // ab selects the page: true gives 1, used for AccessA, and false gives 2, used for
            // AccessB. GetAccess and DeleteAccess use the same numbers.
            if(ab){
                map[PageNo] = 1;
            }else{
                map[PageNo] = 2;
            }
            map[Place]          = ConvertEmpty(a.Place);
            map[Zip]            = ConvertEmpty(a.Zip);
            // Country, the four address lines and Tel4 are written as they are. Empty values are
            // stored as empty strings, while the other text fields become NULL.
            map[Country]        = a.Country;
            map[Address1]       = a.Address1;
            map[Address2]       = a.Address2;
            map[Address3]       = a.Address3;
            map[Address4]       = a.Address4;
            map[AddressOrder]   = a.AddressOrder;
            map[Tel1]           = ConvertEmpty(a.Tel1);
            map[Tel2]           = ConvertEmpty(a.Tel2);
            map[Tel3]           = ConvertEmpty(a.Tel3);
            map[Tel4]           = a.Tel4;
            map[Fax]            = ConvertEmpty(a.Fax);
            map[Email]          = ConvertEmpty(a.Email);
            map[Url]            = ConvertEmpty(a.Url);
            map[Skype]          = ConvertEmpty(skype);
            
            return map;
            
        }

        /// <summary>
        /// Maps a Meet to a VisitTable row keyed by RecNo, turning each empty string into NULL.
        /// </summary>
        private Dictionary<string, object> ToDictionary(int id, Meet m){
            Dictionary<string, object> map = new Dictionary<string, object>();
            map[RecNo]          = id;
            map[Date]           = ConvertEmpty(m.Date);
            map[MeetPlace]      = ConvertEmpty(m.Place);
            map[Subject]        = ConvertEmpty(m.Subject);
            map[Remark]         = ConvertEmpty(m.Remark);
            map[Memo]           = ConvertEmpty(m.Memo);
            
            return map;
        }

        /// <summary>
        /// Maps a Sync to a CardSyncTable row. Album ids are included only when AllFieldsFlag is
        /// true. Image ids come from FileId when it is set, otherwise from ImageId.
        /// </summary>
        private Dictionary<string, object> ToDictionary(int id, Sync sync){
            Dictionary<string, object> map = new Dictionary<string, object>();

            map[RecNo] = id;
            map[ContactID] = sync.ContactID;
            map[Etag] = sync.Etag;
            map[LastModified] = RemoveMillsecond(sync.LastModified);
            map[ModifiedFlag] = sync.ModifiedFlag;
            map[IMAGE1_ModifiedFlag] = sync.FrontModifiedFlag;
            map[IMAGE2_ModifiedFlag] = sync.BackModifiedFlag;

            // When the flag is false, the album columns are left out of the map. An insert then
            // leaves them at the column default, and an update keeps the stored values.
            if(AllFieldsFlag){
                map[IMAGE1_AlbumID] = sync.FrontAlbumId;
            }
            if(AllFieldsFlag) {
                map[IMAGE2_AlbumID] = sync.BackAlbumId;
            }
            
            // A non-empty FileId is stored with the "gd:" prefix so that SetFileId can separate it
            // again on read. Example: FrontFileId "abc" is stored as "gd:abc". An empty FileId
            // stores FrontImageId as it is.
            if(sync.FrontFileId.Length >= 1){
                map[IMAGE1_ImageID] = "gd:" + sync.FrontFileId;
            }else{
                map[IMAGE1_ImageID] = sync.FrontImageId;
            }
            if(sync.BackFileId.Length >= 1){
                map[IMAGE2_ImageID] = "gd:" + sync.BackFileId;
            }else{
                map[IMAGE2_ImageID] = sync.BackImageId;
            }
            
            return map;
        }
        
        /// <summary>
        /// Returns the last auto-number made on the connection, read inside the given transaction.
        /// Throws ApplicationException if the query returns no row.
        /// </summary>
        private int GetLastModifiedId(OleDbTransaction transaction)
        {

            OleDbCommand cmd = new OleDbCommand("SELECT @@IDENTITY", db, transaction);
            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if(reader.HasRows){
                    reader.Read();
                    return reader.GetInt32(0);
                }else{
                    throw new ApplicationException("@@IDENTITYの取得に失敗しました。");
                }
            }
        }

        /// <summary>
        /// Looks up a group by name inside the transaction. Returns true with the first matching
        /// GroupNo, or false with id set to 0 when there is none.
        /// </summary>
        private bool GetGroupID(OleDbTransaction transaction, string group, out int id){

            OleDbCommand cmd = new OleDbCommand("SELECT [GroupNo] FROM GroupTable WHERE [Name]=?", db, transaction);
            cmd.Parameters.AddWithValue("@p1", group);


            using (OleDbDataReader reader = cmd.ExecuteReader()){
                if(reader.HasRows){
                    reader.Read();
                    id = reader.GetInt32(0);
                    return true;
                }else{
                    id = 0;
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts a group that has only a name. Its GroupNo is assigned by the database and read
        /// back through GetGroupID.
        /// </summary>
        private void AddGroup(OleDbTransaction transaction, string group){
            OleDbCommand cmd = new OleDbCommand("INSERT INTO GroupTable([Name]) VALUES(?)", db, transaction);
            cmd.Parameters.AddWithValue("@p1", group);

            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Fills an Access from the AddressTable row for a card and page. Skype goes into other
        /// only when other is non-null. Without a row, nothing is changed.
        /// </summary>
        private void GetAccess(int id, bool ab, Access a, Other other)
        {
            string[] items = new string[]{
                Place,
                Zip,
                Tel1,
                Tel2,
                Tel3,
                Fax,
                Email,
                Url,
                Country,
                Address1,
                Address2,
                Address3,
                Address4,
                AddressOrder,
                Tel4,
                Skype
            };
            
            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(MakeCSV(items, true));
            buf.Append(" FROM ");
            buf.Append(AddressTable);
            buf.Append(" WHERE ");
            buf.AppendFormat("RecNo={0}",id);
            buf.Append(" AND ");
            
            if(ab){
                buf.Append("PageNo=1");
            }else{
                buf.Append("PageNo=2");
            }
            
            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            using (OleDbDataReader reader = cmd.ExecuteReader()){
                // Only the first matching row is used. NULL columns keep the Access's existing
                // values.
                if(reader.HasRows){
                    reader.Read();
                    object[] objs = new object[items.Length];
                    reader.GetValues(objs);
                    for(int i = 0; i < objs.Length; i++){
                        object obj = objs[i];
                        if(obj != DBNull.Value){
                            if(i == 0){
                                a.Place = (string) obj;
                            }else if(i == 1){
                                a.Zip = (string) obj;
                            }else if(i == 2){
                                a.Tel1 = (string) obj;
                            }else if(i == 3){
                                a.Tel2 = (string) obj;
                            }else if(i == 4){
                                a.Tel3 = (string) obj;
                            }else if(i == 5){
                                a.Fax = (string) obj;
                            }else if(i == 6){
                                a.Email = (string) obj;
                            }else if(i == 7){
                                a.Url = (string) obj;
                            }else if(i == 8){
                                a.Country = (string) obj;
                            }else if(i == 9){
                                a.Address1 = (string) obj;
                            }else if(i == 10){
                                a.Address2 = (string) obj;
                            }else if(i == 11){
                                a.Address3 = (string) obj;
                            }else if(i == 12){
                                a.Address4 = (string) obj;
                            }else if(i == 13){
                                a.AddressOrder = (int) obj;
                            }else if(i == 14){
                                a.Tel4 = (string) obj;
                            }else if(i == 15 && other != null) {
                                other.Skype = (string) obj;
                            }
                        }
                    }

                }
                
            }
            
        }
        
        /// <summary>
        /// Sets main.GroupName from the GroupTable row with this number. A card with a NULL GroupNo
        /// reaches here with 0. When no row matches, the name is left unchanged.
        /// </summary>
        private void GetGroup(int groupNo, Main main){
            string[] items = new string[]{
                GroupName
            };

            StringBuilder buf = new StringBuilder();
            buf.Append("SELECT ");
            buf.Append(MakeCSV(items, true));
            buf.Append(" FROM ");
            buf.Append(GroupTable);
            buf.Append(" WHERE ");
            buf.AppendFormat("GroupNo={0}", groupNo);

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            using(OleDbDataReader reader = cmd.ExecuteReader()){
                if(reader.HasRows){
                    reader.Read();
                    object[] objs = new object[items.Length];
                    reader.GetValues(objs);
                    for(int i = 0; i < objs.Length; i++){
                        object obj = objs[i];
                        if(obj == DBNull.Value) continue;

                        if(i == 0){
                            main.GroupName = (string) obj;
                        }
                    }

                }
                
            }

        }

        /// <summary>
        /// Splits "gd:"-prefixed image ids into file ids and clears the image id. Example:
        /// FrontImageId "gd:abc" becomes FrontFileId "abc" and FrontImageId "". Unprefixed ids are
        /// left alone. Both image ids must be non-null.
        /// </summary>
        private void SetFileId(Sync sync){
            if(sync.FrontImageId.StartsWith("gd:")){
                sync.FrontFileId = sync.FrontImageId.Substring(3);
                sync.FrontImageId = "";
            }
            if(sync.BackImageId.StartsWith("gd:")){
                sync.BackFileId = sync.BackImageId.Substring(3);
                sync.BackImageId = "";
            }
        }

        /// <summary>
        /// Deletes rows matching the given WHERE text, running on the connection without a
        /// transaction.
        /// </summary>
        private void DeleteRecord(string table, string where){
            StringBuilder buf = new StringBuilder();
            buf.Append("DELETE FROM ");
            buf.Append(table);
            buf.Append(" WHERE ");
            buf.Append(where);

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db);
            cmd.ExecuteNonQuery();

            
        }

        /// <summary>
        /// Same delete, enlisted in the given transaction so that it commits or rolls back with the
        /// other steps of UpdateCard.
        /// </summary>
        private void DeleteRecord(OleDbTransaction transaction, string table,
                                  string where){
            StringBuilder buf = new StringBuilder();
            buf.Append("DELETE FROM ");
            buf.Append(table);
            buf.Append(" WHERE ");
            buf.Append(where);

            OleDbCommand cmd = new OleDbCommand(buf.ToString(), db, transaction);
            cmd.ExecuteNonQuery();

        }
        
        /// <summary>
        /// Joins names with commas, wrapping each in brackets when parensis is true. Example:
        /// {"A","B"} gives "[A],[B]", or "A,B" without brackets. An empty array gives "".
        /// </summary>
        private string MakeCSV(string[] items, bool parensis)
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < items.Length; i++){
                if(parensis) buf.Append("[");
                buf.Append(items[i]);
                if(parensis) buf.Append("]");
                if(i < items.Length - 1) buf.Append(",");
            }
            return buf.ToString();
        }

        /// <summary>
        /// Returns number placeholders joined by commas. Example: 3 gives "?,?,?", and 0 gives "".
        /// </summary>
        private string MakeQuestion(int number)
        {
            StringBuilder buf = new StringBuilder();
            for(int i = 0; i < number; i++){
                buf.Append("?");
                if(i < number - 1) buf.Append(",");
            }
            return buf.ToString();
        }

        /// <summary>
        /// Turns an empty string into DBNull so that the column is stored as NULL. Any other string
        /// is returned as it is. A null argument throws, because Length is read.
        /// </summary>
        private object ConvertEmpty(string str){
            if(str.Length == 0){
                return DBNull.Value;
            }else{
                return str;
            }
        }

        /// <summary>
        /// Keeps the date and time down to the second and drops the fraction. Example: 12:34:56.789
        /// becomes 12:34:56. The result's Kind is Unspecified, whatever the input's was.
        /// </summary>
        private DateTime RemoveMillsecond(DateTime time){
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
        }
        /// <summary>
        /// Releases the connection opened in the constructor. After this, no member can run
        /// queries.
        /// </summary>
        public void Dispose()
        {
            db.Dispose();
        }
    }
}
