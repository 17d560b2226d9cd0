/*
 * Entry point with two modes chosen by UserData. When a tabPage entry exists, ValidatedEvent is
 * raised with that page, an optional richBox and codeType. Otherwise an input datastore is taken
 * from the service gate input or from UserData ds_params, and ZmenaAtributuEvent is raised.
 * Subscribers write into an output datastore, which is then set as OutputParams.
 */
using Noris.Srv;
using System.Collections.Generic;
using Swift;
using Noris.Repo;

namespace Noris.Cyvelin.WMS
{
    public class ZmenaAtributuCwl : NrsCowley
    {
        /// <summary>Keys of the two user category boxes a ValidatedEvent subscriber tells apart.</summary>
        public const SwiftDimension CATEGORY_1 = SwiftDimension.string_1;
        public const SwiftDimension CATEGORY_2 = SwiftDimension.string_2;

        /// <summary>
        /// Jedná se o určitou událost, do které je možné zasahovat.
        /// </summary>
        public event ZmenaAtributuHandler ZmenaAtributuEvent;

        /// <summary>
        /// Vlastní událost třídy.
        /// <see cref="System.Delegate"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="inputDS"></param>
        /// <param name="outputDs"></param>
        public delegate void ZmenaAtributuHandler(object sender, Noris.Srv.Datastore inputDS, Noris.Srv.Datastore outputDs);

        public event ValidatedHandler ValidatedEvent;

        public delegate void ValidatedHandler(object sender, FormTabPage tabPage, RichBox richBox, string codeType);

        public void ZmenaAtributu()
        {
            if (UserData.ContainsKey("tabPage"))
            {
                // The as cast yields null if the stored value is not a FormTabPage.
                FormTabPage tabPage = UserData["tabPage"] as FormTabPage;
                RichBox richBox = null;
                // Defaults to an empty string when no codeType is given.
                string codeType = UserData.GetString("codeType", "");
                if (UserData.ContainsKey("richBox"))
                    richBox = UserData["richBox"] as RichBox;

                if (ValidatedEvent != null)
                    ValidatedEvent(this, tabPage, richBox, codeType);
            }
            else
            {
                Noris.Srv.Datastore inputDS = new Noris.Srv.Datastore(); //Using ZA
                Noris.Srv.Datastore outputDS = new Noris.Srv.Datastore(); // Using ZA
                if (ServiceGateInputUserData != null)
                {
                    // Only the first datastore is used. An empty list raises the missing-datastore
                    // error.
                    List<Noris.Srv.Datastore> dss = ServiceGateInputUserData.GetDatastores();
                    if (dss.Count > 0)
                        inputDS = dss[0];
                    else
                        Message.Error("GatWMS023014"); // Chybí DataStore
                }
                else if (UserData.ContainsKey("ds_params"))
                    inputDS = (Noris.Srv.Datastore)UserData.Get("ds_params", null);
                else
                    Message.Error("GatWMS023014"); // Chybí DataStore

                // One empty row is added, so subscribers can write to row 0. With no subscriber,
                // OutputParams is just that row.
                outputDS.InsertRow();

                if (ZmenaAtributuEvent != null)
                    ZmenaAtributuEvent(this, inputDS, outputDS);

                OutputParams = outputDS;

            }

        }

    }
}
