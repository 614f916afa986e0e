/*
 * Maps a repository folder (a DBRepository directory beside a configuration file or assembly) to
 * lazily loaded XML definitions of named tables, and turns each definition into a fresh
 * SqlDataAdapter on request. Instance returns one repository per path string and caches it in a
 * static dictionary. GetDataAdapter, GetCommand and GetTableNames first make sure FillHt has
 * loaded the named dataset file, then read its table map. GetRawDataAdapter builds one SqlCommand
 * per command row, puts it in the adapter slot named by its operation type, attaches a new
 * connection resolved through the connection provider, and adds parameters through FillParameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using cyteTra.Connection;
using Infoworld.Configuration;

namespace cyteTra.AdapterRepository
{
    /// <summary>
    /// Ado Repository Access Class is used to provide a singleton instance of xml based repository for ADO.NET based access to 
    /// unlimited ( as system support ) number of MS SQL Server databases where one SQL Server database can be referenced 
    /// with the help of connection reference.
    /// Each Repository represents one sub system consist of many business transactions where each of the business transaction is represented
    /// by one XML file where each file basically define definition of DataTable and/or DataSet ,each of the DataTable DataSet contains tehe list of
    /// SelectCommand, InsertCommand, UpdateCommand, DeleteCommand where the requested Command is picked up based on the purpose.
    /// </summary>
    public class AdapterRepository
    {
        #region DataMembers
        /// <summary>
        /// Folder that holds the XML dataset files and is passed to the connection provider; for
        /// the assembly path "bin/app.dll" it becomes "bin/DBRepository".
        /// </summary>
        private string _repositoryPath;

        /// <summary>
        /// Per-instance cache from dataset name to its table-name map; an entry is added only after
        /// the whole file has been read and indexed.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.Dictionary<string, DataSetSQL.MyDataTableRow>> _dataSets = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.Dictionary<string, DataSetSQL.MyDataTableRow>>();
        /// <summary>
        /// Process-wide cache keyed by the exact path string passed to Instance(string), so two
        /// spellings of the same folder yield two repositories.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, AdapterRepository> _repositories = new System.Collections.Concurrent.ConcurrentDictionary<string, AdapterRepository>();
        #endregion DataMembers

        #region Constructor
        private AdapterRepository(System.Configuration.Configuration configuration)
        {
            _repositoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(configuration.FilePath), "DBRepository");
        }
        private AdapterRepository(string assemblyPath)
        {
            // Any path with an extension is reduced to its parent directory, including a folder
            // whose name contains a dot.
            if (System.IO.Path.HasExtension(assemblyPath))
                assemblyPath = System.IO.Path.GetDirectoryName(assemblyPath);
            _repositoryPath = System.IO.Path.Combine(assemblyPath, "DBRepository");
        }
        #endregion Constructor

        #region Static Instance methods
        public static AdapterRepository Instance()
        {
            return Instance((System.Configuration.Configuration)null);
        }
        public static AdapterRepository Instance(System.Configuration.Configuration configuration)
        {
            // With no configuration, the current service configuration is used; its FilePath names
            // a file, so Instance(string) trims it to the containing folder.
            if (configuration == null)
                configuration = ConfigurationManager.GetCurrentServiceConfiguration();

            return Instance(configuration.FilePath);
        }
        public static AdapterRepository Instance(string assemblyPath)
        {
            // Double-checked creation: the lock is taken only on a miss, and the second check
            // stops two threads that both missed from each building a repository.
            if (!_repositories.ContainsKey(assemblyPath))
            {
                lock (_repositories)
                {
                    if (!_repositories.ContainsKey(assemblyPath))
                    {
                        _repositories.TryAdd(assemblyPath, new AdapterRepository(assemblyPath));
                    }
                }
            }

            // The pre-lock ContainsKey and this read take no lock; the concurrent dictionary keeps
            // them safe while another thread is adding under the lock.
            return _repositories[assemblyPath];
        }
        #endregion Static Instance methods

        #region Public Instance Methods
        public SqlDataAdapter GetDataAdapter(string dataSetName, string dataTableName)
        {
            // Loads the dataset file on first use; a missing file or a duplicate table name throws
            // from FillHt and leaves nothing cached, so the next call tries again.
            if (!_dataSets.ContainsKey(dataSetName))
                FillHt(dataSetName);

            System.Collections.Generic.Dictionary<string, DataSetSQL.MyDataTableRow> ht = _dataSets[dataSetName];
            // An unknown table name yields null rather than an exception, and GetCommand passes
            // that null on.
            if (!ht.ContainsKey(dataTableName))
                return null;

            // A new adapter, new commands and new connections are built on every call; nothing
            // built here is cached, so callers own and dispose them.
            return GetRawDataAdapter(ht[dataTableName]);
        }

        public SqlCommand GetCommand(string dataSetName, string dataTableName, CommandOperationType opType, SqlTransaction transaction)
        {
            SqlDataAdapter dataAdapter = GetDataAdapter(dataSetName, dataTableName);
            if (dataAdapter == null)
                return null;

            SqlCommand cmd = null;
            // The adapter slot is null when the table defines no command for this operation, so
            // the result can be null even for a known table.
            switch (opType)
            {
                case CommandOperationType.Select:
                    cmd = dataAdapter.SelectCommand;
                    break;
                case CommandOperationType.Insert:
                    cmd = dataAdapter.InsertCommand;
                    break;
                case CommandOperationType.Update:
                    cmd = dataAdapter.UpdateCommand;
                    break;
                case CommandOperationType.Delete:
                    cmd = dataAdapter.DeleteCommand;
                    break;
            }

            return cmd;
        }

        public string[] GetTableNames(string dataSetName)
        {
            if (!_dataSets.ContainsKey(dataSetName))
                FillHt(dataSetName);

            // Returns the names taken from each table row's Name column; a dataset file with no
            // tables gives an empty array.
            return _dataSets[dataSetName].Keys.ToArray();
        }

        public SqlConnection GetConnection(int connRef)
        {
            // Resolves the numeric reference against the same repository folder; the SqlConnection
            // returned is new and unopened on every call.
            MySQLConnection mc = ConnectionFactory.GetConnectionProvider().GetConnection(_repositoryPath, connRef);

            if (mc == null)
                throw new Exception("ConnectionRef not found : " + connRef);

            return new SqlConnection(mc.ConnectionString);
        }
        #endregion Public Instance Methods

        #region Private Helper Methods
        private SqlDataAdapter GetRawDataAdapter(DataSetSQL.MyDataTableRow dtTableRow)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            foreach (DataSetSQL.MyCommandRow cmdRow in dtTableRow.GetMyCommandRows())
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = cmdRow.CommandText;
                // Command type and operation are parsed case-insensitively from strings, so
                // "storedprocedure" and "StoredProcedure" both work; an unrecognized name throws
                // ArgumentException.
                cmd.CommandType = (System.Data.CommandType)Enum.Parse(typeof(System.Data.CommandType), cmdRow.CommandType, true);
                // After an adapter update, only output parameter values are copied back into the
                // row; a row returned by the command is ignored.
                cmd.UpdatedRowSource = System.Data.UpdateRowSource.OutputParameters;
                // If two command rows share an operation, the later one replaces the earlier one
                // in the adapter slot.
                switch ((CommandOperationType)Enum.Parse(typeof(CommandOperationType), cmdRow.CommandOperationType, true))
                {
                    case CommandOperationType.Select:
                        da.SelectCommand = cmd;
                        break;
                    case CommandOperationType.Insert:
                        da.InsertCommand = cmd;
                        break;
                    case CommandOperationType.Update:
                        da.UpdateCommand = cmd;
                        break;
                    case CommandOperationType.Delete:
                        da.DeleteCommand = cmd;
                        break;
                }

                // Each command gets its own connection, so an adapter's select and insert use
                // separate SqlConnection objects even when they share a reference.
                cmd.Connection = GetConnection(cmdRow.ConnectionRef);
                FillParameters(cmd, cmdRow);
            }

            return da;
        }

        private static void FillParameters(SqlCommand cmd, DataSetSQL.MyCommandRow trCommandRow)
        {
            foreach (DataSetSQL.MyParameterRow paramRow in trCommandRow.GetMyParameterRows())
            {
                SqlParameter param = new SqlParameter();
                param.ParameterName = paramRow.ParameterName;
                param.SourceColumn = paramRow.SourceColumn;
                param.SqlDbType = (System.Data.SqlDbType)Enum.Parse(typeof(System.Data.SqlDbType), paramRow.SqlDbType, true);
                param.Direction = (System.Data.ParameterDirection)Enum.Parse(typeof(System.Data.ParameterDirection), paramRow.ParameterDirection, true);
                // Any exception from reading or assigning Size or Precision is swallowed, leaving
                // the parameter at its default for that property.
                try
                {
                    param.Size = paramRow.Size;
                }
                catch { }
                try
                {
                    param.Precision = (byte)paramRow.Precision;
                }
                catch { }

                cmd.Parameters.Add(param);
            }
        }

        private void FillHt(string dataSetName)
        {
            // Locks the shared cache so that concurrent first requests for one dataset read its
            // file only once; the recheck returns early for a thread that waited.
            lock (_dataSets)
            {
                if (_dataSets.ContainsKey(dataSetName))
                    return;

                string filePath = System.IO.Path.Combine(_repositoryPath, dataSetName + ".xml");
                DataSetSQL trDataSet = new DataSetSQL();
                trDataSet.ReadXml(filePath);
                System.Collections.Generic.Dictionary<string, DataSetSQL.MyDataTableRow> ht = new System.Collections.Generic.Dictionary<string, DataSetSQL.MyDataTableRow>();
                foreach (DataSetSQL.MyDataTableRow dtTableRow in trDataSet.MyDataTable)
                {
                    // Add throws on a repeated table name, which aborts the load before the map is
                    // cached.
                    ht.Add(dtTableRow.Name, dtTableRow);
                }
                _dataSets.TryAdd(dataSetName, ht);
            }
        }
        #endregion Private Helper Methods
    }

    public enum CommandOperationType
    {
        Select,
        Insert,
        Update,
        Delete
    }
}
