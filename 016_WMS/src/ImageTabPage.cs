/*
 * Shows one picture on a tab: RefreshView clears the old image, runs SelectArgs and loads the
 * first cell of a single returned row, as raw bytes, a path to an existing file or otherwise
 * Base64 text; any failure goes to Globals.CatchEx and leaves the page empty.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using XmlCommunicator;

namespace WMS
{
	/// <summary>
	/// Tab page showing one image: the first column of the single row that SelectArgs returns,
	/// as image bytes or a path to an image file.
	/// </summary>
	[DesignerCategory("Code")]
	internal class ImageTabPage : WmsTabPage
	{
		private PictureBox _Picture;

		public ImageTabPage(string nazev, int tabSelectIndex)
		{
			Text = nazev;
			TabSelectIndex = tabSelectIndex;
			_Picture = new PictureBox();
			_Picture.Dock = DockStyle.Fill;
			_Picture.SizeMode = PictureBoxSizeMode.Zoom;
			Controls.Add(_Picture);
		}

		public override void RefreshView()
		{
			ClearView();
			if (SelectArgs == null)
				return;
			try
			{
				XmlResult rozs;
				XML.RunFunction(SelectArgs, out rozs);
				DataTable dt = rozs.OutputParams;
				if (dt == null || dt.Rows.Count != 1 || dt.Columns.Count == 0 || dt.Rows[0].IsNull(0))
					return;
				object value = dt.Rows[0][0];
				byte[] data = value as byte[];
				if (data == null)
				{
					string text = value.ToString();
					// Text that is neither an existing file nor Base64 throws, ending in the
					// catch.
					data = File.Exists(text) ? File.ReadAllBytes(text) : Convert.FromBase64String(text);
				}
				_Picture.Image = Image.FromStream(new MemoryStream(data));
			}
			catch (Exception exc)
			{
				Globals.CatchEx(exc);
				ClearView();
			}
		}

		public override void ClearView()
		{
			if (_Picture.Image != null)
			{
				// Disposed before being dropped, so each refresh frees the old bitmap.
				_Picture.Image.Dispose();
				_Picture.Image = null;
			}
		}

		public override void FocusToFirst()
		{
		}
	}
}
