/*
 * Builds SqlDataAdapter objects from table definitions read out of per-data-set XML files in a
 * DBRepository folder beside the assembly. On the first request for a data set name,
 * GetDataAdapter or GetTableNames calls FillHt under a lock on the type, which fills two static
 * caches; later requests read those caches. GetRawDataAdapter then builds a new adapter on each
 * call, with one command per command row, a new connection for each command and parameters added
 * by FillParameters. GetCommand takes one command from such an adapter, and GetConnection turns a
 * connection reference into a new connection.
 */
namespace cyteTra.AdapterRepository
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using cyteTra.Configuration;

    /// <summary>
    /// The private constructor leaves only the static members in use.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Maps "DataSetName.TableName" to that table's definition row, and only FillHt writes to
        /// it.
        /// </summary>
        private static Hashtable htDataTables = new Hashtable();
        /// <summary>
        /// Maps a data set name to its table names, and a present key is what marks the data set as
        /// already loaded.
        /// </summary>
        private static Hashtable htTables = new Hashtable();

        private Util()
        {
        }

        public static SqlDataAdapter GetDataAdapter(string DataSetName, string DataTableName)
        {
            // For data set "Orders" and table "Lines" the key is "Orders.Lines", the same format
            // FillHt stores.
            string key = DataSetName + "." + DataTableName;
            // The lock on the type means only one thread reads a definition file and fills both
            // caches at a time. The whole file is read when its data set is not yet cached.
            lock (typeof(Util))
            {
                if (!htTables.ContainsKey(DataSetName))
                {
                    FillHt(DataSetName);
                }
            }
            // An unknown table name gives null, as in AdapterRepository.
            if (!htDataTables.ContainsKey(key))
                return null;
            // The cached row is shared, but the adapter and its commands are new on every call.
            return GetRawDataAdapter((DataSetSQL.MyDataTableRow)htDataTables[key]);
        }

        public static SqlCommand GetCommand(string DataSetName, string DataTableName, CommandOperationType opType, SqlTransaction transaction)
        {
            // A full adapter is built, with a connection for every command it defines, even though
            // only one command is returned.
            SqlDataAdapter adapter = GetDataAdapter(DataSetName, DataTableName);
            if (adapter == null)
                return null;

            SqlCommand cmd = null;
            switch (opType)
            {
                case CommandOperationType.Select:
                    cmd = adapter.SelectCommand;
                    break;

                case CommandOperationType.Insert:
                    cmd = adapter.InsertCommand;
                    break;

                case CommandOperationType.Update:
                    cmd = adapter.UpdateCommand;
                    break;

                case CommandOperationType.Delete:
                    cmd = adapter.DeleteCommand;
                    break;
            }
            // This returns null when the table is unknown, opType is not one of the four cases or
            // the definition has no command of that type.
            return cmd;
        }

        /// <summary>
        /// The same cached array instance is returned on each call, so changing its elements
        /// changes what later callers see.
        /// </summary>
        public static string[] GetTableNames(string DataSetName)
        {
            lock (typeof(Util))
            {
                if (!htTables.ContainsKey(DataSetName))
                {
                    FillHt(DataSetName);
                }
            }
            return (string[])htTables[DataSetName];
        }

        /// <summary>
        /// Throws when the reference is unknown and otherwise returns a new, unopened connection
        /// owned by the caller.
        /// </summary>
        public static SqlConnection GetConnection(int connRef)
        {
            cyteTra.Connection.MySQLConnection mySQLConn = cyteTra.Connection.ConnectionFactory.GetConnectionProvider().GetConnection(connRef);
            if (mySQLConn == null)
            {
                throw new Exception("ConnectionRef not found : " + connRef);
            }

            return new SqlConnection(mySQLConn.ConnectionString);
        }

        private static SqlDataAdapter GetRawDataAdapter(DataSetSQL.MyDataTableRow dtTableRow)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            foreach (DataSetSQL.MyCommandRow trCommandRow in dtTableRow.GetMyCommandRows())
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = trCommandRow.CommandText;
                // Parsing ignores case, so "storedprocedure" gives StoredProcedure, and text that
                // names no member throws.
                cmd.CommandType = (CommandType)Enum.Parse(typeof(CommandType), trCommandRow.CommandType, true);
                // After an adapter update, output parameter values are written back into the
                // updated row.
                cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

                cyteTra.Connection.MySQLConnection mySQLConn = cyteTra.Connection.ConnectionFactory.GetConnectionProvider().GetConnection(trCommandRow.ConnectionRef);
                if (mySQLConn == null)
                {
                    throw new Exception("ConnectionRef not found : " + trCommandRow.ConnectionRef);
                }
                cmd.Connection = new SqlConnection(mySQLConn.ConnectionString);

                // An example: with "Connect Timeout=60" in the connection string, the default
                // 30-second command timeout is raised to 60; a shorter connection timeout leaves
                // it unchanged.
                int connTimeOut = cmd.Connection.ConnectionTimeout;
                // When two rows share an operation type, the later command replaces the earlier
                // one on the adapter.
                switch ((CommandOperationType)Enum.Parse(typeof(CommandOperationType), trCommandRow.CommandOperationType, true))
                {
                    case CommandOperationType.Select:
                        adapter.SelectCommand = cmd;
                        if (adapter.SelectCommand.CommandTimeout < connTimeOut)
                        {
                            adapter.SelectCommand.CommandTimeout = connTimeOut;
                        }
                        break;

                    case CommandOperationType.Insert:
                        adapter.InsertCommand = cmd;
                        if (adapter.InsertCommand.CommandTimeout < connTimeOut)
                        {
                            adapter.InsertCommand.CommandTimeout = connTimeOut;
                        }
                        break;

                    case CommandOperationType.Update:
                        adapter.UpdateCommand = cmd;
                        if (adapter.UpdateCommand.CommandTimeout < connTimeOut)
                        {
                            adapter.UpdateCommand.CommandTimeout = connTimeOut;
                        }
                        break;

                    case CommandOperationType.Delete:
                        adapter.DeleteCommand = cmd;
                        if (adapter.DeleteCommand.CommandTimeout < connTimeOut)
                        {
                            adapter.DeleteCommand.CommandTimeout = connTimeOut;
                        }
                        break;
                }
                // Parameters are added to the same command object already on the adapter, so
                // adding them after the assignment still takes effect.
                FillParameters(cmd, trCommandRow);
            }
            return adapter;
        }

        private static void FillParameters(SqlCommand cmd, DataSetSQL.MyCommandRow trCommandRow)
        {
            foreach (DataSetSQL.MyParameterRow prRow in trCommandRow.GetMyParameterRows())
            {
                SqlParameter param = new SqlParameter();
                param.ParameterName = prRow.ParameterName;
                param.SourceColumn = prRow.SourceColumn;
                param.SqlDbType = (SqlDbType)Enum.Parse(typeof(SqlDbType), prRow.SqlDbType, true);
                param.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), prRow.ParameterDirection, true);
                // Any exception from reading or setting Size is ignored, and the parameter keeps
                // its default size.
                try
            	{
                    param.Size = prRow.Size;
            	}
                catch
            	{
            	}
                try
                {
                    // Failures here are also ignored, so the parameter keeps its default
                    // precision.
                    param.Precision = (byte)prRow.Precision;
                }
                catch
                {
                }
                cmd.Parameters.Add(param);
            }
        }

        private static void FillHt(string DataSetName)
        {
            string assemblyPath = cyteTra.Configuration.Util.GetAssemblyPath();
            // For data set "Orders" this reads "<assembly folder>\DBRepository\Orders.xml".
            string path = Path.Combine(Path.Combine(assemblyPath, "DBRepository"), DataSetName + ".xml");
            DataSetSQL ds = new DataSetSQL();
            // If reading fails, the exception leaves htTables without this key, so the next call
            // tries the file again.
            ds.ReadXml(path);
            int tableCount = ds.MyDataTable.Rows.Count;
            string[] tableNames = new string[tableCount];
            // The count is reset and reused as the write index into tableNames.
            tableCount = 0;
            foreach (DataSetSQL.MyDataTableRow dtTableRow in ds.MyDataTable)
            {
                // A table name that appears twice keeps only its last row here, yet it is listed
                // twice in tableNames.
                htDataTables[DataSetName + "." + dtTableRow.Name] = dtTableRow;
                tableNames[tableCount] = dtTableRow.Name;
                tableCount++;
            }
            // Storing this last means the data set counts as loaded only after every row has been
            // cached.
            htTables[DataSetName] = tableNames;
        }
    }
}
