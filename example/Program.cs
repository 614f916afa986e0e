/*
 * Builds adapters from one data set's definition file through the repository that
 * AdapterRepository.Instance() gives, and prints what it built. It first lists the table names,
 * then builds a SqlDataAdapter for each table and prints its four commands. Last, it prints the
 * select command that Util.GetCommand builds for the first table, with that command's
 * CommandTimeout. PrintCommand writes a command's type, text and parameters, and the server and
 * database of its connection.
 */
using System;
using System.Data.SqlClient;

namespace cyteTra.AdapterRepository.Example
{
    /// <summary>
    /// Prints what the library builds from one definition file of the DBRepository folder beside
    /// this program: the data set name is the first argument, Sales when none is given.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string dataSetName = args.Length > 0 ? args[0] : "Sales";
            AdapterRepository repository = AdapterRepository.Instance();
            string[] tableNames = repository.GetTableNames(dataSetName);
            Console.WriteLine("Data set " + dataSetName + ": " + string.Join(", ", tableNames));

            foreach (string tableName in tableNames)
            {
                Console.WriteLine();
                Console.WriteLine("Table " + tableName);
                SqlDataAdapter adapter = repository.GetDataAdapter(dataSetName, tableName);
                PrintCommand(CommandOperationType.Select, adapter.SelectCommand);
                PrintCommand(CommandOperationType.Insert, adapter.InsertCommand);
                PrintCommand(CommandOperationType.Update, adapter.UpdateCommand);
                PrintCommand(CommandOperationType.Delete, adapter.DeleteCommand);
            }

            SqlCommand select = Util.GetCommand(dataSetName, tableNames[0], CommandOperationType.Select, null);
            // GetCommand gives null when the table defines no command for that operation, so there
            // may be nothing to print.
            if (select != null)
            {
                Console.WriteLine();
                Console.WriteLine("Util.GetCommand of " + tableNames[0] + ", CommandTimeout " + select.CommandTimeout);
                PrintCommand(CommandOperationType.Select, select);
            }
        }

        private static void PrintCommand(CommandOperationType opType, SqlCommand cmd)
        {
            // An adapter leaves a command null when the file doesn't define it; the tests expect
            // the Order table to have no UpdateCommand.
            if (cmd == null)
                return;

            Console.WriteLine("  " + opType + " (" + cmd.CommandType + "): " + cmd.CommandText);
            foreach (SqlParameter param in cmd.Parameters)
            {
                Console.WriteLine("    " + param.ParameterName + " <- " + param.SourceColumn + ", " + param.SqlDbType + ", " + param.Direction + ", size " + param.Size);
            }
            Console.WriteLine("    connection: " + cmd.Connection.DataSource + " / " + cmd.Connection.Database);
        }
    }
}
