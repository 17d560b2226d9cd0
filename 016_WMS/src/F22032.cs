using System;
using System.Data;
using System.Windows.Forms;
using Base;
using Message = Base.Message;

namespace WMS
{
	/// <summary>
	/// Balení zásilky (hlavičkové): the shipment data that closing a shipment needs.
	/// </summary>
	internal class F22032
	{
		/// <summary>
		/// Reads the shipment ("wms_zasilka_info"): its label template, its state and the
		/// dimensions that its transport type asks for, which the user enters here.
		/// </summary>
		public static void GetZasilkaInfo(int zasilka, out int trida, out UserDataParams udp, out string stavObjektu)
		{
			Retrieve r = new Retrieve("wms_zasilka_info");
			r.AddParameter("zasilka", zasilka);
			DataTable dt = r.RetrieveDT();
			if (dt.Rows.Count == 0)
				throw new FFunction.FFunctionException("Nepodařilo se dohledat zásilku {0}.", zasilka);
			DataRow row = dt.Rows[0];
			trida = Others.ConvertToInt(row["sablona"], 0);
			stavObjektu = row["stav_zasilky"].ToString();
			udp = new UserDataParams();
			udp.AddParameter("zasilka", zasilka);
			string[,] dotazy = { { "sirka", "Šířka", "sirku" }, { "vyska", "Výška", "vysku" }, { "hloubka", "Hloubka", "hloubku" }, { "hmotnost", "Hmotnost", "hmotnost" } };
			for (int i = 0; i < dotazy.GetLength(0); i++)
			{
				if (row["wms_dotaz_na_" + dotazy[i, 2]].ToString() != "A")
					continue;
				using (InputForm f = new InputForm(Message.GetMessage(dotazy[i, 1]), row[dotazy[i, 0]].ToString()))
				{
					if (f.ShowDialog() != DialogResult.OK)
						throw new FFunction.FSilentException();
					udp.AddParameter(dotazy[i, 0], Others.ConvertToDecimal(f.Value));
				}
			}
		}
	}
}
