/*
 * Gives each derived repository its own lazily opened SQLite connection to a database file in the
 * local application data folder.
 */
using SQLite;
using System;

namespace LanvaTix.Data
{
    public class BaseRepo
    {
        private string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private SQLiteAsyncConnection _connection;
        public string DBName { get; set; } = "InventoryDB.db3";

        private string fullPath { get { return Path.Combine(basePath, DBName); } }
        protected SQLiteAsyncConnection connection {
            get
            {
                // Opened once per instance from the current DBName; changing DBName after this
                // does not reopen it.
                _connection ??= new SQLiteAsyncConnection(fullPath, true);
                return _connection;
            }
        }

    }
}
