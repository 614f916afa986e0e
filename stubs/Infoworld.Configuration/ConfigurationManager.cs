// Stand-in for the outside Infoworld.Configuration library, which can't be had here: it holds
// only the member that cyteTra.AdapterRepository calls.
namespace Infoworld.Configuration
{
    /// <summary>
    /// Gives the configuration of the service (the running program) that uses the library.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// The running program's own configuration, so its file path lies beside the program.
        /// </summary>
        public static System.Configuration.Configuration GetCurrentServiceConfiguration()
        {
            return System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
        }
    }
}
