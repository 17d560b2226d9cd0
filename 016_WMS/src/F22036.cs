namespace WMS {

	/// <summary>
	/// Třída pro zpracování termínovaného seznamu.
	/// </summary>
    internal class F22036: F22002
    {
		public F22036(FFunction.FunctionInfo fi, System.Collections.Hashtable ht) : base (fi, ht) { }
        #region VIRTUAL METODY
        protected override void BeforeLoadFunction()
        {
            // The base setup runs first, so the tabs it builds exist before they are removed.
            base.BeforeLoadFunction();
            // pokud není zadaný podklad, tak nezobrazuje záložku požadavků přímo z podkladu
            if (Params.GetInt32Value(PAR_PODKLAD, 0) <= 0)
            {
                // The presence checks keep the removal safe if the base class has already removed
                // a tab.
                if (TabControl.Controls.Contains(TabDoklad))
                    TabControl.Controls.Remove(TabDoklad);
                if (TabControl.Controls.Contains(TabRozdil))
                    TabControl.Controls.Remove(TabRozdil);
            }
        }
        protected override void VyberPodkladu(Globals.DokladWMSArgs dokladArgs)
        {
            // Only reservation sources of class 212 or 214 are turned into a WMS document; for any
            // other class nothing is done.
            switch (PodkladClassNumber)
            {
            // rezervace z příjemky do skladu nebo do skladu zapůjčitele
            case 212:
            case 214:
                VyberPodklad2DokladWMS(ref dokladArgs);
                break;
            // pro default nemá význam
            }
        }

        protected override string JeVseVydanoCode()
        {
            // The server code used by the "everything issued" check for reservations.
            return "je_vydano_rezervace";
        }
        #endregion
    }
}
