/*
 * Chooses the DataTemplate for a settings tab's content by the type of its view model: a
 * SystemSettingsViewModel gets whatever SystemTemplate holds, and a PictureSettingsViewModel gets
 * whatever PictureTemplate holds.
 */
using System.Windows;
using System.Windows.Controls;
using evrorio.configuration.settings;
using evrorio.annotations;

namespace evrorio.configuration.selectors
{
    public sealed class SettingsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// システム設定用 DataTemplate を取得または設定
        /// </summary>
        public DataTemplate SystemTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// 画像設定用 DataTemplate を取得または設定
        /// </summary>
        public DataTemplate PictureTemplate
        {
            get;
            set;
        }
        
        //=====================================================================
        // メソッド
        //=====================================================================

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is SystemSettingsViewModel)
            {
                // Returns the property as set: AppConfigDialog.xaml sets it to a
                // SystemSettingsView.
                return SystemTemplate;
            }

            if (item is PictureSettingsViewModel)
            {
                return PictureTemplate;
            }

            // Any other item goes to the base DataTemplateSelector, which in WPF returns null.
            return base.SelectTemplate(item, container);
        }
    }
}
