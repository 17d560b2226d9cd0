/*
 * Echoes a test value back through the service gate. The test_data value is read from row 0 of the
 * first input datastore and returned in a new one-row OutputParams, together with the current
 * server time formatted to milliseconds. A missing input, an empty datastore list or a missing
 * column each raise a different error message.
 */
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
	/// Test rychlosti resp. závislosti odezvy na členění
    /// </summary>
    public class TestRychlostiCwl : Noris.Srv.NrsCowley
    {
        public void TestRychlosti()
        {
            if (ServiceGateInputUserData != null)
            {
                List<Noris.Srv.Datastore> vstupniData = ServiceGateInputUserData.GetDatastores();
                if (vstupniData.Count > 0)
                {
                    Noris.Srv.Datastore vstup = vstupniData[0];
                    if (vstup.Columns.Contains("test_data"))
                    {
                        string hodnota = vstup.GetItemString(0, "test_data");

                        OutputParams = Noris.Srv.Datastore.CreateDatastore("test_data,string,server_time,string");
                        OutputParams.InsertRow();
                        OutputParams.SetItem(0, "test_data", hodnota);
                        // The fixed format with milliseconds lets a caller compare the server time
                        // with its own send and receive times.
                        OutputParams.SetItem(0, "server_time", Noris.LCS.Base.Globals.GetDate().ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    else
                        Message.Error("GatWMS022990");
                }
                else
                    Message.Error("GatWMS022991");
            }
            else
                Message.Error("GatWMS022992");

        }

    }
}
