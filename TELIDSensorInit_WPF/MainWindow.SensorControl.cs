/*
 * Copies sensor settings read from a TELID device into the sensor parameter control held in
 * m_sensorControl, as part of the MainWindow partial class. InitializeSensorControl first checks,
 * by the device's technology family, that the parameter block that family uses is present, and
 * reports through m_loggingForm and Tracer when it is missing. It then switches on the exact
 * device type on the UI thread through Dispatcher.Invoke, casting m_sensorControl and the
 * parameter block to matching concrete types and assigning one property at a time. Any exception
 * raised along the way, including one from the dispatched delegate, is caught, logged and followed
 * by a call to SetTaskbarProgressBar_None.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using caltatra.DevTools;
using TELIDProtocol;
using TELIDProtocol.TELID;
using TELIDProtocol.TELIDSensor;
using EldeNex.SensorParameterControls_WPF;
using EldeNex.WorkFlowControl_WPF;

namespace EldeNex.TELIDSensorInit_WPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The caller must already have placed in m_sensorControl a control whose concrete type
        /// matches _telidInfo.EnumType, because every branch reaches it through an as cast. On a
        /// mismatch the cast yields null, the first assignment throws NullReferenceException, and
        /// the catch at the bottom handles it. The parameter objects are cast the same way, to
        /// device-specific parameter classes, and fail in the same manner.
        /// </summary>
        private void InitializeSensorControl(TelidInfo _telidInfo)
        {
            // One try covers both the presence check and the dispatched assignments, so errors
            // from either stage take the same failure path.
            try
            {
                // This switch only validates and assigns nothing. It is keyed on the technology
                // family, while the assignment switch below is keyed on the exact device type.
                // TelidTechno values not listed here pass without any check.
                switch (_telidInfo.TelidTechno)
                {
                    case TelidTechnologyType.Hf001_v1:
                        if (_telidInfo.Hfv1_Block0General == null)
                        {
                            // The message is a localized string looked up by resource key.
                            // Reporting does not leave the method: control reaches break and the
                            // dispatched assignments below still run.
                            m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                            Tracer.WriteLine("Sensor Parameters are NULL!!");
                        }
                        break;
                    // Hf001_v2 and Uhf share one check because both keep their sensor settings in
                    // Hfv2_Block6Sensor. When it is null and the device type's branch below reads
                    // it, the as cast gives null, the first member access throws, and the catch
                    // reports the same localized message a second time.
                    case TelidTechnologyType.Hf001_v2:
                    case TelidTechnologyType.Uhf:
                        if (_telidInfo.Hfv2_Block6Sensor == null)
                        {
                            m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                            Tracer.WriteLine("Sensor Parameters are NULL!!");
                        }
                        break;
                    // HfPro devices keep their sensor settings in Hfpro_Block2Sensor, which the
                    // pro and eco branches below read directly, without a cast.
                    case TelidTechnologyType.HfPro:
                        if (_telidInfo.Hfpro_Block2Sensor == null)
                        {
                            m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                            Tracer.WriteLine("Sensor Parameters are NULL!!");
                        }
                        break;
                }

                // Dispatcher.Invoke runs the delegate synchronously on the window's UI thread,
                // where WPF requires control properties to be set. The calling thread waits, and
                // an exception thrown inside the delegate is rethrown from Invoke, so it reaches
                // the catch below.
                Dispatcher.Invoke(() =>
                {
                    // Each line of a case repeats its casts, so a type mismatch surfaces at the
                    // first line that uses the failing cast. Assignments made by earlier lines of
                    // that case stay in place.
                    switch (_telidInfo.EnumType)
                    {
                        // These four device types share TELID311Control and TELID311_Parameters.
                        // SampleTime comes from the Hfv1 status block itself, while the limits
                        // come from its SensorParameters object, which must be a
                        // TELID311_Parameters for the cast to succeed.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                        case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                            (m_sensorControl as TELID311Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            (m_sensorControl as TELID311Control).LimitMax = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID311_Parameters).LimitMax;
                            (m_sensorControl as TELID311Control).LimitMin = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID311_Parameters).LimitMin;
                            break;
                        // Uses the same control as the T311 group, but the limits come from
                        // TELID311_pt1000_Parameters. If SensorParameters holds another type, the
                        // cast gives null and the LimitMax line throws after SampleTime has
                        // already been set.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                            (m_sensorControl as TELID311Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            (m_sensorControl as TELID311Control).LimitMax = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID311_pt1000_Parameters).LimitMax;
                            (m_sensorControl as TELID311Control).LimitMin = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID311_pt1000_Parameters).LimitMin;
                            break;
                        // T314_ac uses TELID314Control with TELID310ac_Parameters, again taking
                        // SampleTime from the status block.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                            (m_sensorControl as TELID314Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            (m_sensorControl as TELID314Control).LimitMax = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID310ac_Parameters).LimitMax;
                            (m_sensorControl as TELID314Control).LimitMin = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID310ac_Parameters).LimitMin;
                            break;
                        // T311_ac2 is routed to TELID314Control together with T314_ac2, not to
                        // TELID311Control. Both read TELID310ac2_Parameters, so m_sensorControl
                        // must be a TELID314Control for a T311_ac2 device as well.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                            (m_sensorControl as TELID314Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            (m_sensorControl as TELID314Control).LimitMax = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID310ac2_Parameters).LimitMax;
                            (m_sensorControl as TELID314Control).LimitMin = (_telidInfo.Hfv1_BlockFEStatus.SensorParameters as TELID310ac2_Parameters).LimitMin;
                            break;
                        // T312 reads every value, including SampleTime, from Hfv2_Block6Sensor
                        // cast to TELID312_Parameters, unlike the Hfv1 branches above, which read
                        // SampleTime from the status block.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                            (m_sensorControl as TELID312Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).SampleTime;
                            (m_sensorControl as TELID312Control).LimitMinEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMinEnabled;
                            // The flag tested here is the one just copied to the control, so the
                            // test follows the device value. When it is false, the control's
                            // LimitMin keeps its previous value. Example: the device reports
                            // LimitMinEnabled false with a stored LimitMin of 20, so the control's
                            // LimitMin is left as it was.
                            if ((m_sensorControl as TELID312Control).LimitMinEnabled != false)
                                (m_sensorControl as TELID312Control).LimitMin = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMin;

                            (m_sensorControl as TELID312Control).LimitMaxEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMaxEnabled;
                            // The maximum follows the same rule on its own, so one limit can be
                            // copied while the other is not.
                            if ((m_sensorControl as TELID312Control).LimitMaxEnabled != false)
                                (m_sensorControl as TELID312Control).LimitMax = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMax;

                            (m_sensorControl as TELID312Control).CompressBand = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).CompressSpan;
                            break;
                        // T382_LT is served by TELID322LTControl with TELID322_Parameters.
                        // Abtastrate maps to the control's SampleRate and Schwellwert to its
                        // Threshold. The T521 and T_BAST branches copy the same eight values from
                        // the same parameter class.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                            (m_sensorControl as TELID322LTControl).EventType = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).EventType;
                            (m_sensorControl as TELID322LTControl).SampleRate = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Abtastrate;
                            (m_sensorControl as TELID322LTControl).Range = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Range;
                            (m_sensorControl as TELID322LTControl).Bandwith = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Bandwith;
                            (m_sensorControl as TELID322LTControl).Threshold = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Schwellwert;
                            (m_sensorControl as TELID322LTControl).TimeOverBound = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).TimeOverBound;
                            (m_sensorControl as TELID322LTControl).Presamples = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Presamples;
                            (m_sensorControl as TELID322LTControl).RepetitionTime = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).RepetitionTime;
                            break;
                        // T322_BE copies sample rate, range and bandwidth, plus the three event
                        // delays from TELID322_BE_Parameters. DelayEvent1 to DelayEvent3 go to
                        // Delay1 to Delay3 in order.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                            (m_sensorControl as TELID322beControl).SampleRate = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).Abtastrate;
                            (m_sensorControl as TELID322beControl).Range = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).Range;
                            (m_sensorControl as TELID322beControl).Bandwith = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).Bandwith;
                            (m_sensorControl as TELID322beControl).Delay1 = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).DelayEvent1;
                            (m_sensorControl as TELID322beControl).Delay2 = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).DelayEvent2;
                            (m_sensorControl as TELID322beControl).Delay3 = (_telidInfo.Hfv2_Block6Sensor as TELID322_BE_Parameters).DelayEvent3;
                            break;
                        // T332 copies only SampleTime and TemperatureEnable from
                        // TELID332_Parameters.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                            (m_sensorControl as TELID332Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID332_Parameters).SampleTime;
                            (m_sensorControl as TELID332Control).TemperatureEnable = (_telidInfo.Hfv2_Block6Sensor as TELID332_Parameters).TemperatureEnable;
                            break;
                        // The three T341 variants share TELID341Control and set only SampleTime.
                        // It is read from Hfv1_BlockFEStatus rather than from a parameter class,
                        // so no parameter cast can fail here.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            (m_sensorControl as TELID341Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            break;
                        // T342 copies only SampleTime, read from TELID342_Parameters.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                            (m_sensorControl as TELID342Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID342_Parameters).SampleTime;
                            break;
                        // Both T343 variants use TELID343Control and, like T341, take SampleTime
                        // from Hfv1_BlockFEStatus.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                            (m_sensorControl as TELID343Control).SampleTime = _telidInfo.Hfv1_BlockFEStatus.SampleTime;
                            break;
                        // T343_HTK follows the T312 pattern with TELID343_02_Parameters. The
                        // enable flags are copied first, each limit is copied only when its flag
                        // is true, and CompressSpan then goes into CompressBand whatever the flags
                        // are.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                            (m_sensorControl as TELID343_02Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).SampleTime;
                            (m_sensorControl as TELID343_02Control).LimitMinEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).LimitMinEnabled;
                            if ((m_sensorControl as TELID343_02Control).LimitMinEnabled != false)
                                (m_sensorControl as TELID343_02Control).LimitMin = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).LimitMin;
                            (m_sensorControl as TELID343_02Control).LimitMaxEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).LimitMaxEnabled;
                            if ((m_sensorControl as TELID343_02Control).LimitMaxEnabled != false)
                                (m_sensorControl as TELID343_02Control).LimitMax = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).LimitMax;
                            (m_sensorControl as TELID343_02Control).CompressBand = (_telidInfo.Hfv2_Block6Sensor as TELID343_02_Parameters).CompressSpan;
                            break;
                        // T352 copies only SampleTime from TELID352_Parameters.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                            (m_sensorControl as TELID352Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID352_Parameters).SampleTime;
                            break;
                        // T354 applies the same enabled-limit rule and compress band, and also
                        // copies IsTempEnabled into the control's TemperatureEnable.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                            (m_sensorControl as TELID354Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).SampleTime;
                            (m_sensorControl as TELID354Control).LimitMinEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).LimitMinEnabled;
                            if ((m_sensorControl as TELID354Control).LimitMinEnabled != false)
                                (m_sensorControl as TELID354Control).LimitMin = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).LimitMin;
                            (m_sensorControl as TELID354Control).LimitMaxEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).LimitMaxEnabled;
                            if ((m_sensorControl as TELID354Control).LimitMaxEnabled != false)
                                (m_sensorControl as TELID354Control).LimitMax = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).LimitMax;
                            (m_sensorControl as TELID354Control).CompressBand = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).CompressSpan;
                            (m_sensorControl as TELID354Control).TemperatureEnable = (_telidInfo.Hfv2_Block6Sensor as TELID354_Parameters).IsTempEnabled;
                            break;
                        // T371use copies SampleTime and Threshold from TELID371use_Parameters.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                            (m_sensorControl as TELID371useControl).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID371use_Parameters).SampleTime;
                            (m_sensorControl as TELID371useControl).Threshold = (_telidInfo.Hfv2_Block6Sensor as TELID371use_Parameters).Threshold;
                            break;
                        // T382_TT uses TELID382TTControl with TELID382_Parameters, copying
                        // Abtastrate as SampleRate plus Range, Bandwith and EventSampleTime.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                            (m_sensorControl as TELID382TTControl).SampleRate = (_telidInfo.Hfv2_Block6Sensor as TELID382_Parameters).Abtastrate;
                            (m_sensorControl as TELID382TTControl).Range = (_telidInfo.Hfv2_Block6Sensor as TELID382_Parameters).Range;
                            (m_sensorControl as TELID382TTControl).Bandwith = (_telidInfo.Hfv2_Block6Sensor as TELID382_Parameters).Bandwith;
                            (m_sensorControl as TELID382TTControl).EventSampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID382_Parameters).EventSampleTime;
                            break;
                        // T382i copies only SampleTime from TELID382i_Parameters.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                            (m_sensorControl as TELID382iControl).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID382i_Parameters).SampleTime;
                            break;
                        // The HfPro branches read Hfpro_Block2Sensor without a cast on the
                        // parameter side and set both enable flags to true, so both limits always
                        // apply on the control. The explicit casts convert the block's values to
                        // short for the limits and to int for the compress band.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                            (m_sensorControl as TELID310proControl).SampleTime = _telidInfo.Hfpro_Block2Sensor.SampleTime;
                            (m_sensorControl as TELID310proControl).LimitMax = (short)_telidInfo.Hfpro_Block2Sensor.LimitMax;
                            (m_sensorControl as TELID310proControl).LimitMaxEnabled = true;
                            (m_sensorControl as TELID310proControl).LimitMin = (short)_telidInfo.Hfpro_Block2Sensor.LimitMin;
                            (m_sensorControl as TELID310proControl).LimitMinEnabled = true;
                            (m_sensorControl as TELID310proControl).CompressBand = (int)_telidInfo.Hfpro_Block2Sensor.CompressSpan;
                            break;
                        // T311eco and T314eco share TELID310ecoControl and copy the same six
                        // values as the pro branch.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                            (m_sensorControl as TELID310ecoControl).SampleTime = _telidInfo.Hfpro_Block2Sensor.SampleTime;
                            (m_sensorControl as TELID310ecoControl).LimitMax = (short)_telidInfo.Hfpro_Block2Sensor.LimitMax;
                            (m_sensorControl as TELID310ecoControl).LimitMaxEnabled = true;
                            (m_sensorControl as TELID310ecoControl).LimitMin = (short)_telidInfo.Hfpro_Block2Sensor.LimitMin;
                            (m_sensorControl as TELID310ecoControl).LimitMinEnabled = true;
                            (m_sensorControl as TELID310ecoControl).CompressBand = (int)_telidInfo.Hfpro_Block2Sensor.CompressSpan;
                            break;
                        // T311pro_ac uses TELID310acproControl with the same six assignments as
                        // the other HfPro branches.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                            (m_sensorControl as TELID310acproControl).SampleTime = _telidInfo.Hfpro_Block2Sensor.SampleTime;
                            (m_sensorControl as TELID310acproControl).LimitMax = (short)_telidInfo.Hfpro_Block2Sensor.LimitMax;
                            (m_sensorControl as TELID310acproControl).LimitMaxEnabled = true;
                            (m_sensorControl as TELID310acproControl).LimitMin = (short)_telidInfo.Hfpro_Block2Sensor.LimitMin;
                            (m_sensorControl as TELID310acproControl).LimitMinEnabled = true;
                            (m_sensorControl as TELID310acproControl).CompressBand = (int)_telidInfo.Hfpro_Block2Sensor.CompressSpan;
                            break;
                        // Both eco_ac device types use TELID310acecoControl with the same six
                        // assignments.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                        case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                            (m_sensorControl as TELID310acecoControl).SampleTime = _telidInfo.Hfpro_Block2Sensor.SampleTime;
                            (m_sensorControl as TELID310acecoControl).LimitMax = (short)_telidInfo.Hfpro_Block2Sensor.LimitMax;
                            (m_sensorControl as TELID310acecoControl).LimitMaxEnabled = true;
                            (m_sensorControl as TELID310acecoControl).LimitMin = (short)_telidInfo.Hfpro_Block2Sensor.LimitMin;
                            (m_sensorControl as TELID310acecoControl).LimitMinEnabled = true;
                            (m_sensorControl as TELID310acecoControl).CompressBand = (int)_telidInfo.Hfpro_Block2Sensor.CompressSpan;
                            break;
                        // T343eco uses TELID343proControl. Each enable flag is set to true just
                        // before it is tested, so both tests pass and both limits are always
                        // copied, the same result as in the other HfPro branches.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
                            (m_sensorControl as TELID343proControl).SampleTime = _telidInfo.Hfpro_Block2Sensor.SampleTime;
                            (m_sensorControl as TELID343proControl).LimitMinEnabled = true;
                            if ((m_sensorControl as TELID343proControl).LimitMinEnabled != false)
                                (m_sensorControl as TELID343proControl).LimitMin = (short)_telidInfo.Hfpro_Block2Sensor.LimitMin;
                            (m_sensorControl as TELID343proControl).LimitMaxEnabled = true;
                            if ((m_sensorControl as TELID343proControl).LimitMaxEnabled != false)
                                (m_sensorControl as TELID343proControl).LimitMax = (short)_telidInfo.Hfpro_Block2Sensor.LimitMax;
                            (m_sensorControl as TELID343proControl).CompressBand = (int)_telidInfo.Hfpro_Block2Sensor.CompressSpan;
                            break;
                        // T511 reads its block as TELID312_Parameters into TELID511Control and
                        // applies the enabled-limit rule. It copies no compress band.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                            (m_sensorControl as TELID511Control).SampleTime = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).SampleTime;
                            (m_sensorControl as TELID511Control).LimitMinEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMinEnabled;
                            if ((m_sensorControl as TELID511Control).LimitMinEnabled != false)
                                (m_sensorControl as TELID511Control).LimitMin = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMin;
                            (m_sensorControl as TELID511Control).LimitMaxEnabled = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMaxEnabled;
                            if ((m_sensorControl as TELID511Control).LimitMaxEnabled != false)
                                (m_sensorControl as TELID511Control).LimitMax = (_telidInfo.Hfv2_Block6Sensor as TELID312_Parameters).LimitMax;
                            break;
                        // T521 copies into TELID521Control the same eight values, from
                        // TELID322_Parameters, as the T382_LT branch.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                            (m_sensorControl as TELID521Control).EventType = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).EventType;
                            (m_sensorControl as TELID521Control).SampleRate = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Abtastrate;
                            (m_sensorControl as TELID521Control).Range = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Range;
                            (m_sensorControl as TELID521Control).Bandwith = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Bandwith;
                            (m_sensorControl as TELID521Control).Threshold = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Schwellwert;
                            (m_sensorControl as TELID521Control).TimeOverBound = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).TimeOverBound;
                            (m_sensorControl as TELID521Control).Presamples = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Presamples;
                            (m_sensorControl as TELID521Control).RepetitionTime = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).RepetitionTime;
                            break;
                        // T_BAST copies the same eight TELID322_Parameters values into
                        // TELIDBastControl.
                        case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                            (m_sensorControl as TELIDBastControl).EventType = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).EventType;
                            (m_sensorControl as TELIDBastControl).SampleRate = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Abtastrate;
                            (m_sensorControl as TELIDBastControl).Range = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Range;
                            (m_sensorControl as TELIDBastControl).Bandwith = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Bandwith;
                            (m_sensorControl as TELIDBastControl).Threshold = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Schwellwert;
                            (m_sensorControl as TELIDBastControl).TimeOverBound = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).TimeOverBound;
                            (m_sensorControl as TELIDBastControl).Presamples = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).Presamples;
                            (m_sensorControl as TELIDBastControl).RepetitionTime = (_telidInfo.Hfv2_Block6Sensor as TELID322_Parameters).RepetitionTime;
                            break;
                        // Device types with no case here leave m_sensorControl untouched, and the
                        // method returns normally.
                        default:
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                // FindResource throws when the key cannot be resolved, so this report has its own
                // try. The empty catch keeps a failure here from skipping the taskbar call and the
                // tracing below.
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                // Runs whether or not the report above succeeded.
                SetTaskbarProgressBar_None();

                // The exception is not rethrown. After tracing, the method returns normally, so
                // the caller learns of the failure only through the logging form and the trace
                // output.
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }
    }
}
