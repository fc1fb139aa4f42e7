// Stand-in for LayUI.Wpf's dialog parameters and result.
using System.Collections.Generic;
using LayUI.Wpf.Enum;

namespace LayUI.Wpf.Global
{
    public interface ILayDialogParameter
    {
        T GetValue<T>(string key);
    }

    public class LayDialogParameter : ILayDialogParameter
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values[key] = value;

        public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) ? (T)value : default;
    }

    public interface ILayDialogResult
    {
        ButtonResult Result { get; }

        ILayDialogParameter Parameters { get; }
    }

    public class LayDialogResult : ILayDialogResult
    {
        public ButtonResult Result { get; set; }

        public ILayDialogParameter Parameters { get; set; }
    }
}
