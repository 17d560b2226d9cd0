/*
 * Plugin entry point. The host first calls Initialize with an id and a host reference, then calls
 * Execute with a command name and an input and output XmlString. "ECHO" copies the input into the
 * output, "OPEN_WINDOW" opens the scanning window, optionally after scanner selection, and
 * "OPEN_WINDOW_VYBER" opens only the selection window. Any other command throws ArgumentException.
 * Each window gets a new instance.
 */
using System;
using Noris.Clients.Common.Extensibility;
using Noris.Srv;
using System.Windows.Forms;
using Noris.Clients.Common;
using Saraff.Twain;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace Noris.ClientPlugins.Cyvelin.Skenovani
{
    public class SkenovaniPlugin : IPluginInstance, IDisposable, IIOTunnelPlugin
    {
        delegate void _OpenWindowDelegate(XmlString xin, XmlString xout);
        #region KONSTRUKTORY A DISPOSE
        public SkenovaniPlugin() { /* toto je nas konstruktor, urcite sem nic nepropagujte*/ }
        
        public void Dispose()
        {
        }
        #endregion
        #region PROPERTIES

        #endregion
        #region PROMENNE

        private string _Id;
        private IPluginHost _Host;

        #endregion

        #region INIT

        public string Id { get { return _Id; } }

        /// <summary>
        /// Execute relies on _Host, so this must run first.
        /// </summary>
        public void Initialize(string pluginId, IPluginHost pluginHost)
        {
            _Id = pluginId;
            _Host = pluginHost; 
        }
        #endregion

        #region METODY

        public void Execute(string commandName, XmlString inp, XmlString outp)
        {
            switch (commandName)
            {
                case "ECHO":
                    this._Echo(inp, outp);
                    break;
                case "OPEN_WINDOW":
                    // The chosen name is copied into the input, so SkenSouboru preselects it. The
                    // scan runs from the finally only when the output holds a non-empty name, so
                    // closing the selection without choosing skips scanning. If selection throws
                    // while a name is already present, the scan still runs and the exception
                    // propagates afterwards.
                    if (inp["VybratZarizeni"] == "A")
                    {
                        try
                        {
                            new VyberSkeneru().OpenWindowVyberScan(inp, outp, _Host);
                            inp["VybraneZarizeni"] = outp["VybraneZarizeni"];
                        }
                        finally
                        {
                            if (!string.IsNullOrEmpty(outp["VybraneZarizeni"]))
                            {
                                new SkenSouboru().OpenWindowScan(inp, outp, _Host);
                            }
                        }
                    }
                    else
                    {
                        new SkenSouboru().OpenWindowScan(inp, outp, _Host);
                    }
                    break;
                case "OPEN_WINDOW_VYBER":
                    new VyberSkeneru().OpenWindowVyberScan(inp, outp, _Host);
                    break;

                default:
                    throw new ArgumentException(String.Format("Nepodporovaný typ příkazu: {0}.", commandName), "commandName");
            }
        }

        /// <summary>
        /// Overwrites output values under the same keys.
        /// </summary>
        private void _Echo(XmlString xin, XmlString xout)
        {
            foreach (var val in xin.Keys)
            {
                xout[val] = xin[val];
            }
        }
        #endregion
        #region EVENT HANDLERY

        #endregion
    }
}
