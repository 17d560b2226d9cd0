using System.Drawing;

namespace WMS.Properties
{
	/// <summary>
	/// Images of the client. The pictures are not in the repository; each is a blank placeholder
	/// of its use's size.
	/// </summary>
	internal static class Resources
	{
		private static Icon _Wms;
		private static Bitmap _CarKodSeda;
		private static Bitmap _RefreshBlue;

		/// <summary>Window icon.</summary>
		internal static Icon wms
		{
			get
			{
				if (_Wms == null)
				{
					// A blank 16 x 16, 32-bit icon file: header, one directory entry, the bitmap
					// header, the (transparent) pixels and the mask.
					byte[] ico = new byte[6 + 16 + 40 + 16 * 16 * 4 + 16 * 4];
					ico[2] = 1; ico[4] = 1;
					ico[6] = 16; ico[7] = 16; ico[10] = 1; ico[12] = 32;
					System.BitConverter.GetBytes(ico.Length - 22).CopyTo(ico, 14);
					ico[18] = 22;
					ico[22] = 40; ico[26] = 16; ico[30] = 32; ico[34] = 1; ico[36] = 32;
					_Wms = new Icon(new System.IO.MemoryStream(ico));
				}
				return _Wms;
			}
		}

		/// <summary>Bar code picture.</summary>
		internal static Bitmap CarKod_seda
		{
			get { return _CarKodSeda ?? (_CarKodSeda = new Bitmap(32, 32)); }
		}

		/// <summary>Refresh button picture.</summary>
		internal static Bitmap refresh_blue
		{
			get { return _RefreshBlue ?? (_RefreshBlue = new Bitmap(32, 32)); }
		}
	}
}
