namespace cyteTra.Connection.Configuration
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// This class reads the connection definitions from the Connections.xml file of a DBRepository
    /// folder. The file is read on every call, so edits to it are seen at once.
    /// </summary>
    public class XmlConnectionProvider : IConnectionProvider
    {
        public MySQLConnection GetConnection(string repositoryPath, int connRef)
        {
            XDocument doc = XDocument.Load(Path.Combine(repositoryPath, "Connections.xml"));
            foreach (XElement connection in doc.Root.Elements("Connection"))
            {
                if ((int)connection.Element("ConnectionRef") == connRef)
                    return new MySQLConnection { ConnectionString = (string)connection.Element("ConnectionString") };
            }

            // The callers decide what an unknown reference means.
            return null;
        }

        public MySQLConnection GetConnection(int connRef)
        {
            return GetConnection(Path.Combine(cyteTra.Configuration.Util.GetAssemblyPath(), "DBRepository"), connRef);
        }
    }
}
