namespace cyteTra.Configuration
{
    /// <summary>
    /// This class locates the files that the library reads beside its own assembly.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The folder that holds the library's assembly, under which the DBRepository folder lies.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return System.IO.Path.GetDirectoryName(typeof(Util).Assembly.Location);
        }
    }
}
