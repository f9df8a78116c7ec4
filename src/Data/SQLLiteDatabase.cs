/*
 * Keeps inventory, count, palm scanning, order, vendor and buy guide data in one SQLite file in
 * the user's documents folder, using the sqlite-net library. It creates and drops the tables for a
 * fixed list of model types, and it offers query, add, update and delete helpers for each type.
 * Every synchronous call goes through one shared connection, which is opened again whenever
 * DatabasePath changes. Most "AddorUpdate" methods find the stored row by a business key, delete
 * it and insert the new object. Errors are either wrapped in a new Exception or reported through
 * the status event, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LanvaTix.Models;
using SQLite;
using System.IO;
using Environment = System.Environment;
using Xamarin.Forms;


namespace LanvaTix.Data
{
    public class SQLLiteDatabase
    {
        /// <summary>
        /// Raised by UpdateStatusMessage. Most methods report progress and swallowed errors here,
        /// and nothing happens when no handler is attached.
        /// </summary>
        public event UpdateStatusEventHandler UpdateStatusEvent;
        public delegate void UpdateStatusEventHandler(string message);

        /// <summary>
        /// Raised only through UpdateProgressPercent, and none of this class's own methods call
        /// that.
        /// </summary>
        public event ProgressPercentEventHandler ProgressPercent;
        public delegate void ProgressPercentEventHandler(int percent);

        /// <summary>
        ///  Return database path.
        /// </summary>
        public String DatabasePath
        {
            // The path is rebuilt on every read, so a change to dbFilename moves all later dbSync
            // calls to the new file. With the default name this is Documents/Inventory.db3.
            get
            {
                string docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                return Path.Combine(docFolder, dbFilename);
            }
        }

        /// <summary>
        /// Used until CreateLanvaTixDB replaces it. DatabasePath and the connection check in dbSync
        /// both depend on it.
        /// </summary>
        private string dbFilename = "Inventory.db3";

        public SQLLiteDatabase()
        {

        }

        /// <summary>
        /// Create database and tables.
        /// </summary>
        public void CreateLanvaTixDB(string dbFilename)
        {
            // The check runs before any state changes, so a rejected name leaves the previous file
            // in use.
            if (string.IsNullOrEmpty(dbFilename))
            {
                throw new ArgumentException("'dbFilename' cannot be null or empty.", nameof(dbFilename));
            }

            // Assigning the name here changes DatabasePath. The first dbSync read inside
            // CreateTables then closes the old connection and opens the new file.
            this.dbFilename = dbFilename;

            UpdateStatusMessage($"Create Tables in {dbFilename}");
            // The stopwatch measures only CreateTables. The elapsed time is read and reported
            // before Stop is called.
            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
            CreateTables();
            UpdateStatusMessage($"Create Tables Total elapsed is {timer.ElapsedMilliseconds}ms");

            timer.Stop();
        }

        /// <summary>
        /// Creates the nine tables in a fixed order through CreateTable&lt;T&gt;. DropTables uses
        /// the same list.
        /// </summary>
        public void CreateTables()
        {
            CreateTable<Employee>();
            CreateTable<InventoryItemPlus>();
            CreateTable<CountDetailPlus>();
            CreateTable<Barcode>();
            CreateTable<PalmItem>();
            CreateTable<PalmSession>();
            CreateTable<Order>();
            CreateTable<VendorSummary>();
            CreateTable<BuyGuideLine>();
        }

        /// <summary>
        /// sqlite-net returns Created for a new table and Migrated for an existing one. The result
        /// is reported with the model's full type name.
        /// </summary>
        public CreateTableResult CreateTable<T>() where T : class
        {
            CreateTableResult result = dbSync.CreateTable<T>(CreateFlags.None);
            UpdateStatusMessage($"Create {typeof(T).FullName} Result:{result}.");
            return result;
        }

        /// <summary>
        /// Queries sqlite_master for a table with exactly this name. The name is bound as a
        /// parameter, so it is never spliced into the SQL.
        /// </summary>
        public bool TableExists(string tablename)
        {
            return dbSync.ExecuteScalar<bool>("SELECT EXISTS(SELECT 1 FROM sqlite_master WHERE type=\"table\" AND name=?)", tablename);
        }

        public SQLite.TableMapping GetMapping<T>()
        {
            return dbSync.GetMapping<T>();
        }

        public void DropTable<T>() where T : class
        {


            // The simple class name is the value passed to TableExists.
            string tablename = typeof(T).Name;
            string fullName = typeof(T).FullName;

            // Any exception is reported through the status event and swallowed, so DropTables
            // carries on with the next type after a failure.
            try
            {
                if (TableExists(tablename))
                {
                    dbSync.DropTable<T>();
                    UpdateStatusMessage($"Drop {tablename} result:{dbSync.DropTable<T>()}");
                }
                else
                {
                    UpdateStatusMessage($"Drop {tablename} result:Table does not exist.");
                }

            }
            catch (Exception e)
            {
                UpdateStatusMessage("Drop table error: " + e.Message);
            }
        }

        /// <summary>
        /// Drop the tables. Each drop method verifies whether the table exists.
        /// </summary>
        public void DropTables()
        {
            // Each DropTable call checks existence and catches its own errors. One missing or
            // failing table does not stop the others.
            DropTable<Employee>();
            DropTable<InventoryItemPlus>();
            DropTable<CountDetailPlus>();
            DropTable<Barcode>();
            DropTable<PalmItem>();
            DropTable<PalmSession>();
            DropTable<Order>();
            DropTable<VendorSummary>();
            DropTable<BuyGuideLine>();
        }

        /// <summary>
        /// Create the tables asynchronously.
        /// </summary>
        public async Task<bool> CreateTablesAsync()
        {
            // Each read of dbAsync builds a new async connection to DatabasePath, so every awaited
            // call here uses its own connection. This creates eight of the nine tables that
            // CreateTables does; Employee is not among them.
            var result = await dbAsync.CreateTableAsync<CountDetailPlus>(CreateFlags.None);
            // r holds the same enum value under its declared type, and ToString gives the enum
            // member name for the status text.
            CreateTableResult r = result;
            UpdateStatusMessage("Create Count Detail Result:" + r.ToString());

            result = await dbAsync.CreateTableAsync<InventoryItemPlus>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("InvItem " + r.ToString());

            result = await dbAsync.CreateTableAsync<Barcode>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("Barcode " + r.ToString());

            result = await dbAsync.CreateTableAsync<PalmItem>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("PalmItem " + r.ToString());

            result = await dbAsync.CreateTableAsync<PalmSession>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("PalmSession " + r.ToString());

            result = await dbAsync.CreateTableAsync<Order>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("Order " + r.ToString());

            result = await dbAsync.CreateTableAsync<VendorSummary>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("VendorSummary " + r.ToString());

            result = await dbAsync.CreateTableAsync<BuyGuideLine>(CreateFlags.None);
            r = result;
            UpdateStatusMessage("BuyGuideLine " + r.ToString());

            // The method returns true whenever it gets this far. A failure in any CreateTableAsync
            // call comes out as an exception from the await.
            return true;
        }

        /// <summary>
        /// Returns a database connection.
        /// </summary>
        public SQLiteConnection dbSync
        {
            get
            {
                // The lock makes sure only one thread at a time checks, closes and replaces the
                // shared connection. Callers then use the returned connection outside the lock.
                lock (connectionLock)
                {
                    // The connection is reopened on first use and whenever the file name has
                    // changed. For example, after a switch from Inventory.db3 to Other.db3, the
                    // old connection is closed and Other.db3 is opened.
                    if (connection == null || connectionPath != DatabasePath)
                    {
                        connection?.Close();
                        connectionPath = DatabasePath;
                        // The second argument makes sqlite-net store DateTime values as ticks.
                        connection = new SQLiteConnection(connectionPath, true);
                    }
                    return connection;
                }
            }
        }

        /// <summary>
        /// Guards connection and connectionPath, which dbSync reads and writes together.
        /// </summary>
        private readonly object connectionLock = new object();
        private SQLiteConnection connection;
        /// <summary>
        /// Records which file the cached connection opened. dbSync compares it with DatabasePath to
        /// notice a change of file.
        /// </summary>
        private string connectionPath;

        public SQLiteAsyncConnection dbAsync
        {
            get
            {
                // Nothing is cached here, unlike dbSync. Each access creates a separate async
                // connection.
                return new SQLiteAsyncConnection(DatabasePath, true);
            }

        }

        public List<string> TableNames()
        {
            return dbSync.Tables();
        }

        /// <summary>
        /// Get a list of the saved employee data.
        /// </summary>
        public List<Employee> Employees()
        {
            // Loads every employee row into a list.
            return dbSync.Table<Employee>().ToList();
        }

        /// <summary>
        /// Replace employees.
        /// </summary>
        public int ReplaceEmployees(List<Employee> employeeList)
        {
            // saved stays 0 when validation fails, because those exceptions are caught below.
            int saved = 0;
            try
            {
                // Null and empty lists throw, but the catch below turns this into a status message
                // and a return value of 0, so the caller sees no exception.
                if (employeeList == null)
                {
                    throw new ArgumentNullException(nameof(employeeList));
                }
                if (employeeList.Count == 0)
                {
                    throw new ArgumentException("Empty List", nameof(employeeList));
                }
                UpdateStatusMessage($"Replace {dbSync.Table<Employee>().Count()} employees with {employeeList.Count} employees.");
                // First empty it out.
                dbSync.DeleteAll<Employee>();
                UpdateStatusMessage($"Remaining employees is {dbSync.Table<Employee>().Count()}.");

                // InsertAll returns the number of rows it inserted.
                saved = dbSync.InsertAll(employeeList);

                // A count that differs from the list size is reported as an error. saved still
                // holds the partial count: with 10 employees and 8 inserted, the message reads
                // "Saved 8 of 10" and the method returns 8.
                if (saved != employeeList.Count)
                {
                    throw new Exception($"Unable to save employees. Saved {saved} of {employeeList.Count}");
                }
            }
            catch (Exception error)
            {
                UpdateStatusMessage("Replace Employees error: " + error.Message);
            }
            return saved;
        }

        /// <summary>
        /// Saves a count detail item, replacing an existing one with the same count id and item number.
        /// </summary>
        public bool AddorUpdateCountDetail(CountDetailPlus item)
        {
            // Every failure is rethrown as a new Exception that carries only the message text.
            // This method never returns false.
            try
            {
                if (item == null)
                {
                    throw new Exception("Count Item is null");
                }
                // CountId plus ItemNumber act as the key. CountItem throws when either is empty,
                // and the catch below rewraps that error.
                CountDetailPlus localCountItem = this.CountItem(item.CountId, item.ItemNumber);
                if (localCountItem != null)
                {
                    // DeleteCountDetailItem throws if the stored row cannot be removed, which
                    // stops the insert.
                    DeleteCountDetailItem(localCountItem);
                }

                item.AcceptEdits();
                // The generic Insert returns null unless exactly one row was written. That null is
                // turned into an exception here.
                CountDetailPlus ItemAddedResult = this.Insert(item);

                if (ItemAddedResult == null)
                {
                    throw new Exception("Unable to add inventory item " + item.Label);
                }


            }
            catch (Exception error)
            {
                throw new Exception("Cannot add Item " + item.Label + " " + error.Message);
            }

            return true;
        }

        /// <summary>
        /// Count of count detail items.
        /// </summary>
        public int CountItemCount(string countId)
        {
            // An empty countId counts every row, while a null countId throws on Length. CountItems
            // and InventoryItems follow the same empty-means-all rule.
            if (countId.Length == 0)
            {
                return dbSync.Table<CountDetailPlus>().Count();
            }
            return dbSync.Table<CountDetailPlus>().Count(w => w.CountId == countId);
        }

        public bool CountItemExists(CountDetailPlus item)
        {
            // Both CountId and ItemNumber must match. Any gives true for one or more matching
            // rows.
            return dbSync.Table<CountDetailPlus>().Where(w => w.CountId == item.CountId & w.ItemNumber == item.ItemNumber).Any();
        }

        public CountDetailPlus CountItem(string countId, string itemNumber)
        {
            // Blank keys throw instead of returning null. Only a well-formed key that matches no
            // row gives null.
            if (countId.Length == 0)
            {
                throw new Exception("Get Count Item error: countID is blank");
            }
            if (itemNumber.Length == 0)
            {
                throw new Exception("Get Count Item error: Item Number is blank");
            }
            return dbSync.Table<CountDetailPlus>().Where(w => w.CountId == countId & w.ItemNumber == itemNumber).FirstOrDefault();
        }

        public List<CountDetailPlus> CountItems(string countId)
        {
            if (countId.Length == 0)
            {
                // An empty countId returns all count detail rows, regardless of CountId.
                return dbSync.Table<CountDetailPlus>().ToList();
            }
            return dbSync.Table<CountDetailPlus>().Where(w => w.CountId == countId).ToList();
        }

        public bool DeleteCountDetailItem(CountDetailPlus item)
        {
            try
            {
                if (item == null)
                {
                    throw new Exception("Count Item is null");
                }
                // The stored row is looked up by its key and deleted, rather than the passed
                // object. The delete therefore uses the stored row's primary key.
                CountDetailPlus foundItem = this.CountItem(item.CountId, item.ItemNumber);
                // A row that does not exist is not an error, and the method still returns true.
                if (foundItem != null)
                {
                    if (!this.Delete(foundItem))
                    {
                        throw new Exception("Unable to delete inventory item");
                    }
                }


            }
            catch (Exception error)
            {
                throw new Exception("Cannot delete Item " + item.Label + " " + error.Message);
            }

            return true;
        }

        public InventoryItemPlus GetInventoryItem(string itemnumber)
        {
            try
            {
                // An empty item number returns null. Otherwise the lookup goes by item number,
                // which throws when no row exists, and that is rewrapped here.
                if (itemnumber.Length == 0)
                {
                    return null;
                }
                // First throws when no row matches, and that error is rewrapped with the "Cannot
                // get Item" prefix.
                return dbSync.Table<InventoryItemPlus>().Where(f => f.ItemNumber == itemnumber).First();

            }
            catch (Exception error)
            {
                throw new Exception("Cannot get Item " + error.Message);
            }
        }

        public List<InventoryItemPlus> InventoryItems(string countId)
        {
            if (countId.Length == 0)
            {
                // An empty countId returns every inventory item. Otherwise countId is compared
                // with the GroupID column.
                return this.SelectAll<InventoryItemPlus>();
            }
            return this.Select<InventoryItemPlus>(f => f.GroupID == countId).ToList();
        }

        public bool AddorUpdateInventoryItem(InventoryItemPlus invItem)
        {
            try
            {
                if (invItem == null)
                {
                    throw new Exception("Inv Item is null");
                }
                // There should only be one pricelist Item. Old ones are deleted before a new one is added.
                var checkForExisting = dbSync.Table<InventoryItemPlus>().Where(f => f.ItemNumber == invItem.ItemNumber).FirstOrDefault();
                if (checkForExisting != null)
                {
                    // DeleteInventoryItem throws unless exactly one row was deleted, and that
                    // aborts the add.
                    DeleteInventoryItem(checkForExisting);
                }
                // sqlite-net returns the number of rows inserted. Anything other than 1 is treated
                // as a failure.
                int ItemAddedResult = dbSync.Insert(invItem);
                if (ItemAddedResult != 1)
                {
                    throw new Exception("Unable to add inventory item " + invItem.Label);
                }

            }
            catch (Exception error)
            {
                throw new Exception("Cannot add Item " + invItem.Label + " " + error.Message);
            }
            // This returns true after a successful insert. Failures are reported by
            // exceptions.
            return true;
        }

        public bool DeleteInventoryItem(InventoryItemPlus item)
        {
            try
            {
                if (item == null)
                {
                    throw new Exception("Inv Item is null");
                }
                // The stored row is found by ItemNumber, and its ID is then used as the primary
                // key for the delete.
                InventoryItemPlus storedItem = dbSync.Table<InventoryItemPlus>().Where(w => w.ItemNumber == item.ItemNumber).FirstOrDefault();

                // Delete<T>(key) removes the row whose primary key equals storedItem.ID and
                // returns the count removed.
                int deleteResult = dbSync.Delete<InventoryItemPlus>(storedItem.ID);
                if (deleteResult != 1)
                {
                    throw new Exception("Unable to delete inventory item");
                }

            }
            catch (Exception error)
            {
                throw new Exception("Cannot add Item " + item.Label + " " + error.Message);
            }

            return true;
        }

        /// <summary>
        /// Save a buyguideline to the database
        /// </summary>
        public bool AddorUpdateBuyGuideLine(BuyGuideLine bgLine)
        {
            try
            {
                if (bgLine == null)
                {
                    throw new Exception("bgLine is null");
                }
                // Existing lines are matched on ItemNumber only.
                var checkForExisting = dbSync.Table<BuyGuideLine>().Where(f => f.ItemNumber == bgLine.ItemNumber).FirstOrDefault();
                if (checkForExisting != null)
                {
                    // The stored line is removed through Delete<BuyGuideLine>, with the ItemNumber
                    // value passed as the key, before the new line is inserted.
                    dbSync.Delete<BuyGuideLine>(checkForExisting.ItemNumber);
                }
                int ItemAddedResult = dbSync.Insert(bgLine);
                if (ItemAddedResult != 1)
                {
                    throw new Exception("Unable to add bgline " + bgLine.ItemNumber);
                }

            }
            catch (Exception error)
            {
                throw new Exception("Cannot add buyguide Item " + bgLine.ItemNumber + " " + error.Message);
            }
            // As with inventory items, success returns true, and failure throws.
            return true;
        }

        /// <summary>
        /// Gets a buyguideline from the database.
        /// </summary>
        public BuyGuideLine GetBuyGuideLine(string itemNumber)
        {
            try
            {
                // A null item number throws, but the catch below rewraps it as a plain Exception.
                // An empty one returns null.
                if (itemNumber == null)
                {
                    throw new ArgumentNullException(nameof(itemNumber));
                }

                if (itemNumber.Length == 0)
                {
                    return null;
                }

                // Two lookups are tried. For " 1234 " the first query looks for "1234"; if nothing
                // matches, it retries with "1234 " (one trailing space).
                string searchText = itemNumber.Trim();

                var lines = dbSync.Table<BuyGuideLine>().Where(w => w.ItemNumber == searchText).ToList();

                if (lines.Count == 0)
                {
                    searchText = searchText + " ";
                    lines = dbSync.Table<BuyGuideLine>().Where(w => w.ItemNumber == searchText).ToList();
                }

                if (lines.Count > 0)
                {
                    // When several lines share the item number, the first one returned by the
                    // query wins.
                    return lines[0];
                }

                return null;

            }
            catch (Exception error)
            {
                throw new Exception("Cannot get buyguide line " + error.Message);
            }

        }

        public int GetBuyGuideLinesCount()
        {
            try
            {
                return dbSync.Table<BuyGuideLine>().Count();

            }
            catch (Exception error)
            {
                throw new Exception("Cannot get buyguide line count " + error.Message);
            }
        }

        public int DeleteBuyGuide()
        {
            try
            {
                // Returns the number of buy guide rows removed.
                return dbSync.DeleteAll<BuyGuideLine>();
            }
            catch (Exception error)
            {
                throw new Exception("Cannot delete buyguide " + error.Message);
            }
        }

        /// <summary>
        /// Each read of this property runs a full table query and builds a new list.
        /// </summary>
        public List<BuyGuideLine> BuyGuideLines => dbSync.Table<BuyGuideLine>().ToList();

        public List<PalmSession> PalmSessions()
        {
            // Sessions are sorted by GroupID. Each session then gets two extra count queries, so 5
            // sessions cost 1 + 10 queries.
            var items = dbSync.Table<PalmSession>().OrderBy(o => o.GroupID).ToList();
            foreach (var item in items)
            {
                // count how many items 
                item.ItemsCount = this.PalmItemCount(item.PalmID);
                item.ItemsScanned = this.PalmItemsScannedCount(item.PalmID);

            }
            return items;
        }

        /// <summary>
        /// Palm sessions filtered by groupID and vendor guid
        /// </summary>
        public List<PalmSession> PalmSessions(string groupID, string vendorGuid)
        {
            // Both GroupID and VendorGuid must match, and the results are sorted by TimeStamp.
            // Only ItemsCount is filled in here, not ItemsScanned.
            var sessions = dbSync.Table<PalmSession>().Where(w => w.GroupID == groupID && w.VendorGuid == vendorGuid).OrderBy(o => o.TimeStamp).ToList();
            foreach (var item in sessions)
            {
                // count how many items 
                item.ItemsCount = this.PalmItemCount(item.PalmID);
            }
            return sessions;
        }

        public int PalmSessionExists(int palmId)
        {
            // Returns the number of sessions with this PalmID rather than a bool. 0 means none
            // exist.
            return dbSync.Table<PalmSession>().Count(f => f.PalmID == palmId);
        }

        public PalmSession PalmSession(int palmID)
        {
            return dbSync.Table<PalmSession>().Where(f => f.PalmID == palmID).FirstOrDefault();
        }

        public int AddPalmSession(PalmSession psession)
        {
            // Returns the number of rows inserted.
            return dbSync.Insert(psession);
        }

        public int UpdatePalmSession(PalmSession psession)
        {
            return dbSync.Update(psession);
        }

        public bool DeletePalmSession(PalmSession psession)
        {
            int deleteResult;
            // Deletes by the session's ID as the primary key. The result is true only when exactly
            // one row was removed.
            deleteResult = dbSync.Delete<PalmSession>(psession.ID);
            return deleteResult == 1;
        }

        /// <summary>
        /// Return a palm item.
        /// </summary>
        public PalmItem PalmItem(string itemNumber, int palmID)
        {
            // ItemNumber plus PalmID identify a palm item. Local flags are reset on the loaded
            // object before it is returned, and null is returned when nothing matches.
            var item = dbSync.Table<PalmItem>().Where(f => f.ItemNumber == itemNumber & f.PalmID == palmID).FirstOrDefault();
            if (item != null)
            {
                item.ResetLocalFlags();
            }
            return item;
        }

        /// <summary>
        /// How many palm items there are for a palmId.
        /// </summary>
        public int PalmItemCount(int palmID)
        {
            return dbSync.Table<PalmItem>().Count(w => w.PalmID == palmID);
        }

        /// <summary>
        /// How many palm items in a list are scanned for a palmId.
        /// </summary>
        public int PalmItemsScannedCount(int palmID)
        {
            // Counts only the rows for this PalmID whose Scanned column is true.
            return dbSync.Table<PalmItem>().Count(w => w.PalmID == palmID & w.Scanned == true);
        }

        public List<PalmItem> PalmItems(int palmID)
        {
            List<PalmItem> items = new List<PalmItem>();
            // The query result replaces the empty list created on the line above.
            items = dbSync.Table<PalmItem>().Where(w => w.PalmID == palmID).ToList();
            // Reset all local flags before passing it back
            foreach (PalmItem item in items)
            {
                item.ResetLocalFlags();
            }
            return items;
        }

        public List<PalmItem> PalmItems()
        {
            var items = dbSync.Table<PalmItem>().ToList();
            foreach (PalmItem item in items)
            {
                item.ResetLocalFlags();
            }
            return items;
        }


        /// <summary>
        /// Single palm item add.
        /// </summary>
        public bool AddPalmItem(PalmItem palmItem)
        {
            try
            {
                if (palmItem == null)
                {
                    throw new Exception("Palm Item is null");
                }
                // A duplicate key throws "Already exists." rather than overwriting the stored row.
                PalmItem foundItem = this.PalmItem(palmItem.ItemNumber, palmItem.PalmID);
                if (foundItem != null)
                {
                    throw new Exception("Already exists.");
                }
                // The timestamp is set to local time just before the insert, so it overwrites any
                // caller-supplied value.
                palmItem.DateStamp = DateTime.Now;
                int insertResult = dbSync.Insert(palmItem);
                if (insertResult != 1)
                {
                    throw new Exception("Add failed");
                }
                else
                {
                    // Flags are reset only after a successful single-row insert.
                    palmItem.ResetLocalFlags();
                }
            }

            catch (Exception error)
            {
                // Unlike most wrappers in this class, this keeps the original error as
                // InnerException.
                throw new Exception("Add local Palm item Error:" + palmItem.Label, error);
            }

            return true;
        }

        public bool AddorUpdatePalmItem(PalmItem palmItem)
        {
            if (palmItem == null)
            {
                throw new Exception("Palm Item is null");
            }

            bool result = false;
            bool addNew = false;
            bool updateExisting = false;
            // Chooses one of three outcomes: add when no row exists, replace when the values
            // differ, or do nothing when they match.
            PalmItem existingItem = this.PalmItem(palmItem.ItemNumber, palmItem.PalmID);

            // if item doesn't exist, add it
            if (existingItem == null)
            {
                addNew = true;
            }
            else
            {
                // A replace is needed only when Qty, ScanOrder or Scanned differ. A stored Qty of
                // 2 against an incoming 3 forces a replace; identical values write nothing.
                updateExisting = !(existingItem.Qty == palmItem.Qty & existingItem.ScanOrder == palmItem.ScanOrder & existingItem.Scanned == palmItem.Scanned);
            }

            // if item exists, delete and add
            try
            {
                // The delete and the re-add run in one transaction, so a replace either completes
                // or is rolled back together.
                dbSync.BeginTransaction();
                if (updateExisting)
                {
                    // With ifExist false, the delete throws if the row has disappeared since the
                    // lookup above, and that triggers the rollback.
                    DeletePalmItem(existingItem, false);
                }

                if (addNew | updateExisting)
                {
                    result = AddPalmItem(palmItem);
                }

                // Commits after a successful add or replace, and also in the no-change case, where
                // the transaction contains no writes.
                if (result || !(addNew | updateExisting))
                {
                    dbSync.Commit();
                }
                // The no-change case counts as success.
                if (!(addNew | updateExisting))
                {
                    result = true;
                }
            }
            catch (Exception error)
            {
                // Any failure in the delete or the add rolls back the transaction before the error
                // is rethrown with the cause as InnerException.
                dbSync.Rollback();
                throw new Exception("Unable to Add/Update palm item in sqlite ", error);
            }
            // The incoming object's flags are reset on every successful path, including the
            // no-change path.
            palmItem.ResetLocalFlags();
            return result;
        }

        /// <summary>
        /// Delete a palm item based on itemnumber and palmID
        /// </summary>
        public bool DeletePalmItem(PalmItem palmItem, bool ifExist)
        {

            int deleteResult;
            try
            {
                if (palmItem == null)
                {
                    throw new Exception("Palm Item is null");
                }
                // The stored row is found by ItemNumber and PalmID, then deleted by its
                // PalmItemLocalID primary key.
                PalmItem item = dbSync.Table<PalmItem>().Where(f => f.ItemNumber == palmItem.ItemNumber & f.PalmID == palmItem.PalmID).FirstOrDefault();
                if (item != null)
                {
                    deleteResult = dbSync.Delete<PalmItem>(item.PalmItemLocalID);
                    if (deleteResult != 1)
                    {
                        throw new Exception("not deleted");
                    }
                }
                else if (!ifExist)
                {
                    // Reached only when no row matched and ifExist is false. With ifExist true, a
                    // missing row is accepted and the method returns true.
                    throw new Exception("does not exist.");
                }
                palmItem.ResetLocalFlags();
            }
            catch (Exception error)
            {
                throw new Exception("Del Palm item Error: " + palmItem.Label + " " + error.Message);
            }

            return true;

        }

        public bool DeletePalmItems(int palmID, string ItemNumber)
        {
            // Loads every item for the palm session, filters by ItemNumber in memory, and deletes
            // each match with its own statement. It always returns true.
            List<PalmItem> toBeDeletedList = PalmItems(palmID).Where(w => w.ItemNumber == ItemNumber).ToList();
            if (toBeDeletedList.Count > 0)
            {
                foreach (PalmItem row in toBeDeletedList)
                {
                    dbSync.Delete(row);
                }
            }
            return true;
        }

        public bool DeletePalmItems(int palmID)
        {
            // Deletes each row of the session one by one. It returns true even when the session
            // has no items.
            List<PalmItem> toBeDeletedList = PalmItems(palmID);
            if (toBeDeletedList.Count > 0)
            {
                foreach (PalmItem row in toBeDeletedList)
                {
                    dbSync.Delete(row);
                }
            }
            return true;
        }

        public int DeleteAllPalmItems()
        {
            // Returns the number of palm item rows removed.
            return dbSync.DeleteAll<PalmItem>();
        }

        public List<VendorSummary> VendorSummaries()
        {
            return dbSync.Table<VendorSummary>().ToList();
        }

        /// <summary>
        /// Creates an order summary object (not a database order)
        /// </summary>
        /// <param name="vGuid">Vendor guid, pass an empty string to get all orders and their vendor guids.</param>
        public List<OrderSummary> OrderSummariesForVendor(string vGuid)
        {
            List<OrderSummary> oSummaries = new List<OrderSummary>();
            List<string> pOList = new List<string>();
            // Only an exact empty string selects all orders.
            if (vGuid == string.Empty)
            {
                // Gives one entry per distinct PO number, and each becomes one OrderSummary.
                pOList = dbSync.Table<Order>().Select(s => s.Pono).Distinct().ToList();
            }
            else
            {
                pOList = dbSync.Table<Order>().Where(w => w.VguidString == vGuid).Select(s => s.Pono).Distinct().ToList();
            }

            foreach (string po in pOList)
            {
                OrderSummary os = new OrderSummary();
                os.PONo = po;
                // This per-PO query filters only by PO number, so NumberOfLines counts every order
                // row with that PO, whatever its vendor. The vendor and status fields come from
                // the first row.
                var items = dbSync.Table<Order>().Where(s => s.Pono == po).ToList();
                Guid theguid = System.Guid.Empty;
                // An unparsable guid string leaves Guid.Empty. For example, "abc" gives a
                // VendorGuid of all zeros.
                Guid.TryParse(items[0].VguidString, out theguid);
                os.VendorGuid = theguid;
                os.VendorID = items[0].VendorID;
                os.VendorName = items[0].VendorName;
                os.StatusType = items[0].StatusType;
                os.NumberOfLines = items.Count;
                oSummaries.Add(os);
            }

            return oSummaries;
        }

        public List<VendorSummary> VendorSummariesForOrderStatus(OrderStatusType statusType)
        {
            List<VendorSummary> vendorSummaryForOrderStatus = new List<VendorSummary>();

            try
            {

                // The enum is compared as an integer with the Statusty column.
                var orders = dbSync.Table<Order>().Where(x => x.Statusty == (int)statusType).ToList();

                List<string> guids = new List<string>();

                // Each vendor guid appears once, however many of its orders match the status.
                guids = orders.Select(x => x.VguidString).Distinct().ToList();


                var summaries = VendorSummaries();


                foreach (string g in guids)
                {
                    // Summaries are matched by guid string. A vendor with orders but no stored
                    // summary gets a placeholder named "No info, offline".
                    VendorSummary foundSummary = summaries.FirstOrDefault(f => f.VendorGuid == g);
                    if (foundSummary == null)
                    {
                        foundSummary = new VendorSummary();
                        foundSummary.VendorGuid = g;
                        foundSummary.VendorName = "No info, offline";
                    }
                    vendorSummaryForOrderStatus.Add(foundSummary);
                }

            }
            catch (Exception error)
            {

                // Errors are only reported, so callers receive whatever was built before the
                // failure, possibly an empty list.
                UpdateStatusMessage("Error:" + error.Message);
            }

            return vendorSummaryForOrderStatus;
        }

        /// <summary>
        /// Save vendor data for later grouping by vendor.
        /// </summary>
        public bool AddorUpdateVendorSummary(VendorSummary vSummary)
        {
            if (vSummary == null)
            {
                throw new ArgumentNullException(nameof(vSummary));
            }

            // Vendor summaries are keyed by VendorGuid, and at most one row per guid is expected.
            var exists = dbSync.Table<VendorSummary>().Where(w => w.VendorGuid == vSummary.VendorGuid).FirstOrDefault();
            if (exists == null)
            {
                // The insert result is not checked, and this path always returns true.
                exists = this.Insert(vSummary);
                return true;
            }
            else
            {
                // The stored row's primary key is copied in so that the update targets that row.
                vSummary.SQLVendorID = exists.SQLVendorID;
                // The generic Update returns null unless exactly one row changed, which gives
                // false here.
                return this.Update(vSummary) != null;
            }
        }

        public int DeleteAllVendorSummaries()
        {
            return dbSync.DeleteAll<VendorSummary>();
        }

        public List<string> GetVGUids()
        {
            // Gives each vendor guid that appears on any order, once.
            return dbSync.Table<Order>().Select(s => s.VguidString).Distinct().ToList();
        }

        /// <summary>
        /// Gets a list of orders.
        /// </summary>
        /// <param name="vGUID">Optional vendor guid. The vendor guid is discovered from the GetVGUids method. Pass an empty string to get all orders.</param>
        public List<Order> GetOrders(string vGUID = "")
        {
            // With the default empty string, every order is returned, whatever its vendor.
            if (vGUID != string.Empty)
            {

                return dbSync.Table<Order>().Where(f => f.VguidString == vGUID).ToList();
            }
            else
            {
                return dbSync.Table<Order>().ToList();
            }

        }

        public List<Order> GetOrdersForGroup(string vGUID, string groupID)
        {
            // Vendor guid and group ID must both match.
            return dbSync.Table<Order>().Where(f => f.VguidString == vGUID & f.Groupid == groupID).ToList();
        }

        public List<Order> GetOrders(string vGUID, string PONO)
        {
            return dbSync.Table<Order>().Where(f => f.VguidString == vGUID & f.Pono == PONO).ToList();
        }

        public Order GetOrderInGroup(string vGUID, string groupID, string itemNumber, string promoId)
        {

            try
            {
                // All four fields must match. Errors give null: a NullReferenceException silently,
                // and any other exception after a status message.
                return dbSync.Table<Order>().Where(f => f.VguidString == vGUID & f.Groupid == groupID & f.ItemNumber == itemNumber & f.Promoid == promoId).FirstOrDefault();

            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (Exception error)
            {
                this.UpdateStatusMessage("ERR:" + error.Message);
                return null;
            }

        }

        /// <summary>
        /// Checks an internal order Id.
        /// </summary>
        public bool OrderExistsForCPOrderId(int id)
        {
            // Matches on OrderId, which is separate from the local SQLite key SQLOrderId.
            return dbSync.Table<Order>().Any(f => f.OrderId == id);
        }

        /// <summary>
        ///  Checks an sqlite local id.
        /// </summary>
        public bool OrderExistsForSQLiteId(int id)
        {
            return dbSync.Table<Order>().Any(f => f.SQLOrderId == id);
        }

        /// <summary>
        /// Checks for a matching order unique but not the primary order id..
        /// </summary>
        public bool OrderExistsByProperties(Order order)
        {
            return GetOrder(order.VguidString, order.Pono, order.ItemNumber, order.Promoid) != null;
        }

        public Order ExistingOrder(Order order)
        {
            Order foundOrder = null;
            // A SQLOrderId of 0 means the order has no local key yet, so the four business fields
            // are used for the lookup instead.
            if (order.SQLOrderId == 0)
            {
                foundOrder = this.GetOrder(
                    order.VguidString,
                    order.Pono,
                    order.ItemNumber,
                    order.Promoid);
            }
            else
            {
                foundOrder = this.GetOrder(order.SQLOrderId);
            }

            return foundOrder;
        }

        public Order GetOrder(int sqlOrderId)
        {
            // Looks up by the local primary key and returns null when no row has it.
            return dbSync.Table<Order>().Where(f => f.SQLOrderId == sqlOrderId).FirstOrDefault();
        }

        public Order GetOrder(string vGUID, string PONO, string itemNumber, string promoId)
        {
            try
            {
                // Every order is loaded and the filter runs in memory, so the comparisons use C#
                // string equality, where two nulls count as equal.
                var orders = dbSync.Table<Order>().ToList();
                return orders.Where(f => f.VguidString == vGUID & f.Pono == PONO & f.ItemNumber == itemNumber & f.Promoid == promoId).FirstOrDefault();

            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (Exception error)
            {
                this.UpdateStatusMessage("ERR:" + error.Message);
                return null;
            }

        }



        /// <summary>
        /// Save an incoming order. If the order exists update, otherwise add it. The duplicate checks are on 
        /// vendor, po, itemnumber and promo id. 
        /// </summary>
        public bool AddorUpdateOrder(Order order)
        {
            if (order == null) { throw new Exception("Order is null"); }

            Order existingOrder = null;

            // A positive local id whose row no longer exists resets the order to an unsaved new
            // one: the flag is set and the id goes back to 0.
            if (order.SQLOrderId > 0)
            {
                existingOrder = this.GetOrder(order.SQLOrderId);
                if (existingOrder == null)
                {
                    order.ThereAreLocallyUnsavedChanges = true;
                    order.SQLOrderId = 0;
                }
            }

            // Only orders flagged as unsaved are written. An unflagged order is left alone, and
            // the method returns true.
            if (order.ThereAreLocallyUnsavedChanges)
            {
                existingOrder = this.GetOrder(order.VguidString, order.Pono, order.ItemNumber, order.Promoid);
                if (existingOrder == null)
                {
                    // New!
                    order.ThereAreLocallyUnsavedChanges = this.Insert(order) == null;
                }
                else
                {
                    // The stored row takes the incoming quantity and promo id, and the incoming
                    // order takes the stored row's key.
                    order.SQLOrderId = existingOrder.SQLOrderId;
                    existingOrder.QtyOrder = order.QtyOrder;
                    existingOrder.Promoid = order.Promoid;
                    // The update runs only when the stored row carries its own unsaved flag.
                    // Otherwise the incoming order stays flagged and the method returns false.
                    if (existingOrder.ThereAreLocallyUnsavedChanges)
                    {
                        order.ThereAreLocallyUnsavedChanges = this.Update(existingOrder) == null;
                    }
                }
            }

            // true means nothing remains unsaved for this order.
            return !order.ThereAreLocallyUnsavedChanges;
        }

        public bool DeleteOrderByID(Order order)
        {
            // sqlite-net deletes by the primary key of the passed object. true means exactly one
            // row was removed.
            int deleteResult = dbSync.Delete(order);
            return deleteResult == 1;
        }

        /// <summary>
        /// Deletes an order using vguid, pono, itemnumber and promo. Or sqlid.
        /// </summary>
        public bool DeleteOrderMatchUniqueOrId(Order order)
        {
            try
            {
                if (order == null)
                {
                    throw new Exception("Order is null");
                }
                // ExistingOrder searches by SQLOrderId, or by the business fields when that id is
                // 0. No match still returns true.
                Order foundOrder = this.ExistingOrder(order);

                if (foundOrder != null)
                {
                    if (!this.Delete(foundOrder))
                    {
                        throw new Exception("Delete Failed");
                    }
                }

                return true;

            }
            catch (Exception error)
            {
                throw new Exception("Delete local Order Error:" + order.LabelLine1 + " " + error.Message);
            }
        }

        /// <summary>
        /// Generic Insert.
        /// </summary>
        public T Insert<T>(T model)
        {
            // Returns the same model on a single-row insert, and default(T) otherwise (null for
            // classes). Several callers test for that null.
            int rows = dbSync.Insert(model);
            if (rows == 1)
            {
                return model;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Generic Update.
        /// </summary>
        public T Update<T>(T model)
        {
            int rows = dbSync.Update(model);
            if (rows == 1)
            {
                return model;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Generic Delete.
        /// </summary>
        public bool Delete<T>(T model)
        {
            // true only when exactly one row was deleted by the model's primary key.
            return dbSync.Delete(model).Equals(1);
        }

        /// <summary>
        /// Generic Delete
        /// </summary>
        public bool Delete<T>(int id)
        {
            // The mapping for T tells sqlite-net which table and primary key column the id refers
            // to.
            TableMapping mapping = dbSync.GetMapping(typeof(T));
            return dbSync.Delete(id, mapping).Equals(1);
        }

        /// <summary>
        /// Generic select.
        /// </summary>
        public T Select<T>(object pk) where T : new()
        {
            // sqlite-net's Get throws when no row has this key, unlike Find, which returns null.
            return dbSync.Get<T>(pk);
        }

        /// <summary>
        /// Generic select all.
        /// </summary>
        public List<T> SelectAll<T>() where T : new()
        {
            // Queries the whole table through the shared connection, the same as
            // dbSync.Table<T>().
            return new TableQuery<T>(dbSync).ToList();
        }

        /// <summary>
        /// Generic select with predicate.
        /// </summary>
        public List<T> Select<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new()
        {
            // The predicate is translated into the SQL WHERE clause by sqlite-net.
            return new TableQuery<T>(dbSync).Where(predicate).ToList();
        }

        public void UpdateStatusMessage(string message)
        {

            // Handlers run synchronously on the calling thread. With no handler attached, the call
            // does nothing.
            UpdateStatusEvent?.Invoke(message);
        }

        public void UpdateProgressPercent(int percent)
        {

            ProgressPercent?.Invoke(percent);
        }
    }
}
