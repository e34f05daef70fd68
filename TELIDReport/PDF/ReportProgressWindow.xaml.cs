/*
 * Shows progress text while a report is produced elsewhere, by listening to the static
 * TELIDReportPDF.PDFEvent. Loading disables the owner window and subscribes. Each event is moved
 * onto the window's dispatcher thread, where its text goes into the status label, except FINISHED,
 * which unsubscribes and closes the window. Closing re-enables the owner.
 */
using System;
using System.Threading;
using caltatra.DevTools;

namespace TELIDReport.PDF
{
    /// <summary>
    /// Interaktionslogik für ReportProgressWindow.xaml
    /// </summary>
    public partial class ReportProgressWindow
    {
        #region public Properties   ========================================
        /// <summary>
        /// Write-only; sets the status text block directly, so it must run on the window's UI
        /// thread.
        /// </summary>
        public string LabelText
        {
            set { label_Status.Text = value; }
        }
        #endregion

        #region constructor         ========================================
        public ReportProgressWindow()
        {
            InitializeComponent();
        }
        #endregion
        
        #region eventHandlers       ========================================
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Owner must be set before the window is shown; it stays disabled until Window_Closing
            // runs.
            Owner.IsEnabled = false;

            TELIDReportPDF.PDFEvent += new TELIDReportPDF.ProgressEventHandler(TELIDReportPDF_PDFEvent);
            Tracer.WriteLine("Report progress Window loaded");

            return;
        }
        
        private void TELIDReportPDF_PDFEvent(object sender, PDFProgressEventArgs e)
        {
            try
            {
                // Events may be raised on a worker thread, so the handler re-invokes itself
                // synchronously on the UI thread and returns.
                if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    Dispatcher.Invoke(new TELIDReportPDF.ProgressEventHandler(TELIDReportPDF_PDFEvent), sender, e);
                    return;
                }

                Tracer.WriteLine("PDF Event: " + e.CurrentOperation);

                // Exact, case-sensitive match on FINISHED; every other string is shown as status
                // text.
                if (e.CurrentOperation.CompareTo("FINISHED") == 0)
                {
                    CloseWindow();
                }
                else
                {
                    LabelText = e.CurrentOperation;
                }
            }
            catch
            {
            }

            return;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Owner.IsEnabled = true;

            return;
        }
        #endregion

        #region public Methods      ========================================
        public void CloseWindow()
        {
            // Removing a new delegate for the same method and instance detaches the one added in
            // Window_Loaded, because delegates compare by target and method.
            TELIDReportPDF.PDFEvent -= new TELIDReportPDF.ProgressEventHandler(TELIDReportPDF_PDFEvent);
            Tracer.WriteLine("Close Report progress Window");

            Close();

            return;
        }
        #endregion
    }
}
