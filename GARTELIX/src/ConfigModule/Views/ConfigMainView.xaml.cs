/*
 * Code-behind for the backup task list: paths dropped on ldgConfigs go to
 * ConfigMainViewModel.AddBackupTask, and buttons inside a popup close it on click.
 */
using GARTELIX.ConfigModule.ViewModels;
using LayUI.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GARTELIX.ConfigModule.Views
{
    /// <summary>
    /// ConfigMainView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigMainView : UserControl
    {
        public ConfigMainView()
        {
            InitializeComponent();
            // 注册拖拽事件
            ldgConfigs.Drop += LdgConfigs_Drop;

        }

        private void LdgConfigs_Drop(object sender, DragEventArgs e)
        {
            // Non-file drops are ignored, as is any drop while the DataContext is not a
            // ConfigMainViewModel.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // 获取窗口的 DataContext（ConfigMainViewModel）
                var viewModel = this.DataContext as ConfigMainViewModel;
                if (viewModel != null)
                {
                    var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                    viewModel.AddBackupTask(files);
                }
            }
        }
        /// <summary>
        ///  点击popup的按钮，弹出框消失
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MorePopupBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the Popup to close; with any other Tag the click does
            // nothing.
            if (sender is LayButton { Tag: Popup popup })
                popup.IsOpen = false;
        }
    }
}
