// Starts the stand-in iID reader (see StandInReader.cs): ReaderStandIn <port> <TELID MemContents XML file>
using System;
using System.Threading;
using caltatra.DevTools.Serializer;
using TELIDProtocol;

namespace ReaderStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ReaderStandIn <port> <TELID MemContents XML file>");
                return 2;
            }
            if (!XML.LoadFromXML(args[1], out MemContents telid))
            {
                Console.Error.WriteLine("cannot read " + args[1]);
                return 1;
            }

            StandInReader reader = new StandInReader(port, telid);
            Console.WriteLine($"Stand-in iID reader on 127.0.0.1:{reader.Port} with TELID {telid.TELIDSerNumStr}. Ctrl+C ends it.");
            using ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            reader.Stop();
            return 0;
        }
    }
}
