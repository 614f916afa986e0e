/*
 * Checks AdapterRepository and the static Util against Test.xml and Connections.xml in the test
 * output folder. The tests cover instances kept per path, the commands, parameters and connections
 * built for Order, the lookups that give null or throw, a file added after a failed read, Instance
 * calls made while another thread adds paths, and the CommandTimeout that Util sets. Every test
 * but one reads the shared files through Repository. The missing-file test makes its own temporary
 * folder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace cyteTra.AdapterRepository.Tests
{
    /// <summary>
    /// Reads DBRepository\Test.xml and Connections.xml, copied beside the tests and so beside the
    /// library's assembly, through both AdapterRepository and the static Util.
    /// </summary>
    public class AdapterRepositoryTests
    {
        /// <summary>
        /// The test output folder, where the DBRepository files are copied, so Instance() with no
        /// path must read the same Test file.
        /// </summary>
        private static readonly string Folder = AppContext.BaseDirectory;
        /// <summary>
        /// Test.xml's tables in file order. Item's command refers to connection 9, which
        /// Connections.xml lacks.
        /// </summary>
        private static readonly string[] TableNames = { "Order", "Item" };

        /// <summary>
        /// Asks Instance again on each read, so comparing two reads checks that one path gives one
        /// kept object.
        /// </summary>
        private static AdapterRepository Repository
        {
            get { return AdapterRepository.Instance(Folder); }
        }

        private static string Describe(SqlParameter p)
        {
            return string.Join(" ", p.ParameterName, p.SourceColumn, p.SqlDbType, p.Direction, p.Size, p.Precision);
        }

        #region Jobs
        [Fact]
        public void InstanceIsKeptPerPathAndReadsTheDBRepositoryOfAFolderFileOrServiceConfiguration()
        {
            // A file path gives a separate instance, yet it still reads this folder's Test file.
            AdapterRepository byFile = AdapterRepository.Instance(Path.Combine(Folder, "Service.exe"));

            Assert.Same(Repository, Repository);
            Assert.NotSame(Repository, byFile);
            Assert.Equal(TableNames, byFile.GetTableNames("Test"));
            Assert.Equal(TableNames, AdapterRepository.Instance().GetTableNames("Test"));
        }

        [Fact]
        public void GetDataAdapterBuildsTheCommandsParametersAndConnectionsOfTheFile()
        {
            // Each assertion runs once for the repository's adapter and once for Util's, so both
            // routes must build the same thing.
            foreach (SqlDataAdapter adapter in new[] { Repository.GetDataAdapter("Test", "Order"), Util.GetDataAdapter("Test", "Order") })
            {
                Assert.Equal(CommandType.Text, adapter.SelectCommand.CommandType);
                Assert.Equal("SELECT Id, Total FROM [Order] WHERE Id = @Id", adapter.SelectCommand.CommandText);
                Assert.Equal("Sales", adapter.SelectCommand.Connection.Database);
                Assert.Equal("@Id Id Int Input 4 0", Describe(adapter.SelectCommand.Parameters[0]));

                // Lower-case names are read ignoring case, and an absent Size keeps the default.
                Assert.Equal(CommandType.StoredProcedure, adapter.InsertCommand.CommandType);
                Assert.Equal("OrderInsert", adapter.InsertCommand.CommandText);
                Assert.Equal("Stock", adapter.InsertCommand.Connection.Database);
                Assert.Equal("@Total Total Decimal Input 0 10", Describe(adapter.InsertCommand.Parameters[0]));
                Assert.Equal("@Id Id Int Output 4 0", Describe(adapter.InsertCommand.Parameters[1]));
                // The file defines no Update command for Order, so the property stays null rather
                // than holding an empty command.
                Assert.Null(adapter.UpdateCommand);
            }
        }

        [Fact]
        public void GetCommandGivesTheCommandOfTheOperationOrNull()
        {
            Assert.Equal("OrderInsert", Repository.GetCommand("Test", "Order", CommandOperationType.Insert, null).CommandText);
            Assert.Equal("OrderInsert", Util.GetCommand("Test", "Order", CommandOperationType.Insert, null).CommandText);
            // Order has no Delete command, so both routes give null instead of throwing.
            Assert.Null(Repository.GetCommand("Test", "Order", CommandOperationType.Delete, null));
            Assert.Null(Util.GetCommand("Test", "Order", CommandOperationType.Delete, null));
        }

        [Fact]
        public void GetTableNamesListsTheTablesInFileOrder()
        {
            Assert.Equal(TableNames, Repository.GetTableNames("Test"));
            Assert.Equal(TableNames, Util.GetTableNames("Test"));
        }

        [Fact]
        public void GetConnectionGivesTheConnectionOfTheReference()
        {
            string expected = "Data Source=localhost;Initial Catalog=Stock;Connect Timeout=5";
            Assert.Equal(expected, Repository.GetConnection(2).ConnectionString);
            Assert.Equal(expected, Util.GetConnection(2).ConnectionString);
        }
        #endregion Jobs

        #region Rules and error paths
        [Fact]
        public void UnknownTableGivesNullAndUnknownReferenceThrows()
        {
            // An unknown table gives null. An unknown connection reference throws, whether asked
            // directly or hit while building Item's adapter. Assert.Throws checks the exact type,
            // so a subclass of Exception would fail.
            Assert.Null(Repository.GetDataAdapter("Test", "Nothing"));
            Assert.Null(Repository.GetCommand("Test", "Nothing", CommandOperationType.Select, null));

            Assert.Equal("ConnectionRef not found : 9", Assert.Throws<Exception>(() => Repository.GetConnection(9)).Message);
            Assert.Equal("ConnectionRef not found : 9", Assert.Throws<Exception>(() => Repository.GetDataAdapter("Test", "Item")).Message);
            Assert.Equal("ConnectionRef not found : 9", Assert.Throws<Exception>(() => Util.GetDataAdapter("Test", "Item")).Message);
        }

        [Fact]
        public void InstanceGivesTheKeptRepositoryWhileAnotherThreadAddsPaths()
        {
            // Taken before the other thread starts. Every later read must still give this object
            // while new paths are added for one second, with i making each path new.
            AdapterRepository kept = Repository;
            Stopwatch watch = Stopwatch.StartNew();
            Task adding = Task.Run(() =>
            {
                for (int i = 0; watch.ElapsedMilliseconds < 1000; i++)
                    AdapterRepository.Instance(Path.Combine(Folder, "Added", i.ToString()));
            });

            // Reads until the adding task ends. Wait then rethrows, wrapped in an
            // AggregateException, anything the task raised.
            while (!adding.IsCompleted)
                Assert.Same(kept, Repository);
            adding.Wait();
        }

        [Fact]
        public void MissingDefinitionFileThrowsAndIsReadOnTheNextCall()
        {
            // A new folder under the temp path, so no other run has a Test.xml there.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string repositoryPath = Path.Combine(folder, "DBRepository");
            Directory.CreateDirectory(repositoryPath);
            AdapterRepository repository = AdapterRepository.Instance(folder);

            // The first read fails because the file is missing. The read after the copy succeeds,
            // so the failure isn't kept.
            Assert.Throws<FileNotFoundException>(() => repository.GetTableNames("Test"));
            File.Copy(Path.Combine(Folder, "DBRepository", "Test.xml"), Path.Combine(repositoryPath, "Test.xml"));
            Assert.Equal(TableNames, repository.GetTableNames("Test"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UtilRaisesTheCommandTimeoutToTheConnectTimeoutButNeverLowersIt()
        {
            SqlDataAdapter adapter = Util.GetDataAdapter("Test", "Order");

            // The test name's rule means Select's connection must carry a connect timeout of 60.
            // Insert keeps 30, so its Stock connection's Connect Timeout=5 lowers nothing.
            Assert.Equal(60, adapter.SelectCommand.CommandTimeout);
            Assert.Equal(30, adapter.InsertCommand.CommandTimeout);
            // Without Util, the command keeps the SqlCommand default of 30.
            Assert.Equal(30, Repository.GetDataAdapter("Test", "Order").SelectCommand.CommandTimeout);
        }
        #endregion Rules and error paths
    }
}
