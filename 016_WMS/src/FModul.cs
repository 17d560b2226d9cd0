using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Base;
using Message = Base.Message;

namespace WMS
{
	/// <summary>
	/// Menu of the logged-in module: loads the module's functions ("create_menu") into
	/// Cache.ModulFIs, shows a button for each function the menu shows on this warehouse, and
	/// opens the function screen of its standard function.
	/// </summary>
	[DesignerCategory("Code")]
	public class FModul : FBase
	{
		private WMSControlPanelContainer _Panel;

		public FModul()
			: base(true)
		{
			_Panel = new WMSControlPanelContainer();
			_Panel.Dock = DockStyle.Fill;
			Controls.Add(_Panel);
			_NactiFunkce();
			_SetTitle();
		}

		/// <summary>
		/// Opens the screen of the function's standard function with the given parameters and
		/// returns when the user leaves it.
		/// </summary>
		public static void MenuAction(FFunction.FunctionInfo fi, Hashtable ht)
		{
			FFunction f = _CreateFunction(fi, ht);
			if (f == null)
			{
				Message.Error("Funkce {0} není v tomto klientovi k dispozici.", fi.Nazev);
				return;
			}
			using (f)
				f.ShowDialog();
		}

		/// <summary>
		/// Switches the working warehouse and shows it in the menu's title.
		/// </summary>
		public static void ZmenaSkladu(int sklad, string skladRefer)
		{
			Cache.Sklad = sklad;
			Cache.SkladRefer = skladRefer;
			if (Program.Modul != null)
				Program.Modul._SetTitle();
		}

		private static FFunction _CreateFunction(FFunction.FunctionInfo fi, Hashtable ht)
		{
			switch (fi.StdFunkce)
			{
				case WMSFunkce.PrijemZbozi: return new F22001(fi, ht);
				case WMSFunkce.VydejZbozi: return new F22002(fi, ht);
				case WMSFunkce.InfoZbozi: return new F22003(fi, ht);
				case WMSFunkce.InfoPozice: return new F22004(fi, ht);
				case WMSFunkce.PresunRucni: return new F22005(fi, ht);
				case WMSFunkce.PresunSvozikem: return new F22006(fi, ht);
				case WMSFunkce.KontrolaPozice: return new F22008(fi, ht);
				case WMSFunkce.StornoDokladu: return new F22009(fi, ht);
				case WMSFunkce.PresunPodlePlanu: return new F22010(fi, ht);
				case WMSFunkce.ZahajeniVychystani: return new F22012(fi, ht);
				case WMSFunkce.StavVychystani: return new F22014(fi, ht);
				case WMSFunkce.KontrolaZboziNaPozici: return new F22015(fi, ht);
				case WMSFunkce.InventuraPozice: return new F22017(fi, ht);
				case WMSFunkce.InventuraZboziPozice: return new F22018(fi, ht);
				case WMSFunkce.PlanZaskladneni: return new F22022(fi, ht);
				case WMSFunkce.MeziskladovyPrevod: return new F22023(fi, ht);
				case WMSFunkce.InfoSubjekt: return new F22025(fi, ht);
				case WMSFunkce.ObecnaFunkce: return new F22026(fi, ht);
				case WMSFunkce.BaleniVydejky: return new F22028(fi, ht);
				case WMSFunkce.BaleniVyssiUrovne: return new F22029(fi, ht);
				case WMSFunkce.NastaveniImplicitnihoUmisteni: return new F22034(fi, ht);
				case WMSFunkce.PredaniZasilek: return new F22035(fi, ht);
				case WMSFunkce.VydejRezervace: return new F22036(fi, ht);
				case WMSFunkce.UzavreniZasilky: return new F22037(fi, ht);
				case WMSFunkce.PelnorixZahajeniVychystani: return new F22101(fi, ht);
				case WMSFunkce.PelnorixBaleni: return new F22102(fi, ht);
				case WMSFunkce.PelnorixUzavreniZasilky: return new F22103(fi, ht);
				case WMSFunkce.PelnorixBaleniRMA: return new F22104(fi, ht);
				case WMSFunkce.CytenixPrevodVybusnin: return new F22105(fi, ht);
				case WMSFunkce.MtTvorbaPrijemky: return new F22106(fi, ht);
				case WMSFunkce.MtKontrolaPrijemky: return new F22107(fi, ht);
				case WMSFunkce.MtZaskladneni: return new F22108(fi, ht);
				case WMSFunkce.MtBaleniVydej: return new F22109(fi, ht);
				default: return null;
			}
		}

		private void _NactiFunkce()
		{
			Retrieve r = new Retrieve("create_menu");
			r.AddParameter("modul", Cache.Modul);
			DataTable dt = r.RetrieveDT();
			List<FFunction.FunctionInfo> list = new List<FFunction.FunctionInfo>();
			List<Control> tlacitka = new List<Control>();
			foreach (DataRow row in dt.Rows)
			{
				FFunction.FunctionInfo fi = new FFunction.FunctionInfo();
				fi.Funkce = Others.ConvertToInt(row["funkce"], 0);
				fi.Nazev = row["funkce_nazev"].ToString();
				fi.Hotkey = row["hotkey"].ToString();
				fi.StdFunkce = (WMSFunkce)Others.ConvertToInt(row["standardni_funkce"], 0);
				list.Add(fi);
				// Every function of the module is kept for hotkeys and follow-up calls; only those
				// shown in the menu on this warehouse get a button.
				if (row["zobrazit_v_menu"].ToString() == "A" && row["zobrazit_na_sklade"].ToString() == "A")
				{
					WmsButton b = new WmsButton(fi.Nazev);
					b.Height = 40;
					b.Click += delegate { _Spust(fi); };
					tlacitka.Add(b);
				}
			}
			Cache.ModulFIs = list.ToArray();
			_Panel.AddButtons(tlacitka.ToArray());
		}

		private void _Spust(FFunction.FunctionInfo fi)
		{
			try
			{
				MenuAction(fi, new Hashtable());
			}
			catch (Exception ex)
			{
				Globals.CatchEx(ex);
			}
		}

		private void _SetTitle()
		{
			Text = Cache.ModulName + " - " + Cache.SkladRefer + " - " + Cache.UserName;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// A function's hotkey starts it, decoded as the function screens decode it.
			FFunction.FunctionInfo fi;
			if (FFunction.DecodeShortcut(e, out fi))
			{
				e.Handled = true;
				_Spust(fi);
				return;
			}
			if (e.KeyCode == Keys.Escape)
				Close();
			base.OnKeyDown(e);
		}
	}
}
