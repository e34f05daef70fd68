/*
 * Shows a growing list of work-flow steps in a scrolling window. Each public method queues its
 * work on the window's dispatcher, so the call returns at once and the list changes only on the UI
 * thread, in the order the calls were queued. Steps are looked up by step name, taking the last
 * match, so a name added twice resolves to the newer step. With an owner set, a close by the user
 * only hides the window, and ClearControls shows it again; the owner's own closing lets it close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static EldeNex.WorkFlowControl_WPF.WorkFlowControl;

namespace EldeNex.WorkFlowControl_WPF
{
    /// <summary>
    /// The steps of the program's work with the reader, beside its main window. The programs call it from the reader's
    /// communication thread: every method hands its work to the window's own dispatcher.
    /// </summary>
    public class WorkFlowWindow : Window
    {
        #region Fields
        /// <summary>
        /// Holds both step controls and summary borders; every lookup filters with OfType, so
        /// borders are never treated as steps.
        /// </summary>
        private readonly StackPanel m_steps = new StackPanel();
        private readonly ScrollViewer m_scroll;
        /// <summary>
        /// Written by the owner's Closing handler and read by OnClosing to tell the owner's close
        /// from the user's.
        /// </summary>
        private bool m_ownerClosing;
        #endregion

        public WorkFlowWindow()
        {
            Title = "TELID®soft";
            Width = 420;
            Height = 520;
            ShowInTaskbar = false;
            // With manual placement the window opens at whatever Left and Top the caller set.
            WindowStartupLocation = WindowStartupLocation.Manual;
            m_scroll = new ScrollViewer { Content = m_steps, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Content = m_scroll;
        }

        #region Methods
        /// <summary>
        /// Names are not checked for duplicates; a repeated name adds a second control that later
        /// lookups prefer.
        /// </summary>
        public void AddControl(string _step, string _description, OperationStates _state = default, string _stateText = "", bool _withProgressBar = false)
        {
            OnDispatcher(() =>
            {
                m_steps.Children.Add(new WorkFlowControl(_step, _description, _state, _stateText, _withProgressBar));
                // Keeps the newest step in view.
                m_scroll.ScrollToEnd();
            });
        }

        /// <summary>
        /// The step succeeded with <paramref name="_okText"/>; the step after it runs, with <paramref name="_nextText"/> and <paramref name="_nextNote"/>.
        /// </summary>
        public void SetStepOKAY_NextRUNNING(string _step, string _okText, string _nextText = "", string _nextNote = "")
        {
            OnDispatcher(() =>
            {
                WorkFlowControl step = Find(_step);
                // An unknown name drops the whole call, so no next step is set running either.
                if (step == null) { return; }
                step.State = OperationStates.SUCCESS;
                step.StateText = _okText;
                // Takes the step control that follows in list order, skipping borders. With steps
                // A, B, C and a call for A, SkipWhile stops at A, Skip(1) drops A, and B is
                // returned; for C, nothing follows and nothing runs.
                WorkFlowControl nextStep = m_steps.Children.OfType<WorkFlowControl>().SkipWhile(s => s != step).Skip(1).FirstOrDefault();
                if (nextStep != null)
                {
                    nextStep.State = OperationStates.RUNNING;
                    nextStep.StateText = _nextText;
                    // Set even when empty, so the default "" hides a note left from before.
                    nextStep.Note = _nextNote;
                }
            });
        }

        public void SetStepOKAY(string _step, string _text)
        {
            // A null note tells SetState to leave any existing note as it is.
            SetState(_step, OperationStates.SUCCESS, _text, null);
        }

        public void SetStepRUNNING(string _step, string _text, string _note)
        {
            SetState(_step, OperationStates.RUNNING, _text, _note);
        }

        /// <summary>
        /// The running step (else the first waiting one, else the last) failed with <paramref name="_text"/>.
        /// </summary>
        public void SetOperationFailed(string _text)
        {
            OnDispatcher(() =>
            {
                // Falls back in order: the last running step, else the first waiting one, else the
                // last step, even one that already succeeded. With no steps at all, nothing
                // happens.
                WorkFlowControl step = Running() ?? m_steps.Children.OfType<WorkFlowControl>().FirstOrDefault(s => s.State == OperationStates.WAITING)
                                       ?? m_steps.Children.OfType<WorkFlowControl>().LastOrDefault();
                if (step == null) { return; }
                step.State = OperationStates.FAILED;
                step.StateText = _text;
            });
        }

        public void UpdateRunning(string _text)
        {
            OnDispatcher(() =>
            {
                WorkFlowControl step = Running();
                // With no running step the text is dropped.
                if (step != null) { step.StateText = _text; }
            });
        }

        public void UpdateStep(string _step, string _text)
        {
            OnDispatcher(() =>
            {
                WorkFlowControl step = Find(_step);
                if (step != null) { step.StateText = _text; }
            });
        }

        public void UpdateStepWithProgressBar(string _step, string _text, int _value, int _max)
        {
            OnDispatcher(() =>
            {
                WorkFlowControl step = Find(_step);
                if (step == null) { return; }
                step.StateText = _text;
                // The bar appears even on a step created without one.
                step.SetProgress(_value, _max);
            });
        }

        /// <summary>
        /// Removes the steps but the first <paramref name="_keepFirst"/>; a window the user closed is shown again.
        /// </summary>
        public void ClearControls(int _keepFirst = 0)
        {
            OnDispatcher(() =>
            {
                // After Hide the visibility is Hidden, so this brings the window back before the
                // list is trimmed.
                if (Visibility != Visibility.Visible) { Show(); }
                // Removes from the end and counts every child, borders included; with 5 children
                // and _keepFirst 2, indexes 4, 3 and 2 go. A value of 0 or below clears
                // everything.
                while (m_steps.Children.Count > _keepFirst) { m_steps.Children.RemoveAt(m_steps.Children.Count - 1); }
            });
        }

        /// <summary>
        /// A closing box: the title over two columns of lines ("\n"-separated), names and values.
        /// </summary>
        public void AddSummary2ColControl(string _title, string _column1Lines, string _column2Lines)
        {
            OnDispatcher(() =>
            {
                // The box is not a WorkFlowControl, so Find, Running and SetOperationFailed never
                // touch it.
                Grid summary = new Grid { Margin = new Thickness(4, 8, 4, 4) };
                summary.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                summary.ColumnDefinitions.Add(new ColumnDefinition());
                summary.RowDefinitions.Add(new RowDefinition());
                summary.RowDefinitions.Add(new RowDefinition());
                TextBlock title = new TextBlock { Text = _title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) };
                Grid.SetColumnSpan(title, 2);
                // Both texts start at the top of row 1 and do not wrap, so the n-th name line sits
                // beside the n-th value line.
                TextBlock names = new TextBlock { Text = _column1Lines, Margin = new Thickness(0, 0, 12, 0) };
                TextBlock values = new TextBlock { Text = _column2Lines, Foreground = Brushes.DimGray };
                Grid.SetRow(names, 1);
                Grid.SetRow(values, 1);
                Grid.SetColumn(values, 1);
                summary.Children.Add(title);
                summary.Children.Add(names);
                summary.Children.Add(values);
                // Only the top edge is drawn, a rule separating the box from the steps above.
                m_steps.Children.Add(new Border { Child = summary, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0) });
                m_scroll.ScrollToEnd();
            });
        }

        protected override void OnSourceInitialized(EventArgs _e)
        {
            base.OnSourceInitialized(_e);
            // Records whether the owner's close is going ahead, as far as the handlers before this
            // one decided. The hook is made only if Owner was set before the window's handle was
            // created.
            if (Owner != null) { Owner.Closing += (s, e) => m_ownerClosing = !e.Cancel; }
        }

        /// <summary>
        /// Closed by the user, the window is only hidden: the programs create it once and show it once. The owner's closing closes it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs _e)
        {
            base.OnClosing(_e);
            // Without an owner, or while the owner closes, the window really closes.
            if (Owner == null || m_ownerClosing) { return; }
            // Cancelling and hiding keeps the window and its steps for later calls.
            _e.Cancel = true;
            Hide();
        }

        private void SetState(string _step, OperationStates _state, string _text, string _note)
        {
            OnDispatcher(() =>
            {
                WorkFlowControl step = Find(_step);
                if (step == null) { return; }
                step.State = _state;
                step.StateText = _text;
                if (_note != null) { step.Note = _note; }
            });
        }

        private WorkFlowControl Find(string _step)
        {
            // The last match wins, so a repeated step name resolves to the newest control.
            return m_steps.Children.OfType<WorkFlowControl>().LastOrDefault(s => s.StepName == _step);
        }

        private WorkFlowControl Running()
        {
            // With several running steps, the newest one is returned.
            return m_steps.Children.OfType<WorkFlowControl>().LastOrDefault(s => s.State == OperationStates.RUNNING);
        }

        private void OnDispatcher(Action _work)
        {
            // BeginInvoke returns without waiting, even when called on the UI thread, so work is
            // deferred and any exception in it is raised on the dispatcher.
            Dispatcher.BeginInvoke(_work);
        }
        #endregion
    }
}
