/*
 * Code-behind for the update dialog: after loading its markup, it takes its view model from the
 * Prism container helper and sets it as the data context.
 */
using System.Windows;
using System.Windows.Controls;
using RalteRix.AppUpdateModule.ViewModels;
using RalteRix.WPF.Global;

namespace RalteRix.AppUpdateModule.Views
{
    /// <summary>
    /// AppUpdateView.xaml 的交互逻辑
    /// </summary>
    public partial class AppUpdateView : UserControl
    {
        public AppUpdateView()
        {
            InitializeComponent();
            this.DataContext = PrismContainerHelper.GetService<AppUpdateViewModel>();
        }
    }
}
