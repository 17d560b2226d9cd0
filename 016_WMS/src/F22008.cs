using System;
using System.Collections;
using Base;

namespace WMS
{
	/// <summary>
	/// Kontrola pozice: goods found on a position are collected and compared with the stock of
	/// the position on the difference page.
	/// </summary>
	internal class F22008 : FSber
	{
		public F22008(FunctionInfo fi, Hashtable ht)
			: base(fi, ht)
		{
		}

		protected override void AddControls()
		{
			base.AddControls();
			CreatePagePoziceRozdil();
			AddButonToNasnimane();
		}

		/// <summary>
		/// The difference page between the position's stock and the collected goods.
		/// </summary>
		protected virtual void CreatePagePoziceRozdil()
		{
			TabControl.Controls.Add(TabRozdil);
		}

		/// <summary>
		/// A button that reloads the collected goods.
		/// </summary>
		protected virtual void AddButonToNasnimane()
		{
			WmsButton b = new WmsButton(Message.GetMessage("Obnovit"));
			b.Click += delegate { RefreshTabPage(TabNasnimane); };
			TabNasnimane.AddButtons(new WmsButton[] { b });
		}

		protected override int PodkladClassNumber
		{
			get { return 0; }
		}

		protected override string GetTypPolozky()
		{
			return "K";
		}

		protected override Globals.TypMerneJednotky GetTypMerneJednotky()
		{
			return this.GetParamMJ(Globals.TypMerneJednotky.Zakladni);
		}

		protected override void ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
		{
			if (e.Key == WMSTextBoxesEnum.umisteni1)
				e.ShowCheckBox = true;
		}

		protected override void ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
		{
			_TabSber_ShowTextBox(sender, ref e);
		}

		protected override void ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
		{
			_TabSber_ValidateStateChanged(sender, arg);
		}

		/// <summary>
		/// The position is asked first and kept for the whole document.
		/// </summary>
		protected virtual void _TabSber_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
		{
			LoadDefaults(sender, e.Key, ref e.EditMode);
			if (e.Key == WMSTextBoxesEnum.umisteni1)
			{
				e.ShowBox = true;
				if (!DokladWMSArgs.Umisteni1.IsNull && DokladWMSArgs.Umisteni1.Value > 0)
				{
					e.EditMode.ReadOnly = true;
					e.EditMode.DefaultText = DokladWMSArgs.Umisteni1Refer;
					e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni1.Value;
				}
			}
		}

		protected virtual void _TabSber_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
		{
			base.ValidateStateChanged(sender, arg);
		}
	}
}
