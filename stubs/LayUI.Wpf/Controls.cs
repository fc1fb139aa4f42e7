// Stand-in for LayUI.Wpf's controls: the plain WPF controls under LayUI's names.
using System.Windows.Controls;

namespace LayUI.Wpf.Controls
{
    public class LayTextBox : TextBox
    {
    }

    public class LayListBox : ListBox
    {
    }

    public class LayDataGrid : DataGrid
    {
    }

    public class LayButton : Button
    {
    }
}
