using TELIDProtocol;

namespace TELIDUploadCloud_WPF.Helpers
{
    internal class SelectedSeries
    {
        public TELIDLogContents LogContents { get; set; } = null;
        public string ReadoutTime { get; set; } = null;
        public string FullFilePath { get; set; } = null;
    }
}
