// Stands in for the ERP application server/client host: the IO tunnel's plug-in call, which runs a client plug-in (Noris.Srv.IOTunnel.Plugin, Noris.Clients.Common.Extensibility).
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Noris.Clients.Common.Extensibility;

namespace Noris.Clients.Common.Extensibility
{
    public partial interface IPluginInstance
    {
        string Id { get; }
        void Initialize(string pluginId, IPluginHost pluginHost);
    }

    public partial interface IIOTunnelPlugin
    {
        void Execute(string commandName, Noris.Srv.XmlString inp, Noris.Srv.XmlString outp);
    }

    public partial interface IPluginHost
    {
        IPluginHostWindow Window { get; }
    }

    public partial interface IPluginHostWindow
    {
        /// <summary>Marshals a call to the client's UI thread.</summary>
        ISynchronizeInvoke Invoker { get; }

        /// <summary>A new window of the client for the plug-in (a Form).</summary>
        object CreateWindow();
    }
}

namespace Noris.Srv
{
    public static partial class IOTunnel
    {
        /// <summary>Client plug-ins, known by group and name: the stand-in's client is this machine, and a plug-in is the assembly "group.name.dll" beside the host.</summary>
        public static partial class Plugin
        {
            public static bool Exists(string group, string name) => Find(group, name) != null;

            /// <summary>Runs the command in the plug-in's IIOTunnelPlugin with a copy of the input, as the tunnel carries it to the client, and gives back the plug-in's output.</summary>
            public static XmlString Call(string group, string name, string command, XmlString input)
            {
                Assembly assembly = Find(group, name) ?? throw new InvalidOperationException("The client has no plug-in " + group + "." + name + ".");
                Type type = assembly.GetTypes().First(t => typeof(IIOTunnelPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                IIOTunnelPlugin plugin = (IIOTunnelPlugin)Activator.CreateInstance(type);
                (plugin as IPluginInstance)?.Initialize(group + "." + name, new NorisHost.ClientPluginHost());
                XmlString inp = new XmlString();
                foreach (string key in input.Keys) inp[key] = input[key];
                XmlString outp = new XmlString();
                try { plugin.Execute(command, inp, outp); }
                finally { (plugin as IDisposable)?.Dispose(); }
                return outp;
            }

            private static Assembly Find(string group, string name)
            {
                string assemblyName = group + "." + name;
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll");
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? (System.IO.File.Exists(path) ? Assembly.LoadFrom(path) : null);
            }
        }
    }
}

namespace NorisHost
{
    /// <summary>The client's side of a plug-in: the stand-in runs the plug-in on the caller's thread, which it takes for the client's UI thread.</summary>
    public partial class ClientPluginHost : IPluginHost, IPluginHostWindow, ISynchronizeInvoke
    {
        public IPluginHostWindow Window => this;
        public ISynchronizeInvoke Invoker => this;

        // A plain form; the stand-in project has no compile-time reference to Windows Forms.
        public object CreateWindow() => Activator.CreateInstance(Type.GetType("System.Windows.Forms.Form, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true));

        public bool InvokeRequired => false;
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        public IAsyncResult BeginInvoke(Delegate method, object[] args) => throw new NotSupportedException();
        public object EndInvoke(IAsyncResult result) => throw new NotSupportedException();
    }
}
