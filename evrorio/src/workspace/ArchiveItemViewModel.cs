/*
 * Presents one archive entry to the view: name, size and times are read straight from the model,
 * and the Set methods write a value back and raise change notification only when it differs.
 * Bookmark state is a task-completion wrapper computed on first read through BookmarkItemChecker,
 * and it can later be recomputed or replaced by a known value, each raising change notification
 * for IsBookmarked.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.corelib.asyncex;
using evrorio.workspace.bookmark;

namespace evrorio.workspace
{
    /// <summary>
    /// 書庫の要素情報を表すViewModel.
    /// </summary>
    public sealed class ArchiveItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared completed results reused whenever the bookmark state is already known, so no new
        /// check or wrapper is needed per item.
        /// </summary>
        private static readonly NotifyTaskCompletion<bool> _TrueIsBookmarked = new NotifyTaskCompletion<bool>(Task.FromResult(true));
        private static readonly NotifyTaskCompletion<bool> _FalseIsBookmarked = new NotifyTaskCompletion<bool>(Task.FromResult(false));

        private bool _isSelected;

        /// <summary>
        /// Null until IsBookmarked is first read or an update method is called.
        /// </summary>
        private NotifyTaskCompletion<bool> _isBookmarked;

        /// <summary>
        /// 書庫の要素の種類.
        /// </summary>
        public ArchiveItemType Type { get; }
        /// <summary>
        /// 要素の名前.
        /// </summary>
        public string Name => Model.Name;
        /// <summary>
        /// 要素のデータサイズ.
        /// </summary>
        public long Size => Model.Size;
        /// <summary>
        /// 要素の作成日時.
        /// </summary>
        public DateTime CreationTime => Model.CreationTime;
        /// <summary>
        /// 要素の最終更新日時.
        /// </summary>
        public DateTime LastModifiedTime => Model.LastModifiedTime;

        /// <summary>
        /// 要素の親.
        /// </summary>
        /// <remarks>書庫そのものが他の書庫の要素になっている場合、Typeは<see cref="ArchiveItemType.File"/>になり、このコンテナは含まれる書庫の要素に属する.</remarks>
        public ArchiveViewModel Parent { get; set; }
        /// <summary>
        /// モデル.
        /// </summary>
        public ArchiveItem Model { get; }

        /// <summary>
        /// このインスタンスが選択されているかどうか.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value); } }

        /// <summary>
        /// ブックマークされているかどうか.
        /// </summary>
        /// <remarks>非同期プロパティです.</remarks>
        public NotifyTaskCompletion<bool> IsBookmarked
        {
            get
            {
                // The first read starts the bookmark check and raises PropertyChanged from inside
                // the getter.
                if (_isBookmarked == null)
                {
                    UpdateIsBookmarked();
                }
                return _isBookmarked;
            }
        }

        /// <summary>
        /// <see cref="IsBookmarked"/>を再評価する.
        /// </summary>
        public void UpdateIsBookmarked() => UpdateIsBookmarkedInternal(null);
        /// <summary>
        /// <see cref="IsBookmarked"/>を再評価する.
        /// </summary>
        /// <param name="value"></param>
        public void UpdateIsBookmarked(bool value) => UpdateIsBookmarkedInternal(value);

        private void UpdateIsBookmarkedInternal(bool? value)
        {
            if (value == null)
            {
                // A null argument means the state is unknown, so it is looked up again.
                _isBookmarked = BookmarkItemChecker.Exists(this);
            }
            else
            {
                _isBookmarked = value.Value ? _TrueIsBookmarked : _FalseIsBookmarked;
            }
            RaisePropertyChanged("IsBookmarked");
        }

        public ArchiveItemViewModel(ArchiveItemType type, [NotNull] ArchiveViewModel parent, [NotNull] ArchiveItem model)
        {
            Type = type;
            Parent = parent;
            Model = model;
        }

        /// <summary>
        /// The name must not be null because Equals is called on it; the comparison is ordinal, so
        /// a change of case alone counts as a change.
        /// </summary>
        public void SetName([NotNull] string name)
        {
            if (Model == null)
            {
                return;
            }

            if (!name.Equals(Name))
            {
                Model.Name = name;
                RaisePropertyChanged("Name");
            }
        }
        public void SetSize(long size)
        {
            if (Model == null)
            {
                return;
            }

            if (!size.Equals(Size))
            {
                Model.Size = size;
                RaisePropertyChanged("Size");
            }
        }
        /// <summary>
        /// The two times are compared and notified independently, so changing only one raises only
        /// one notification.
        /// </summary>
        public void SetTime(DateTime creation, DateTime lastModified)
        {
            if (Model == null)
            {
                return;
            }

            if (!creation.Equals(CreationTime))
            {
                Model.CreationTime = creation;
                RaisePropertyChanged("CreationTime");
            }
            if (!lastModified.Equals(LastModifiedTime))
            {
                Model.LastModifiedTime = lastModified;
                RaisePropertyChanged("LastModifiedTime");
            }
        }

        /// <summary>
        /// A null name yields an empty string.
        /// </summary>
        public override string ToString() => $"{Name}";
    }
}
