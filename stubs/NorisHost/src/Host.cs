// Stands in for the ERP application server: the host's part — loading plug-ins, making instances and Cowleys, registering extenders, calling functions (namespace NorisHost, the stand-in's own API).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Noris.Srv;

namespace NorisHost
{
    /// <summary>
    /// The host's part. Which plug-in type serves which class number, function or extender target
    /// is read from the registration file beside each plug-in assembly (see Registration).
    /// </summary>
    public static partial class Host
    {
        private sealed class FunctionEntry
        {
            public int Number;
            public int ClassNumber;
            public Type Type;
            public string Method;
        }

        private static readonly List<Assembly> _Assemblies = new List<Assembly>();
        private static readonly Dictionary<int, Type> _InstanceTypes = new Dictionary<int, Type> { [1480] = typeof(Noris.LCS.Warehouse.ListOfSerialNumsInst) };
        private static readonly List<FunctionEntry> _Functions = new List<FunctionEntry>();
        private static readonly Dictionary<int, List<Type>> _ClassExtenders = new Dictionary<int, List<Type>>();
        private static readonly Dictionary<string, List<Type>> _FunctionExtenders = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Messages shown during the calls, as "Info: …", "Warning: …", "Error: …".</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>Every licence question asked (all answered 'not licensed').</summary>
        public static List<string> LicenceQuestions { get; } = new List<string>();

        internal static void AddMessage(string level, string text) => Messages.Add(level + ": " + text);

        /// <summary>Answers a licence question: the stand-in licenses nothing.</summary>
        public static bool IsLicensed(string what)
        {
            LicenceQuestions.Add(what);
            return false;
        }

        /// <summary>Forgets the data, messages and licence questions of earlier calls; registrations stay.</summary>
        public static void Reset()
        {
            Database.Clear();
            Messages.Clear();
            LicenceQuestions.Clear();
        }

        /// <summary>Loads a plug-in assembly and the registration files of every plug-in beside it.</summary>
        public static Assembly Load(string assemblyPath) => Load(Assembly.LoadFrom(Path.GetFullPath(assemblyPath)));

        public static Assembly Load(Assembly assembly)
        {
            if (_Assemblies.Contains(assembly)) return assembly;
            _Assemblies.Add(assembly);
            // CodeBase is where the assembly was loaded from, also when a test runner runs a shadow copy.
            string location = new Uri(assembly.CodeBase).LocalPath;
            string directory = Path.GetDirectoryName(location);
            string own = Path.Combine(directory, assembly.GetName().Name + Registration.Extension);
            if (File.Exists(own)) Registration.Read(own);
            foreach (string file in Directory.GetFiles(directory, "*" + Registration.Extension).Where(f => f != own))
            {
                string dll = Path.ChangeExtension(file, ".dll");
                string name = Path.GetFileNameWithoutExtension(file);
                if (File.Exists(dll) && dll != location)
                    Load(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(dll));
            }
            return assembly;
        }

        /// <summary>A type of the loaded plug-ins or of the host itself (its own classes and functions), by full name or by name alone.</summary>
        public static Type FindType(string name)
        {
            foreach (Assembly assembly in _Assemblies.Concat(new[] { typeof(Host).Assembly }))
            {
                Type type = assembly.GetType(name, false, true)
                            ?? assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (type != null) return type;
            }
            throw new NrsException("Neither the host nor a loaded plug-in holds the type " + name + ".");
        }

        public static void RegisterInstance(int classNumber, Type type) => _InstanceTypes[classNumber] = type;

        /// <summary>The class number the instance type is registered for; 0 when none.</summary>
        public static int GetClassNumber(Type type) => _InstanceTypes.Where(t => t.Value == type).Select(t => t.Key).FirstOrDefault();

        public static void RegisterFunction(int number, int classNumber, Type cowley, string method) =>
            _Functions.Add(new FunctionEntry { Number = number, ClassNumber = classNumber, Type = cowley, Method = method });

        /// <summary>Whether a plug-in function of that name is registered for the class.</summary>
        public static bool HasFunction(int classNumber, string method) =>
            _Functions.Any(f => f.ClassNumber == classNumber && string.Equals(f.Method, method, StringComparison.OrdinalIgnoreCase));

        public static void RegisterClassExtender(int classNumber, Type extender) => Add(_ClassExtenders, classNumber, extender);

        /// <summary>A function extender of the Cowley type named target (full name or name).</summary>
        public static void RegisterFunctionExtender(string target, Type extender) => Add(_FunctionExtenders, target, extender);

        private static void Add<TKey>(Dictionary<TKey, List<Type>> map, TKey key, Type type)
        {
            if (!map.TryGetValue(key, out List<Type> list)) map[key] = list = new List<Type>();
            if (!list.Contains(type)) list.Add(type);
        }

        /// <summary>Makes an instance of the class (stored record when recordNumber > 0) and registers the class's extenders on it.</summary>
        internal static INrsInstance CreateInstance(int classNumber, int recordNumber)
        {
            NrsInstance inst = _InstanceTypes.TryGetValue(classNumber, out Type type)
                ? (NrsInstance)Activator.CreateInstance(type, true)
                : new NrsInstance();
            inst.ClassNumber = classNumber;
            if (_ClassExtenders.TryGetValue(classNumber, out List<Type> extenders))
                foreach (Type extender in extenders)
                {
                    object ext = Activator.CreateInstance(extender, true);
                    (ext as INrsClassExtender)?.Register(inst, new NrsClassExtenderEventArgs { ClassNumber = classNumber });
                    (ext as IClassExtender)?.Register(inst);
                }
            if (recordNumber > 0) inst.Retrieve(recordNumber);
            return inst;
        }

        private static NrsCowley CreateCowley(Type type, int classNumber, int folderNumber, string method, int functionNumber)
        {
            NrsCowley cowley = (NrsCowley)Activator.CreateInstance(type, true);
            cowley.ClassNumber = classNumber;
            cowley.FolderNumber = folderNumber;
            cowley.FunctionName = method;
            cowley.FunctionNumber = functionNumber;
            foreach (string key in new[] { type.FullName, type.Name })
                if (_FunctionExtenders.TryGetValue(key, out List<Type> extenders))
                    foreach (Type extender in extenders)
                        ((IFunctionExtender)Activator.CreateInstance(extender, true)).Register(cowley, new FunctionExtenderEventArgs { ClassNumber = classNumber, FunctionName = method });
            return cowley;
        }

        /// <summary>The Cowley registered for the function of the class; not yet initialised.</summary>
        internal static NrsCowley GetCowley(int classNumber, string functionName, int folderNumber)
        {
            FunctionEntry entry = _Functions.FirstOrDefault(f => f.ClassNumber == classNumber && string.Equals(f.Method, functionName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                throw new NrsException("No function " + functionName + " of class " + classNumber + " is registered.");
            return CreateCowley(entry.Type, classNumber, folderNumber, entry.Method, entry.Number);
        }

        /// <summary>
        /// Calls a function as the host does: makes the Cowley (registering its function
        /// extenders), sets records, parameters and user data, calls Init, SetParams and
        /// CheckParams, then the method. Message.Error ends it with NrsException.
        /// </summary>
        public static NrsCowley Call(string cowleyClass, string method, IEnumerable<int> records = null, IDictionary<string, object> parameters = null, IEnumerable<Datastore> userData = null, int folderNumber = 0)
        {
            Type type = FindType(cowleyClass);
            FunctionEntry entry = _Functions.FirstOrDefault(f => f.Type == type && string.Equals(f.Method, method, StringComparison.OrdinalIgnoreCase));
            return Call(type, entry?.ClassNumber ?? 0, entry?.Method ?? method, entry?.Number ?? 0, records, parameters, userData, folderNumber);
        }

        /// <summary>Calls the function registered under the function number (from the calling Cowley parent, if any).</summary>
        public static NrsCowley Call(int functionNumber, IEnumerable<int> records = null, IDictionary<string, object> parameters = null, IEnumerable<Datastore> userData = null, int folderNumber = 0, object parent = null)
        {
            FunctionEntry entry = _Functions.FirstOrDefault(f => f.Number == functionNumber);
            if (entry == null)
                throw new NrsException("No function number " + functionNumber + " is registered.");
            return Call(entry.Type, entry.ClassNumber, entry.Method, entry.Number, records, parameters, userData, folderNumber, parent);
        }

        /// <summary>Calls the function registered under the name for the class number.</summary>
        public static NrsCowley Call(int classNumber, string functionName, IEnumerable<int> records, IDictionary<string, object> parameters, IEnumerable<Datastore> userData, int folderNumber)
        {
            FunctionEntry entry = _Functions.FirstOrDefault(f => f.ClassNumber == classNumber && string.Equals(f.Method, functionName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                throw new NrsException("No function " + functionName + " of class " + classNumber + " is registered.");
            return Call(entry.Type, entry.ClassNumber, entry.Method, entry.Number, records, parameters, userData, folderNumber);
        }

        private static NrsCowley Call(Type type, int classNumber, string method, int functionNumber, IEnumerable<int> records, IDictionary<string, object> parameters, IEnumerable<Datastore> userData, int folderNumber, object parent = null)
        {
            NrsCowley cowley = CreateCowley(type, classNumber, folderNumber, method, functionNumber);
            cowley.Initialize(new Int32Array(records ?? Enumerable.Empty<int>()), parent);
            cowley.HasImplicitParams = parameters != null;
            if (parameters != null)
                foreach (KeyValuePair<string, object> parameter in parameters)
                    cowley.Params.SetItem(0, parameter.Key, parameter.Value);
            if (userData != null)
                cowley.ServiceGateInputUserData = new Noris.Srv.ServiceGate.ServiceGateUserData(userData);
            cowley.InitHost();
            cowley.SetParamsHost();
            // The caller's values win over the defaults SetParams writes.
            foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                cowley.Params.SetItem(0, parameter.Key, parameter.Value);
            cowley.Run();
            return cowley;
        }
    }
}
