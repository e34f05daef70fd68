/*
 * Exposes the 521 sensor parameters as properties backed by combo box indices and slider values,
 * translating event type and repetition time between UI positions and raw byte codes. The
 * constructor attaches handlers so that changes to sample rate, range, bandwidth or any slider
 * rebuild a text summary. A change of range or event type also resets the threshold slider's
 * maximum through SetThresholdLimit. The properties read and write the controls directly and keep
 * no state of their own.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// Interaction logic for TELID521Control.xaml
    /// </summary>
    public partial class TELID521Control : UserControl
    {
        /// <summary>
        /// Get or set the value of 521 sensor parameter Sample Rate
        /// </summary>
        public int SampleRate
        { get { return comboBox_SampleRate.SelectedIndex; }  set { comboBox_SampleRate.SelectedIndex = value; } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter Analog Bandwith
        /// </summary>
        public byte Bandwith
        { get { return (byte)comboBox_Bandwidth.SelectedIndex; } set { comboBox_Bandwidth.SelectedIndex = value; } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter Analog Range
        /// </summary>
        public byte Range
        { get { return (byte)comboBox_Range.SelectedIndex; } set { comboBox_Range.SelectedIndex = value; } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter AbsoluteThreshold
        /// </summary>
        public int Threshold
        { get { return Convert.ToInt32(trackBar_Threshold.Value); }
            // Only values strictly between Minimum and Maximum are applied; a value equal to
            // either bound, or outside them, is ignored and the slider keeps its previous
            // position.
            set { if (value > trackBar_Threshold.Minimum && value < trackBar_Threshold.Maximum) { trackBar_Threshold.Value = value; } } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter TimeOverBound
        /// </summary>
        public int TimeOverBound
        { get { return Convert.ToInt32(trackBar_TimeOverBound.Value); }  set { trackBar_TimeOverBound.Value = value; } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter EventType
        /// </summary>
        public byte EventType
        {
            // Combo index 0 maps to code 0 and index 1 to code 2; any other index, including -1
            // for no selection, falls through to 0.
            get { switch (comboBox_EventType.SelectedIndex)
                {
                        case 0:
                            return (byte)0;
                        case 1:
                            return (byte)2;
                }
                return 0;
            }
            // Only codes 0x00 and 0x02 change the selection; any other code leaves the combo box
            // as it was.
            set { switch(value)
                {
                        case 0x00:
                            comboBox_EventType.SelectedIndex = 0;
                            break;

                        case 0x02:
                            comboBox_EventType.SelectedIndex = 1;
                            break;
                }
            }
        }

        /// <summary>
        /// Get or set the value of 521 sensor parameter Presamples
        /// </summary>
        public byte Presamples
        { get { if (comboBox_EventPosition.SelectedIndex != -1) { return (byte)comboBox_EventPosition.SelectedIndex; } return 0; } set { comboBox_EventPosition.SelectedIndex = value; } }

        /// <summary>
        /// Get or set the value of 521 sensor parameter RepetitionTime
        /// </summary>
        public byte RepetitionTime
        {
            // The slider value is a double, and Convert.ToByte rounds it to the nearest position
            // before the lookup. Positions 1, 2 and 3 give 0x02, 0x14 and 0x78, which the summary
            // shows as 1sec, 10sec and 60sec; any other position gives 0.
            get 
            {
                switch (Convert.ToByte(trackBar_RepetitionTime.Value))
                {
                    case 0x01:
                        return 0x02;
                    case 0x02:
                        return 0x14;
                    case 0x03:
                        return 0x78;
                }
                return 0x00; 
            } 
            // Inverse of the getter: any code other than 0x02, 0x14 or 0x78, including 0, puts the
            // slider at position 0.
            set 
            {
                switch(value)
                {
                        case 0x02:
                            trackBar_RepetitionTime.Value = 1;
                            break;

                        case 0x14:
                            trackBar_RepetitionTime.Value = 2;
                            break;

                        case 0x78:
                            trackBar_RepetitionTime.Value = 3;
                            break;
                        default:
                            trackBar_RepetitionTime.Value = 0;
                        break;                
                }
            }
        }
        /// <summary>
        /// Constructor. Links events
        /// </summary>
        public TELID521Control()
        {
            // Must run before the handlers below are attached, because it creates the named
            // controls they refer to.
            InitializeComponent();

            comboBox_SampleRate.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
            comboBox_Range.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
            comboBox_Bandwidth.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);

            trackBar_RepetitionTime.ValueChanged += new RoutedPropertyChangedEventHandler<double>(trackBar_ValueChanged);
            trackBar_Threshold.ValueChanged += new RoutedPropertyChangedEventHandler<double>(trackBar_ValueChanged);
            trackBar_TimeOverBound.ValueChanged += new RoutedPropertyChangedEventHandler<double>(trackBar_ValueChanged);
            // The event type handler does not call the summary refresh itself; it only changes the
            // threshold limit.
            comboBox_EventType.SelectionChanged += new SelectionChangedEventHandler(comboBox_EventType_SelectionChanged);
        }

        /// <summary>
        /// When _disable is true, the maximum is set to 2047 and the current value is not clamped.
        /// Otherwise the maximum follows the range index, and a value above the new maximum is
        /// pulled down to it. For example, with range index 1 and a threshold of 800, the maximum
        /// becomes 500 and the value is set to 500.
        /// </summary>
        private void SetThresholdLimit(bool _disable)
        {
            if (!_disable)
            {
                switch (comboBox_Range.SelectedIndex)
                {
                    case 0:
                        trackBar_Threshold.Maximum = 1000;
                        break;
                    case 1:
                        trackBar_Threshold.Maximum = 500;
                        break;
                    default:
                        trackBar_Threshold.Maximum = 250;
                        break;
                }
                if (trackBar_Threshold.Value > trackBar_Threshold.Maximum)
                {
                    trackBar_Threshold.Value = trackBar_Threshold.Maximum;
                }
            }
            else
            {
                trackBar_Threshold.Maximum = 2047;
            }

        }

        void comboBox_EventType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes true when the first event type entry is selected, which selects the 2047
            // maximum.
            SetThresholdLimit((sender as ComboBox).SelectedIndex == 0);

        }

        /// <summary>
        /// event which refreshs the summary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void trackBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ValueChanged_RefreshSummary();
        }

        /// <summary>
        /// event whichs refreshs the Summary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the range combo box affects the threshold limit. It reuses the current event
            // type selection, so both handlers apply the same rule.
            if (sender == comboBox_Range)
            {
                SetThresholdLimit(this.comboBox_EventType.SelectedIndex == 0);
            }

            ValueChanged_RefreshSummary();
        }

        /// <summary>
        /// Reads all controls afresh on each call, so the summary always reflects their current
        /// state, whichever event triggered it.
        /// </summary>
        void ValueChanged_RefreshSummary()
        {
            int iAnalogRange = 0;
            string strRep = "";
            double admrate = 0;
            
            // If no listed index matches, admrate stays 0 and is still used as the divisor below.
            switch (comboBox_SampleRate.SelectedIndex)
            {
                case 0: // 12,5KHz
                    admrate = 12.5;
                    break;
                case 1: // 25Khz
                    admrate = 25;
                    break;
                case 2: // 50Khz
                    admrate = 50;
                    break;
                case 3: // 100Khz
                    admrate = 100;
                    break;
                case 4: // 200Khz
                    admrate = 200;
                    break;
                case 5: // 400Khz
                    admrate = 400;
                    break;
            }
            // Sets the factor applied to the threshold in the summary. Index 0 gives 1, index 1
            // gives 2, and every other index, including -1, gives 4.
            switch (comboBox_Range.SelectedIndex)
            {
                case 0:
                    iAnalogRange = 1;
                    break;
                case 1:
                    iAnalogRange = 2;
                    break;
                default:
                    iAnalogRange = 4;
                    break;
            }

            // The same rounded slider positions as in RepetitionTime are used here. Position 0, or
            // any unmatched position, shows the "[Min]" placeholder.
            switch (Convert.ToByte(trackBar_RepetitionTime.Value))
            {
                case 1:
                    strRep = "1sec";
                    break;
                case 2:
                    strRep = "10sec";
                    break;
                case 3:
                    strRep = "60sec";
                    break;
                default:
                    strRep = "[Min]";
                    break;

            }

            // FindResource throws when a key is missing, and nothing here catches it.
            label_ThresholdDescription.Text = String.Format(this.FindResource("Label_Threshold").ToString() + " [{0}]:", trackBar_Threshold.Value);
            label_TimeOverBoundDescription.Text = String.Format(this.FindResource("Label_TimeOverBound").ToString() + " [{0}]:", trackBar_TimeOverBound.Value);

            string strSummary = "";
            strSummary += String.Format(this.FindResource("GroupBox_SampleRate").ToString() + ": {0:s}\t" + this.FindResource("GroupBox_Range").ToString() + ": {1:s}\r\n", comboBox_SampleRate.Text, comboBox_Range.Text);
            // The threshold shown is the slider value times the range factor. For example, a
            // threshold of 100 with range index 2 is shown as 400mg.
            strSummary += String.Format(this.FindResource("GroupBox_Bandwidth").ToString() + ": {0:s}\t\t" + this.FindResource("Label_Threshold").ToString() + " {1}mg\r\n", comboBox_Bandwidth.Text, iAnalogRange * trackBar_Threshold.Value);
            // The displayed value is the slider value divided by admrate, then multiplied by 1000.
            // For example, 50 at sample rate index 1 (admrate 25) gives 50 / 25 * 1000 = 2000,
            // printed with two decimals.
            strSummary += String.Format(this.FindResource("Label_TimeOverBound").ToString() + " {0:f}ms\r\n", Convert.ToDouble(((Double)trackBar_TimeOverBound.Value / (double)admrate) * (double)1000));
            strSummary += String.Format(this.FindResource("Label_RepetitionTime").ToString() + " {0}", strRep);

            textBox_Summary.Text = strSummary;
        }
    }
}
