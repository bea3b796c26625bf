/*
 * Runs one GPS reader chosen by the first argument and prints each packet it reports. The nmea
 * case feeds a file's lines to an NMEAParser, and demo drives DemoGPSReader over the example
 * route. The other three cases poll a simple reader a fixed number of times. Each path fills one
 * GPSPacket through getGPSData and prints it with the returned count. The exit code is 0 after a
 * run, 1 when the demo route has no valid origin and 2 for bad arguments or an unreadable file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using selnovia.common.gps;
using selnovia.common.repository;
using selnovia.common.util;
using selnovia.gps;

namespace selnovia.example
{
    /// <summary>
    /// The host's part: creates one reader, polls its count and prints each packet.
    /// </summary>
    public class Program
    {
        private const string USAGE = "usage: dotnet run --project example -- nmea FILE | demo | constant | flickering | null";

        public static int Main(string[] args)
        {
            // A missing argument becomes the empty string, which falls to the default case and
            // prints the usage.
            string reader = args.Length > 0 ? args[0] : "";
            switch (reader)
            {
                case "nmea":
                    return args.Length > 1 ? runNMEA(args[1]) : usage();
                case "demo":
                    return runDemo();
                case "constant":
                    return poll(new ConstantGPSReader(), 3, 1100);
                case "flickering":
                    return poll(new FlickeringGPSReader(), 25, 100);
                case "null":
                    return poll(new NullGPSReader(), 3, 1100);
                default:
                    return usage();
            }
        }

        private static int usage()
        {
            Console.Error.WriteLine(USAGE);
            return 2;
        }

        private static void print(int count, GPSPacket packet)
        {
            Console.WriteLine("count {0} status {1} lat {2} lon {3} velocity {4} heading {5}",
                count, packet.m_status, packet.m_lat, packet.m_lon, packet.m_velocity, packet.m_heading);
        }

        /// <summary>
        /// Hands each line with its \r\n to the parser, as a host reading a serial port would.
        /// </summary>
        private static int runNMEA(string path)
        {
            string[] lines;
            try
            {
                // A missing or unreadable file prints the usage and exits with 2, as a bad
                // argument does.
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return usage();
            }

            NMEAParser parser = new NMEAParser();
            GPSPacket packet = new GPSPacket();
            int lastCount = 0;
            foreach (string line in lines)
            {
                // ReadAllLines strips the line endings, so \r\n is appended again before the line
                // reaches the parser.
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                // Casting through object lets the runtime treat the byte array as sbyte[] without
                // a copy, and ASCII bytes stay below 128.
                parser.parseNMEA((sbyte[])(object)bytes, bytes.Length);
                // Only a grown count prints, so a line that completes no packet prints nothing.
                if (parser.getPacketCount() > lastCount)
                {
                    lastCount = parser.getGPSData(packet);
                    print(lastCount, packet);
                }
            }
            return 0;
        }

        /// <summary>
        /// Drives the host's route, polling once a second until the car stands at the destination.
        /// </summary>
        private static int runDemo()
        {
            DemoGPSReader reader = new DemoGPSReader(new RouteRepository(), new TopologyUtil(51385460, -348850));
            if (!reader.initRoute())
            {
                Console.Error.WriteLine("the route has no valid origin");
                return 1;
            }

            GPSPacket packet = new GPSPacket();
            int lastCount = 0;
            bool moved = false;
            // Stops after 60 polls, or once the car has been seen moving and stands again. Without
            // moved, the loop would end at the standing start.
            for (int poll = 0; poll < 60 && !(moved && packet.m_velocity == 0); poll++)
            {
                if (reader.getPacketCount() > lastCount)
                {
                    lastCount = reader.getGPSData(packet);
                    moved |= packet.m_velocity > 0;
                    print(lastCount, packet);
                }
                Thread.Sleep(1000);
            }
            return 0;
        }

        private static int poll(IGPSReader reader, int polls, int interval)
        {
            GPSPacket packet = new GPSPacket();
            reader.start(0);
            for (int poll = 0; poll < polls; poll++)
            {
                // The count is not compared here, so every poll prints the packet whether it is
                // new or not.
                reader.getPacketCount();
                print(reader.getGPSData(packet), packet);
                Thread.Sleep(interval);
            }
            reader.destroy();
            return 0;
        }
    }
}
