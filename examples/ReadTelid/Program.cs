// The libraries' example: reads the status and the log of a TELID001 through a TCP iID reader, as TELIDState and
// TELIDReadLog do, and prints them. It starts behind the programs' reader-activation check.
// ReadTelid <reader address> <reader port>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.DataStructures;

namespace ReadTelid
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 on bad arguments, 1 when the reader cannot be opened or a command times out or
        /// fails, and 0 after printing. Other exceptions pass out after the finally block disposes
        /// the reader.
        /// </summary>
        public static int Main(string[] args)
        {
            // Only the first two arguments are read; the port must parse as an int.
            if (args.Length < 2 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: ReadTelid <reader address> <reader port>");
                return 2;
            }
            ReaderConnectionSettings settings = new ReaderConnectionSettings
            {
                PortType = (byte)ReaderConnectionSettings.PORT_TYPE.TCP,
                RemoteIpAddr = args[0],
                RemotePort = port
            };
            InterfaceControl reader = new InterfaceControl(settings);
            if (!reader.OpenPort())
            {
                Console.Error.WriteLine($"No reader at {args[0]}:{port}");
                return 1;
            }
            // Started before any Run call, which waits for the reader's CommandResultChanged
            // events.
            reader.StartCommunicationThread(false);
            try
            {
                // One command, so its single result is [0].
                CommandResultEventArgs found = Run(reader, new List<Command> { new Command("Search for TELID", reader.get3000Command(0xA1)) })[0];
                // The first three data bytes form one number, highest first: bytes 1, 2, 3 give 3
                // + 2·256 + 1·65536 = 66051.
                TelidInfo telid = TelidInfo.InitFromTelid001(found.Data[2] + found.Data[1] * 256 + found.Data[0] * 65536);
                // The result is picked by operation name. First throws if no such result exists,
                // and that exception is not the TimeoutException handled below.
                List<byte> pcpv = Run(reader, Cmds.Get_TELID_HfProductInfo(reader, true, true)).First(e => e.OperationName == "Read TELID PCPV").Data;
                telid.SetPcPv001(pcpv[0], pcpv[1], pcpv[2]);

                List<byte> log = new List<byte>();
                BatteryState battery;
                // Two memory layouts: the v1 path reads the status block, then the log from the
                // start address the status holds; the other path reads the general, status and
                // sensor blocks before the log.
                if (telid.TelidTechno == TelidTechnologyType.Hf001_v1)
                {
                    telid.SetHfv1_BlockFEStatus(Run(reader, Cmds.Get_TELID64_ReadBlock(reader, Const001.STATUS_BLOCK_NUMBER, "status"))[0].Data);
                    battery = telid.Hfv1_BlockFEStatus.BatteryState;
                    // Run returns results in command order, so the log bytes are appended in block
                    // order.
                    Run(reader, Cmds.Get_TELID64_ReadBlocks(reader, telid.Hfv1_BlockFEStatus.LoggingStartAddress, (int)telid.NumberOfDataBlocksToRead)).ForEach(e => log.AddRange(e.Data));
                }
                else
                {
                    // Indices 0 to 2 below are taken as the general, status and sensor results, in
                    // the order the three lists are joined.
                    List<CommandResultEventArgs> blocks = Run(reader, Cmds.Get_TELID128_ReadBlocks(reader, telid, 0, 1)
                        .Concat(Cmds.Get_TELID128_ReadBlock(reader, telid, Const001v2.STATUS_BLOCK_NUMBER, "status"))
                        .Concat(Cmds.Get_TELID128_ReadBlock(reader, telid, Const001v2.SENSOR_BLOCK_NUMBER, "sensor")).ToList());
                    telid.SetHfv2_Block0General(blocks[0].Data);
                    telid.SetHfv2_Block5Status(blocks[1].Data);
                    telid.SetHfv2_Block6Sensor(blocks[2].Data);
                    battery = telid.Hfv2_Block5Status.BatteryState;
                    // The start address needs the user and history memory sizes from block 0,
                    // which is why block 0 is read in the batch above.
                    int start = telid.Hfv2_Block5Status.GetLoggingStartAddress(telid.Hfv2_Block0General.Memory_UserSize, telid.Hfv2_Block0General.Memory_HistSize);
                    Run(reader, Cmds.Get_TELID128_ReadBlocks(reader, telid, start, (int)telid.NumberOfDataBlocksToRead)).ForEach(e => log.AddRange(e.Data));
                }
                TELIDHeader[] datasets = TELIDLogging.GetValues(telid, TemperatureUnits.GradCelsius, PressureUnits.mbar, log.ToArray());
                // Datasets with no logged values are skipped; the rest are flattened in dataset
                // order.
                List<TELIDValue> values = datasets.Where(d => d.LoggedValues != null).SelectMany(d => d.LoggedValues).ToList();

                Console.WriteLine($"Product:   {telid.ProductName} (PC {telid.PcText}, VC {telid.PvText})");
                Console.WriteLine($"Serial:    {telid.SerialNumberString}");
                Console.WriteLine($"State:     {(telid.IsLogging ? "logging" : "not logging")}");
                Console.WriteLine($"Start:     {telid.TimeStart:yyyy-MM-dd HH:mm:ss} UTC, every {telid.SampleTime}");
                Console.WriteLine($"Values:    {values.Count}");
                Console.WriteLine($"Battery:   {battery}");
                foreach (TELIDValue value in values)
                {
                    Console.WriteLine($"  {value.LogTime:yyyy-MM-dd HH:mm:ss}  " + string.Join("  ", value.Values.Select(v => $"{v.value} {v.unit}")));
                }
                return 0;
            }
            catch (TimeoutException ex)
            {
                // This is either the reader's silence or the name and status of a command that was
                // not allowed to fail.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit from the try block, the successful return included.
                reader.Dispose();
            }
        }

        /// <summary>
        /// Sends the commands and waits for the result of each of them; a failed command ends it, unless it may fail.
        /// </summary>
        private static List<CommandResultEventArgs> Run(InterfaceControl _reader, List<Command> _commands)
        {
            // Carries results from the event-raising thread to this waiting thread.
            BlockingCollection<CommandResultEventArgs> results = new BlockingCollection<CommandResultEventArgs>();
            InterfaceControl.CommandResultEventHandler handler = (s, e) => results.Add(e);
            // Subscribed before sending, so no result raised by the first command is missed.
            _reader.CommandResultChanged += handler;
            try
            {
                _reader.StartSendingCommands(_commands);
                List<CommandResultEventArgs> received = new List<CommandResultEventArgs>();
                // Results are matched to commands by arrival order: the n-th result is checked
                // against the n-th command's error handling.
                while (received.Count < _commands.Count)
                {
                    // The 5000 ms limit applies to each result, not the whole batch: ten commands
                    // may take up to 50 seconds.
                    if (!results.TryTake(out CommandResultEventArgs e, 5000)) { throw new TimeoutException("The reader does not answer"); }
                    CommandInfo.ErrorHandling error = _commands[received.Count].Error;
                    // A nonzero result ends the batch unless the command's error handling allows
                    // moving on after a failure; allowed failures are still returned. The failure
                    // is thrown as a TimeoutException so that Main's single handler reports it.
                    if (e.Result != 0 && (error == null || !error.NextOnFail)) { throw new TimeoutException($"{e.OperationName}: reader status {e.Result}"); }
                    received.Add(e);
                }
                return received;
            }
            finally
            {
                // Unsubscribing in the finally block keeps a finished batch's collection from
                // receiving later results.
                _reader.CommandResultChanged -= handler;
            }
        }
    }
}
