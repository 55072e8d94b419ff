// Stand-in for the ReactiveUI.WPF package: maps the XAML namespace http://reactiveui.net to the
// ReactiveUI namespace of this assembly (ViewModelViewHost, ReactiveUserControl).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
[assembly: XmlnsPrefix("http://reactiveui.net", "rxui")]
