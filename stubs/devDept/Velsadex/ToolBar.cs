// Stand-in for the devDept library's viewport toolbar and its buttons (devDept.Velsadex). The
// renderer that would draw them and raise Click is not stood in for.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace devDept.Velsadex
{
    public class ToolBar
    {
        public ObservableCollection<ToolBarButton> Buttons { get; } = new ObservableCollection<ToolBarButton>();
    }

    /// <summary>
    /// The stub never draws the button or raises Click, so Click handlers never run here, whereas
    /// in the library the viewport raises Click when the button is clicked.
    /// </summary>
    public class ToolBarButton : FrameworkElement
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            nameof(ToolTipText), typeof(string), typeof(ToolBarButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty StyleModeProperty = DependencyProperty.Register(
            nameof(StyleMode), typeof(styleType), typeof(ToolBarButton), new FrameworkPropertyMetadata(styleType.PushButton));

        public ToolBarButton() { }

        public ToolBarButton(ImageSource image, string name, string toolTipText, styleType style, bool visible, bool enabled)
        {
            Image = image;
            Name = name;
            ToolTipText = toolTipText;
            StyleMode = style;
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            IsEnabled = enabled;
        }

        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }

        public styleType StyleMode
        {
            get => (styleType)GetValue(StyleModeProperty);
            set => SetValue(StyleModeProperty, value);
        }

        public ImageSource Image { get; set; }

        /// <summary>Raised when the button is clicked; a handler sets Handled to stop the view acting on it.</summary>
        public event EventHandler<HandledEventArgs> Click;
    }

    public class DefaultToolBarButton : ToolBarButton
    {
        public DefaultToolBarButton(ImageSource image, string name, string toolTipText, styleType style, bool visible, bool enabled)
            : base(image, name, toolTipText, style, visible, enabled) { }

        public static bool DefaultVisible() => true;

        public static bool DefaultEnabled() => true;
    }
}
