/*
 * Wraps one inner button that shows an image, a title line and a description line, and re-raises
 * the button's click as ButtonClicked so hosts can subscribe without reaching into the control.
 * Title and description are dependency properties whose change callbacks copy the new text into
 * the two labels. The image, foreground and border setters write straight to the named child
 * elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TELIDMain_WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for ButtonWithDescription.xaml
    /// </summary>
    public partial class ButtonWithDescription : UserControl
    {
        public event EventHandler ButtonClicked;
        /// <summary>
        /// The change callback runs only when the value actually changes, so assigning the same
        /// title twice leaves the label untouched.
        /// </summary>
        public static readonly DependencyProperty Button_TitleProperty =
          DependencyProperty.Register("Button_Title", typeof(string), typeof(ButtonWithDescription),
            new PropertyMetadata(null, (d, e) => ((ButtonWithDescription)d).label_Title.Text = (string)e.NewValue));
        public static readonly DependencyProperty Button_DescriptionProperty =
          DependencyProperty.Register("Button_Description", typeof(string), typeof(ButtonWithDescription),
            new PropertyMetadata(null, (d, e) => ((ButtonWithDescription)d).label_Description.Text = (string)e.NewValue));
        public ButtonWithDescription()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the inner button as sender, not this control.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (this.ButtonClicked != null)
                this.ButtonClicked(sender, e);
        }

        /// <summary>
        /// The getter reads the label rather than GetValue, so it returns whatever text the label
        /// currently holds.
        /// </summary>
        public string Button_Title
        {
            get { return label_Title.Text; }
            set { SetValue(Button_TitleProperty, value); }
        }

        public string Button_Description
        {
            get { return label_Description.Text; }
            set { SetValue(Button_DescriptionProperty, value); }
        }

        public ImageSource Image_Source
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public Brush Button_Foreground
        {
            get { return button.Foreground; }
            // One brush colours the button and both labels so the text matches the button.
            set
            {
                this.button.Foreground = value;
                this.label_Description.Foreground = value;
                this.label_Title.Foreground = value;
            }
        }

        public Brush Button_BorderBrush
        {
            get { return button.BorderBrush; }
            set { button.BorderBrush = value; }
        }
    }
}
