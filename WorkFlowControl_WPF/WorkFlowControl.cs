/*
 * Shows one work-flow step as a three-column grid: a coloured mark, then the description with its
 * note and optional progress bar beneath it, then the state text. The State setter keeps the
 * mark's colour matched to the stored state. The Note setter collapses the note row when its text
 * is empty. Callers only set properties, and the layout follows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EldeNex.WorkFlowControl_WPF
{
    /// <summary>
    /// One step of a work flow: a state mark, the description, the state text, a note and (for long steps) a progress bar.
    /// </summary>
    public class WorkFlowControl : UserControl
    {
        #region Enums
        /// <summary>
        /// WAITING is 0, so default(OperationStates) is WAITING; AddControl in the window relies on
        /// that for its default state.
        /// </summary>
        public enum OperationStates
        {
            WAITING = 0,
            RUNNING,
            SUCCESS,
            FAILED
        }
        #endregion

        #region Fields
        /// <summary>
        /// The child elements are created once per control and never replaced: the constructor only
        /// places them in the grid, and the properties write straight into them.
        /// </summary>
        private readonly Ellipse m_stateMark = new Ellipse { Width = 12, Height = 12, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock m_description = new TextBlock { Margin = new Thickness(4, 2, 4, 2), TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock m_stateText = new TextBlock { Margin = new Thickness(4, 2, 4, 2), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.DimGray };
        private readonly TextBlock m_note = new TextBlock { Margin = new Thickness(4, 0, 4, 2), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.DimGray, FontStyle = FontStyles.Italic };
        private readonly ProgressBar m_progressBar = new ProgressBar { Height = 8, Margin = new Thickness(4, 0, 4, 4), Visibility = Visibility.Collapsed };
        /// <summary>
        /// Kept apart from the mark because the ellipse holds only a brush, not the state it stands
        /// for.
        /// </summary>
        private OperationStates m_state;
        #endregion

        #region Properties
        /// <summary>
        /// Key of the step, as the program names it (e.g. "TELID_SEARCH").
        /// </summary>
        public string StepName { get; }

        public OperationStates State
        {
            get { return m_state; }
            set
            {
                m_state = value;
                // Any value not named in the three cases, WAITING included, falls to the light
                // gray default.
                switch (value)
                {
                    case OperationStates.RUNNING: m_stateMark.Fill = Brushes.Orange; break;
                    case OperationStates.SUCCESS: m_stateMark.Fill = Brushes.ForestGreen; break;
                    case OperationStates.FAILED: m_stateMark.Fill = Brushes.Firebrick; break;
                    default: m_stateMark.Fill = Brushes.LightGray; break;
                }
            }
        }

        public string StateText
        {
            get { return m_stateText.Text; }
            set { m_stateText.Text = value; }
        }

        public string Note
        {
            get { return m_note.Text; }
            // A null or empty note collapses the row so it takes no space; any other text shows
            // it.
            set { m_note.Text = value; m_note.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible; }
        }
        #endregion

        public WorkFlowControl(string _stepName, string _description, OperationStates _state, string _stateText, bool _withProgressBar)
        {
            StepName = _stepName;
            m_description.Text = _description;
            // Assigned through the property, not the field, so the mark gets its colour at
            // construction.
            State = _state;
            StateText = _stateText;
            // Starts with the note row collapsed until a caller gives text.
            Note = "";
            // Without the flag the bar stays collapsed, but a later SetProgress still shows it.
            if (_withProgressBar) { m_progressBar.Visibility = Visibility.Visible; }

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The star columns share what the mark's auto column leaves, 3 to 2: with 300 pixels
            // left, the description gets 180 and the state text 120.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            Place(grid, m_stateMark, 0, 0);
            Place(grid, m_description, 0, 1);
            Place(grid, m_stateText, 0, 2);
            Place(grid, m_note, 1, 1);
            Place(grid, m_progressBar, 2, 1);
            // The bar spans the description and state-text columns, while the note stays under the
            // description only.
            Grid.SetColumnSpan(m_progressBar, 2);
            Content = grid;
        }

        /// <summary>
        /// Shows the bar even on a step made without one; with the default minimum of 0, (30, 120)
        /// fills a quarter of it.
        /// </summary>
        public void SetProgress(int _value, int _max)
        {
            m_progressBar.Visibility = Visibility.Visible;
            m_progressBar.Maximum = _max;
            m_progressBar.Value = _value;
        }

        /// <summary>
        /// Sets the row and column before adding, so the element lands in its cell when the grid
        /// lays out.
        /// </summary>
        private static void Place(Grid _grid, UIElement _element, int _row, int _column)
        {
            Grid.SetRow(_element, _row);
            Grid.SetColumn(_element, _column);
            _grid.Children.Add(_element);
        }
    }
}
