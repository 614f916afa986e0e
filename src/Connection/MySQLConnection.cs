namespace cyteTra.Connection
{
    /// <summary>
    /// One connection's definition, as a connection reference resolves to it.
    /// </summary>
    public class MySQLConnection
    {
        public string ConnectionString { get; set; }
    }
}
