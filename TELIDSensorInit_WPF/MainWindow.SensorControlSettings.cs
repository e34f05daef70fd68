/*
 * Copies stored sensor settings from m_settings into the WPF parameter control that matches a
 * given TELID sensor type, so the control opens showing the current configuration. The caller
 * passes the sensor type and the control, and a switch on the type decides which concrete control
 * class the UIElement is cast to and which settings fields are copied. The control must be an
 * instance of the class that the switch picks for that type. m_settings is only read here, and a
 * failure is reported through m_loggingForm, the taskbar and Tracer instead of being passed on to
 * the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using caltatra.DevTools;   //tracing and how to use usb
using TELIDProtocol;           //telid protocol stuff
using GlobalSettings;          //read and write global settings such as desired tablevel, autosave on off trace on off and so on
using EldeNex.WorkFlowControl_WPF;
using System.Windows.Interop;



namespace EldeNex.TELIDSensorInit_WPF
{
 /// <summary>
/// Interaktionslogik für MainWindow.xaml
/// </summary>

   public partial class MainWindow : Window
   {
     /// <summary>
     /// Writes the values into _control in a fixed order, property by property, so if one
     /// assignment throws, the properties already set keep their new values and the rest keep their
     /// old ones. A wrong control class for _telid throws InvalidCastException on the first cast,
     /// and a null _control throws NullReferenceException; the catch block below handles both.
     /// </summary>
     private void InitializeSensorControlSettings(SupportedTELIDConstants.SupportedTELID_Enum _telid, UIElement _control)
     {
         // Every exception raised by a cast or by a control property setter ends up in the catch
         // block, so the method returns normally whatever happens.
         try
         {
            //init sensorcontrol gui elements
            switch (_telid)
            {
               // The five types in this group share TELID311Control and copy only the sample time
               // and the two temperature limits, with no enable flags and no compress band.
               case SupportedTELIDConstants.SupportedTELID_Enum.T311:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                  ((SensorParameterControls_WPF.TELID311Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  ((SensorParameterControls_WPF.TELID311Control)_control).LimitMax = m_settings.TempLimitMax;
                  ((SensorParameterControls_WPF.TELID311Control)_control).LimitMin = m_settings.TempLimitMin;
                    break;
               // Same three values as the group above, but the control is cast to TELID314Control,
               // so passing a TELID311Control here fails the cast.
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                  ((SensorParameterControls_WPF.TELID314Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  ((SensorParameterControls_WPF.TELID314Control)_control).LimitMax = m_settings.TempLimitMax;
                  ((SensorParameterControls_WPF.TELID314Control)_control).LimitMin = m_settings.TempLimitMin;
                  break;
               // Unlike the 311 and 314 groups, the limit enable flags and the compress band come
               // from the stored settings, and each enable flag is set just before its limit
               // value.
               case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                  ((SensorParameterControls_WPF.TELID312Control)_control).LimitMinEnabled = m_settings.TempLimitMinEnabled;
                  ((SensorParameterControls_WPF.TELID312Control)_control).LimitMin = m_settings.TempLimitMin;
                  ((SensorParameterControls_WPF.TELID312Control)_control).LimitMaxEnabled = m_settings.TempLimitMaxEnabled;
                  ((SensorParameterControls_WPF.TELID312Control)_control).LimitMax = m_settings.TempLimitMax;
                  ((SensorParameterControls_WPF.TELID312Control)_control).CompressBand = m_settings.CompressModeBand;
                  ((SensorParameterControls_WPF.TELID312Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // Casts to TELID322LTControl and copies the eight event and measurement settings;
               // T521 and T_BAST below copy the same eight fields from the same settings into
               // their own control classes.
               case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).EventType = m_settings.EventType;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).SampleRate = m_settings.SampleRate;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).Range = m_settings.Range;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).Bandwith = m_settings.Bandwith;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).Threshold = m_settings.Threshold;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).TimeOverBound = m_settings.TimeOverBound;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).Presamples = m_settings.Presamples;
                  ((SensorParameterControls_WPF.TELID322LTControl)_control).RepetitionTime = m_settings.RepetitionTime;
                  break;
               // The three delays are built from stored hours and minutes with seconds fixed at
               // zero, so stored hours 2 and minutes 45 become 02:45:00.
               case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                  ((SensorParameterControls_WPF.TELID322beControl)_control).SampleRate = m_settings.SampleRate;
                  ((SensorParameterControls_WPF.TELID322beControl)_control).Range = m_settings.Range;
                  ((SensorParameterControls_WPF.TELID322beControl)_control).Bandwith = m_settings.Bandwith;
                  ((SensorParameterControls_WPF.TELID322beControl)_control).Delay1 = new TimeSpan(m_settings.Delay1Hours, m_settings.Delay1Min ,0);
                  ((SensorParameterControls_WPF.TELID322beControl)_control).Delay2 = new TimeSpan(m_settings.Delay2Hours, m_settings.Delay2Min, 0);
                  ((SensorParameterControls_WPF.TELID322beControl)_control).Delay3 = new TimeSpan(m_settings.Delay3Hours, m_settings.Delay3Min, 0);
                  break;
               // Limits, and both their enable flags, come from the humidity fields of the
               // settings rather than the temperature fields, while TempEnable switches
               // temperature recording on the control.
               case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                  ((SensorParameterControls_WPF.TELID332Control)_control).TemperatureEnable = m_settings.TempEnable;
                  ((SensorParameterControls_WPF.TELID332Control)_control).LimitMinEnabled = m_settings.HumidLimitMinEnabled;
                  ((SensorParameterControls_WPF.TELID332Control)_control).LimitMin = m_settings.HumidLimitMin;
                  ((SensorParameterControls_WPF.TELID332Control)_control).LimitMaxEnabled = m_settings.HumidLimitMaxEnabled;
                  ((SensorParameterControls_WPF.TELID332Control)_control).LimitMax = m_settings.HumidLimitMax;
                  ((SensorParameterControls_WPF.TELID332Control)_control).CompressBand = m_settings.CompressModeBand;
                  ((SensorParameterControls_WPF.TELID332Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // The three memory-size variants share TELID341Control and copy only the sample
               // time.
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
               case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                ((SensorParameterControls_WPF.TELID341Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                break;
               // Only the stored minutes are used: hours and seconds are dropped, so a stored 1 h
               // 20 min 30 s shows as 00:20:00, and 90 minutes shows as 01:30:00 through
               // normalisation.
               case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                   ((SensorParameterControls_WPF.TELID342Control)_control).SampleTime = new TimeSpan(0, m_settings.SampleTimeMinutes, 0);
                  break;
               // Both variants share TELID343Control and copy only the full hours, minutes and
               // seconds sample time.
               case SupportedTELIDConstants.SupportedTELID_Enum.T343:
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                  ((SensorParameterControls_WPF.TELID343Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // Limits and their enable flags come from the pressure fields of the settings, and
               // the compress band is set last, after the sample time.
               case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                   ((SensorParameterControls_WPF.TELID343_02Control)_control).LimitMinEnabled = m_settings.PressLimitMinEnabled;
                  ((SensorParameterControls_WPF.TELID343_02Control)_control).LimitMin = m_settings.PressLimitMin;
                  ((SensorParameterControls_WPF.TELID343_02Control)_control).LimitMaxEnabled = m_settings.PressLimitMaxEnabled;
                  ((SensorParameterControls_WPF.TELID343_02Control)_control).LimitMax = m_settings.PressLimitMax;
                  ((SensorParameterControls_WPF.TELID343_02Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  ((SensorParameterControls_WPF.TELID343_02Control)_control).CompressBand = m_settings.CompressModeBand;
                  break;
               // Like T342, only the stored minutes reach the control, and hours and seconds are
               // ignored.
               case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                   ((SensorParameterControls_WPF.TELID352Control)_control).SampleTime = new TimeSpan(0, m_settings.SampleTimeMinutes, 0);
                  break;
               // Copies temperature limits with their stored enable flags, the compress band and
               // TempEnable, and then the full sample time.
               case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                   ((SensorParameterControls_WPF.TELID354Control)_control).LimitMinEnabled = m_settings.TempLimitMinEnabled;
                   ((SensorParameterControls_WPF.TELID354Control)_control).LimitMin = m_settings.TempLimitMin;
                   ((SensorParameterControls_WPF.TELID354Control)_control).LimitMaxEnabled = m_settings.TempLimitMaxEnabled;
                   ((SensorParameterControls_WPF.TELID354Control)_control).LimitMax = m_settings.TempLimitMax;
                   ((SensorParameterControls_WPF.TELID354Control)_control).CompressBand = m_settings.CompressModeBand;
                   ((SensorParameterControls_WPF.TELID354Control)_control).TemperatureEnable = m_settings.TempEnable;
                   ((SensorParameterControls_WPF.TELID354Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // The sample time again uses minutes only, and the threshold comes from
               // Threshold_371, not from the shared Threshold field used by the event-type
               // controls.
               case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                   ((SensorParameterControls_WPF.TELID371useControl)_control).SampleTime = new TimeSpan(0, m_settings.SampleTimeMinutes, 0);
                   ((SensorParameterControls_WPF.TELID371useControl)_control).Threshold = m_settings.Threshold_371;
                  break;
               // Copies the shared SampleRate, Range and Bandwith, and the stored hours, minutes
               // and seconds go into EventSampleTime rather than a SampleTime property.
               case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                   ((SensorParameterControls_WPF.TELID382TTControl)_control).SampleRate = m_settings.SampleRate;
                   ((SensorParameterControls_WPF.TELID382TTControl)_control).Range = m_settings.Range;
                   ((SensorParameterControls_WPF.TELID382TTControl)_control).Bandwith = m_settings.Bandwith;
                   ((SensorParameterControls_WPF.TELID382TTControl)_control).EventSampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // Only the sample time is copied, with all three stored time parts.
               case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                    ((SensorParameterControls_WPF.TELID382iControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                    break;
               // T311pro uses TELID310proControl, and both limit enable flags are forced to true
               // whatever the stored TempLimitMinEnabled and TempLimitMaxEnabled hold, so these
               // controls always open with both limits switched on.
               case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                    ((SensorParameterControls_WPF.TELID310proControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                    ((SensorParameterControls_WPF.TELID310proControl)_control).LimitMax = m_settings.TempLimitMax;
                    ((SensorParameterControls_WPF.TELID310proControl)_control).LimitMaxEnabled = true;
                    ((SensorParameterControls_WPF.TELID310proControl)_control).LimitMin = m_settings.TempLimitMin;
                    ((SensorParameterControls_WPF.TELID310proControl)_control).LimitMinEnabled = true;
                    ((SensorParameterControls_WPF.TELID310proControl)_control).CompressBand = m_settings.CompressModeBand;
                    break;
               // Both eco types share TELID310ecoControl, and, as in the pro case, both limit
               // enable flags are set to true rather than read from the settings.
               case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).LimitMax = m_settings.TempLimitMax;
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).LimitMaxEnabled = true;
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).LimitMin = m_settings.TempLimitMin;
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).LimitMinEnabled = true;
                   ((SensorParameterControls_WPF.TELID310ecoControl)_control).CompressBand = m_settings.CompressModeBand;
                   break;
               // The ac pro variant repeats the pro assignments on TELID310acproControl, with both
               // limit enable flags forced on.
               case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).LimitMax = m_settings.TempLimitMax;
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).LimitMaxEnabled = true;
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).LimitMin = m_settings.TempLimitMin;
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).LimitMinEnabled = true;
                   ((SensorParameterControls_WPF.TELID310acproControl)_control).CompressBand = m_settings.CompressModeBand;
                   break;
               // Both eco ac types share TELID310acecoControl, with the same six assignments as
               // the eco group and both limit enable flags forced on.
               case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
               case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).LimitMax = m_settings.TempLimitMax;
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).LimitMaxEnabled = true;
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).LimitMin = m_settings.TempLimitMin;
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).LimitMinEnabled = true;
                   ((SensorParameterControls_WPF.TELID310acecoControl)_control).CompressBand = m_settings.CompressModeBand;
                   break;
               // Copies the pressure limits with their stored enable flags into
               // TELID343proControl, the same fields as T343_HTK, but cast to a different control
               // class.
               case SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
                   ((SensorParameterControls_WPF.TELID343proControl)_control).LimitMinEnabled = m_settings.PressLimitMinEnabled;
                   ((SensorParameterControls_WPF.TELID343proControl)_control).LimitMin = m_settings.PressLimitMin;
                   ((SensorParameterControls_WPF.TELID343proControl)_control).LimitMaxEnabled = m_settings.PressLimitMaxEnabled;
                   ((SensorParameterControls_WPF.TELID343proControl)_control).LimitMax = m_settings.PressLimitMax;
                   ((SensorParameterControls_WPF.TELID343proControl)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                   ((SensorParameterControls_WPF.TELID343proControl)_control).CompressBand = m_settings.CompressModeBand;
                   break;
               // Copies temperature limits with their stored enable flags and the full sample
               // time, but not the compress band.
               case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                   ((SensorParameterControls_WPF.TELID511Control)_control).LimitMinEnabled = m_settings.TempLimitMinEnabled;
                   ((SensorParameterControls_WPF.TELID511Control)_control).LimitMin = m_settings.TempLimitMin;
                   ((SensorParameterControls_WPF.TELID511Control)_control).LimitMaxEnabled = m_settings.TempLimitMaxEnabled;
                   ((SensorParameterControls_WPF.TELID511Control)_control).LimitMax = m_settings.TempLimitMax;
                   ((SensorParameterControls_WPF.TELID511Control)_control).SampleTime = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                  break;
               // Copies the same eight event settings as the T382_LT case, into TELID521Control.
               case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                  ((SensorParameterControls_WPF.TELID521Control)_control).EventType = m_settings.EventType;
                  ((SensorParameterControls_WPF.TELID521Control)_control).SampleRate = m_settings.SampleRate;
                  ((SensorParameterControls_WPF.TELID521Control)_control).Range = m_settings.Range;
                  ((SensorParameterControls_WPF.TELID521Control)_control).Bandwith = m_settings.Bandwith;
                  ((SensorParameterControls_WPF.TELID521Control)_control).Threshold = m_settings.Threshold;
                  ((SensorParameterControls_WPF.TELID521Control)_control).TimeOverBound = m_settings.TimeOverBound;
                  ((SensorParameterControls_WPF.TELID521Control)_control).Presamples = m_settings.Presamples;
                  ((SensorParameterControls_WPF.TELID521Control)_control).RepetitionTime = m_settings.RepetitionTime;
                  break;
               // Copies the same eight event settings again, into TELIDBastControl.
               case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).EventType = m_settings.EventType;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).SampleRate = m_settings.SampleRate;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).Range = m_settings.Range;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).Bandwith = m_settings.Bandwith;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).Threshold = m_settings.Threshold;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).TimeOverBound = m_settings.TimeOverBound;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).Presamples = m_settings.Presamples;
                  ((SensorParameterControls_WPF.TELIDBastControl)_control).RepetitionTime = m_settings.RepetitionTime;
                  break;
               // Any sensor type not listed above leaves the control untouched, and no error is
               // reported.
               default:
                  break;
            }
         }
         catch (Exception ex)
         {
            // The inner try keeps the rest of the handler running if m_loggingForm is null, if the
            // resource key cannot be found, or if SetOperationFailed throws, since that failure is
            // discarded.
            try { m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString()); }
            catch { ;}
            // Runs even when the logging form call fails, so the taskbar state is updated in every
            // failure case.
            SetTaskbarProgressBar_None();
            // Writes the exception type, message and trace to the Tracer output, and the exception
            // is not rethrown, so the caller goes on as though the control were filled.
            Tracer.WriteLine(ex.ToString());
            Tracer.WriteLine(ex.StackTrace);
         }
     }
   }
}
