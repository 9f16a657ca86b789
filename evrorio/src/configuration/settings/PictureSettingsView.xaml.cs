/*
 * Code-behind for the picture settings tab; it keeps a preview element and the control's own
 * resources in step with a PictureSettingsViewModel. When the DataContext changes, it detaches
 * from the old view model, pushes all five tile values through PictureSettingsHelper at once, and
 * subscribes to the new view model's PropertyChanged. After that, each change is applied one
 * property at a time.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using evrorio.ui;

namespace evrorio.configuration.settings
{
    public partial class PictureSettingsView : UserControl
    {
        private PictureSettingsViewModel ViewModel
        {
            // Hard cast: it throws if DataContext is not a PictureSettingsViewModel, which is why
            // OnPropertyChanged checks the type before using it.
            get { return (PictureSettingsViewModel)this.DataContext; }
        }

        /// <summary>
        /// PictureSettingsView クラスのインスタンスを初期化
        /// </summary>
        public PictureSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel.PropertyChanged に登録するイベント ハンドラ
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as strings, so a renamed view-model property would stop
            // updating the preview; names not listed, such as DecodeLimit, are ignored.
            switch (e.PropertyName)
            {
                case "BackgroundTileType":
                    this.PreviewBackgroundTile.Background = PictureSettingsHelper.GetBackgroundTileBrushFrom(this.Resources, this.ViewModel.BackgroundTileType);
                    break;
                case "IsBackgroundBlurEnabled":
                    this.PreviewBackgroundTile.Effect = PictureSettingsHelper.GetBackgroundTileEffectFrom(this.Resources, this.ViewModel.IsBackgroundBlurEnabled);
                    break;
                case "BackgroundTileSize":
                    PictureSettingsHelper.UpdateBackgroundTileSize(this.Resources, this.ViewModel.BackgroundTileSize);
                    break;
                case "BackgroundTileShallowColor":
                    PictureSettingsHelper.UpdateBackgroundTileShallowColor(this.Resources, this.ViewModel.BackgroundTileShallowColor);
                    break;
                case "BackgroundTileDeepColor":
                    PictureSettingsHelper.UpdateBackgroundTileDeepColor(this.Resources, this.ViewModel.BackgroundTileDeepColor);
                    break;
            }
        }

        /// <summary>
        /// DataContext 変更時
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old view model first keeps a replaced DataContext from still
            // driving this preview.
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                if (e.OldValue is PictureSettingsViewModel)
                {
                    ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= new PropertyChangedEventHandler(this.OnViewModelPropertyChanged);
                }
                if (this.DataContext is PictureSettingsViewModel)
                {
                    this.PreviewBackgroundTile.Background = PictureSettingsHelper.GetBackgroundTileBrushFrom(this.Resources, this.ViewModel.BackgroundTileType);
                    this.PreviewBackgroundTile.Effect = PictureSettingsHelper.GetBackgroundTileEffectFrom(this.Resources, this.ViewModel.IsBackgroundBlurEnabled);
                    PictureSettingsHelper.UpdateBackgroundTileSize(this.Resources, this.ViewModel.BackgroundTileSize);
                    PictureSettingsHelper.UpdateBackgroundTileShallowColor(this.Resources, this.ViewModel.BackgroundTileShallowColor);
                    PictureSettingsHelper.UpdateBackgroundTileDeepColor(this.Resources, this.ViewModel.BackgroundTileDeepColor);
                    // Subscribing after the initial push means the handler sees only later
                    // changes; any DataContext that is not a PictureSettingsViewModel leaves the
                    // preview as it was.
                    this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(this.OnViewModelPropertyChanged);
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
