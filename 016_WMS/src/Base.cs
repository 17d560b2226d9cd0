/*
 * Defines an abstract tab page with a refresh, clear and focus contract, a tab index and stored
 * select arguments, plus an information page that shows a single database row as caption and value
 * label pairs. InfoTabPage.RefreshView clears the panel, runs SelectArgs through XML.RunFunction
 * and requires exactly one output row. It then measures every column name and value to size the
 * labels, and stacks the pairs down a scrolling panel. Any failure is reported and leaves the
 * panel empty.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Base;
using XmlCommunicator;
using BarCodeScanner;

namespace WMS
{
	#region WmsTabPage
	[DesignerCategory("Code")]
	public abstract class WmsTabPage : TabPage
	{
		public abstract void RefreshView();
		public abstract void ClearView();
		public abstract void FocusToFirst();

		private int _TabSelectIndex;
		public int TabSelectIndex
		{
			get { return _TabSelectIndex; }
			set { _TabSelectIndex = value; }
		}

		private XMLRunArgs _SelectArgs = null;	// ulozena byla pro kontrolu
		public XMLRunArgs SelectArgs
		{
			get { return _SelectArgs; }
			set { _SelectArgs = value; }
		}
	    public WmsTabPage()
		{
			// -1 is the default until a derived constructor sets a real index.
			TabSelectIndex = -1;
		}
	}
	#endregion
	#region InfoTabPage

    [DesignerCategory("Code")]
	internal class InfoTabPage : WmsTabPage
	{
		private Panel _Panel;
		
		public InfoTabPage(string nazev, int tabSelectIndex)
		{
			Text = nazev;

			_Panel = new Panel();
			_Panel.Dock = DockStyle.Fill;
			_Panel.AutoScroll = true;
			Controls.Add(_Panel);

			TabSelectIndex = tabSelectIndex;
		}

		public override void ClearView()
		{
			// Disposing a child also removes it from the collection, so walking backwards keeps
			// the remaining indices valid.
			for (int i = _Panel.Controls.Count - 1; i >= 0; i--)
				try { _Panel.Controls[i].Dispose(); }
				catch (ObjectDisposedException) { }
			_Panel.Controls.Clear();
		}

		public override void RefreshView()
		{
			ClearView();
			// With no SelectArgs the page stays cleared and nothing is queried.
			if (SelectArgs != null)
			{
				try
				{
					int maxNazev = 0;
					int maxText = 0;
					const int left = 5;	// odsazeni od leveho okraje

					int top = left;
					// zjisti maximalni velikost textu - tu vklada samostatne
					SizeF sizeText = new SizeF();
					int sizeWidth;
					XmlResult rozs;
					XML.RunFunction(SelectArgs, out rozs);
					DataTable dtResult = rozs.OutputParams;

					// Zero or several rows throw, and the catch below reports the error and clears
					// the panel.
					if (dtResult.Rows.Count != 1)
						throw new XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException(Base.Message.GetMessage("Select pro formulář nevrátil právě jeden (ale {0}) záznam.",
							dtResult.Rows.Count), SelectArgs.ToString());

					float[] fRowHeigh = new float[dtResult.Columns.Count];
					Font font;
					using (Label label = new Label())
						font = Others.ApplyFontScale(label.Font);

					// The first pass finds the widest caption, the widest value and the taller of
					// the two heights for each column, so all labels line up.
					for (int i = 0; i < dtResult.Columns.Count; i++)
					{
						Graphics g = Others.CreateGraphicsFromForm(this);
						sizeText = g.MeasureString(dtResult.Columns[i].ColumnName + ":", font);
						sizeWidth = Convert.ToInt32(Math.Ceiling(sizeText.Width)) + 4; // prictu kousek navic kvuli korekci v grafickem zobrazovani
						fRowHeigh[i] = sizeText.Height;
						if (maxNazev < sizeWidth)
							maxNazev = sizeWidth;

						string texteni = dtResult.Rows[0][i].ToString();
						if (!string.IsNullOrEmpty(texteni))
						{
							sizeText = g.MeasureString(texteni, font);
							sizeWidth = Convert.ToInt32(Math.Ceiling(sizeText.Width)) + 4; // prictu kousek navic kvuli korekci v grafickem zobrazovani
							if (maxText < sizeWidth)
								maxText = sizeWidth;
							if (fRowHeigh[i] < sizeText.Height)
								fRowHeigh[i] = sizeText.Height;
						}
						g.Dispose();
					}

					for (int i = 0; i < dtResult.Columns.Count; i++)
					{
						string nazev = dtResult.Columns[i].ColumnName;
						Label lbNazev = new Label();
						lbNazev.Font = font;
						lbNazev.Location = new Point(left, top);
						// For example, a measured height of 13.0 gives ceil(16.9) = 17 pixels, and
						// top then advances by 19.
						int rowHeigh = Convert.ToInt32(Math.Ceiling(fRowHeigh[i] * 1.3)); // pocitam s nejakym prostorem pro mezery mezi radky
						lbNazev.Size = new Size(maxNazev, rowHeigh);
						lbNazev.TextAlign = ContentAlignment.MiddleRight;
						lbNazev.Text = nazev + ":";
						lbNazev.BackColor = Color.GreenYellow;
						Label lbText = new Label();
						lbText.Font = font;
						// The value column starts 2 pixels right of the shared caption width.
						lbText.Location = new Point(lbNazev.Location.X + lbNazev.Size.Width + 2, top);
						lbText.Size = new Size(maxText, rowHeigh);
						lbText.Text = dtResult.Rows[0][nazev].ToString();
						lbText.BackColor = Color.GreenYellow;

						_Panel.Controls.Add(lbNazev);
						_Panel.Controls.Add(lbText);
						top += rowHeigh + 2;
					}
				}
				catch (Exception exc)
				{
					Globals.CatchEx(exc);
					// Clears again so labels added before the failure do not stay visible.
					ClearView();
				}
			}
		}

		/// <summary>
		/// The page has no input control to focus.
		/// </summary>
		public override void FocusToFirst()
		{
		}

		public void AddButtons(params WmsButton[] tlacitka)
		{
			// Layout is suspended while the buttons are added, so the panel is not laid out once
			// per button.
			ControlPanel panControls = new ControlPanel();
			panControls.SuspendLayout();
			Controls.Add(panControls);
			panControls.AddControls(tlacitka);
			panControls.ResumeLayout(false);
		}
	}

	#endregion InfoTabPage
}
