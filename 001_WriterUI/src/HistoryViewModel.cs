using Newtonsoft.Json;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Writer.UI
{
    /// <summary>
    ///     A viewmodel for the history view
    /// </summary>
    public class HistoryViewModel : ReactiveObject
    {
        #region Properties

        // The maximum amount of history items, this only extends to local history (history files and folders)
        private int _maxHistory = 100;

        /// <summary>
        /// Only checked after an insert, and at most one item is dropped, so lowering this below
        /// the current count does not trim the existing lists until later adds.
        /// </summary>
        public int MaxHistory
        {
            get => _maxHistory;
            set => _maxHistory = value;
        }

        /// <summary>
        /// Favourites are not capped by MaxHistory; only this list and the file list are trimmed.
        /// </summary>
        private ObservableCollection<HistoryItem> _historyFolders = new();

        [JsonProperty]
        public ObservableCollection<HistoryItem> HistoryFolders
        {
            get => _historyFolders;
            set => this.RaiseAndSetIfChanged(ref _historyFolders, value);
        }

        private ObservableCollection<HistoryItem> _historyFiles = new();

        [JsonProperty]
        public ObservableCollection<HistoryItem> HistoryFiles
        {
            get => _historyFiles;
            set => this.RaiseAndSetIfChanged(ref _historyFiles, value);
        }

        private ObservableCollection<HistoryItem> _favorites = new();

        [JsonProperty]
        public ObservableCollection<HistoryItem> Favorites
        {
            get => _favorites;
            set => this.RaiseAndSetIfChanged(ref _favorites, value);
        }

        /// <summary>
        /// Only the three Add methods check this; removing, clearing and toggling still change the
        /// lists and save.
        /// </summary>
        private bool _enable = true;

        // Stop any history updates going to file
        [JsonIgnore]
        public bool Enable
        {
            get => _enable;
            set => _enable = value;
        }

        #endregion Properties

        public HistoryViewModel()
        {
            
        }

        #region Interface

        /// <summary>
        ///     Remove a history item, this can be a file or folder
        /// </summary>
        /// <param name="historyItem">The history object to remove, any generation in either file or folder respectively</param>
        public void RemoveHistory(HistoryItem historyItem)
        {
            // The item is looked up by reference in both lists, so one that is in neither is
            // ignored and a save still happens.
            RemoveHistoryFolder(historyItem);
            RemoveHistoryFile(historyItem);

            // Saved once here rather than in the two Remove methods, which never save on their
            // own.
            WriterConfig.Instance.SaveToFile();
        }

        #region Folder History

        /// <summary>
        ///     Clear the entire history of folders
        /// </summary>
        public void ClearHistoryFolder()
        {
            HistoryFolders.Clear();

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Add a new history folders given a path
        /// </summary>
        /// <param name="path">The path to add</param>
        public void AddHistoryFolder(string path)
        {
            if (!Enable)
            {
                return;
            }

            // Matching is by exact string, so the same folder written with a trailing separator or
            // different casing gives a second entry.
            HistoryItem found = HistoryFolders.FirstOrDefault(e => e.Path == path);

            // If the folder was found move it to the top
            if (found != null)
            {
                // Removing first keeps each path in the list once, so a reopened folder moves to
                // the top instead of being duplicated.
                HistoryFolders.Remove(found);
            }

            // Trimming the separator first gives the folder's name, e.g. "C:\docs\notes\" becomes
            // "notes" rather than the empty name GetFileName returns for a trailing separator.
            string name = Path.GetFileName(Path.TrimEndingDirectorySeparator(path));

            HistoryFolders.Insert(0, new HistoryItem { Path = path, Name = name, IsFolder = true });

            if (HistoryFolders.Count > MaxHistory)
            {
                // Only the oldest entry at the end is dropped, since each add grows the list by at
                // most one.
                HistoryFolders.RemoveAt(HistoryFolders.Count - 1);
            }

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Remove a history folder from the history record
        /// </summary>
        /// <param name="historyItem">The item to remove</param>
        public void RemoveHistoryFolder(HistoryItem historyItem)
        {
            // Reference equality, so an equal-path item that is a different object is not removed.
            HistoryItem found = HistoryFolders.FirstOrDefault(e => e == historyItem);

            if (found != null)
            {
                HistoryFolders.Remove(found);
            }
        }

        #endregion Folder History

        #region File History

        /// <summary>
        ///     Clear the entire history of files
        /// </summary>
        public void ClearHistoryFile()
        {
            HistoryFiles.Clear();

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Add a new history file given a path
        /// </summary>
        /// <param name="path">The path to add</param>
        public void AddHistoryFile(string path)
        {
            if (!Enable)
            {
                return;
            }

            HistoryItem found = HistoryFiles.FirstOrDefault(e => e.Path == path);

            // If the item was found move it to the top
            if (found != null)
            {
                HistoryFiles.Remove(found);
            }

            // The path is not trimmed here, so a path ending in a separator gets an empty name.
            HistoryFiles.Insert(0, new HistoryItem { Path = path, Name = Path.GetFileName(path), IsFolder = false });

            if (HistoryFiles.Count > MaxHistory)
            {
                HistoryFiles.RemoveAt(HistoryFiles.Count - 1);
            }

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Remove a history file from the history record
        /// </summary>
        public void RemoveHistoryFile(HistoryItem historyItem)
        {
            // Same reference match as for folders; callers must pass the instance held in this
            // list.
            HistoryItem found = HistoryFiles.FirstOrDefault(e => e == historyItem);

            if (found != null)
            {
                HistoryFiles.Remove(found);
            }
        }

        #endregion File History

        #region Favorites

        /// <summary>
        ///     Clear all favorites as though they were never there
        /// </summary>
        public void ClearFavorite()
        {
            Favorites.Clear();

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Add a favorite given a file or path
        /// </summary>
        /// <param name="fullFileName">The object to make a favorite</param>
        public void AddFavorite(string fullFileName)
        {
            if (!Enable)
            {
                return;
            }

            HistoryItem found = Favorites.FirstOrDefault(e => e.Path == fullFileName);

            // If the item was found move it to the top
            if (found != null)
            {
                Favorites.Remove(found);
            }

            string name = Path.GetFileName(Path.TrimEndingDirectorySeparator(fullFileName));

            // IsFolder is taken from the disk when favourited, so a path that does not exist yet
            // is recorded as a file.
            Favorites.Insert(0, new HistoryItem { Path = fullFileName, Name = name, IsFolder = Directory.Exists(fullFileName) });

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Toggle the favorite state of an item
        /// </summary>
        /// <param name="item">The item that will be toggled</param>
        public void ToggleFavorite(HistoryItem item)
        {
            // Matched by path, not reference, so a history entry can toggle a favourite that is a
            // different object.
            HistoryItem found = Favorites.FirstOrDefault(e => e.Path == item.Path);

            if (found != null)
            {
                Favorites.Remove(found);
            }
            else
            {
                // The history item itself is stored, so the two lists then share this object.
                Favorites.Insert(0, item);
            }

            // Update it
            item.UpdateFavorite();

            WriterConfig.Instance.SaveToFile();
        }

        /// <summary>
        ///     Get if a item is in the favorites history by its full path
        /// </summary>
        /// <param name="fullFileName">The favorite to check</param>
        /// <returns>If the favorite is in the history</returns>
        public bool IsFavorite(string fullFileName)
        {
            // Can't be favorite if it doesn't exist
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                // Blank paths are never favourites, even if a blank entry sits in the list.
                return false;
            }

            // Linear scan, run for each item binding to IsFavorite or the tooltip.
            return Favorites.FirstOrDefault(e => e.Path == fullFileName) != null;
        }

        #endregion Favorites

        #endregion Interface
    }
}
