// Stand-in for LayUI.Wpf's messages: the text in a message box.
using System.Windows;

namespace LayUI.Wpf.Global
{
    public static class LayMessage
    {
        public static void Error(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
