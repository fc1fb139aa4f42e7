// Stand-in for LayUI.Wpf's dialog host: a registered view shown in a plain modal window.
using System;
using System.Collections.Generic;
using System.Windows;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// What the dialog host calls on a dialog's view model.
    /// </summary>
    public interface ILayDialogAware
    {
        event Action<ILayDialogResult> RequestClose;

        void OnDialogOpened(ILayDialogParameter parameters);
    }

    public static class LayDialog
    {
        private static readonly Dictionary<string, Type> _dialogs = new Dictionary<string, Type>();

        public static void RegisterDialog<TView>(string name) where TView : FrameworkElement, new()
        {
            _dialogs[name] = typeof(TView);
        }

        /// <summary>
        /// Opens the view registered under the name; only its view model's RequestClose, raised from any
        /// thread and as often as it likes, closes the window. The result goes to the callback.
        /// </summary>
        public static void ShowDialog(string name, ILayDialogParameter parameters, Action<ILayDialogResult> callback)
        {
            var view = (FrameworkElement)Activator.CreateInstance(_dialogs[name]);
            var dialogAware = (ILayDialogAware)view.DataContext;
            var window = new Window
            {
                Content = view,
                DataContext = dialogAware,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            window.SetBinding(Window.TitleProperty, "Title");
            ILayDialogResult result = null;
            window.Closing += (sender, e) => e.Cancel = result == null;
            void OnRequestClose(ILayDialogResult dialogResult)
            {
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (result != null)
                        return;
                    result = dialogResult;
                    window.Close();
                }));
            }
            dialogAware.RequestClose += OnRequestClose;
            dialogAware.OnDialogOpened(parameters);
            window.ShowDialog();
            dialogAware.RequestClose -= OnRequestClose;
            callback?.Invoke(result);
        }
    }
}
