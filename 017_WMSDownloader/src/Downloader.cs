/*
 * Keeps a local program folder in step with an update web service by comparing two XML manifests
 * of file names and CRCs. Initialize must run first: it sets up the shared service proxy and
 * fetches the UI message texts. StartProcess then has _LoadManifest read the current manifest and
 * the update manifest into dictionaries keyed by FileDescriptor. Each file that is missing, new or
 * has a changed CRC is flagged, and in download mode it is fetched through _LoadFile. _LoadFile
 * checks the path, raises the before and after events around a blocking service call, and passes
 * the result to subscribers.
 */
namespace WMSDownloader
{
	using System;
	using WMSDownloader.WsUpdate;
	using System.Security;
	using System.Security.Permissions;
	using System.IO;
	using System.Collections.Generic;
	using System.Net;
	using System.Xml;
	using System.Text;
	using System.Threading;

	public class Downloader
	{
		public const String _Author = "Cyvelin";

		public const String _ManifestXsdSchemaUrl = "http://helios.eu/ClientUpdateManifest.xsd";

		public const String _CurrentManifestFileName = "CurrentManifest.xml";
		public const String _UpdateManifestFileName = "UpdateManifest.xml";
		public const String _ShadowFileExtension = ".Shadow";

		public const String _Client = "WMS";
		
		/// <summary>
		/// Static and shared by every Downloader instance, so each call to Initialize replaces the
		/// proxy for all of them.
		/// </summary>
		public static ClientUpdate CUpdate = null;

		public Boolean Canceled = false;

		/// <summary>
		/// Directory of the first module of the executing assembly. Every manifest and target path
		/// is resolved under it.
		/// </summary>
		public static String AppPath
			{ get { return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName); } }

		public static String ReadAllText(String currentFileName, Encoding encoding)
		{
			TextReader tr = File.OpenText(currentFileName);
			String rv = tr.ReadToEnd();
			tr.Close();

			return rv;
		}

		/// <summary>
		/// File.CreateText creates the file or overwrites an existing one.
		/// </summary>
		public static void WriteAllText(String currentFileName, String updateManifestContent, Encoding encoding)
		{
			StreamWriter sw = File.CreateText(currentFileName);
			sw.Write(updateManifestContent);
			sw.Close();
		}

		// intercept events to update UI
		public delegate void OnLoadFileBefore(object sender, ref LoadFileBeforeEventArgs e);
		public class LoadFileBeforeEventArgs : EventArgs
			{ public FileDescriptor FD = null; public LoadFileBeforeEventArgs(FileDescriptor fd) { FD = fd; } }

		public delegate void OnLoadFileAfter(object sender, ref LoadFileAfterEventArgs e);
		public class LoadFileAfterEventArgs : EventArgs
			{ public FileDescriptor FD = null; public LoadClientFileDescriptor LCFD = null;
				public LoadFileAfterEventArgs(FileDescriptor fd, LoadClientFileDescriptor lcfd) { FD = fd; LCFD = lcfd; } }

		public event OnLoadFileBefore LoadFileBefore;
		public event OnLoadFileAfter LoadFileAfter;

		/// <summary>
		/// Message keys sent to the service. XTexts receives the answers in the same order, so
		/// index n of XTexts is the text for XCodes[n].
		/// </summary>
		public String[] XCodes =
			new string[] {"W32U_UserCancel", "ButCancel", "W32U_RunApp", "W32U_Downloading",
											"W32U_Finished", "W32U_Error", "W32U_Total", "W32U_DeleteError", "W32U_CannotStart"};
		/// <summary>
		/// Static, so the texts loaded by the latest Initialize are seen by all instances.
		/// </summary>
		public static String[] XTexts = null;

		// constructors
		public Downloader() { }
		public Downloader(String url) : this(url, null) { }
		public Downloader(String url, ICredentials credential) { Initialize(url, credential); }

		public void Initialize(String url) { Initialize(url, null); }
		/// <summary>
		/// Any transport or service failure during the message lookup is wrapped in
		/// DownloaderException, so callers see one exception type.
		/// </summary>
		public void Initialize(String url, ICredentials credential)
		{
			CUpdate = new WMSDownloader.WsUpdate.ClientUpdate();
			CUpdate.Credentials = credential;
			CUpdate.Url = url;
			try
			{
				// The language code is fixed, and the "~n" marker in each returned text becomes a
				// CRLF line break.
				XTexts = CUpdate.GetMessages(XCodes, "CZ");
				for (int n = 0; n < XTexts.Length; n++)
					XTexts[n] = XTexts[n].Replace("~n", "\r\n");
			}
			catch (Exception ex)
			{
				throw (new DownloaderException("Connection to server failed.\r\n\r\n" + ex.ToString(), ex));
			}

			// A reply whose count differs from XCodes is taken as a server error, and its first
			// element is used as the message. An empty or null reply passes this check.
			if (XTexts != null && XTexts.Length > 0 && XTexts.Length != XCodes.Length)
				throw (new DownloaderException("Error on server\r\n\r\n" + XTexts[0]));
		}

		public class FileDescriptor
		{
			public String PluginAuthor { get { return _PluginAuthor; } }
			public String PluginName { get { return _PluginName; } }
			public String FileName { get { return _FileName; } }
			public String CRC { get { return _CRC; } }
			public Boolean DirectUpdate { get { return _DirectUpdate; } }

			/// <summary>
			/// A descriptor with no plugin author and no plugin name is a client file and lives
			/// directly in AppPath.
			/// </summary>
			public Boolean IsClientFile { get { return String.IsNullOrEmpty(_PluginAuthor) && String.IsNullOrEmpty(_PluginName); } }

			/// <summary>
			/// Plugin files resolve to AppPath\Plugins\&lt;author&gt;\&lt;name&gt;. For example,
			/// author "A" and name "B" give AppPath\Plugins\A\B.
			/// </summary>
			public String DirectoryName
			{
				get
				{
					String dir;

					if (IsClientFile)
						dir = AppPath;
					else
					{
						dir = AppPath;
						dir = Path.Combine(dir, "Plugins");
						dir = Path.Combine(dir, PluginAuthor);
						dir = Path.Combine(dir, PluginName);
					}

					return (dir);
				}
			}

			public String FullFileName { get { return (Path.Combine(DirectoryName, FileName)); } }
			public String FullShadowFileName { get { return (Path.Combine(DirectoryName, FileName) + _ShadowFileExtension); } }

			private String _PluginAuthor = null;
			private String _PluginName = null;
			private String _FileName = null;
			private String _CRC = null;
			private Boolean _DirectUpdate = false;

			public FileDescriptor(String pluginAuthor, String pluginName, String fileName,
															String crc, Boolean directUpdate)
			{
				_PluginAuthor = pluginAuthor;
				_PluginName = pluginName;
				_FileName = fileName;
				_CRC = crc;
				_DirectUpdate = directUpdate;
			}

			override public String ToString()
			{
				return (String.Format("PAuthor={0},PName={1},FName={2},CRC={3}, DU={4}",
												PluginAuthor, PluginName, FileName, CRC, DirectUpdate));
			}

			/// <summary>
			/// Hashes only the lower-cased file name. This stays consistent with Equals, because
			/// descriptors that are equal always have file names equal ignoring case.
			/// </summary>
			public override int GetHashCode()
			{
				return (this.FileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode());
			}

			/// <summary>
			/// Identity is file name, plugin name and plugin author, compared ignoring case. CRC
			/// and DirectUpdate are left out, so an entry from the current manifest matches the
			/// update entry for the same file even when the CRCs differ.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null)
					return (false);

				FileDescriptor fd = obj as FileDescriptor;
				if (fd != null)
				{
					return (String.Equals(fd.FileName, this.FileName, StringComparison.InvariantCultureIgnoreCase) 
								&& String.Equals(fd.PluginName, this.PluginName, StringComparison.InvariantCultureIgnoreCase)
								&& String.Equals(fd.PluginAuthor, this.PluginAuthor, StringComparison.InvariantCultureIgnoreCase));
				}

				return (false);
			}
		}
		
		// Start downloading or comparing process
		public Boolean StartProcess(Boolean download)
		{
			// Set when at least one file in the update manifest needs downloading. With download
			// false this is a dry-run check that changes nothing on disk.
			Boolean isUpdating = false;

			Dictionary<FileDescriptor, String> currentFiles = new Dictionary<FileDescriptor, String>();
			Dictionary<FileDescriptor, String> updateFiles = new Dictionary<FileDescriptor, String>();

			try
			{
				// The current manifest is loaded first. If it is missing, currentFiles stays empty
				// and every update entry counts as needing an update.
				_LoadManifest(currentFiles, _CurrentManifestFileName, download);
				String updateManifestContent = _LoadManifest(updateFiles, _UpdateManifestFileName, download);

				// ContainsKey is tested before the indexer, so the short-circuit never looks up a
				// key that is absent. A file whose CRC is "1" locally and "2" in the update is
				// flagged.
				foreach (KeyValuePair<FileDescriptor, String> kvp1 in updateFiles)
				{
					FileDescriptor fileDescriptor = kvp1.Key;

					// Pokud soubor neexistuje -> pokud download, stáhnout
					if (!File.Exists(fileDescriptor.FullFileName)
						// Soubor existuje, ve starém manifestu není, je nutné aktualizovat - download
						|| !currentFiles.ContainsKey(fileDescriptor)
						// Soubor existuje, je ve starém i novém manifestu, ale má jiný CRC, je nutné stáhnout
						|| !currentFiles[fileDescriptor].Equals(fileDescriptor.CRC))
					{
						if (download)
							_LoadFile(_Author, _Client, fileDescriptor);
						isUpdating = true;
					}
				}
				// Pokud je update probìhl, je ještì nutné dostáhnout aktualní manifest
				if (download)
					WriteAllText(Path.Combine(AppPath, _CurrentManifestFileName),
											updateManifestContent, Encoding.UTF8);
			}
			catch (DownloaderException)
				{ throw; }
			catch (Exception ex)
				{ throw (new DownloaderException(ex.Message, ex)); }

			// Any non-DownloaderException, such as an I/O error or an ArgumentException from a
			// duplicate manifest entry, has already been wrapped above.
			return (isUpdating);
		}
		
		public class DownloaderException : System.ApplicationException
		{
			public DownloaderException(string text, Exception innerException) : base(text, innerException) { }
			public DownloaderException(string text) : base(text) { }
		}

		/// <summary>
		/// Parses a manifest into the given dictionary and returns its raw text. In download mode
		/// the local file is deleted after it is read. Only the update manifest falls back to the
		/// service when its local text is empty.
		/// </summary>
		private String _LoadManifest(Dictionary<FileDescriptor, String> currentFiles, String manifestFileName, Boolean download)
		{
			String manifestText = String.Empty;
			String manifestPath = Path.Combine(AppPath, manifestFileName);

			// Read the manifest file if it exists
			if (File.Exists(manifestPath))
			{
				manifestText = ReadAllText(manifestPath, Encoding.UTF8);
				// Delete file if specified download
				if (download)
					File.Delete(manifestPath);
			}

			// Read from webservice if UpdateManifest.xml does not exist
			if (String.IsNullOrEmpty(manifestText) && manifestFileName == _UpdateManifestFileName)
			{
				// Read the information about the updating process
				ClientManifestDescriptor cmanifest = CUpdate.GetClientManifestInfo(_Author, _Client);
				// The payload bytes are decoded before WasError is checked, because on error they
				// carry the message text.
				String s = Encoding.UTF8.GetString(cmanifest.Data, 0, cmanifest.Data.Length);

				if (cmanifest.WasError)
					throw (new DownloaderException(s));

				manifestText = s;
			}

			if (!string.IsNullOrEmpty(manifestText))
			{
				using (StringReader sr = new StringReader(manifestText))
				{
					XmlDocument xd = new XmlDocument();
					// With no resolver, loading does not fetch external DTDs or entities.
					xd.XmlResolver = null;
					xd.Load(sr);

					XmlNamespaceManager xnm = new XmlNamespaceManager(xd.NameTable);
					// The XPath queries need the mu prefix bound to the manifest schema namespace.
					// Elements outside that namespace do not match.
					xnm.AddNamespace("mu", _ManifestXsdSchemaUrl);

					// Get the files to the direct updating
					XmlNodeList xnl = xd.SelectNodes("/mu:UpdateManifest/mu:Files/mu:DirectUpdate/mu:File", xnm);
					foreach (XmlElement xe in xnl)
					{
						string fileName = xe.GetAttribute("name");
						string fileCRC = xe.GetAttribute("crc");
						FileDescriptor fd = new FileDescriptor(null, null, fileName, fileCRC, true);

						// Entries parsed here always get null plugin author and name, so they are
						// client files. A file listed twice makes Dictionary.Add throw.
						currentFiles.Add(fd, fileCRC);
					}

					xnl = xd.SelectNodes("/mu:UpdateManifest/mu:Files/mu:ShadowUpdate/mu:File", xnm);
					foreach (XmlElement xe in xnl)
					{
						string fileName = xe.GetAttribute("name");
						string fileCRC = xe.GetAttribute("crc");
						FileDescriptor fd = new FileDescriptor(null, null, fileName, fileCRC, false);

						currentFiles.Add(fd, fileCRC);
					}

					xnl = xd.SelectNodes("/mu:UpdateManifest/mu:Files/mu:NotUpdate/mu:File", xnm);
					foreach (XmlElement xe in xnl)
					{
						string fileName = xe.GetAttribute("name");
						string fileCRC = xe.GetAttribute("crc");
						FileDescriptor fd = new FileDescriptor(null, null, fileName, fileCRC, false);

						currentFiles.Add(fd, fileCRC);
					} 
				}
			}

			return (manifestText);
		}

		/// <summary>
		/// Downloads one file through the service. The method itself writes nothing to disk: the
		/// returned LoadClientFileDescriptor is only handed to LoadFileAfter subscribers.
		/// </summary>
		private void _LoadFile(String clientAuthor, String clientName, FileDescriptor file)
		{
			String destDir = AppPath;

			if (!file.IsClientFile)
			{
				destDir = Path.Combine(destDir, "Plugins");
				destDir = Path.Combine(destDir, file.PluginAuthor);
				destDir = Path.Combine(destDir, file.PluginName);
			}

			// Both checks must pass, so a manifest name such as "..\x.dll" that resolves outside
			// the target folder or outside AppPath is rejected before any event or deletion.
			if (!_IsInsideDirectory(file.FullFileName, destDir) || !_IsInsideDirectory(file.FullFileName, AppPath))
				throw (new DownloaderException("Invalid file name in manifest: " + file.FileName));

			LoadFileBeforeEventArgs e1 = new LoadFileBeforeEventArgs(file);
			if (this.LoadFileBefore != null)
				this.LoadFileBefore(this, ref e1);

			// Direct-update files are deleted before the request, so only the new copy is left
			// afterwards. Shadow files are left in place.
			if (file.DirectUpdate && File.Exists(file.FullFileName))
				File.Delete(file.FullFileName);

			IAsyncResult iar;
			if (file.IsClientFile)
				iar = CUpdate.BeginLoadClientFile(clientAuthor, clientName, file.FileName, "zip=1", null, null);
			else
				iar = CUpdate.BeginLoadPluginFile(clientAuthor, clientName, file.PluginAuthor, file.PluginName, file.FileName, "zip=1", null, null);

			// The asynchronous call is made blocking by polling every 50 ms on the calling thread.
			// Canceled is not consulted here.
			while (iar.IsCompleted == false)
				Thread.Sleep(50);

			LoadClientFileDescriptor filedescriptor;
			if (file.IsClientFile)
				filedescriptor = CUpdate.EndLoadClientFile(iar);
			else
				filedescriptor = CUpdate.EndLoadPluginFile(iar);

			LoadFileAfterEventArgs e2 = new LoadFileAfterEventArgs(file, filedescriptor);
			if (this.LoadFileAfter != null)
				this.LoadFileAfter(this, ref e2);
		}

		/// <summary>
		/// Compares normalized full paths. The trailing separator keeps "C:\App" from matching
		/// "C:\AppX\f.dll", and the comparison ignores case.
		/// </summary>
		private static Boolean _IsInsideDirectory(String path, String directory)
		{
			String dir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
							+ Path.DirectorySeparatorChar;
			return (Path.GetFullPath(path).StartsWith(dir, StringComparison.OrdinalIgnoreCase));
		}
	}
}
