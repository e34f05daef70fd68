/*
 * Holds the contents of one log read: a reader id, descriptive text fields, a list of TELIDValue
 * measurements and a list of TELIDHeader records. The default constructor sets every string to
 * empty and both lists to new empty lists, so a fresh object contains no null strings or lists.
 * The copy constructor shares the immutable strings but rebuilds each value and header through its
 * constructor, passing fresh arrays from ToArray. Adding to or removing from the copy's lists
 * therefore does not touch the source's lists.
 */
using System.Collections.Generic;
using caltatra.DevTools.Converter;
using TELIDProtocol.TELID.DataStructures;
namespace TELIDProtocol
{
    public class TELIDLogContents
    {
        /// <summary>
        /// This is not set by the default constructor, so it keeps the int default of 0.
        /// </summary>
        public int ReaderID;
        public string TELIDGeneralInfo;
        public string ProgramParams;
        public string SensorParams;
        public string Remarks;
        public string T_SerialNum;
        public string T_NumMeas;
        public string T_TimeStart;
        public string T_TimeStop;
        public string T_TimeProg;
        public string T_TimeRead;
        public string T_LoggerType;
        public string T_SampleTime;
        public int T_CompressBand;
        public string T_BatStatus;
        public List<TELIDValue> LogValues;
        public List<TELIDHeader> Headers;

        public TELIDLogContents()
        {
            this.TELIDGeneralInfo = "";
            this.ProgramParams = "";
            this.SensorParams = "";
            this.Remarks = "";
            this.T_SerialNum = "";
            this.T_NumMeas = "";
            this.T_TimeStart = "";
            this.T_TimeStop = "";
            this.T_TimeProg = "";
            this.T_TimeRead = "";
            this.T_LoggerType = "";
            this.T_CompressBand = 0;
            this.T_SampleTime = "";
            this.T_BatStatus = "";
            this.LogValues = new List<TELIDValue>();
            this.Headers = new List<TELIDHeader>();
        }
        public TELIDLogContents(TELIDLogContents _contentsToCopy)
        {
            // A zero ReaderID is not copied, and the field stays at its default of 0.
            if (_contentsToCopy.ReaderID != 0)
                ReaderID = _contentsToCopy.ReaderID;
            this.TELIDGeneralInfo = _contentsToCopy.TELIDGeneralInfo;
            this.ProgramParams = _contentsToCopy.ProgramParams;
            this.SensorParams = _contentsToCopy.SensorParams;
            this.Remarks = _contentsToCopy.Remarks;
            T_SerialNum = _contentsToCopy.T_SerialNum;
            T_NumMeas = _contentsToCopy.T_NumMeas;
            T_TimeProg = _contentsToCopy.T_TimeProg;
            T_TimeRead = _contentsToCopy.T_TimeRead;
            T_TimeStart = _contentsToCopy.T_TimeStart;
            T_TimeStop = _contentsToCopy.T_TimeStop;
            T_LoggerType = _contentsToCopy.T_LoggerType;
            T_CompressBand = _contentsToCopy.T_CompressBand;
            T_SampleTime = _contentsToCopy.T_SampleTime;
            T_BatStatus = _contentsToCopy.T_BatStatus;
            this.LogValues = new List<TELIDValue>();
            foreach (TELIDValue vol in _contentsToCopy.LogValues)
            {
                // Each value is rebuilt from its dataset number, its time and a new array taken
                // from its Values.
                this.LogValues.Add(new TELIDValue(vol.DatasetNumber, vol.LogTime, vol.Values.ToArray()));
            }
            this.Headers = new List<TELIDHeader>();
            foreach (TELIDHeader head in _contentsToCopy.Headers)
            {
                // SampleTime is not a constructor parameter, so it is assigned to the newly added
                // header, the last item in the list, right after the Add.
                this.Headers.Add(new TELIDHeader(head.DatasetNumber, head.DatasetType, head.Time, head.DataSize, head.DataFormat, head.MeasurementsProDataset, head.DataProEvent, head.Status, head.BatteryStatus, head.ReaderID, head.RepeatCount, head.LoggedValues.ToArray()));
                this.Headers[this.Headers.Count - 1].SampleTime = head.SampleTime;
            }
        }
    }
}
