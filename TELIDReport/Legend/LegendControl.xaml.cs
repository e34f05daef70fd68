/*
 * A legend row for one curve, showing a color swatch, the curve name and a checkbox whose Tag
 * holds the curve index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TELIDReport.Legend
{
    /// <summary>
    /// Interaction logic for LegendControl.xaml
    /// </summary>
    public partial class LegendControl : UserControl
    {
        public int Index;
        public Color ImageColor { set { image_Color.Background = new SolidColorBrush(value); } }
        public string CurveName { get { return label_CurveName.Text.ToString(); } set { label_CurveName.Text = value; } }
        /// <summary>
        /// The cast throws when the checkbox is in its indeterminate null state.
        /// </summary>
        public bool IsChecked { get { return (bool)checkBox_Selected.IsChecked; } set { checkBox_Selected.IsChecked = value; } }

        public LegendControl()
        {
            InitializeComponent();
        }

        public LegendControl(int _index, Color _color, string _name) : this()
        {
            Index = _index;
            // An index of -1 gives an entry whose checkbox cannot be toggled; the Tag carries the
            // index in every case.
            if (Index == -1) { checkBox_Selected.IsEnabled = false; }
            checkBox_Selected.Tag = Index;
            ImageColor = _color;
            CurveName = _name;
        }
    }
}
