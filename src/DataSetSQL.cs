using System;
using System.Data;

namespace cyteTra.AdapterRepository
{
    /// <summary>
    /// Typed data set of one definition file, DBRepository\&lt;DataSetName&gt;.xml: its tables
    /// (MyDataTable), each table's commands (MyCommand) and each command's parameters (MyParameter),
    /// nested in the file. The parent-child keys are hidden columns, so they never appear in a file.
    /// </summary>
    public class DataSetSQL : DataSet
    {
        #region DataMembers
        private TypedTable<MyDataTableRow> _myDataTable;
        #endregion DataMembers

        #region Constructor
        public DataSetSQL()
        {
            DataSetName = "DataSetSQL";
            _myDataTable = new TypedTable<MyDataTableRow>("MyDataTable", builder => new MyDataTableRow(builder));
            _myDataTable.Columns.Add("Name", typeof(string));

            TypedTable<MyCommandRow> myCommand = new TypedTable<MyCommandRow>("MyCommand", builder => new MyCommandRow(builder));
            myCommand.Columns.Add("CommandOperationType", typeof(string));
            myCommand.Columns.Add("CommandType", typeof(string));
            myCommand.Columns.Add("CommandText", typeof(string));
            myCommand.Columns.Add("ConnectionRef", typeof(int));

            TypedTable<MyParameterRow> myParameter = new TypedTable<MyParameterRow>("MyParameter", builder => new MyParameterRow(builder));
            myParameter.Columns.Add("ParameterName", typeof(string));
            myParameter.Columns.Add("SourceColumn", typeof(string));
            myParameter.Columns.Add("SqlDbType", typeof(string));
            myParameter.Columns.Add("ParameterDirection", typeof(string));
            myParameter.Columns.Add("Size", typeof(int));
            myParameter.Columns.Add("Precision", typeof(int));

            Tables.Add(_myDataTable);
            Tables.Add(myCommand);
            Tables.Add(myParameter);
            AddNestedRelation(_myDataTable, myCommand);
            AddNestedRelation(myCommand, myParameter);
        }
        #endregion Constructor

        #region Properties
        public TypedTable<MyDataTableRow> MyDataTable
        {
            get { return _myDataTable; }
        }
        #endregion Properties

        #region Private Helper Methods
        /// <summary>
        /// Joins a child table to its parent by hidden key columns, nested as the file nests them.
        /// </summary>
        private void AddNestedRelation(DataTable parent, DataTable child)
        {
            string keyName = parent.TableName + "_Id";
            DataColumn parentKey = parent.Columns.Add(keyName, typeof(int));
            parentKey.AutoIncrement = true;
            parentKey.ColumnMapping = MappingType.Hidden;
            DataColumn childKey = child.Columns.Add(keyName, typeof(int));
            childKey.ColumnMapping = MappingType.Hidden;
            Relations.Add(parent.TableName + "_" + child.TableName, parentKey, childKey).Nested = true;
        }
        #endregion Private Helper Methods

        #region Typed Tables and Rows
        /// <summary>
        /// A table whose rows, and child row arrays, are of the typed row class TRow.
        /// </summary>
        public class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            private Func<DataRowBuilder, TRow> _newRow;

            internal TypedTable(string tableName, Func<DataRowBuilder, TRow> newRow)
            {
                TableName = tableName;
                _newRow = newRow;
            }

            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return _newRow(builder);
            }
        }

        /// <summary>
        /// One table of the definition file. A value that the file leaves out throws when read.
        /// </summary>
        public class MyDataTableRow : DataRow
        {
            internal MyDataTableRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Name
            {
                get { return (string)this["Name"]; }
            }

            public MyCommandRow[] GetMyCommandRows()
            {
                return (MyCommandRow[])GetChildRows("MyDataTable_MyCommand");
            }
        }

        /// <summary>
        /// One command of a table, with the reference of the connection it runs on.
        /// </summary>
        public class MyCommandRow : DataRow
        {
            internal MyCommandRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string CommandText
            {
                get { return (string)this["CommandText"]; }
            }

            public string CommandType
            {
                get { return (string)this["CommandType"]; }
            }

            public string CommandOperationType
            {
                get { return (string)this["CommandOperationType"]; }
            }

            public int ConnectionRef
            {
                get { return (int)this["ConnectionRef"]; }
            }

            public MyParameterRow[] GetMyParameterRows()
            {
                return (MyParameterRow[])GetChildRows("MyCommand_MyParameter");
            }
        }

        /// <summary>
        /// One parameter of a command. Size and Precision may be left out of the file.
        /// </summary>
        public class MyParameterRow : DataRow
        {
            internal MyParameterRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string ParameterName
            {
                get { return (string)this["ParameterName"]; }
            }

            public string SourceColumn
            {
                get { return (string)this["SourceColumn"]; }
            }

            public string SqlDbType
            {
                get { return (string)this["SqlDbType"]; }
            }

            public string ParameterDirection
            {
                get { return (string)this["ParameterDirection"]; }
            }

            public int Size
            {
                get { return (int)this["Size"]; }
            }

            public int Precision
            {
                get { return (int)this["Precision"]; }
            }
        }
        #endregion Typed Tables and Rows
    }
}
