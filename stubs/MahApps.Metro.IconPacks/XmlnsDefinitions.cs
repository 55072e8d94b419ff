// Stand-in for the MahApps.Metro.IconPacks package: maps its XAML namespace
// http://metro.mahapps.com/winfx/xaml/iconpacks to MahApps.Metro.IconPacks (PackIconMaterial).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/iconpacks", "iconPacks")]
