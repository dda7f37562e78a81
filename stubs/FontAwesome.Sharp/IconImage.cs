// Stand-in for FontAwesome.Sharp, which no registry here serves: the IconImage the views use, with its
// Icon property. The icon is a blank placeholder: no glyph is drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.awesome.incremented/wpf/xaml/fontawesome.sharp", "FontAwesome.Sharp")]

namespace FontAwesome.Sharp
{
    public enum IconChar
    {
        None,
        MagnifyingGlass,
        Trash
    }

    public class IconImage : Image
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(IconChar), typeof(IconImage), new PropertyMetadata(IconChar.None));

        public IconChar Icon
        {
            get => (IconChar)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
