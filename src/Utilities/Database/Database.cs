/*
 * Keeps one SQLiteAsyncConnection to a database file in the selected PLC's directory and offers
 * async read, save and delete calls over five tables. CreateDB must run first. It opens the
 * connection and, only when the file is not found, creates the tables and seeds address and QR
 * rows from CSV files. It then loads the setting and data-view JSON into ClickPLC.SelectedPLC.
 * Most wrappers hold a static lock only while starting a query and return its task unawaited. Save
 * methods insert when ID is 0 and update otherwise; QR history and Recently saves trim their table
 * first to keep it bounded.
 */
using RemotePLC.Models;
using RemotePLC.Models.SQLite;
using SQLite;
namespace RemotePLC.Utilities.Database
{
    public class Database
    {
        /// <summary>
        /// Static, so one lock is shared by every Database instance. Because the guarded methods
        /// return the task without awaiting it, the lock orders only the starting of queries, not
        /// their completion.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until CreateDB assigns it; the methods below dereference it without a null check.
        /// </summary>
        private SQLiteAsyncConnection database;
        public const string DB_NAME = "RemotePLC.sqlite";
        public const string ANDROID_DB_PATH = "/storage/emulated/0/RemotePLCDB/";
        /// <summary>
        /// Bound used by DeleteQRHistoryListExceed: once 49 or more history rows exist, each save
        /// first removes one.
        /// </summary>
        public const int DISPLAY_MAX_QR_HISTORY_SCAN_COUNT = 49;
        /// <summary>
        /// Per-account bound applied by DeleteRecentlyTblData; the count is filtered by
        /// AccountName, so each account is limited on its own.
        /// </summary>
        public const int RECENTLY_MAX_TBL_COUNT = 10;

        
        /// <summary>
        /// Returns the platform's local application data folder with a "/" appended, so a file name
        /// can be concatenated directly.
        /// </summary>
        public static string PLCDataDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/";
        }

        
        public Database()
        {
        }
        /// <summary>
        /// Requires ClickPLC.SelectedPLC to be set with a DirectoryPath. Seeding and the JSON reads
        /// both fill fields on that object, which is the state other code reads after this call.
        /// </summary>
        public async Task CreateDB()
        {

            try
            {
                var directoryPath = ClickPLC.SelectedPLC.DirectoryPath;
                // Creates the directory when it is missing, so SQLite can create the file inside
                // it.
                if (!System.IO.Directory.Exists(directoryPath)) System.IO.Directory.CreateDirectory(directoryPath);

                // ReadWrite with Create lets SQLite create the file when it is absent; SharedCache
                // lets connections to the same file share one cache.
                database = new SQLiteAsyncConnection(Path.Combine(directoryPath, Database.DB_NAME), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

                // Tables are created and seeded only when the file is not found at this point; an
                // existing file is used with whatever tables and rows it holds.
                if (!File.Exists(Path.Combine(directoryPath, Database.DB_NAME)))
                {
                    if (CreateLocalTablesAsync(database))
                    {
                        ClickPLC.SelectedPLC.addressTable = HelperFunc.ReadAddressTableCsv(ClickPLC.SelectedPLC.DirectoryPath);
                        // InsertAllAsync reports how many rows it inserted. Any shortfall against
                        // the list size, for example 118 of 120, aborts CreateDB through the catch
                        // below.
                        if (await SaveAllAddressAsync(ClickPLC.SelectedPLC.addressTable) != ClickPLC.SelectedPLC.addressTable.Count)
                        {
                            throw new Exception("Failed to add Address Table to Database.");
                        }
                        ClickPLC.SelectedPLC.qrData = HelperFunc.ReadQrCsv(ClickPLC.SelectedPLC.DirectoryPath);
                        // The QR CSV result may be null, in which case QR seeding is skipped
                        // instead of failing.
                        if (ClickPLC.SelectedPLC.qrData != null)
                        {
                            if (await SaveAllQRAsync(ClickPLC.SelectedPLC.qrData) != ClickPLC.SelectedPLC.qrData.Count)
                            {
                                throw new Exception("Failed to add QR Data to Database.");
                            }
                        }
                    }
                }

                //Read remote plc seeting
                ClickPLC.SelectedPLC.remotePLCSettingJson = HelperFunc.ReadRemotePLCSettingJson(ClickPLC.SelectedPLC.DirectoryPath);
                // Both JSON files are read on every call, whether or not the database was just
                // created.
                ClickPLC.SelectedPLC.dataViewJson = HelperFunc.ReadDataViewJson(ClickPLC.SelectedPLC.DirectoryPath);
            }
            catch (Exception ex)
            {
                // Every failure surfaces as a plain Exception whose message is this prefix plus
                // the inner message; the original exception is not attached as InnerException.
                throw new Exception("Database:CreateDB failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Runs synchronously despite the name. It blocks on each CreateTableAsync with Wait(), in
        /// order, so failures arrive as an AggregateException whose message is wrapped and
        /// rethrown. It returns true or throws, never false.
        /// </summary>
        public bool CreateLocalTablesAsync(SQLiteAsyncConnection db)
        {
            try
            {
                db.CreateTableAsync<DataViewAddressSQLite>().Wait();
                db.CreateTableAsync<QRDataSQLite>().Wait();
                db.CreateTableAsync<ErrorLog>().Wait();
                db.CreateTableAsync<QRHistorySQLite>().Wait();
                db.CreateTableAsync<Recently>().Wait();
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Database:CreateLocalTablesAsync failed. " + ex.Message);
            }
        }
        /// <summary>
        /// Builds an entry stamped with local time and the current account, then starts
        /// SaveRecentlyAsync without awaiting it. This method returns before the trim and insert
        /// finish, and their result is discarded.
        /// </summary>
        public void AddToRecently(string recentmodule, string recentitem)
        {
            Recently recently = new()
            {
                RecentModule = recentmodule,
                RecentItem = recentitem,
                _Timestamp = DateTime.Now,
                AccountName = ClickPLC.SelectedPLC.AccountName
            };
            SaveRecentlyAsync(recently);
        }
        /// <summary>
        /// CloseAsync is started but not awaited, so the connection may still be closing when this
        /// returns.
        /// </summary>
        public void DBClose()
        {
            lock (_lock)
            {
                database.CloseAsync();
            }
        }
        #region PLC

        public Task<List<DataViewAddressSQLite>> GetDataAsync()
        {
            lock (_lock)
            {
                return database.Table<DataViewAddressSQLite>().ToListAsync();
            }
        }

        /// <summary>
        /// Finds the first row whose AddrKey equals the key; the task yields null when none
        /// matches. The catch sees only exceptions thrown while building the query. In that case
        /// the method returns a null Task reference rather than a task, so callers must check
        /// before awaiting.
        /// </summary>
        public Task<DataViewAddressSQLite> GetAddressAsync(double addrkey)
        {
            try
            {
                lock (_lock)
                {
                    return database.Table<DataViewAddressSQLite>().Where(i => i.AddrKey == addrkey).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Database::GetAddressAsync(double) failed. " + ex.Message, "");
            }
            return null;
        }

        /// <summary>
        /// Same lookup for an int key, compared against the same AddrKey column.
        /// </summary>
        public Task<DataViewAddressSQLite> GetAddressAsync(int addrkey)
        {
            try
            {
                lock (_lock)
                {
                    return database.Table<DataViewAddressSQLite>().Where(i => i.AddrKey == addrkey).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("Database::GetAddressAsync(int) failed. " + ex.Message, "");
            }
            return null;
        }

        /// <summary>
        /// ID 0 marks a row not yet stored, so it is inserted; any other ID updates the row with
        /// that primary key. The task yields the affected row count.
        /// </summary>
        public Task<int> SaveAddressAsync(DataViewAddressSQLite address)
        {
            lock (_lock)
            {
                if (address.ID != 0)
                {
                    return database.UpdateAsync(address);
                }
                else
                {
                    return database.InsertAsync(address);
                }
            }
        }
        /// <summary>
        /// Inserts every row without looking at IDs. With runInTransaction true, the whole batch
        /// runs in one transaction. CreateDB compares the returned count with the list size.
        /// </summary>
        public Task<int> SaveAllAddressAsync(List<DataViewAddressSQLite> addresses, bool runInTransaction = true)
        {
            lock (_lock)
            {
                return database.InsertAllAsync(addresses, runInTransaction);
            }
        }

        public Task<int> DeleteAddressAsync(DataViewAddressSQLite address)
        {
            lock (_lock)
            {
                return database.DeleteAsync(address);
            }
        }

        public Task<List<QRDataSQLite>> GetAllQRAsync()
        {
            lock (_lock)
            {
                return database.Table<QRDataSQLite>().ToListAsync();
            }
        }

        /// <summary>
        /// Counts without taking _lock, unlike the wrappers around it.
        /// </summary>
        public async Task<int> GetQRCountAsync()
        {
            return await database.Table<QRDataSQLite>().CountAsync();

        }

        /// <summary>
        /// Exact match on QRName; the task yields null when no row has that name.
        /// </summary>
        public Task<QRDataSQLite> GetQRAsync(string qrname)
        {
            lock (_lock)
            {
                return database.Table<QRDataSQLite>().Where(i => i.QRName == qrname).FirstOrDefaultAsync();
            }
        }

        public Task<int> SaveQRAsync(QRDataSQLite qr)
        {
            lock (_lock)
            {
                if (qr.ID != 0)
                {
                    return database.UpdateAsync(qr);
                }
                else
                {
                    return database.InsertAsync(qr);
                }
            }
        }
        public Task<int> SaveAllQRAsync(List<QRDataSQLite> QRs, bool runInTransaction = true)
        {
            lock (_lock)
            {
                return database.InsertAllAsync(QRs, runInTransaction);
            }
        }

        public Task<int> DeleteQRAsync(QRDataSQLite qr)
        {
            lock (_lock)
            {
                return database.DeleteAsync(qr);
            }
        }

        public Task<int> SaveErrorAsync(ErrorLog err)
        {
            lock (_lock)
            {
                if (err.ID != 0)
                {
                    return database.UpdateAsync(err);
                }
                else
                {
                    return database.InsertAsync(err);
                }
            }
        }

        #endregion

        #region QRHistory
        public Task<List<QRHistorySQLite>> GetAllQRHistoryAsync()
        {
            lock (_lock)
            {
                return database.Table<QRHistorySQLite>().ToListAsync();
            }
        }

        public async Task<int> GetQRHistoryCountAsync()
        {
            return await database.Table<QRHistorySQLite>().CountAsync();

        }

        /// <summary>
        /// Despite the parameter name, matches on ScanValue and yields the first such row, or null.
        /// </summary>
        public Task<QRHistorySQLite> GetQRHistoryAsync(string id)
        {
            lock (_lock)
            {
                return database.Table<QRHistorySQLite>().Where(i => i.ScanValue == id).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Trims the history before saving, on both the update and the insert path. Example: with
        /// 49 rows stored, the trim removes the lowest ID to leave 48, and the insert brings it
        /// back to 49. No lock is taken.
        /// </summary>
        public async Task<int> SaveQRHistoryAsync(QRHistorySQLite qrhistory)
        {
            await this.DeleteQRHistoryListExceed();
            if (qrhistory.ID != 0)
            {
                return await database.UpdateAsync(qrhistory);
            }
            else
            {
                return await database.InsertAsync(qrhistory);
            }
        }

        public Task<int> DeleteQRHistoryAsync(QRHistorySQLite qrhistory)
        {
            lock (_lock)
            {
                return database.DeleteAsync(qrhistory);
            }
        }

        /// <summary>
        /// Removes at most one row per call, the one with the smallest ID. Any error, including a
        /// failed count, is swallowed so the save still goes ahead.
        /// </summary>
        private async Task DeleteQRHistoryListExceed()
        {
            try
            {
                int qrcount = await database.Table<QRHistorySQLite>().CountAsync();
                if (qrcount >= DISPLAY_MAX_QR_HISTORY_SCAN_COUNT)
                {
                    string deleteQuery = "DELETE FROM QRHistorySQLite WHERE ID = (SELECT MIN(ID) FROM QRHistorySQLite)";
                    await database.ExecuteAsync(deleteQuery);
                }
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region Recently
        /// <summary>
        /// Returns the rows of every account; any AccountName filtering happens in the caller.
        /// </summary>
        public Task<List<Recently>> GetAllRecentlyAsync()
        {
            lock (_lock)
            {
                return database.Table<Recently>().ToListAsync();
            }
        }
        /// <summary>
        /// First drops the account's oldest row when it has 10 or more rows, then removes earlier
        /// copies of the same module and item. Saving the entry again then moves it to the newest
        /// place instead of listing it twice.
        /// </summary>
        private async Task DeleteRecentlyTblData(Recently recently)
        {
            try
            {
                string account = ClickPLC.SelectedPLC.AccountName ?? "";
                // Example: the account holds 10 entries, so the one with the lowest ID is deleted.
                // After the duplicate delete and the insert, the account is back at 10 or fewer.
                int recentlycount = await database.Table<Recently>().Where(r => r.AccountName == account).CountAsync();
                if (recentlycount >= RECENTLY_MAX_TBL_COUNT)
                {
                    // Both the count and MIN(ID) are taken over the current account's rows only.
                    string deleteQuery = "DELETE FROM Recently WHERE ID = (SELECT MIN(ID) FROM Recently WHERE AccountName = ?)";
                    await database.ExecuteAsync(deleteQuery, account);
                }
                //duplicate delete from current list
                var deleteduplicate = "DELETE FROM Recently WHERE RecentModule = ? AND RecentItem = ? AND AccountName = ?";
                // A null module or item is passed as an empty string, so it matches only rows
                // stored with an empty string, not rows holding NULL.
                await database.ExecuteAsync(deleteduplicate, recently.RecentModule ?? "", recently.RecentItem ?? "", account);
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Trims and removes duplicates first, then inserts when ID is 0 or updates otherwise,
        /// yielding the affected row count; no lock is taken.
        /// </summary>
        public async Task<int> SaveRecentlyAsync(Recently recently)
        {
            await this.DeleteRecentlyTblData(recently);
            if (recently.ID != 0)
            {
                return await database.UpdateAsync(recently);
            }
            else
            {
                return await database.InsertAsync(recently);
            }
        }
        /// <summary>
        /// Clears only the current account's entries, with a null account name matched as the empty
        /// string. Failures are logged, not thrown.
        /// </summary>
        public async Task DeleteAllRecentlyAsync()
        {
            try
            {
                var deleterecently = "DELETE FROM Recently WHERE AccountName = ?";
                await database.ExecuteAsync(deleterecently, ClickPLC.SelectedPLC.AccountName ?? "");
            }
            catch (System.Exception ex)
            {
                ErrorLogging.LogError("Database::DeleteAllRecentAsync failed. " + ex.Message, "");
            }
        }
        #endregion
    }
}
