/*
 * Handles the start-write button. It resets shared protocol counters, copies the settings of the
 * sensor control that matches the last used TELID type into m_settings, and checks them against
 * rules for that type. A rejected value shows a modal error box, marks the logging form's
 * operation as failed, writes a trace line and returns without contacting the reader. When the
 * checks pass, it builds an ordered command list (reader check, optional display command, TELID
 * search), adds two waiting rows to the logging form and hands the list to the reader to send.
 * Every case casts m_sensorControl directly, so the control on screen must be the class that
 * matches LastUsedTELID.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using GlobalSettings;
using EldeNex.SensorParameterControls_WPF;
using EldeNex.WorkFlowControl_WPF;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Button click handler; it returns early on any failed check, and every exception inside
        /// goes to the catch block at the end rather than to the caller.
        /// </summary>
        private void Button_StartWrite_Click(object sender, RoutedEventArgs e)
        {
            // The trace line is written before anything else, so the log shows the click even when
            // a later check rejects the input.
            Tracer.WriteLine("Start write button pressed");
            // The flag is cleared before any validation, so it stays false even when a check below
            // rejects the parameters and returns.
            m_detectPressed = false;
            // The direct casts of m_sensorControl and every FindResource lookup sit inside this
            // try, so an InvalidCastException or a missing resource key ends in the catch block
            // below instead of escaping the event handler.
            try
            {
                //Initiate Search Fail counter
                TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
                // These static counters and the SkipWriteCommands flag belong to the protocol
                // classes, not to this window. They are reset here, ahead of validation, so they
                // are cleared even when a check below rejects the parameters and returns.
                TELIDProtocol.Communication.Cmds.SkipWriteCommands = false;
                TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter = 0;
           
                // Each case reads through a direct cast to one control class, so a mismatch
                // between the shown control and LastUsedTELID throws and lands in the catch. Cases
                // that validate copy values into m_settings and may return early, while the rest
                // only copy.
                switch (m_UsedTelidSettings.LastUsedTELID)
                {
                    // T311, its ac, ace and ext variants and Tempin are all read through
                    // TELID311Control and share the same three checks and one warning.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                        // Minutes and seconds are mutually exclusive here: a non-zero seconds part
                        // (the 0 to 59 component, not the total) is allowed only when the whole
                        // span is at most one minute. For example, 0:00:45 has Seconds 45 and
                        // TotalMinutes 0.75, so it is accepted. 0:01:30 has Seconds 30 and
                        // TotalMinutes 1.5, so it is rejected. 0:05:00 has Seconds 0, so the inner
                        // test is skipped and it is accepted.
                        if (((TELID311Control)m_sensorControl).SampleTime.Seconds > 0)
                            if (((TELID311Control)m_sensorControl).SampleTime.TotalMinutes > 1)
                            {
                                // Every rejection path repeats the same sequence. The taskbar is
                                // set to paused while the box is open and back to none after it
                                // closes. The logging form's operation is marked failed if a form
                                // exists, a trace line is written, and the method returns before
                                // any command is built.
                                SetTaskbarProgressBar_Paused();
                                // MessageBox.Show with this window as owner blocks until the user
                                // clicks OK, so the taskbar reset that follows runs only after the
                                // box is dismissed.
                                MessageBox.Show(this, FindResource("strMessageBox_T311Min_Sec").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                // m_loggingForm is tested for null on each failure path, so these
                                // rejections still complete when no logging form is set.
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T311 defined minutes and seconds! Only supported number of minutes OR number of seconds");
                                return;
                            }
                        // The cap applies to the total span, hours included: 4:15:00 is 255
                        // minutes and passes, while 4:16:00 is 256 and is rejected. Because a
                        // passing span is under five hours, the Hours, Minutes and Seconds
                        // components copied below hold the whole value.
                        if (((TELID311Control)m_sensorControl).SampleTime.TotalMinutes > 255)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_T311MaxTime").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T311 minutes > 255!!");
                            return;
                        }
                        // Sample times under ten seconds only raise a warning, and the method goes
                        // on. The warning is skipped when Platform.IsLORREVEXComputer is true. For
                        // example, 0:00:05 shows the warning and is still copied, while 0:00:10
                        // shows nothing.
                        if (((TELID311Control)m_sensorControl).SampleTime.TotalSeconds < 10 && !Platform.IsLORREVEXComputer)
                            MessageBox.Show(this, FindResource("strMessageBox_SampleTimeBatWarning").ToString(), FindResource("strMessageBox_WarningCaption").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        // The span is stored as its separate components: 1:05:30 becomes Hours 1,
                        // Minutes 5 and Seconds 30.
                        m_settings.SampleTimeHours = ((TELID311Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID311Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID311Control)m_sensorControl).SampleTime.Seconds;
                        // For this group the limits have no enabled flags, so the order check
                        // below always applies.
                        m_settings.TempLimitMax = ((TELID311Control)m_sensorControl).LimitMax;
                        m_settings.TempLimitMin = ((TELID311Control)m_sensorControl).LimitMin;
                        // The values are already in m_settings when this runs. Equal limits pass,
                        // and only a minimum strictly above the maximum is rejected, for example
                        // min 30 with max 25.
                        if (m_settings.TempLimitMin > m_settings.TempLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T311 Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // This type has no minutes-or-seconds rule and no 255-minute cap. The only
                    // sample-time check is that the span is not zero.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T312:
                        {
                            // Only a zero span such as 0:00:00 is rejected here; any positive span
                            // goes on to be copied.
                            if (((TELID312Control)m_sensorControl).SampleTime.TotalSeconds == 0)
                            {
                                SetTaskbarProgressBar_Paused();
                                // For a zero sample time, the same ErrorParameters resource serves
                                // as both the message text and the caption.
                                MessageBox.Show(this, FindResource("strMessageBox_ErrorParameters").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T312 Sample time = 0!!");
                                return;
                            }
                            // The values are copied before the limit check, so on a rejection
                            // m_settings already holds the new values from the control.
                            m_settings.SampleTimeMinutes = ((TELID312Control)m_sensorControl).SampleTime.Minutes;
                            m_settings.SampleTimeHours = ((TELID312Control)m_sensorControl).SampleTime.Hours;
                            m_settings.SampleTimeSeconds = ((TELID312Control)m_sensorControl).SampleTime.Seconds;
                            m_settings.TempLimitMax = ((TELID312Control)m_sensorControl).LimitMax;
                            m_settings.TempLimitMaxEnabled = ((TELID312Control)m_sensorControl).LimitMaxEnabled;
                            m_settings.TempLimitMin = ((TELID312Control)m_sensorControl).LimitMin;
                            m_settings.TempLimitMinEnabled = ((TELID312Control)m_sensorControl).LimitMinEnabled;
                            m_settings.CompressModeBand = ((TELID312Control)m_sensorControl).CompressBand;
                            // The order of the limits is checked only when both are enabled. With
                            // either one disabled, min 40 and max 10 is accepted as it stands.
                            if (m_settings.TempLimitMaxEnabled && m_settings.TempLimitMinEnabled && m_settings.TempLimitMin > m_settings.TempLimitMax)
                            {
                                SetTaskbarProgressBar_Paused();
                                MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T312 Limit Min > Limit Max!!");
                                return;
                            }
                            break;
                        }
                    // These three types are read through TELID314Control and get the same
                    // minutes-or-seconds rule, 255-minute cap and limit order check as the T311
                    // group. They reuse its message resources and trace texts, but show no
                    // short-sample-time warning.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:                        
                        // Same rule as the T311 group: 0:00:45 passes and 0:02:10 is rejected.
                        if (((TELID314Control)m_sensorControl).SampleTime.Seconds > 0)
                            if (((TELID314Control)m_sensorControl).SampleTime.TotalMinutes > 1)
                            {
                                SetTaskbarProgressBar_Paused();
                                MessageBox.Show(this, FindResource("strMessageBox_T311Min_Sec").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T311 defined minutes and seconds! Only supported number of minutes OR number of seconds");
                                return;
                            }
                        // Same total-minutes cap: 255 minutes passes and 256 is rejected.
                        if (((TELID314Control)m_sensorControl).SampleTime.TotalMinutes > 255)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_T311MaxTime").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T311 minutes > 255!!");
                            return;
                        }
                        m_settings.SampleTimeHours = ((TELID314Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID314Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID314Control)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID314Control)m_sensorControl).LimitMax;
                        m_settings.TempLimitMin = ((TELID314Control)m_sensorControl).LimitMin;
                        // The limits here have no enabled flags, so a minimum above the maximum is
                        // always rejected.
                        if (m_settings.TempLimitMin > m_settings.TempLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T311 Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // T382_LT reads from TELID322LTControl and copies its eight event settings
                    // without any check, storing whatever the control returns.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                        m_settings.EventType = ((TELID322LTControl)m_sensorControl).EventType;
                        m_settings.SampleRate = ((TELID322LTControl)m_sensorControl).SampleRate;
                        m_settings.Range = ((TELID322LTControl)m_sensorControl).Range;
                        m_settings.Bandwith = ((TELID322LTControl)m_sensorControl).Bandwith;
                        m_settings.Threshold = ((TELID322LTControl)m_sensorControl).Threshold;
                        m_settings.TimeOverBound = ((TELID322LTControl)m_sensorControl).TimeOverBound;
                        m_settings.Presamples = ((TELID322LTControl)m_sensorControl).Presamples;
                        m_settings.RepetitionTime = ((TELID322LTControl)m_sensorControl).RepetitionTime;
                        break;
                    // Only the hours and minutes of each of the three delay spans are copied, so
                    // their seconds do not reach m_settings. A Delay1 of 2:30:45 is stored as 2
                    // and 30.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                        m_settings.SampleRate = ((TELID322beControl)m_sensorControl).SampleRate;
                        m_settings.Range = ((TELID322beControl)m_sensorControl).Range;
                        m_settings.Bandwith = ((TELID322beControl)m_sensorControl).Bandwith;
                        m_settings.Delay1Hours = ((TELID322beControl)m_sensorControl).Delay1.Hours;
                        m_settings.Delay1Min = ((TELID322beControl)m_sensorControl).Delay1.Minutes;
                        m_settings.Delay2Hours = ((TELID322beControl)m_sensorControl).Delay2.Hours;
                        m_settings.Delay2Min = ((TELID322beControl)m_sensorControl).Delay2.Minutes;
                        m_settings.Delay3Hours = ((TELID322beControl)m_sensorControl).Delay3.Hours;
                        m_settings.Delay3Min = ((TELID322beControl)m_sensorControl).Delay3.Minutes;
                        break;
                    // Limits of this type go to the humidity fields, and TemperatureEnable is
                    // copied alongside them. The sample time has no range check.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T332:
                        m_settings.SampleTimeMinutes = ((TELID332Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.TempEnable = ((TELID332Control)m_sensorControl).TemperatureEnable;
                        m_settings.SampleTimeHours = ((TELID332Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeSeconds = ((TELID332Control)m_sensorControl).SampleTime.Seconds;
                        m_settings.HumidLimitMax = ((TELID332Control)m_sensorControl).LimitMax;
                        m_settings.HumidLimitMaxEnabled = ((TELID332Control)m_sensorControl).LimitMaxEnabled;
                        m_settings.HumidLimitMin = ((TELID332Control)m_sensorControl).LimitMin;
                        m_settings.HumidLimitMinEnabled = ((TELID332Control)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID332Control)m_sensorControl).CompressBand;
                        // As for T312, the limit order is checked only when both humidity limits
                        // are enabled.
                        if (m_settings.HumidLimitMaxEnabled && m_settings.HumidLimitMinEnabled && m_settings.HumidLimitMin > m_settings.HumidLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T332 Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // The three T341 variants share the minutes-or-seconds rule and the 255-minute
                    // cap, but have no limits to copy.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                        if (((TELID341Control)m_sensorControl).SampleTime.Seconds > 0)
                            if (((TELID341Control)m_sensorControl).SampleTime.TotalMinutes > 1)
                            {
                                SetTaskbarProgressBar_Paused();
                                MessageBox.Show(this, FindResource("strMessageBox_T311Min_Sec").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T341 defined minutes and seconds! Only supported number of minutes OR number of seconds");
                                return;
                            }
                        if (((TELID341Control)m_sensorControl).SampleTime.TotalMinutes > 255)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_T311MaxTime").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T341 minutes > 255!!");
                            return;
                        }
                        m_settings.SampleTimeHours = ((TELID341Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID341Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID341Control)m_sensorControl).SampleTime.Seconds;
                        break;
                    // For T342, only the Minutes component of the sample time is copied, and no
                    // check is made.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T342:
                        m_settings.SampleTimeMinutes = ((TELID342Control)m_sensorControl).SampleTime.Minutes;
                        break;
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                        // T343 and T343_1024 apply the same two sample-time rules as the T311
                        // group. For example, 3:00:00 (180 minutes) passes, while 0:01:20 has
                        // Seconds 20 and TotalMinutes about 1.33, so it is rejected.
                        if (((TELID343Control)m_sensorControl).SampleTime.Seconds > 0)
                            if (((TELID343Control)m_sensorControl).SampleTime.TotalMinutes > 1)
                            {
                                SetTaskbarProgressBar_Paused();
                                MessageBox.Show(this, FindResource("strMessageBox_T311Min_Sec").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                                SetTaskbarProgressBar_None();
                                if (m_loggingForm != null)
                                    m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                                Tracer.WriteLine("T343 defined minutes and seconds! Only supported number of minutes OR number of seconds");
                                return;
                            }
                        if (((TELID343Control)m_sensorControl).SampleTime.TotalMinutes > 255)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_T311MaxTime").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T343 defined minutes and seconds! Only supported number of minutes OR number of seconds");
                            return;
                        }
                        m_settings.SampleTimeHours = ((TELID343Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID343Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID343Control)m_sensorControl).SampleTime.Seconds;
                        break;
                    // T343_HTK stores its limits in the pressure fields and checks their order
                    // only when both are enabled.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                        m_settings.SampleTimeMinutes = ((TELID343_02Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeHours = ((TELID343_02Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeSeconds = ((TELID343_02Control)m_sensorControl).SampleTime.Seconds;
                        m_settings.PressLimitMax = ((TELID343_02Control)m_sensorControl).LimitMax;
                        m_settings.PressLimitMaxEnabled = ((TELID343_02Control)m_sensorControl).LimitMaxEnabled;
                        m_settings.PressLimitMin = ((TELID343_02Control)m_sensorControl).LimitMin;
                        m_settings.PressLimitMinEnabled = ((TELID343_02Control)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID343_02Control)m_sensorControl).CompressBand;
                        if (m_settings.PressLimitMaxEnabled && m_settings.PressLimitMinEnabled && m_settings.PressLimitMin > m_settings.PressLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T343.02 Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // As for T342, only the Minutes component is copied, and no check is made.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T352:
                        m_settings.SampleTimeMinutes = ((TELID352Control)m_sensorControl).SampleTime.Minutes;
                        break;
                    // T354 rejects a zero sample time. It then copies the temperature limits,
                    // compression band and TemperatureEnable, checking the limit order only when
                    // both limits are enabled.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T354:
                        if (((TELID354Control)m_sensorControl).SampleTime.TotalSeconds == 0)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_ErrorParameters").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T312 Sample time = 0!!");
                            return;
                        }
                        m_settings.SampleTimeMinutes = ((TELID354Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeHours = ((TELID354Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeSeconds = ((TELID354Control)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID354Control)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID354Control)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID354Control)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID354Control)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID354Control)m_sensorControl).CompressBand;
                        m_settings.TempEnable = ((TELID354Control)m_sensorControl).TemperatureEnable;
                        if (m_settings.TempLimitMaxEnabled && m_settings.TempLimitMinEnabled && m_settings.TempLimitMin > m_settings.TempLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T354 Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // The threshold of this type goes to the separate Threshold_371 field, and
                    // only the minutes of the sample time are copied.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                        m_settings.SampleTimeMinutes = ((TELID371useControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.Threshold_371 = ((TELID371useControl)m_sensorControl).Threshold;
                        break;
                    // For T382_TT the sample-time fields are filled from EventSampleTime, so here
                    // they carry that span.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                        m_settings.SampleRate = ((TELID382TTControl)m_sensorControl).SampleRate;
                        m_settings.Range = ((TELID382TTControl)m_sensorControl).Range;
                        m_settings.Bandwith = ((TELID382TTControl)m_sensorControl).Bandwith;
                        m_settings.SampleTimeHours = ((TELID382TTControl)m_sensorControl).EventSampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID382TTControl)m_sensorControl).EventSampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID382TTControl)m_sensorControl).EventSampleTime.Seconds;
                        break;
                    // Only the three sample-time components are copied, and no check is made.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                        m_settings.SampleTimeHours = ((TELID382iControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID382iControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID382iControl)m_sensorControl).SampleTime.Seconds;
                        break;
                    // The pro and eco variants copy the sample time, both limits with their
                    // enabled flags and the compression band, with no range or order check in this
                    // handler.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                        m_settings.SampleTimeHours = ((TELID310proControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID310proControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID310proControl)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID310proControl)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID310proControl)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID310proControl)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID310proControl)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID310proControl)m_sensorControl).CompressBand;
                        break;
                    // T311eco and T314eco share TELID310ecoControl, and T311eco_ac and T314eco_ac
                    // below share TELID310acecoControl.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                        m_settings.SampleTimeHours = ((TELID310ecoControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID310ecoControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID310ecoControl)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID310ecoControl)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID310ecoControl)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID310ecoControl)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID310ecoControl)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID310ecoControl)m_sensorControl).CompressBand;
                        break;
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                        m_settings.SampleTimeHours = ((TELID310acproControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID310acproControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID310acproControl)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID310acproControl)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID310acproControl)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID310acproControl)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID310acproControl)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID310acproControl)m_sensorControl).CompressBand;
                        break;
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                        m_settings.SampleTimeHours = ((TELID310acecoControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeMinutes = ((TELID310acecoControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeSeconds = ((TELID310acecoControl)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID310acecoControl)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID310acecoControl)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID310acecoControl)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID310acecoControl)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID310acecoControl)m_sensorControl).CompressBand;
                        break;
                    // T343eco reads from TELID343proControl and, like T343_HTK, checks the order
                    // of the pressure limits only when both are enabled.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
                        m_settings.SampleTimeMinutes = ((TELID343proControl)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeHours = ((TELID343proControl)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeSeconds = ((TELID343proControl)m_sensorControl).SampleTime.Seconds;
                        m_settings.PressLimitMax = ((TELID343proControl)m_sensorControl).LimitMax;
                        m_settings.PressLimitMaxEnabled = ((TELID343proControl)m_sensorControl).LimitMaxEnabled;
                        m_settings.PressLimitMin = ((TELID343proControl)m_sensorControl).LimitMin;
                        m_settings.PressLimitMinEnabled = ((TELID343proControl)m_sensorControl).LimitMinEnabled;
                        m_settings.CompressModeBand = ((TELID343proControl)m_sensorControl).CompressBand;
                        if (m_settings.PressLimitMaxEnabled && m_settings.PressLimitMinEnabled && m_settings.PressLimitMin > m_settings.PressLimitMax)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_LimitsError").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T343.pro Limit Min > Limit Max!!");
                            return;
                        }
                        break;
                    // T511 rejects a zero sample time. Its temperature limits are copied with
                    // their enabled flags, but their order is not checked here.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T511:
                        if (((TELID511Control)m_sensorControl).SampleTime.TotalSeconds == 0)
                        {
                            SetTaskbarProgressBar_Paused();
                            MessageBox.Show(this, FindResource("strMessageBox_ErrorParameters").ToString(), FindResource("strMessageBox_ErrorParameters").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            SetTaskbarProgressBar_None();
                            if (m_loggingForm != null)
                                m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorParameters").ToString()); 
                            Tracer.WriteLine("T511 Sample time = 0!!");
                            return;
                        }
                        m_settings.SampleTimeMinutes = ((TELID511Control)m_sensorControl).SampleTime.Minutes;
                        m_settings.SampleTimeHours = ((TELID511Control)m_sensorControl).SampleTime.Hours;
                        m_settings.SampleTimeSeconds = ((TELID511Control)m_sensorControl).SampleTime.Seconds;
                        m_settings.TempLimitMax = ((TELID511Control)m_sensorControl).LimitMax;
                        m_settings.TempLimitMaxEnabled = ((TELID511Control)m_sensorControl).LimitMaxEnabled;
                        m_settings.TempLimitMin = ((TELID511Control)m_sensorControl).LimitMin;
                        m_settings.TempLimitMinEnabled = ((TELID511Control)m_sensorControl).LimitMinEnabled;
                        break;
                    // T521 and T_BAST below copy the same eight event fields as T382_LT, each from
                    // its own control class and without checks.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T521:
                        m_settings.EventType = ((TELID521Control)m_sensorControl).EventType;
                        m_settings.SampleRate = ((TELID521Control)m_sensorControl).SampleRate;
                        m_settings.Range = ((TELID521Control)m_sensorControl).Range;
                        m_settings.Bandwith = ((TELID521Control)m_sensorControl).Bandwith;
                        m_settings.Threshold = ((TELID521Control)m_sensorControl).Threshold;
                        m_settings.TimeOverBound = ((TELID521Control)m_sensorControl).TimeOverBound;
                        m_settings.Presamples = ((TELID521Control)m_sensorControl).Presamples;
                        m_settings.RepetitionTime = ((TELID521Control)m_sensorControl).RepetitionTime;
                        break;
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                        m_settings.EventType = ((TELIDBastControl)m_sensorControl).EventType;
                        m_settings.SampleRate = ((TELIDBastControl)m_sensorControl).SampleRate;
                        m_settings.Range = ((TELIDBastControl)m_sensorControl).Range;
                        m_settings.Bandwith = ((TELIDBastControl)m_sensorControl).Bandwith;
                        m_settings.Threshold = ((TELIDBastControl)m_sensorControl).Threshold;
                        m_settings.TimeOverBound = ((TELIDBastControl)m_sensorControl).TimeOverBound;
                        m_settings.Presamples = ((TELIDBastControl)m_sensorControl).Presamples;
                        m_settings.RepetitionTime = ((TELIDBastControl)m_sensorControl).RepetitionTime;
                        break;
                    // For these types the handler returns at once. No command is built or sent, no
                    // logging rows are added and the taskbar is left as it was, although the
                    // counters and m_detectPressed above have already been reset.
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T312nfc:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T332nfc:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T392nfc:
                    case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc:
                        //Nothing to do!
                        return;
                    // A type not listed copies nothing and goes on to the command setup with
                    // m_settings holding whatever it held before.
                    default:
                        break;
                }

                // Reaching this point means every check for the chosen type has passed.
                Tracer.WriteLine("Parameters obtained from Control");
                //Add commands to start search and check
                List<Command> cmds = new List<Command>();
                // DoReaderCheck is called first on the empty list, so whatever it adds is sent
                // ahead of the display and search commands queued below.
                DoReaderCheck(cmds);
          
                // Two rows are added to the logging form in the WAITING state before sending
                // starts. m_loggingForm is used directly here, so the path past validation
                // requires it to be set.
                m_loggingForm.AddControl("TELID_SEARCH", FindResource("strLF_DescriptionTELIDSearch").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                m_loggingForm.AddControl("TELID_PRODUCT_INFO", FindResource("strLF_DescriptionSearchingPC").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                // When scan-on-key is enabled on the reader ID, a display command is queued
                // between the reader check and the search. It is built through getv4Command with
                // ParamsSetDisplay_PressScan as its parameters.
                if (TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled)
                {            
                    //Set SCAN ON KEY Display Setting!
                    cmds.Add(new Command("Set Display", m_RFIDReader.getv4Command(
                                16,
                                Reader_CMDs.Display,
                                TELIDProtocol.Communication.Cmds.ParamsSetDisplay_PressScan),
                                null,
                                new CommandInfo.ErrorHandling(true, true)));
                }
                // The search commands from Get_TELID_Search are appended last, giving the order:
                // reader check, optional display command, search.
                cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_TELID_Search(m_RFIDReader));
                Tracer.WriteLine("Commands to write sensor parameters added");

                // The taskbar goes to indeterminate only now, after all checks have passed; the
                // failure paths above leave it at none.
                SetTaskbarProgressBar_Indeterminate();
                // The start time is taken immediately before StartSendingCommands, so it marks the
                // moment the list is handed to the reader rather than the moment of the click.
                m_StartSearchTime = DateTime.Now;
                // The whole list is passed in one call, in the order built above.
                m_RFIDReader.StartSendingCommands(cmds);
                Tracer.WriteLine("Start sending commands");
                ((Button) sender).Focus();
            }
            catch (Exception ex)
            {
                // The failure report has its own try with an empty catch, so an exception from
                // FindResource or the logging form here cannot escape the handler. The taskbar
                // reset and trace lines below still run.
                try
                {
                    if (m_loggingForm != null)
                        m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                // The taskbar is reset to none so it does not stay paused or indeterminate after
                // the exception.
                SetTaskbarProgressBar_None();
                // Both the full exception text and its stack trace are written to the trace.
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }
    }
}
