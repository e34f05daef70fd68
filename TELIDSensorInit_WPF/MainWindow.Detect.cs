/*
 * Starts a TELID auto-detect run from the detect button. It builds an ordered command list for the
 * RFID reader, adds two waiting entries to the logging form, sets the taskbar progress to
 * indeterminate, records the start time and passes the list to the reader to send.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Collections.Generic;

using caltatra.DevTools;


using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

using TELIDProtocol.Communication;

using GlobalSettings;


using caltatra.DevTools.Communication.Protocols.iIDv4;

namespace EldeNex.TELIDSensorInit_WPF
{
    public partial class MainWindow : Window
    {
        void Button_AutoDetect_Click(object sender, RoutedEventArgs e)
        {
           Tracer.WriteLine("Detect button pressed");
           m_detectPressed = true;
           // Each detect press starts a new search, so the shared fail counter goes back to zero.
           TELIDProtocol.Communication.Cmds.SearchFailCounter = 0; //new search - reset fail counter

           var commands = new List<Command>();

           // Anything this adds comes before the display and search commands in the list.
           DoReaderCheck(commands);

           m_loggingForm.AddControl("TELID_SEARCH", this.FindResource("strLF_DescriptionTELIDSearch").ToString(), EldeNex.WorkFlowControl_WPF.WorkFlowControl.OperationStates.WAITING, sWaiting, false);
           m_loggingForm.AddControl("TELID_PRODUCT_INFO", this.FindResource("strLF_DescriptionSearchingPC").ToString(), EldeNex.WorkFlowControl_WPF.WorkFlowControl.OperationStates.WAITING, sWaiting, false);

           // The display command is added only in scan-on-key mode, and it goes before the search
           // commands.
           if (TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled)
           {
               commands.Add(new Command("Set Display", m_RFIDReader.getv4Command((byte)16, Reader_CMDs.Display, TELIDProtocol.Communication.Cmds.ParamsSetDisplay_PressScan), null, new CommandInfo.ErrorHandling(true, true)));
           }

           commands.AddRange(Cmds.Get_TELID_Search(m_RFIDReader));

           Tracer.WriteLine("Commands to search TELID and get version added");

           SetTaskbarProgressBar_Indeterminate();

           // The start time is taken just before sending begins.
           m_StartSearchTime = DateTime.Now;

           m_RFIDReader.StartSendingCommands(commands);

           Tracer.WriteLine("Start sending commands");

           (sender as Button).Focus();
        }
   }
}
