/*
 * Lets the user set TELID322LT parameters: sample rate, bandwidth, range, threshold, time over
 * bound, event type, presamples and repetition time. Most properties are combo box indices or
 * slider positions. EventType and RepetitionTime translate between UI positions and stored codes.
 * The constructor wires each combo box and slider to handlers that rebuild a text summary. Range
 * and event type changes also reset the threshold slider's maximum through SetThresholdLimit. The
 * summary converts the rate index to Hz and the range index to a per-step scale, showing the
 * threshold in mg and the time over bound in ms.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EldeNex.SensorParameterControls_WPF {
    /// <summary>
    /// TELID322LT Sensorparametersetzung mittels SensortypControl_WPF (Standard Forms pattern)
    /// </summary>
    public partial class TELID322LTControl : UserControl {
        // -- Properties --
        public int SampleRate { get => this.comboBox_SampleRate.SelectedIndex; set => this.comboBox_SampleRate.SelectedIndex = value; }
        /// <summary>
        /// With no selection the index -1 is cast unchecked, so it reads as 255.
        /// </summary>
        public byte Bandwith { get => (byte)this.comboBox_Bandwidth.SelectedIndex; set => this.comboBox_Bandwidth.SelectedIndex = value; }
        public byte Range { get => (byte)this.comboBox_Range.SelectedIndex; set => this.comboBox_Range.SelectedIndex = value; }
        /// <summary>
        /// The setter accepts only values strictly between Minimum and Maximum, so a value equal to
        /// either end is ignored.
        /// </summary>
        public int Threshold { get => Convert.ToInt32(this.trackBar_Threshold.Value); set { if (value > trackBar_Threshold.Minimum && value < trackBar_Threshold.Maximum) this.trackBar_Threshold.Value = value; } }
        public int TimeOverBound { get => Convert.ToInt32(this.trackBar_TimeOverBound.Value); set => this.trackBar_TimeOverBound.Value = value; }
        /// <summary>
        /// Index 1 stands for code 2 and index 0 for code 0. Any other code is used directly as an
        /// index, so setting 1 selects index 1, which then reads back as 2.
        /// </summary>
        public byte EventType { get => this.comboBox_EventType.SelectedIndex == 1 ? (byte)2 : (byte)0; set { switch (value) {
                    case 2: this.comboBox_EventType.SelectedIndex = 1; break;
                    case 0: this.comboBox_EventType.SelectedIndex = 0; break;
                    default: this.comboBox_EventType.SelectedIndex = value; break;
                } } }
        /// <summary>
        /// No selection (-1) reads as 0 rather than wrapping to 255.
        /// </summary>
        public byte Presamples { get => this.comboBox_EventPosition.SelectedIndex != -1 ? (byte)this.comboBox_EventPosition.SelectedIndex : (byte)0; set => this.comboBox_EventPosition.SelectedIndex = value; }
        /// <summary>
        /// Slider positions 1, 2 and 3 map to codes 2, 20 and 120, and any other position maps to
        /// 0. The setter does the reverse and sends unknown codes to position 0. Convert.ToByte
        /// rounds, so a position of 2.4 reads as 20.
        /// </summary>
        public byte RepetitionTime { get => Convert.ToByte(this.trackBar_RepetitionTime.Value) == 1 ? (byte)2 : Convert.ToByte(this.trackBar_RepetitionTime.Value) == 2 ? (byte)20 : Convert.ToByte(this.trackBar_RepetitionTime.Value) == 3 ? (byte)120 : (byte)0; set { if (value == 20) this.trackBar_RepetitionTime.Value = 2; else { if (value == 2) this.trackBar_RepetitionTime.Value = 1; else { if (value == 120) this.trackBar_RepetitionTime.Value = 3; else this.trackBar_RepetitionTime.Value = 0; } } } }

        // -- Construction -- 
        public TELID322LTControl() {
            this.InitializeComponent();
            // The three combo boxes share one handler, which rebuilds the summary and, for the
            // range box only, resets the threshold limit.
            this.comboBox_SampleRate.SelectionChanged += new SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            this.comboBox_Range.SelectionChanged += new SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            this.comboBox_Bandwidth.SelectionChanged += new SelectionChangedEventHandler(this.comboBox_SelectionChanged);
            this.trackBar_RepetitionTime.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.trackBar_ValueChanged);
            this.trackBar_Threshold.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.trackBar_ValueChanged);
            this.trackBar_TimeOverBound.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.trackBar_ValueChanged);
            // An event type change goes only to SetThresholdLimit. It does not call the summary
            // refresh directly.
            this.comboBox_EventType.SelectionChanged += new SelectionChangedEventHandler(this.comboBox_EventType_SelectionChanged);
        }

        /// <summary>
        /// With _disable false the maximum follows the range: index 0 gives 1000, index 1 gives
        /// 500, and anything else 250. With _disable true the maximum is 2047 and the current value
        /// is left alone.
        /// </summary>
        private void SetThresholdLimit(bool _disable) {
            if(!_disable) {
                //Setze Threshold Limits an Range.
                switch(this.comboBox_Range.SelectedIndex) {
                    case 0: this.trackBar_Threshold.Maximum =  1000.0; break;
                    case 1: this.trackBar_Threshold.Maximum =   500.0; break;
                    default: this.trackBar_Threshold.Maximum = 250.0; break;
                }

                // The value is clamped when a smaller range lowers the maximum, for example from
                // 800 down to 500.
                if(this.trackBar_Threshold.Value > this.trackBar_Threshold.Maximum)
                    this.trackBar_Threshold.Value = this.trackBar_Threshold.Maximum;
            } else {
                this.trackBar_Threshold.Maximum = 2047;             
            }
        }

        private void comboBox_EventType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Event type index 0 lifts the range-based limit. Any other index applies it.
            this.SetThresholdLimit((sender as ComboBox).SelectedIndex == 0);
        }

        private void trackBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.ValueChanged_RefreshSummary();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The limit is recomputed with the current event type, so a range change cannot bypass
            // the 2047 setting of event type 0.
            if(sender == this.comboBox_Range) this.SetThresholdLimit(this.comboBox_EventType.SelectedIndex == 0);
            this.ValueChanged_RefreshSummary();
        }

        /// <summary>
        /// Rebuilds the two value labels and the multi-line summary from the current control state.
        /// It is called after every combo box or slider change.
        /// </summary>
        private void ValueChanged_RefreshSummary() {
            int digitsPerStep = 0;
            string strSummary = "";
            // The frequency stays 0 if no sample rate is selected, and the later double division
            // then yields infinity or NaN rather than throwing.
            double sampleFrequency = 0;
            switch (this.comboBox_SampleRate.SelectedIndex) {
                case 0: sampleFrequency = 12.5; break;
                case 1: sampleFrequency = 25.0; break;
                case 2: sampleFrequency = 50.0; break;
                case 3: sampleFrequency = 100.0; break;
                case 4: sampleFrequency = 200.0; break;
                case 5: sampleFrequency = 400.0; break;
            }
            switch(this.comboBox_Range.SelectedIndex) {
                case 0: digitsPerStep = 1; break;
                case 1: digitsPerStep = 2; break;
                default: digitsPerStep = 4; break;
            }
            string strRepTime;
            // These labels match the slider positions decoded by RepetitionTime.
            switch(Convert.ToByte(this.trackBar_RepetitionTime.Value)) {
                case 1: strRepTime = "1sec"; break;
                case 2: strRepTime = "10sec"; break;
                case 3: strRepTime = "60sec"; break;
                default: strRepTime = "[Min]"; break;
            }
            // Aktualisiere Summary
            this.label_ThresholdDescription.Text = string.Format(this.FindResource("Label_Threshold").ToString() + " [{0}]:", this.trackBar_Threshold.Value);
            this.label_TimeOverBoundDescription.Text = string.Format(this.FindResource("Label_TimeOverBound").ToString() + " [{0}]:", this.trackBar_TimeOverBound.Value);
            strSummary = "";
            strSummary += string.Format(this.FindResource("GroupBox_SampleRate").ToString() + ": {0:s}\t" + this.FindResource("GroupBox_Range").ToString() + ": {1:s}\r\n", this.comboBox_SampleRate.Text, this.comboBox_Range.Text);
            // The threshold in mg is the step scale times the slider value, for example range
            // index 1 with slider 100 gives 2 * 100 = 200 mg.
            strSummary += string.Format(this.FindResource("GroupBox_Bandwidth").ToString() + ": {0:s}\t\t" + this.FindResource("Label_Threshold").ToString() + " {1}mg\r\n", this.comboBox_Bandwidth.Text, digitsPerStep * this.trackBar_Threshold.Value);
            // The time over bound counts samples, so milliseconds are samples / Hz * 1000, for
            // example 20 at 12.5 Hz gives 1600 ms.
            strSummary += string.Format(this.FindResource("Label_TimeOverBound").ToString() + " {0:f}ms\r\n", Convert.ToDouble((double)this.trackBar_TimeOverBound.Value/sampleFrequency*1000));
            strSummary += string.Format(this.FindResource("Label_RepetitionTime").ToString()+" {0}", strRepTime);
            this.textBox_Summary.Text = strSummary;
        }
    }
}
