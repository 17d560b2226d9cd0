// Stands in for the parcel carrier service: starts its server on this machine (namespace Balikobot, the stand-in's own).
using System;
using System.IO;
using System.Threading;

namespace Balikobot
{
    /// <summary>
    /// Balikobot.exe http://127.0.0.1:PORT/ [--data file]
    /// Serves the carrier service with the accounts and carriers of the data file (CarrierService.Read)
    /// until stopped. A line "deliver &lt;package id&gt;" on the standard input is the carrier reporting
    /// that package delivered.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Balikobot.exe http://127.0.0.1:PORT/ [--data file]");
                return 2;
            }
            CarrierService service = new CarrierService();
            int data = Array.IndexOf(args, "--data");
            if (data > 0)
                service.Read(File.ReadAllLines(args[data + 1]));
            using (CarrierServer server = new CarrierServer(args[0], service))
            {
                server.Start();
                Console.WriteLine("Carrier service at " + service.BaseUrl + " (Ctrl+C stops)");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Trim().Split(' ');
                    if (words.Length == 2 && words[0] == "deliver")
                    {
                        try { service.Deliver(words[1]); Console.WriteLine("Package " + words[1] + " delivered."); }
                        catch (InvalidOperationException ex) { Console.WriteLine(ex.Message); }
                    }
                }
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
