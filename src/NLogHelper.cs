using NLog;

namespace Jaltelio.Common.Utils.Logging
{
    public static class NLogHelper
    {
        /// <summary>
        /// Gives each port its own logger under the category path, named "Category1.Category2...port".
        /// NLog caches loggers by name, so the same port and path give back the same logger.
        /// </summary>
        public static ILogger CreateOrGetMultiLogger(string port, params string[] categories)
        {
            return LogManager.GetLogger(string.Join(".", categories) + "." + port);
        }
    }
}
