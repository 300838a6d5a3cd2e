namespace GALMEZA.CommonModels.Services
{
    /// <summary>
    /// Watches the files of one directory that match a format filter and tells its subscribers,
    /// with the file's full path, when a file that <see cref="IsValidFile"/> accepts is created, changed or renamed into place.
    /// </summary>
    public abstract class FileWatchService : IDisposable
    {
        protected FileSystemWatcher _fileWatcher = new();

        /// <summary>Raised with the full path of the changed file.</summary>
        public event EventHandler<string> FileChanged;

        protected FileWatchService()
        {
            _fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            _fileWatcher.Created += OnFileEvent;
            _fileWatcher.Changed += OnFileEvent;
            _fileWatcher.Renamed += OnFileEvent;
        }

        public void SetFormatFilter(string filter) => _fileWatcher.Filter = filter;

        public void EnableBitmapWatch(string directory)
        {
            _fileWatcher.Path = directory;
            _fileWatcher.EnableRaisingEvents = true;
        }

        public virtual void DisableBitmapWatch() => _fileWatcher.EnableRaisingEvents = false;

        public virtual bool IsValidFile(string path) => true;

        private void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            if (IsValidFile(e.FullPath))
                FileChanged?.Invoke(this, e.FullPath);
        }

        public void Dispose()
        {
            _fileWatcher.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
