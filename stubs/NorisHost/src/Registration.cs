// Stands in for the ERP application server: its repository entries, read from plain text files beside each plug-in (namespace NorisHost, the stand-in's own API).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Noris.Srv;

namespace NorisHost
{
    /// <summary>
    /// Reads registration files (&lt;Assembly&gt;.reg beside each plug-in) and the runner's data
    /// files. One entry a line, words separated by spaces, '#' starts a comment line:
    ///   instance &lt;class&gt; &lt;type&gt;                      instance class of a class number
    ///   function &lt;number|-&gt; &lt;class|-&gt; &lt;type&gt; &lt;method&gt;  Cowley function
    ///   classextender &lt;class&gt; &lt;type&gt;                 class extender
    ///   functionextender &lt;cowley type&gt; &lt;type&gt;        function extender
    ///   table &lt;class&gt; &lt;master&gt; &lt;entries|-&gt; subject|nonsubject [&lt;master uda|-&gt; [&lt;entries uda|-&gt; [&lt;config class&gt;]]]
    ///   folder &lt;folder&gt; &lt;class&gt; [&lt;master folder&gt;]   a folder of a class (a slave of the master folder)
    /// Data files add blocks whose "columns name,type,…" and "row v1|v2|…" lines follow them:
    ///   sql &lt;statement&gt;        rows that answer the statement
    ///   userdata &lt;name&gt;        a data store handed to the function (ServiceGate USERDATA)
    ///   record &lt;class&gt; &lt;number&gt; [&lt;folder&gt;]   a stored record (its first row is the header)
    ///   entries                 after a record block: the record's entry rows
    ///   config &lt;class&gt; &lt;folder&gt; &lt;name&gt;=&lt;value&gt;   a configuration value of a folder
    ///   schema &lt;class&gt;          the columns of a new record's header
    ///   template &lt;number&gt; &lt;class&gt; &lt;name&gt;   a browse template (print template) of a class
    /// </summary>
    public static partial class Registration
    {
        public const string Extension = ".reg";

        /// <summary>Reads a file; returns the user data stores it defines.</summary>
        public static List<Datastore> Read(string path) => ReadLines(File.ReadAllLines(path));

        public static List<Datastore> ReadLines(IEnumerable<string> lines)
        {
            List<Datastore> userData = new List<Datastore>();
            Datastore block = null, entries = null;
            Action finish = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int space = line.IndexOf(' ');
                string keyword = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                string[] w = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (keyword)
                {
                    case "columns":
                        foreach (DataColumn c in Datastore.CreateDatastore(rest).Columns) block.Columns.Add(c.ColumnName, c.DataType);
                        continue;
                    case "entries":
                        block = entries;
                        continue;
                    case "row":
                        block.Rows.Add(rest.Split('|').Select((v, i) => v.Length == 0 ? DBNull.Value : Datastore.ToColumn(v, block.Columns[i].DataType)).ToArray());
                        continue;
                }
                finish?.Invoke();
                finish = null;
                switch (keyword)
                {
                    case "instance":
                        Host.RegisterInstance(Int(w[0]), Host.FindType(w[1]));
                        break;
                    case "function":
                        Host.RegisterFunction(Int(w[0]), Int(w[1]), Host.FindType(w[2]), w[3]);
                        if (Int(w[0]) > 0) Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = Int(w[0]), ClassNumber = Int(w[1]), Name = w[3], Action = w[3] });
                        break;
                    case "classextender":
                        Host.RegisterClassExtender(Int(w[0]), Host.FindType(w[1]));
                        break;
                    case "functionextender":
                        Host.RegisterFunctionExtender(w[0], Host.FindType(w[1]));
                        break;
                    case "table":
                        Noris.Repo.Classes.Register(new Noris.Repo.ClassInfo
                        {
                            ClassNumber = Int(w[0]),
                            MasterTable = w[1],
                            EntriesTable = Word(w, 2),
                            IsSubject = Word(w, 3) != "nonsubject",
                            MasterTableUDA = Word(w, 4),
                            EntriesTableUDA = Word(w, 5),
                            ConfigClassNumber = Word(w, 6) == null ? (int?)null : Int(w[6])
                        });
                        break;
                    case "folder":
                        Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = Int(w[0]), ClassNumber = Int(w[1]), MasterFolder = Word(w, 2) == null ? 0 : Int(w[2]) });
                        break;
                    case "config":
                        int eq = w[2].IndexOf('=');
                        Database.GetConfiguration(Int(w[0]), Int(w[1])).Set(w[2].Substring(0, eq), rest.Substring(rest.IndexOf('=') + 1));
                        break;
                    case "template":
                        Noris.Repo.BrowseTemplate.Register(new Noris.Repo.BrowseTemplate.Info { Number = Int(w[0]), ClassNumber = Int(w[1]), Name = string.Join(" ", w.Skip(2)) });
                        break;
                    case "sql":
                        Datastore answer = block = new Datastore();
                        finish = () => Database.AddRows(rest, answer);
                        break;
                    case "schema":
                        Database.Schemas[Int(w[0])] = block = new Datastore();
                        break;
                    case "userdata":
                        block = new Datastore(rest);
                        userData.Add(block);
                        break;
                    case "record":
                        Datastore master = block = new Datastore("master"), rows = entries = new Datastore("entries");
                        finish = () =>
                        {
                            Database.Store(Int(w[0]), Int(w[1]), w.Length > 2 ? Int(w[2]) : 0,
                                master.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => master.Rows.Count > 0 ? master.Rows[0][c] : null));
                            Database.Load(Int(w[0]), Int(w[1])).Entries = rows;
                        };
                        break;
                    default:
                        throw new FormatException("Unknown entry: " + line);
                }
            }
            finish?.Invoke();
            return userData;
        }

        private static int Int(string word) => word == "-" ? 0 : int.Parse(word, CultureInfo.InvariantCulture);

        private static string Word(string[] words, int index) => index < words.Length && words[index] != "-" ? words[index] : null;
    }
}
