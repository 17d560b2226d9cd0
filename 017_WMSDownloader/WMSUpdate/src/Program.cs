namespace WMSUpdate
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Windows.Forms;
	using WMSDownloader;

	/// <summary>
	/// WMSUpdate.exe /u:&lt;server&gt;/ClientUpdate.asmx [/wa:user;password;domain], started by WMS.Program
	/// once the client has closed: fetches the update through the Downloader and starts WMS.exe again
	/// (with the same /wa:). When the update fails, the error is shown and WMS.exe starts with /nu,
	/// so that it does not look for the update again.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main(String[] args)
		{
			List<String> wmsArgs = new List<String>();
			foreach (String arg in args)
				if (arg.StartsWith("/wa:"))
					wmsArgs.Add(arg);

			try
				{ Update(args); }
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "WMSUpdate");
				wmsArgs.Add("/nu");
			}

			Process.Start(Path.Combine(Downloader.AppPath, "WMS.exe"), String.Join(" ", wmsArgs.ToArray()));
		}

		/// <summary>Downloads the update from the service named by /u: as the user named by /wa:.</summary>
		public static void Update(String[] args)
		{
			String url = null;
			ICredentials credential = null;
			foreach (String arg in args)
			{
				if (arg.StartsWith("/u:"))
					url = arg.Substring(3);
				else if (arg.StartsWith("/wa:"))
				{
					String[] tmp = arg.Substring(4).Split(';');
					credential = new NetworkCredential(tmp[0], tmp[1], tmp[2]);
				}
			}

			Downloader downloader = new Downloader();
			downloader.LoadFileAfter += _SaveFile;
			downloader.Initialize(url, credential);
			downloader.StartProcess(true);
		}

		// The Downloader hands over each file it fetched: a direct update replaces the file, any other is
		// written beside it as its shadow file (FullShadowFileName) for WMS to rename at its next start.
		private static void _SaveFile(object sender, ref Downloader.LoadFileAfterEventArgs e)
		{
			if (!String.IsNullOrEmpty(e.LCFD.ErrorMessage))
				throw (new Downloader.DownloaderException(e.LCFD.ErrorMessage));

			File.WriteAllBytes(e.FD.DirectUpdate ? e.FD.FullFileName : e.FD.FullShadowFileName, e.LCFD.Data);
		}
	}
}
