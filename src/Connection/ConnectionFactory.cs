namespace cyteTra.Connection
{
    using cyteTra.Connection.Configuration;

    /// <summary>
    /// This class hands out the provider that resolves connection references.
    /// </summary>
    public static class ConnectionFactory
    {
        public static IConnectionProvider GetConnectionProvider()
        {
            return new XmlConnectionProvider();
        }
    }
}
