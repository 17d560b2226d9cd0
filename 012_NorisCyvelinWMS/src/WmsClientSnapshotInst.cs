/*
 * Window and reset logic for client snapshots. It disables the NEW menu item and stamps a creation
 * date on each record that is reset.
 */
using System;
using static Noris.Repo.Classes;
using Noris.Repo;
using Noris.UI;
using Noris.UI.DataForm;
using static Noris.UI.Menu;
using Noris.Srv;
using Noris.UI.Window;
using Noris.Cyvelin.Srv;
using static Noris.Cyvelin.WMS.Pomocne;

namespace Noris.Cyvelin.WMS
{
	public class WmsClientSnapshotInst : NrsInstance
	{
		public static int CisloTridy = C_WMS_CLIENT_SNAPSHOT;
		public static int CisloPoradace = W_CLIENT_SNAPSHOT;

		public static void SetWindowParams(WindowParamsEventArgs e)
		{
			Menu menu = e.Menu;
			MenuItem root = menu.MenuBar[0];
			MenuItem b = null;
			b = root.Find("NEW", MenuItem.ItemTypes.MenuItem);
			// Disables the item only when the menu contains it.
			if (b != null)
				b.Enable = false;
		}
		
		///
		/// Po vytvoreni noveho leteckeho snapsohotu je potreba nastavit datum vzniku
		/// 
		/// 
		protected override void ResetAfter(ResetEventArgs e)
		{
			// The current date is set after every reset, so a fresh record starts with its
			// creation date filled in.
			Master.SetItem<DateTime>(0, "datum_vzniku", Noris.LCS.Base.Globals.GetDate());
		}
	}
}
