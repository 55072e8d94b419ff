/*
 * A Label that keeps GhostString as a run of '#' characters whose count equals CharacterLength;
 * the string is rebuilt whenever CharacterLength changes. The static constructor makes the control
 * look up its default style by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class DynamicWidthTextBlock : Label
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to 10 and binds two-way by default. The callback runs only on change, so until
        /// CharacterLength first changes, GhostString keeps its own default of five '#' characters.
        /// </summary>
        public static readonly DependencyProperty CharacterLengthProperty = DependencyProperty.Register(
            nameof(CharacterLength),
            typeof(int),
            typeof(DynamicWidthTextBlock),
            new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CharacterLengthChanged)
        );
        
        public static readonly DependencyProperty GhostStringProperty = DependencyProperty.Register(
            nameof(GhostString),
            typeof(string),
            typeof(DynamicWidthTextBlock),
            new PropertyMetadata("#####")
        );

        #endregion

        #region Properties

        public int CharacterLength
        {
            get => (int)GetValue(CharacterLengthProperty);
            set => SetValue(CharacterLengthProperty, value);
        }

        public string GhostString
        {
            get => (string)GetValue(GhostStringProperty);
            // Private setter: only the CharacterLength callback writes this value.
            private set => SetValue(GhostStringProperty, value);
        }

        #endregion

        #region Constructor and Destructor

        static DynamicWidthTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicWidthTextBlock), new FrameworkPropertyMetadata(typeof(DynamicWidthTextBlock)));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the string by repeated concatenation. A zero or negative length gives an empty
        /// string, and a length of 3 gives "###".
        /// </summary>
        private static void CharacterLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DynamicWidthTextBlock;
            var ghostString = "";

            for (var i = 0; i < control.CharacterLength; i++)
                ghostString += "#";

            control.GhostString = ghostString;
        }

        #endregion
    }
}
