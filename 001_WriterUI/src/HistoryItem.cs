/*
 * Stores a name, path and folder flag that are written to JSON and raise change notifications when
 * set. Favorite state is not stored: it is worked out on each read by checking the shared
 * HistoryViewModel favorites list for this item's path. So after that list changes, UpdateFavorite
 * must be called to refresh anything bound to it.
 */
using Newtonsoft.Json;
using ReactiveUI;
using Writer.UI.Properties;

namespace Writer.UI
{
    /// <summary>
    ///     An item in the history list
    /// </summary>
    public class HistoryItem : ReactiveObject
    {
        #region Properties

        private string _name;

        [JsonProperty]
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        private string _path;

        [JsonProperty]
        public string Path
        {
            get => _path;
            set => this.RaiseAndSetIfChanged(ref _path, value);
        }

        private bool _isFolder;

        [JsonProperty]
        public bool IsFolder
        {
            get => _isFolder;
            set => this.RaiseAndSetIfChanged(ref _isFolder, value);
        }

        /// <summary>
        /// Gives false when Path is null or whitespace, as HistoryViewModel.IsFavorite checks that
        /// first.
        /// </summary>
        [JsonIgnore]
        public bool IsFavorite => WriterConfig.Instance.HistoryViewModel.IsFavorite(Path);

        /// <summary>
        /// Has no change notification of its own; UpdateFavorite raises it with IsFavorite.
        /// </summary>
        [JsonIgnore]
        public string FavoriteToolTip => WriterConfig.Instance.HistoryViewModel.IsFavorite(Path) ? Resource.RemoveFromFavorite : Resource.AddToFavorite;

        #endregion Properties

        /// <summary>
        /// ToggleFavorite calls this after editing Favorites, so bindings read both computed values
        /// again.
        /// </summary>
        public void UpdateFavorite()
        {
            this.RaisePropertyChanged(nameof(IsFavorite));
            this.RaisePropertyChanged(nameof(FavoriteToolTip));
        }

        public HistoryItem()
        {
        }
    }
}
