// A plain stand-in for the Extended WPF Toolkit (assembly WPFToolkit.Extended), written from the
// callers in src/. Maps the toolkit's XML namespace, which some of the XAML uses, to its classes.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
