using System.Windows.Data;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A one-way binding of a translated text that the view model holds (a title or header it
    /// has already run through its translator), written as {BindLanguage Path=...}.
    /// </summary>
    public class BindLanguage : Binding
    {
        public BindLanguage()
        {
            Mode = BindingMode.OneWay;
        }

        public BindLanguage(string path)
            : base(path)
        {
            Mode = BindingMode.OneWay;
        }
    }
}
