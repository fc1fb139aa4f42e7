/*
 * Hosts the backup add dialog's content. It resolves BackupAddViewModel from the Prism container
 * as its DataContext, focuses the name box on load, and turns files dropped on DragDropGrid into a
 * call to AddFiles. Drag enter and leave are forwarded to the view model, while drag over does
 * nothing.
 */
using GARTELIX.ConfigModule.ViewModels;
using Prism.Ioc;
using System.Windows;
using System.Windows.Controls;
using RalteRix.Shared.Extensions;

namespace GARTELIX.ConfigModule.Views
{
    /// <summary>
    /// BackupAddView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupAddView : UserControl
    {
        public BackupAddViewModel ViewModel { get; set; }

        public BackupAddView()
        {
            InitializeComponent();
            // The same instance serves as DataContext and as ViewModel, so the drag handlers talk
            // to the object the bindings use.
            DataContext = ViewModel = ContainerLocator.Current.Resolve<BackupAddViewModel>();

            // 页面加载完成后，任务名称输入框获得焦点并选中全部文字
            Loaded += BackupAddView_Loaded;
        }

        /// <summary>
        /// Drag handlers are detached before they are attached, so a view that is loaded again runs each once.
        /// </summary>
        private void BackupAddView_Loaded(object sender, RoutedEventArgs e)
        {
            // 任务名称输入框获得焦点并选中全部文字
            txtAppName.Focus();
            // SelectAll after Focus lets typing replace the default task name at once.
            txtAppName.SelectAll();

            // 注册拖拽事件
            DragDropGrid.DragEnter -= DragDropGrid_DragEnter;
            DragDropGrid.DragEnter += DragDropGrid_DragEnter;
            DragDropGrid.DragOver -= DragDropGrid_DragOver;
            DragDropGrid.DragOver += DragDropGrid_DragOver;
            DragDropGrid.DragLeave -= DragDropGrid_DragLeave;
            DragDropGrid.DragLeave += DragDropGrid_DragLeave;
            DragDropGrid.Drop -= DragDropGrid_Drop;
            DragDropGrid.Drop += DragDropGrid_Drop;
        }

        /// <summary>
        /// 拖拽进入容器区域
        /// </summary>
        private void DragDropGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Copy marks the drop as allowed; any other data gets None, so only file-system
                // paths are accepted.
                e.Effects = DragDropEffects.Copy;

                ViewModel.Files_DragEnter();
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// 拖拽经过容器区域
        /// </summary>
        private void DragDropGrid_DragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// 拖拽离开容器区域
        /// </summary>
        private void DragDropGrid_DragLeave(object sender, DragEventArgs e)
        {
            ViewModel.Files_DragLeave();
        }

        /// <summary>
        /// 拖拽放下文件
        /// </summary>
        private void DragDropGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data holds the full paths of the dropped files and folders; AddFiles
                // sorts them into files and folders.
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];

                ViewModel.AddFiles(files);
            }
        }
    }
}
