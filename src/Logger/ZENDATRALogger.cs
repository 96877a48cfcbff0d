using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedFilters.Logger
{
    /// <summary>
    /// Writes the plug-in's debug messages to a text file in the plug-in's folder
    /// </summary>
    /// <param name="enabled">Whether messages are written</param>
    public class ZENDATRALogger(bool enabled)
    {
        private static readonly SemaphoreSlim _lock = new(1, 1);

        public string GetLogFilePath()
        {
            return EngineContext.Current.Resolve<INopFileProvider>().MapPath(SpeedFilters.PluginLog.Folder + "/log.txt");
        }

        public async Task LogMessageAsync(string message)
        {
            if (!enabled)
                return;

            var path = GetLogFilePath();
            await _lock.WaitAsync();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.AppendAllTextAsync(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
            finally
            {
                _lock.Release();
            }
        }

        public void ClearLogFile()
        {
            var path = GetLogFilePath();
            if (File.Exists(path))
                File.WriteAllText(path, "");
        }

        /// <returns>The log file's content; null when there is no file</returns>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            var path = GetLogFilePath();
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
        }
    }
}
