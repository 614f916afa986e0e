namespace cyteTra.Connection.Configuration
{
    /// <summary>
    /// Resolves a connection reference to its connection definition, or null when none is defined.
    /// </summary>
    public interface IConnectionProvider
    {
        /// <summary>
        /// Looks the reference up in the Connections.xml of the given DBRepository folder.
        /// </summary>
        MySQLConnection GetConnection(string repositoryPath, int connRef);

        /// <summary>
        /// Looks the reference up in the DBRepository folder beside the library's assembly.
        /// </summary>
        MySQLConnection GetConnection(int connRef);
    }
}
