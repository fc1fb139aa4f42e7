// Stand-in for LayUI.Wpf's dialog button result.
namespace LayUI.Wpf.Enum
{
    public enum ButtonResult
    {
        None,
        Yes,
        No
    }
}
