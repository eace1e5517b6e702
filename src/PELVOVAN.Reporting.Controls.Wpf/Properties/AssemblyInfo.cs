using System.Windows;

// ReportingToolbar and ReportingToolbarGadget take their default styles from Themes/Generic.xaml
// in this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
