using log4net;

namespace Ixtelin.ServiceClientBase
{
    /// <summary>
    /// What the service clients share: the default pipe and their loggers.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The pipe that the update service listens on by default.
        /// </summary>
        public const string PipeName = "IxtelinUpdateService";

        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(typeof(Common).Assembly, name);
        }
    }
}
