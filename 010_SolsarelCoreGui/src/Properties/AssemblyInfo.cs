using System.Windows;

// The default styles of the settings-page items and of DynamicWidthTextBlock are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
