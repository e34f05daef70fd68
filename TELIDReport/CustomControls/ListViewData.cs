/*
 * Holds one row of the log list. Filename, Extension and HideOld raise PropertyChanged under their
 * own names through CallerMemberName. StartTime, SaveTime and NumOfSamples raise no notification,
 * so a bound view is not told when they change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELIDReport.CustomControls
{
    /// <summary>One log file in the list of a TELID</summary>
    public class ListViewData : INotifyPropertyChanged
    {
        private string m_filename;
        private string m_extension;
        private bool m_hideOld;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Filename { get { return m_filename; } set { m_filename = value; OnPropertyChanged(); } }
        public string Extension { get { return m_extension; } set { m_extension = value; OnPropertyChanged(); } }
        public string StartTime { get; set; }
        public string SaveTime { get; set; }
        public int NumOfSamples { get; set; }
        public bool HideOld { get { return m_hideOld; } set { m_hideOld = value; OnPropertyChanged(); } }

        private void OnPropertyChanged([CallerMemberName] string _name = null)
        {
            // The null-conditional call raises nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_name));
        }
    }
}
