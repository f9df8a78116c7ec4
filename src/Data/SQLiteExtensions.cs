/*
 * Runs raw SQL on a synchronous sqlite-net connection through the low-level SQLite3 statement API
 * and returns untyped results. Tables lists schema object names. CustomQuery steps through any
 * query's rows, picking a CLR type for each cell from its SQLite storage class and handing the
 * read to ReadCol. Both prepare a statement, step until Done, throw a SQLiteException on any other
 * step result, and finalize the statement in a finally block so it is released even when reading
 * fails.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace LanvaTix.Data
{
    public static class SQLiteExtensions
    {

        /// <summary>
        /// Reads the name column of sqlite_master, which holds every schema object, so indexes,
        /// views and triggers are listed along with tables.
        /// </summary>
        public static List<string> Tables(this SQLiteConnection connection)
        {
            var list = new List<string>();

            // Prepare2 throws if the SQL cannot be compiled, so at that point there is no
            // statement to finalize.
            var stmt = SQLite3.Prepare2(connection.Handle, "SELECT NAME from sqlite_master");
            try
            {
                var isDone = false;
                while (!isDone)
                {
                    // Each Step yields Row while rows remain and Done once they are exhausted. Any
                    // other code, such as a busy or error result, aborts with the connection's
                    // error message.
                    var r = SQLite3.Step(stmt);
                    if (r == SQLite3.Result.Row)
                    {
                        var table = SQLite3.ColumnString(stmt, 0);
                        list.Add(table);
                    }
                    else if (r == SQLite3.Result.Done)
                    {
                        isDone = true;
                    }
                    else
                    {
                        throw SQLiteException.New(r, SQLite3.GetErrmsg(connection.Handle));
                    }
                }
            }
            finally
            {
                SQLite3.Finalize(stmt);
            }
            return list;
        }

        /// <summary>
        /// Not an extension method, so the connection is passed explicitly. Returns one list per
        /// row with cells in column order; a query with no rows gives an empty list.
        /// </summary>
        public static List<List<Object>> CustomQuery(SQLiteConnection connection, string query)
        {
            var list = new List<List<Object>>();
            var stmt = SQLite3.Prepare2(connection.Handle, query);
            try
            {
                // The column count is fixed by the prepared statement, so it is read once before
                // stepping.
                var cols = SQLite3.ColumnCount(stmt);
                var colNames = new List<string>();

                for (int i = 0; i < cols; i++)
                {
                    colNames.Add(SQLite3.ColumnName16(stmt, i));
                }

                var isDone = false;
                while (!isDone)
                {
                    var r = SQLite3.Step(stmt);
                    if (r == SQLite3.Result.Row)
                    {
                        var rowList = new List<Object>();
                        for (int i = 0; i < cols; i++)
                        {
                            // SQLite types each cell, not each column, so the same column can
                            // produce a long in one row and a string in another. Example: a row
                            // (7, 'ab', NULL, 2.5) becomes [7L, "ab", null, 2.5d].
                            var colType = SQLite3.ColumnType(stmt, i);
                            Type clrType;
                            switch (colType)
                            {
                                case SQLite3.ColType.Integer:
                                    // INTEGER cells are read as 64-bit long, so the full range of
                                    // SQLite integers is kept intact.
                                    clrType = typeof(long);
                                    break;
                                case SQLite3.ColType.Float:
                                    clrType = typeof(double);
                                    break;
                                case SQLite3.ColType.Text:
                                    clrType = typeof(string);
                                    break;
                                case SQLite3.ColType.Blob:
                                    clrType = typeof(byte[]);
                                    break;
                                // The chosen type does not matter here, because ReadCol returns
                                // null for NULL cells before looking at it.
                                case SQLite3.ColType.Null:
                                    clrType = typeof(string);
                                    break;
                                default:
                                    clrType = typeof(string);
                                    break;
                            }
                            rowList.Add(ReadCol(connection, stmt, i, colType, clrType));
                        }
                        list.Add(rowList);
                    }
                    else if (r == SQLite3.Result.Done)
                    {
                        isDone = true;
                    }
                    else
                    {
                        throw SQLiteException.New(r, SQLite3.GetErrmsg(connection.Handle));
                    }
                }
            }
            finally
            {
                SQLite3.Finalize(stmt);
            }
            return list;
        }

        /// <summary>
        /// Converts the current row's cell at index to clrType, where type is the cell's storage
        /// class and is consulted only for NULL and for enums. Nullable&lt;T&gt; is unwrapped
        /// first, so int? is read as int. Types without a branch raise NotSupportedException.
        /// </summary>
        static object? ReadCol(SQLiteConnection connection, SQLitePCL.sqlite3_stmt stmt, int index, SQLite3.ColType type, Type clrType)
        {
            if (type == SQLite3.ColType.Null)
            {
                return null;
            }
            var clrTypeInfo = clrType.GetTypeInfo();

            if (clrTypeInfo.IsGenericType && clrTypeInfo.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                clrType = clrTypeInfo.GenericTypeArguments[0];
                clrTypeInfo = clrType.GetTypeInfo();
            }


            if (clrType == typeof(String))
            {
                return SQLite3.ColumnString(stmt, index);
            }
            else if (clrType == typeof(Int32))
            {
                return SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(Boolean))
            {
                // Only the integer 1 becomes true; 0, 2 and any other value give false.
                return SQLite3.ColumnInt(stmt, index) == 1;
            }
            else if (clrType == typeof(double))
            {
                return SQLite3.ColumnDouble(stmt, index);
            }
            else if (clrType == typeof(float))
            {
                return (float)SQLite3.ColumnDouble(stmt, index);
            }
            else if (clrType == typeof(TimeSpan))
            {
                // Whether a TimeSpan is read as ticks or as text follows the connection's
                // StoreTimeSpanAsTicks setting.
                if (connection.StoreTimeSpanAsTicks)
                {
                    return new TimeSpan(SQLite3.ColumnInt64(stmt, index));
                }
                else
                {
                    var text = SQLite3.ColumnString(stmt, index);
                    TimeSpan resultTime;
                    // Text is first tried in the invariant constant format "c", for example
                    // "1.02:03:04", then with TimeSpan.Parse, which throws if that also fails.
                    if (!TimeSpan.TryParseExact(text, "c", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.TimeSpanStyles.None, out resultTime))
                    {
                        resultTime = TimeSpan.Parse(text);
                    }
                    return resultTime;
                }
            }
            else if (clrType == typeof(DateTime))
            {
                // Ticks are read when StoreDateTimeAsTicks is set. Otherwise the text is parsed
                // with the connection's DateTimeStringFormat, then with DateTime.Parse as a
                // fallback.
                if (connection.StoreDateTimeAsTicks)
                {
                    return new DateTime(SQLite3.ColumnInt64(stmt, index));
                }
                else
                {
                    var text = SQLite3.ColumnString(stmt, index);
                    DateTime resultTime;
                    if (!DateTime.TryParseExact(text, connection.DateTimeStringFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out resultTime))
                    {
                        resultTime = DateTime.Parse(text);
                    }
                    return resultTime;
                }
            }
            else if (clrType == typeof(DateTimeOffset))
            {
                // The value is read as ticks with a zero offset, so the result is expressed in
                // UTC.
                return new DateTimeOffset(SQLite3.ColumnInt64(stmt, index), TimeSpan.Zero);
            }
            else if (clrTypeInfo.IsEnum)
            {
                // Text cells are parsed by enum member name ignoring case; numeric cells are
                // returned as a plain int, not as the enum type.
                if (type == SQLite3.ColType.Text)
                {
                    var value = SQLite3.ColumnString(stmt, index);
                    return Enum.Parse(clrType, value.ToString(), true);
                }
                else
                    return SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(Int64))
            {
                return SQLite3.ColumnInt64(stmt, index);
            }
            else if (clrType == typeof(UInt32))
            {
                return (UInt32)SQLite3.ColumnInt64(stmt, index);
            }
            else if (clrType == typeof(decimal))
            {
                // Decimals are read through the cell's double value.
                return (decimal)SQLite3.ColumnDouble(stmt, index);
            }
            else if (clrType == typeof(byte))
            {
                return (byte)SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(ushort))
            {
                return (ushort)SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(short))
            {
                return (short)SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(sbyte))
            {
                return (sbyte)SQLite3.ColumnInt(stmt, index);
            }
            else if (clrType == typeof(byte[]))
            {
                return SQLite3.ColumnByteArray(stmt, index);
            }
            else if (clrType == typeof(Guid))
            {
                // Guid, Uri, StringBuilder and UriBuilder are built from the cell's text; text
                // their constructors reject makes them throw.
                var text = SQLite3.ColumnString(stmt, index);
                return new Guid(text);
            }
            else if (clrType == typeof(Uri))
            {
                var text = SQLite3.ColumnString(stmt, index);
                return new Uri(text);
            }
            else if (clrType == typeof(StringBuilder))
            {
                var text = SQLite3.ColumnString(stmt, index);
                return new StringBuilder(text);
            }
            else if (clrType == typeof(UriBuilder))
            {
                var text = SQLite3.ColumnString(stmt, index);
                return new UriBuilder(text);
            }
            else
            {
                throw new NotSupportedException("Don't know how to read " + clrType);
            }
        }

    }
}
