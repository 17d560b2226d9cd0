using System;
using System.Linq;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Třída obsluhuje požadavek na přivolání pozice kardexu z konektoru
	/// </summary>
	public class PrivolaniKardexPoziceCwl : NrsCowley
	{
		protected override void CheckParams(Noris.Srv.NrsCowley.CheckParamsEventArgs e)
		{
			if (Params.IsNull(0, "operator"))
				Message.Error("GatWMS022010");

			// Either a position is given, or store and goods are needed so a position can be
			// searched.
			if (Params.IsNull(0, "pozice") && (Params.IsNull(0, "sklad") || Params.IsNull(0, "zbozi")))
				Message.Error("GatWMS022345");  // Pokud není zadána pozice, musí se zadat sklad a zboží
		}

		public void PrivolaniKardexPozice()
		{
			OutputParams = Datastore.CreateDatastore("status,string,pozice,int,pozice_refer,string");
			OutputParams.InsertRow();
			int pozice = Params.GetItemInt32(0, "pozice");
			int fSklad = Params.GetItemInt32(0, "sklad");
			if (fSklad == 0)
				fSklad = SqlSelect.GetAttributeInt32(414, pozice, "sklad");
			int opr = Params.GetItemInt32(0, "operator");
			// kontrola a dohledání kardexu v pozici
			int kardex = Kardex.GetKardexVez(pozice);
			// With no position given, the goods' position is searched below instead.
			if (kardex == 0 && pozice > 0)
				Message.ErrorWithContext(414, 0, pozice, "GatWMS022950", SqlSelect.GetReference(pozice));  // Pozice {0} není v kardexu

			// kontrola přihlášení ke kardexové věži
			if (WmsConfig.Current.prihlasovat_kardex_veze && pozice > 0)
			{
				string loginVeze = Params.GetItemString(0, "prihlaseni_veze");
				if (!String.IsNullOrEmpty(loginVeze))
				{
					int check = SqlSelect.GetInt32("select cislo_subjektu from lcs.asv_kardex_vez_hlavicka where nazev_subjektu = " + Format.ToSql(loginVeze), 0);
					if (check == 0)
						Message.Error("GatWMS022951", loginVeze);  // Neznámý kardex login:  {0}
					if (check != kardex)
						Message.Error("GatWMS022952", loginVeze, SqlSelect.GetName(kardex));   // Kardex login {0} není na kardexu {1}
					// uložit přístupové právo
					SqlSelect.AddDynamicRelation(kardex, opr, 24331, RelationSide.B, RelationHandlingFlags.Ignore);
				}
				Int32Array check1;
				// The first operator linked to the tower holds it; another operator gets BUSSY and
				// nothing is called up.
				if (SqlSelect.GetRecordsForRelation(24331, kardex, RelationSide.B, out check1) > 0)
				{
					if (check1[0] != opr)
					{
						OutputParams.SetItem(0, "status", "BUSSY");
						return;
					}
				}
				else
				{
					// A free tower is claimed by this operator, so later callers see it as
					// occupied.
					SqlSelect.AddDynamicRelation(kardex, opr, 24331, RelationSide.B, RelationHandlingFlags.Ignore);
				}
			}
			
			if (pozice > 0)
			{
				// kontrola zda se jedná o pozici v kardexu
				if (!Kardex.JePoziceKardex(pozice))
					Message.Error("GatWMS022344");  // Uvedená pozice není kardex

			}
			else
			{
				int zbozi = Params.GetItemInt32(0, "zbozi");
				// Quantity defaults to 1 when it is not given.
				decimal pocet = Params.GetItemDecimal(0, "pocet", 1);
				pozice = Kardex.NajdiKardexPozici(zbozi, fSklad, pocet, out decimal zbyva);
			}
			if (pozice > 0)
			{
				// nalezení dalších pozic pro pokračování v tácku
				int wms_doklad = 0;
				// The document number comes from the service gate's first datastore when there is
				// one, otherwise from user data.
				if (ServiceGateInputUserData != null && ServiceGateInputUserData.GetDatastores().Count > 0)
				{
					if (ServiceGateInputUserData.GetDatastores()[0].Columns.Contains("wms_doklad"))
						wms_doklad = ServiceGateInputUserData.GetDatastores()[0].GetItemInt32(0, "wms_doklad", 0);
				}
				else
				{
					if (UserData.ContainsKey("wms_doklad"))
						wms_doklad = UserData.GetInt32("wms_doklad", 0);
				}
				int druhaPozice = 0;
				if (wms_doklad > 0)
					druhaPozice = Kardex.DalsiKardexPozice(wms_doklad, pozice);
				else
					Message.Info("GatWMS023337");	// Nenalezen žádný drpř která by se dala provolat
				try
				{
					Kardex.PrivolaniPozice(pozice, druhaPozice);
				}
				catch (Exception ex)
				{
					// Releases the position before reporting, so a failed call-up does not leave
					// it held.
					Kardex.UvolneniPozice(pozice);
					Message.Error("GatWMS023291", ex.Message);     // Chyba při provolání na pozici: {0}
				}
				// nastaveni do outputParams
				OutputParams.SetItem(0, "status", "OK");
				OutputParams.SetItem(0, "pozice", pozice);
				OutputParams.SetItem(0, "pozice_refer", SqlSelect.GetReference(pozice));
				// With "A" the position is released right after the call-up instead of staying
				// held.
				if (Params.GetItemString(0, "uvolnit", "N") == "A")
					Kardex.UvolneniPozice(pozice);
			}
			else
			{
				// zboží nenalezeno
				OutputParams.SetItem(0, "status", "NOTFOUND");
				Message.Warning("GatWMS022424");   // Zboží nenalezeno

			}
		}
	}
}
