// Stands in for the ERP application server: the host runner, which runs one function from the command line (namespace NorisHost).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace NorisHost
{
    /// <summary>
    /// NorisHost.exe &lt;plug-in assembly&gt; &lt;class&gt; &lt;method&gt; [--records 1,2] [--param name=value]… [--folder n] [--class n] [--data file]
    /// Runs the function as the host does and prints the output parameters, messages, SQL
    /// statements sent and the instances changed. A function registered for any class runs on the
    /// class --class names (the class of the records), else on class 0.
    /// NorisHost.exe --serve http://127.0.0.1:PORT/ &lt;plug-in assembly&gt;… [--data file] [--update folder]
    /// Serves the ServiceGate to the client (ServiceGateServer) until stopped, and the folder's files as
    /// the client's update (ClientUpdateServer).
    /// NorisHost.exe --client &lt;client plug-in assembly&gt; &lt;command&gt; [name=value]…
    /// Does the client's part of a server function's IO tunnel call: runs the command in the plug-in
    /// with the values as input and prints the plug-in's output.
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "--serve")
                return Serve(args);
            if (args.Length >= 3 && args[0] == "--client")
                return Client(args);
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: NorisHost.exe <plug-in assembly> <class> <method> [--records 1,2] [--param name=value] [--folder n] [--class n] [--data file]");
                Console.Error.WriteLine("       NorisHost.exe --serve http://127.0.0.1:PORT/ <plug-in assembly>... [--data file] [--update folder]");
                Console.Error.WriteLine("       NorisHost.exe --client <client plug-in assembly> <command> [name=value]...");
                return 2;
            }
            Host.Load(args[0]);
            List<int> records = new List<int>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<Datastore> userData = null;
            int folder = 0, classNumber = 0;
            for (int i = 3; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--records": records.AddRange(args[i + 1].Split(',').Select(int.Parse)); break;
                    case "--param": int eq = args[i + 1].IndexOf('='); parameters[args[i + 1].Substring(0, eq)] = args[i + 1].Substring(eq + 1); break;
                    case "--folder": folder = int.Parse(args[i + 1]); break;
                    case "--class": classNumber = int.Parse(args[i + 1]); break;
                    case "--data": userData = Registration.Read(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (classNumber > 0 && Host.HasFunction(0, args[2]) && !Host.HasFunction(classNumber, args[2]))
                Host.RegisterFunction(0, classNumber, Host.FindType(args[1]), args[2]);
            Database.Changes.Clear();
            Database.Statements.Clear();
            NrsCowley cowley = null;
            int exit = 0;
            Console.WriteLine("Function " + args[1] + "." + args[2] + (records.Count > 0 ? " on records " + string.Join(",", records) : ""));
            // A user data store whose name repeats starts the next call in the same session (a terminal's next request).
            foreach (List<Datastore> request in Requests(userData))
            {
                cowley = null;
                try
                {
                    cowley = classNumber > 0 ? Host.Call(classNumber, args[2], records, parameters, request, folder) : Host.Call(args[1], args[2], records, parameters, request, folder);
                    Console.WriteLine("Result: SUCCESS");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Result: FAIL (" + ex.GetType().Name + ": " + ex.Message + ")");
                    exit = 1;
                }
                if (cowley != null)
                {
                    Console.WriteLine("Output parameters:");
                    foreach (DataRow row in cowley.OutputParams.Rows)
                        foreach (DataColumn column in cowley.OutputParams.Columns)
                            Console.WriteLine("  " + column.ColumnName + " = " + row[column]);
                    if (cowley.ResultSet.Count > 0)
                        Console.WriteLine("Result set (class " + cowley.ResultSetClass + "): " + string.Join(",", cowley.ResultSet));
                }
            }
            Print("Messages:", Host.Messages);
            Print("SQL statements sent:", Database.Statements);
            Console.WriteLine("Instances changed:");
            foreach (string change in Database.Changes)
            {
                Console.WriteLine("  " + change);
                string[] key = change.Substring(change.LastIndexOf(' ') + 1).Split(':');
                Database.StoredRecord stored = key.Length == 2 ? Database.Load(int.Parse(key[0]), int.Parse(key[1])) : null;
                if (stored != null && !change.StartsWith("delete"))
                    foreach (DataColumn column in stored.Master.Columns)
                        Console.WriteLine("    " + column.ColumnName + " = " + stored.Master.Rows[0][column]);
            }
            Print("Licence questions (answered 'not licensed'):", Host.LicenceQuestions);
            return exit;
        }

        private static int Serve(string[] args)
        {
            int data = Array.IndexOf(args, "--data");
            int update = Array.IndexOf(args, "--update");
            foreach (string assembly in args.Skip(2).TakeWhile(a => !a.StartsWith("--")))
                Host.Load(assembly);
            if (data > 0)
                Registration.Read(args[data + 1]);
            if (update > 0)
                ClientUpdateServer.Folder = args[update + 1];
            using (ServiceGateServer server = new ServiceGateServer(args[1]))
            {
                server.Start();
                Console.WriteLine("ServiceGate.asmx, Data.asmx and ClientUpdate.asmx at " + args[1] + " (Ctrl+C stops)");
                new System.Threading.ManualResetEvent(false).WaitOne();
            }
            return 0;
        }

        /// <summary>Loads the client plug-in (its assembly is named group.name) and calls it through the IO tunnel.</summary>
        private static int Client(string[] args)
        {
            string name = System.Reflection.Assembly.LoadFrom(System.IO.Path.GetFullPath(args[1])).GetName().Name;
            XmlString input = new XmlString();
            foreach (string pair in args.Skip(3))
                input[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            XmlString output = IOTunnel.Plugin.Call(name.Substring(0, name.IndexOf('.')), name.Substring(name.IndexOf('.') + 1), args[2], input);
            Print("Output:", output.Keys.Select(key => key + " = " + output[key]));
            return 0;
        }

        private static void Print(string title, IEnumerable<string> lines)
        {
            Console.WriteLine(title);
            foreach (string line in lines) Console.WriteLine("  " + line);
        }
    }
}
