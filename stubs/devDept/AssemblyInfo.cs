// Stand-in for the devDept 3D view library: its XAML namespace, and the library's own second assembly
// (devDept.Velsadex, part 001) seeing the internals it builds on.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devdept.com/winfx/2008/xaml/control", "devDept.Velsadex")]
