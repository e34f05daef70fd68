/*
 * Helper methods of the main window: they open the reader port and queue reader-detect commands,
 * keep the TELID combo box in step with a detected product, place the logging window, drive the
 * taskbar progress indicator and pick one UHF tag out of a raw inventory reply. Most UI work is
 * wrapped in Dispatcher.Invoke so those methods can be called from a worker thread.
 * AddComboBoxItem is not wrapped and must run on the UI thread, as it does inside
 * SetComboBoxSelectedItem. GetSelectedUhfTelid stores the chosen tag's UII bytes in the static
 * Cmds.EpcBytes before returning its UID, so later commands share that tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using caltatra.DevTools;
using caltatra.DevTools.Communication.SerialPort;

using caltatra.DevTools.Communication.InterfaceControl;

using EldeNex.WorkFlowControl_WPF;
using static EldeNex.WorkFlowControl_WPF.WorkFlowControl;
using EldeNex.TELIDSensorInit_WPF.Commands;
using static TELIDProtocol.SupportedTELIDConstants;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using System.Windows.Shell;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol;
using GlobalSettings;
using TELIDProtocol.TELID;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Methods private

        /// <summary>
        /// Adds the open-port step as RUNNING and the reader-check step as WAITING, opens the port
        /// if needed and appends the reader-detect commands to the caller's list. If the port
        /// cannot be opened the operation is marked failed and the method returns with _cmdList
        /// unchanged.
        /// </summary>
        private void InitializeReaderAndCheck(List<Command> _cmdList)
        {
            m_loggingForm.AddControl(StepNames.OPEN_PORT, FindResource("strLF_DescriptionOpenPort").ToString(), OperationStates.RUNNING, sRunning, false);
            m_loggingForm.AddControl(StepNames.READER_CHECK, FindResource("strLF_DescriptionCheckReader").ToString(), OperationStates.WAITING, sWaiting, false);
            Tracer.WriteLine("Commands to Check Reader and TELID Freishaltung added");

            if (m_RFIDReader.IsOpen == false)
            {
                // The communication thread is started only right after this call opens the port; a
                // port that is already open skips both.
                if (m_RFIDReader.OpenPort())
                {
                    m_RFIDReader.StartCommunicationThread(false);
                    Tracer.WriteLine("InterfaceControl Communication Thread started");
                    Tracer.WriteLine(String.Format("AutoOff set: {0}", m_RFIDReader.SetAutoOffBeforeStart));
                }
                else
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_OpenFailed").ToString());
                    return;
                }
            }

            // Appended rather than replacing the list, so commands already in _cmdList stay ahead
            // of these.
            _cmdList.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderDetect(m_RFIDReader).ToArray());

            m_loggingForm.SetStepOKAY_NextRUNNING(StepNames.OPEN_PORT, FindResource("strLF_OpenSuccess").ToString(), sRunning, "");
        }

        /// <summary>
        /// Selects the combo box item matching _telid, adding and selecting a new item when none
        /// matches; Unknown leaves the box unchanged. The first match wins and ends the search.
        /// </summary>
        private void SetComboBoxSelectedItem(SupportedTELID_Enum _telid)
        {
            if (_telid == SupportedTELID_Enum.Unknown)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                bool bAddComboBoxItem = true;

                foreach (ComboBoxItem item in comboBox_TELIDSelection.Items)
                {
                    if (item.Tag != null)
                    {
                        if (SupportedTELIDFunctions.Compare_Enum_Info((SupportedTELID_Enum)item.Tag, _telid))
                        {
                            comboBox_TELIDSelection.SelectedItem = item;
                            bAddComboBoxItem = false;

                            break;
                        }
                    }
                    else if (item.Content.ToString() == ProductNames.GetProductName(_telid))
                    {
                        comboBox_TELIDSelection.SelectedItem = item;
                        bAddComboBoxItem = false;

                        break;
                    }
                }

                if (bAddComboBoxItem)
                {
                    AddComboBoxItem(_telid, true);
                }
            });
        }

        private void LoggingForm_SetTelidFound(SupportedTELID_Enum _telid, TelidInfo _telidProduct)
        {
            m_loggingForm.SetStepOKAY_NextRUNNING(StepNames.READ_PRODUCT_INFO, String.Format(_telidProduct.ProductInfo_Logging), "", "");
        }

        /// <summary>
        /// The new item shows the product name and carries the enum in Tag, which is what
        /// SetComboBoxSelectedItem compares on later. With _setSelected the last index, the item
        /// just added, is selected. One item disables the box because there is nothing to choose;
        /// two or more enable it, e.g. adding the first item disables it and adding a second
        /// enables it again.
        /// </summary>
        private void AddComboBoxItem(SupportedTELID_Enum _telid, bool _setSelected)
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = ProductNames.GetProductName(_telid),
                Tag = _telid
            };

            comboBox_TELIDSelection.Items.Add(item);

            if (_setSelected)
            {
                comboBox_TELIDSelection.SelectedIndex = comboBox_TELIDSelection.Items.Count - 1;
            }

            if (comboBox_TELIDSelection.Items.Count == 1)
            {
                if (comboBox_TELIDSelection.IsEnabled)
                {
                    comboBox_TELIDSelection.IsEnabled = false;
                }
            }
            else
            {
                if (comboBox_TELIDSelection.IsEnabled == false)
                {
                    comboBox_TELIDSelection.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Uses the window passed in, not the field of the same name: it is aligned with this
        /// window's top and placed 10 units to its right, e.g. Left 100 and ActualWidth 400 give
        /// Left 510.
        /// </summary>
        private void SetLoggingWindowLocation(WorkFlowWindow m_loggingForm)
        {
            m_loggingForm.Top = this.Top;
            m_loggingForm.Left = this.Left + ActualWidth + 10;
        }

        /// <summary>
        /// Shows the taskbar bar full and paused while the modal message box is open;
        /// MessageBox.Show blocks until the user closes it, then the state is reset to None.
        /// </summary>
        private void ShowErrorMessageBox(string _mbError)
        {
            this.Dispatcher.Invoke(() =>
            {
                taskBarItemInfo.ProgressValue = 1.0d;

                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Paused)
                {
                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                }

                MessageBox.Show(this, _mbError);

                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.None)
                {
                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
            });
        }

        /// <summary>
        /// ProgressValue is left unchanged here, since an indeterminate bar does not show it.
        /// </summary>
        private void SetTaskbarProgressBar_Indeterminate()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Indeterminate)
                {
                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
            });
        }

        /// <summary>
        /// Resets the value to 0 as well as the state, so a later Paused or Normal state does not
        /// show an old value.
        /// </summary>
        private void SetTaskbarProgressBar_None()
        {
            this.Dispatcher.Invoke(() =>
            {
                taskBarItemInfo.ProgressValue = 0.0d;

                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.None)
                {
                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
            });
        }

        private void SetTaskbarProgressBar_Paused()
        {
            this.Dispatcher.Invoke(() =>
            {
                taskBarItemInfo.ProgressValue = 1.0d;

                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Paused)
                {
                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                }
            });
        }

        /// <summary>
        /// Parses a raw EPC reply into tags and returns the UID of the one to work with, or null
        /// for null input, no usable tag or a cancelled choice. After a first byte that is dropped,
        /// the reply is a run of entries, each a length byte followed by that many UII bytes; for
        /// example x,2,a,b,3,c,d,e gives the entries a,b and c,d,e. Only tags with IsLorrevexUID
        /// are kept.
        /// </summary>
        private UID_QCMICS GetSelectedUhfTelid(byte[] _readEpcBytes)
        {
            List<UHF_TagUII> tagList;
            UHF_TagUII SelectedTag;

            if (_readEpcBytes != null)
            {
                tagList = new List<UHF_TagUII>();

                List<byte> bList = new List<byte>();
                bList.AddRange(_readEpcBytes);
                bList.RemoveAt(0);

                while (bList.Count > 0)
                {
                    byte subLength = bList[0];
                    bList.RemoveAt(0);

                    try
                    {
                        UHF_TagUII tag = new UHF_TagUII(bList.GetRange(0, subLength).ToArray());

                        if (tag.IsLorrevexUID)
                        {
                            tagList.Add(tag);
                        }

                        // The entry is consumed whether or not the tag was kept, so the next
                        // length byte is at index 0.
                        bList.RemoveRange(0, subLength);
                    }
                    catch
                    {
                        // A length beyond the remaining bytes or a tag that fails to build ends
                        // parsing; tags already accepted stay in tagList.
                        bList.Clear();
                    }
                }

                // Zero tags falls through to return null; one tag is taken directly; with several,
                // only product group 'M' is kept and, if more than one remains, the user chooses.
                switch (tagList.Count)
                {
                    case 0:

                        break;

                    case 1:
                        TELIDProtocol.Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                        return tagList[0].Get_UID_QCMICS();

                    default:
                        SelectedTag = null;

                        // Keep only products of group 'M'
                        try
                        {
                            UHF_TagUII tag = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');

                            while (tag != null)
                            {
                                tagList.Remove(tag);

                                tag = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');
                            }
                        }
                        catch
                        { }

                        if (tagList.Count == 0)
                        {
                            break;
                        }
                        else if (tagList.Count == 1)
                        {
                            TELIDProtocol.Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                            return tagList[0].Get_UID_QCMICS();
                        }

                        // Sorting by UID string gives the dialog a stable order independent of the
                        // reply order.
                        tagList.Sort((x, y) => { return x.Get_UID_QCMICS().UIDString.CompareTo(y.Get_UID_QCMICS().UIDString); });

                        // The dialog must be created on the UI thread; Invoke blocks this thread
                        // until the user closes it.
                        this.Dispatcher.Invoke(() =>
                        {
                            SecondaryWindows.SelectEpcWindow window = new SecondaryWindows.SelectEpcWindow(tagList.ToArray())
                            {
                                Owner = this
                            };

                            // ShowDialog returns true only when OK set DialogResult; Escape or
                            // closing the window gives false and SelectedTag stays null.
                            if (window.ShowDialog().Value)
                            {
                                SelectedTag = window.SelectedTag;
                            }
                        });

                        if (SelectedTag != null)
                        {
                            TELIDProtocol.Communication.Cmds.EpcBytes = SelectedTag.GetUIIBytes();
                            return SelectedTag.Get_UID_QCMICS();
                        }

                        // A cancelled choice returns null and leaves Cmds.EpcBytes as it was.
                        return null;
                }
            }

            return null;
        }

        #endregion Methods private
    }
}
