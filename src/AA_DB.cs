/*
 * Static MySQL helpers for a Windows Forms front end: each call opens its own MySqlConnection from
 * the shared dbConnection string, runs one SQL statement and closes the connection. A constructor
 * has to run first, because the constructors are what set dbConnection, and the last one called
 * decides the string for every later call. GetDataTable and ExecuteNonQuery do the work for the
 * builder methods, which turn dictionaries into UPDATE, INSERT and DELETE text with
 * backtick-quoted names and values passed through Escape. The grid helpers read the current
 * DataGridView row, or fill the grid through temp_dataTable. Most builders show errors in a
 * message box and return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data;
namespace LittleQuery
{
    public class AA_DB
    {
        /// <summary>
        /// Holds the last result loaded by getTable_fromCmd, so the grid's DataSource keeps
        /// pointing at it until the next load replaces it.
        /// </summary>
        public static DataTable temp_dataTable = new DataTable();

        /// <summary>
        /// Static, so every instance shares one connection string and each constructor call
        /// overwrites it for all callers.
        /// </summary>
        public static string dbConnection;

        public AA_DB()
        {
            dbConnection = "";
        }
        public AA_DB(string url)
        {
            // Formatting with "{0}" keeps the text as given, and a null url becomes an empty
            // string.
            dbConnection = string.Format("{0}", url);
        }
        public AA_DB(Dictionary<string, string> connectionOpts)
        {
            // Builds "key=value; " pairs, e.g. {Server=a, Database=b} gives "Server=a; Database=b;
            // " (22 chars).
            String str = "";
            foreach (var item in connectionOpts) str += string.Format("{0}={1}; ", item.Key, item.Value);
            // Trim drops the trailing space (21 chars left), and Substring uses the untrimmed
            // length minus one (21), so the final ';' stays. An empty dictionary gives
            // Substring(0, -1), which throws ArgumentOutOfRangeException.
            str = str.Trim().Substring(0, str.Length - 1);
            dbConnection = str;
        }

        private static string Escape(string value)
        {
            // Null passes through unchanged; other text goes through MySqlHelper.EscapeString so
            // it can sit inside single-quoted SQL literals.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Loads every row of the result into a new DataTable. Any failure is rethrown as a plain
        /// Exception carrying only the message, and the finally block closes the connection on both
        /// paths.
        /// </summary>
        public static DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            MySqlConnection conn = new MySqlConnection(dbConnection);
            try
            {

                conn.Open();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                MySqlDataReader rdr = cmd.ExecuteReader();
                dt.Load(rdr);
                rdr.Close();
                conn.Close();
                
            }
            catch (Exception err) { 
                throw new Exception(err.Message);
            }
            finally { conn.Close(); }
            return dt;
        }
        //Execute
        public static int ExecuteNonQuery(string sql)
        {
            // Open runs outside the try, so connection errors reach the caller as well as SQL
            // errors. The builder methods catch both and turn them into a false result; the return
            // value is the affected-row count.
            MySqlConnection conn = new MySqlConnection(dbConnection);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            try { return cmd.ExecuteNonQuery(); }
            finally { conn.Close(); }
        }

        /// <summary>
        /// Returns the first column of the first row as text, or "" when there is no row or an
        /// error occurred; errors are shown in a message box instead of being thrown.
        /// </summary>
        public static string ExecuteScalar(string sql)
        {
            MySqlConnection conn = new MySqlConnection(dbConnection);
            try
            {

                conn.Open();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                object result = cmd.ExecuteScalar();
                if (result != null) return result.ToString();
            }
            catch(Exception err) { System.Windows.Forms.MessageBox.Show(err.Message); }
            finally { conn.Close(); }
            return "";
        }

        /// <summary>
        /// The reader is returned still open. CommandBehavior.CloseConnection ties the connection's
        /// lifetime to the reader, so the caller must close the reader to release the connection.
        /// </summary>
        public static MySqlDataReader ExecuteQuery(string sql)
        {
            MySqlConnection conn = new MySqlConnection(dbConnection);
            conn.Open();
            MySqlDataReader mySQLDataReader;
            if (conn.State == System.Data.ConnectionState.Open)
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                mySQLDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            else { System.Windows.Forms.MessageBox.Show("connection is not open"); return null; }
            return mySQLDataReader;
        }


        /// <summary>
        /// Builds, shows, then runs an UPDATE. E.g. data {name:"Bo", age:"3"}, col "id", match "7"
        /// gives "Update `t` SET   `name` = 'Bo', `age` = '3' where `id` = '7'" once the trailing
        /// comma is cut.
        /// </summary>
        public static Boolean Update(string tableName, Dictionary<string, string> data, string col, string match)
        {
            String sqlQuery = "Update `" + tableName + "` SET  ";
            Boolean returnCode = true;
            if (data.Count >= 1)
            {
                foreach (KeyValuePair<string, string> val in data)
                {
                    // A null dictionary value throws here, before the try, so the caller sees the
                    // exception rather than a false result.
                    sqlQuery += string.Format(" `{0}` = '{1}',", val.Key, Escape(val.Value.ToString()));
                }
                sqlQuery = sqlQuery.Substring(0, sqlQuery.Length - 1);
            }
            sqlQuery += string.Format(" where `{0}` = '{1}'", col, Escape(match));
            MessageBox.Show(sqlQuery);
            try
            {
                ExecuteNonQuery(sqlQuery);
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }
        /// <summary>
        /// The where text is inserted as given, so the caller must do its own quoting and escaping,
        /// as table_DeleteR does.
        /// </summary>
        public static Boolean Delete(string tableName, string where)
        {
            Boolean returnCode = true;
            try
            {
                ExecuteNonQuery(string.Format("delete from `{0}` where {1};", tableName, where));
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }

        /// <summary>
        /// Each list item is one row's ready-made literal list, e.g. columns "a,b" with ["1,'x'",
        /// "2,'y'"] gives "insert into t (a,b) values (1,'x'),(2,'y');". The table name gets no
        /// backticks.
        /// </summary>
        public static Boolean InsertMultiple(string tableName, string columns, List<string> value)
        {
            string sqlQuery;
            Boolean returnCode = true;
            sqlQuery = String.Format("insert into {0} ({1}) values ", tableName, columns);
            foreach (String item in value)
            {
                sqlQuery += string.Format("({0}),", item);
            }
            // With an empty list this cuts only the space after "values", so the server rejects
            // the statement and the method returns false.
            sqlQuery = sqlQuery.Substring(0, sqlQuery.Length - 1);
            sqlQuery += ";";
            MessageBox.Show(sqlQuery);
            try
            {
                ExecuteNonQuery(sqlQuery);
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }
        /// <summary>
        /// Runs a complete statement written by the caller, after showing it in a message box.
        /// </summary>
        public static Boolean Insert(string qr)
        {
            Boolean returnCode = true;
            MessageBox.Show(qr);
            try
            {
                ExecuteNonQuery(qr);
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }
        public static Boolean Insert(string tableName, Dictionary<string, string> data)
        {
            // Keys and values are appended in the same loop, so column i always lines up with
            // value i.
            string keys = "", values = "";
            Boolean returnCode = true;
            foreach (KeyValuePair<string, string> val in data)
            {
                keys += string.Format(" `{0}`,", val.Key);
                values += string.Format(" '{0}',", Escape(val.Value));
            }
            // An empty dictionary leaves both strings empty, and Substring(0, -1) throws outside
            // the try.
            keys = keys.Substring(0, keys.Length - 1);
            values = values.Substring(0, values.Length - 1);
            MessageBox.Show(string.Format("Insert into `{0}`({1}) values({2});", tableName, keys, values));
            try
            {
                ExecuteNonQuery(string.Format("insert into `{0}`({1}) values({2});", tableName, keys, values));
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }
        public static Boolean ClearDB()
        {
            try
            {
                // Lists only base tables of the current schema, so views are skipped; each table
                // is emptied row by row and the tables themselves stay.
                DataTable allTablenames = GetDataTable("select TABLE_NAME as NAME from information_schema.TABLES where TABLE_SCHEMA = DATABASE() and TABLE_TYPE = 'BASE TABLE' order by NAME;");
                foreach (DataRow Tablename in allTablenames.Rows)
                {
                    // ClearTable's false result is not checked, so this returns true unless the
                    // table listing itself fails.
                    ClearTable(Tablename["NAME"].ToString());
                }
                return true;
            }
            catch { return false; }
        }
        public static Boolean ClearTable(string table)
        {
            try
            {
                // The table name goes in without backticks or escaping.
                ExecuteNonQuery(string.Format("delete from {0};", table));
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Same statement as Update, minus the preview message box.
        /// </summary>
        public static Boolean UpdateHide(string tableName, Dictionary<string, string> data, string col, string match)
        {
            String sqlQuery = "Update `" + tableName + "` SET  ";
            Boolean returnCode = true;
            if (data.Count >= 1)
            {
                foreach (KeyValuePair<string, string> val in data)
                {
                    sqlQuery += string.Format(" `{0}` = '{1}',", val.Key, Escape(val.Value.ToString()));
                }
                sqlQuery = sqlQuery.Substring(0, sqlQuery.Length - 1);
            }
            sqlQuery += string.Format(" where `{0}` = '{1}'", col, Escape(match));
            try
            {
                ExecuteNonQuery(sqlQuery);
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }
        /// <summary>
        /// Same statement as Insert, minus the preview message box.
        /// </summary>
        public static Boolean InsertHide(string tableName, Dictionary<string, string> data)
        {
            string keys = "", values = "";
            Boolean returnCode = true;
            foreach (KeyValuePair<string, string> val in data)
            {
                keys += string.Format(" `{0}`,", val.Key);
                values += string.Format(" '{0}',", Escape(val.Value));
            }
            keys = keys.Substring(0, keys.Length - 1);
            values = values.Substring(0, values.Length - 1);
            try
            {
                ExecuteNonQuery(string.Format("insert into `{0}`({1}) values({2});", tableName, keys, values));
            }
            catch (Exception e) { MessageBox.Show(e.Message); returnCode = false; }
            return returnCode;
        }


        public static void ChangeID(string tableName, string keyid, string oldid, string newid)
        {
            // Rewrites the key column from oldid to newid in every row that holds oldid.
            String sqlQuery = "Update `" + tableName + "` SET  `" + keyid + "` = '" + Escape(newid) + "' where `" + keyid + "` = '" + Escape(oldid) + "';";
            try
            {
                ExecuteNonQuery(sqlQuery);
                MessageBox.Show("Change " + oldid + " to " + newid);
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }

        //back match
        public static String callLastExist(Label txtbox, String table, String col, String target)
        {
            // Prefix match ordered descending, so the first row is the greatest value starting
            // with target. E.g. "A1" with A100 and A105 shows A105. The result reaches the caller
            // only through the label.
            String sqlQuery = "SELECT `" + col + "` FROM `" + table + "` where `" + col + "` like '" + Escape(target) + "%' ORDER BY `" + col + "` DESC;";
            // Never reassigned, so the method returns "(no exist)" whatever the query finds; on
            // error the label is left unchanged.
            String returnCode = "(no exist)";
            try
            {
                DataTable dt = GetDataTable(sqlQuery);
                if (dt.Rows.Count > 0)
                    txtbox.Text = dt.Rows[0][0].ToString();
                else txtbox.Text = "(no exist)";
            }
            catch (Exception) { }
            return returnCode;
        }


        public static String checkExist(String table, String input_col, String input_v, String[] data_out, String order_by)
        {
            String returnCode = "(no exist)";
            String sqlQuery;
            try
            {
                
                // data_out entries are joined unquoted, so they can be column names or
                // expressions.
                sqlQuery = "SELECT ";
                for (int col = 0; col < data_out.Length; col++)
                {
                    sqlQuery += data_out[col];
                    if (col < data_out.Length - 1)
                        sqlQuery += ", ";
                }
                sqlQuery += " FROM `" + table + "`";
                sqlQuery += " WHERE `" + input_col + "` LIKE '" + Escape(input_v) + "%' ORDER BY `" + order_by + "` DESC;";
                // Holds the SQL text until the query succeeds, so if GetDataTable throws, the
                // caller gets this text back instead of a result.
                returnCode = sqlQuery;
                DataTable dt = GetDataTable(sqlQuery);
                if (dt.Rows.Count == 0) return "(no exist)";
                // The first row's columns are joined with two spaces, e.g. ["id","name"] gives "7
                // Bo".
                returnCode = "";
                int col_num = dt.Columns.Count;
                for (int col = 0; col < col_num; col++)
                {
                    returnCode += dt.Rows[0][col].ToString();
                    if (col < col_num - 1)   //<---------------------------------------------------- check for next col
                        returnCode += "  ";
                }
            }
            catch (Exception) { }
            return returnCode;
        }



        public static void table_DeleteR(DataGridView show, String table)
        {
            try {
                String col_1 = show.Columns[0].Name;
                // The first grid column is taken as the key. More than one row is required, with
                // the grid's new-row line counting as one.
                if (show.Rows.Count > 1)
                {
                    Int32 ind = show.CurrentCell.RowIndex;
                    string old_Id = show[0, ind].Value.ToString();
                    // The database row is deleted first, and the grid row is removed only when
                    // Delete returns true.
                    if (!Delete(table, "`" + col_1 + "` = '" + Escape(old_Id) + "'")) return;
                    MessageBox.Show("Delete Item!!");
                    show.Rows.RemoveAt(show.CurrentCell.RowIndex);
                }
            }
            catch (Exception err) { MessageBox.Show(err.Message); }
        }

        public static void table_UpdateR(DataGridView show, String tableName)
        {
            String col_1 = show.Columns[0].Name;
            // Every cell, the key included, becomes a SET value; a null cell makes ToString throw,
            // and nothing here catches it.
            if (show.Rows.Count > 1 && !show.CurrentRow.IsNewRow)
            {
                Int32 ind = show.CurrentCell.RowIndex;
                Dictionary<string, string> data = new Dictionary<string, string>();
                for (int col = 0; col < show.Columns.Count; col++)
                {
                    String value = show[col, ind].Value.ToString();
                    String name = show.Columns[col].Name;
                    data.Add(name, value);
                }
                // The key is read from the grid as it is now shown, so an edited key cell is
                // looked up by its new value.
                String old_Id = show[0, ind].Value.ToString();
                DataTable Exist = GetDataTable("SELECT `" + col_1 + "` FROM `" + tableName + "` WHERE `" + col_1 + "` = '" + Escape(old_Id) + "';");
                // Chooses update or insert from whether the key already exists on the server.
                if(Exist.Rows.Count > 0)  // to check we have the on-server data
                    Update(tableName, data, col_1, old_Id);  
                else
                    Insert(tableName, data);  
                
            }
        }


        public static void getTable_fromCmd(DataGridView show, String cmd)
        {
            try
            {
                temp_dataTable = GetDataTable(cmd);
                // Rows.Clear is not allowed while the grid is data-bound, so the binding is
                // dropped first.
                show.DataSource = null;
                show.Rows.Clear();
                show.DataSource = temp_dataTable;
            }
            catch (Exception err) { MessageBox.Show(err.Message); }
        }



        public static List<String> getListTables()
        {
            List<String> result = new List<String>();
            try
            {
                // The using block disposes the connection. Errors are shown in full, and the list
                // gathered up to that point is still returned.
                using (System.Data.Common.DbConnection conn = new MySqlConnection(dbConnection))
                {
                    conn.Open();
                    var tables = conn.GetSchema("Tables");
                    foreach (System.Data.DataRow row in tables.Rows)
                    {
                        result.Add((String)row[2]);    //TABLE_NAME->2
                    }
                }
            }
            catch (Exception err) { MessageBox.Show(err.ToString()); }
            return result;
        }



        public static List<String> getListColumns(String tableName)
        {
            List<String> result = new List<String>();
            try
            {
                using (System.Data.Common.DbConnection conn = new MySqlConnection(dbConnection))
                {
                    conn.Open();
                    // The name is escaped inside the literal. GetDataTable opens its own
                    // connection for the query, and an unknown table yields an empty list.
                    String query = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME='" + Escape(tableName) + "'";
                    DataTable dt = GetDataTable(query);
                    foreach (DataRow row in dt.Rows)
                    {
                        result.Add((String)row[0]);
                    }
                }
            }
            catch (Exception err) { MessageBox.Show(err.ToString()); }
            return result;
        }





    }


}
