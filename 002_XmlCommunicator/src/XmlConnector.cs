using System;
using System.Web.Services;
using System.Threading;
using System.ComponentModel;
using System.Net;


namespace XmlCommunicator
{
	/// <summary>
	/// Komponenta pro spojení s aplikačním serverem pro čtení a zápis dat pomocí XML zpráv.
	/// </summary>
	[DesignerCategory("Code")]
	
	public class XmlConnector
	{
		#region Members

		private string _Url;
		private string _Profile;
		private string _Login;
		private string _Password;
		private string _Language;
		private Timer _Timer;
		private TimerCallback _Callback;
		private ulong _TimerTicks = 0;
		private int _CasOdpojeniMin = 0; // timeout v minutach
		private string _SessionToken;
		/// <summary>
		/// These are static, so every connector shares one ServiceGate and one set of credentials.
		/// The last InitializeConnector replaces the gate for all instances.
		/// </summary>
		private static WsServiceGate.ServiceGate _ServiceGate;
		private static string _config_domain;
		private static ICredentials _Credentials;

		#endregion

		#region Properties
		public string Profile
		{
			get { return _Profile; }
		}
		public int CasOdpojeni
		{
			get { return _CasOdpojeniMin;}
			// Setting a positive value starts the 5 s idle timer. Zero or less stops and disposes
			// it.
			set
			{
				_CasOdpojeniMin = value;
				
				if (_CasOdpojeniMin > 0 && _Timer == null)
					_Timer = new Timer(_Callback, null, 0, 5000);
				else if (_CasOdpojeniMin <= 0 && _Timer != null)
				{
					_Timer.Dispose();
					_Timer = null;
				}
			}
		}
		public string SessionToken
		{
			get { return _SessionToken; }
		}

		public string ActiveServer
		{
			get { return _ServiceGate.Url;  }
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Vytvoří datovou komponentu.
		/// </summary>
		/// <param name="url">URL adresa aplikačního serveru.</param>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="login">Uživatelské jméno.</param>
		/// <param name="password">Uživatelské heslo.</param>
		public XmlConnector(string url, string profile, string login, string password)
		{
			InitializeConnector(url, profile, login, password, "CZ", null, null);
		}
			
		/// <summary>
		/// Vytvoří datovou komponentu.
		/// </summary>
		/// <param name="url">URL adresa aplikačního serveru.</param>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="login">Uživatelské jméno.</param>
		/// <param name="password">Uživatelské heslo.</param>
		/// <param name="language">Jazyk.</param>
		public XmlConnector(string url, string profile, string login, string password, string language)
		{
			InitializeConnector(url, profile, login, password, language, null, null);
		}


		/// <summary>
		/// Vytvoří datovou komponentu.
		/// </summary>
		/// <param name="url">URL adresa aplikačního serveru.</param>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="login">Uživatelské jméno.</param>
		/// <param name="password">Uživatelské heslo.</param>
		/// <param name="cas_odpojeni">Cas v minutach.</param>
		public XmlConnector(string url, string profile, string login, string password, int cas_odpojeni)
			: this(url, profile, login, password)
		{
			// Assigned straight to the field, this does not start the timer; _Reconnect starts it
			// after the first successful logon.
			_CasOdpojeniMin = cas_odpojeni;
		}
		
		/// <summary>
		/// Vytvoří datovou komponentu.
		/// </summary>
		/// <param name="url">URL adresa aplikačního serveru.</param>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="login">Uživatelské jméno.</param>
		/// <param name="password">Uživatelské heslo.</param>
		/// <param name="activeServer">którý z API gate serveru bude osloven</param>
		/// <param name="sessionToken">identifikace session. bud' je vracena z metody logon, kterou uzivatel vola sam, nebo je prenasena z minule session</param>
		public XmlConnector(string url, string profile, string login, string password, string activeServer, string sessionToken)
		{		
			InitializeConnector(url, profile, login, password, "CZ", activeServer, sessionToken);
		}

		/// <summary>
		/// Vytvoří datovou komponentu.
		/// </summary>
		/// <param name="url">URL adresa aplikačního serveru.</param>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="login">Uživatelské jméno.</param>
		/// <param name="password">Uživatelské heslo.</param>
		/// <param name="language">Jazyk.</param>
		/// <param name="activeServer">którý z API gate serveru bude osloven</param>
		/// <param name="sessionToken">identifikace session. bud' je vracena z metody logon, kterou uzivatel vola sam, nebo je prenasena z minule session</param>
		public XmlConnector(string url, string profile, string login, string password, string language, string activeServer, string sessionToken)
		{
			InitializeConnector(url, profile, login, password, language, activeServer, sessionToken);	
		}

		private void InitializeConnector(string url, string profile, string login, string password, string language, string activeServer, string sessionToken)
		{
			_SessionToken = sessionToken;
			_Url = url;
			_Profile = profile;				
			_ServiceGate = new WsServiceGate.ServiceGate();
			
			if (!string.IsNullOrEmpty(activeServer))
				_ServiceGate.Url = activeServer;
			
			// When domain credentials are set, login, password and language are cleared; the
			// language is then set again just below.
			if (XmlConnector.AuthenticationState == Authentication.Logged)
			{
				_Login = _Password = _Language = string.Empty;
			}
			else
			{
				_Login = login;
				_Password = password;
			}
			_Language = language;
			_ServiceGate.Credentials	= _Credentials;
			// 600000 ms is 10 minutes per web service call.
			_ServiceGate.Timeout = 600000; // v ms = 10 minut
			_Callback = new TimerCallback(_Timer_Tick);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Metoda provede spojení s aplikačním serverem podle nastavení v 
		/// konstruktoru.
		/// </summary>
		public void Connect()
		{
			// A stored token is reused if KeepAlive reports a nonzero count; otherwise a new logon
			// is made.
			if (string.IsNullOrEmpty(_SessionToken) || _KeepAlive() == 0)
				_Reconnect();
		}

		private void _Reconnect()
		{
			// The redirect lookup runs before the old session is logged off, so a failed lookup
			// keeps the current session.
			string newActiveServer = GetActiveServer(_Url);

			try
			{
				if (!string.IsNullOrEmpty(_SessionToken))
					Disconnect();
                
				_ServiceGate.Url = newActiveServer + @"/servicegate.asmx";

				string session = LogOn(_Profile, _Login, _Password, _Language, "");
				// The logon reply may carry extra comma-separated fields; only the first is the
				// token.
				session = session.Split(',')[0];

				if (string.IsNullOrEmpty(session) || session.StartsWith("ERROR:"))
				{
				    throw new XmlConnectorException("Chyba přihlášení: " + session, null);
				}

				_SessionToken = session;
				if (_Timer == null && _CasOdpojeniMin > 0)
					_Timer = new Timer(_Callback, null, 0, 5000);
			}
			catch (XmlConnectorException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
			finally
			{
				_TimerTicks = 0;
			}
		}

		private void _Timer_Tick(Object stateInfo)
		{
			// Ticks come every 5 s, so 12 ticks make a minute. With CasOdpojeni = 10, the session
			// is logged off at tick 120, i.e. after 10 idle minutes. Every call resets _TimerTicks
			// to 0.
			if((long)_TimerTicks == _CasOdpojeniMin*12)
			{
				try
				{
					Disconnect();
				}
				catch (XmlConnectorException)
				{
				}
			}
			_TimerTicks ++;
		}

		

		/// <summary>
		/// Metoda uzavre spojeni a odhlasi uzivatele
		/// </summary>
		public void Disconnect()
		{
			if (!string.IsNullOrEmpty(_ServiceGate.Url) && !string.IsNullOrEmpty(_SessionToken))
			{
				try
				{					
					_ServiceGate.LogOff(_SessionToken);
					// The token is cleared only after LogOff succeeds. If LogOff throws, the token
					// stays set.
					_SessionToken = null;
				}
				catch (Exception ex)
				{
					throw new XmlConnectorException(ex.Message, ex);
				}
			}
		}

		private int _KeepAlive()
		{
			int pocetUzivatelu = 0;

			try
			{
				string odpoved = _ServiceGate.KeepAlive(_SessionToken);

				// An "ERROR:" reply counts as 0 users, which Connect treats as a dead session.
				if (!odpoved.StartsWith("ERROR:"))
					pocetUzivatelu = Convert.ToInt32(odpoved);
	
			}
			catch (Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
			finally
			{
				_TimerTicks = 0;
			}

			return pocetUzivatelu;
		}

		
		/// <summary>
		/// Metoda se přihlašuje k aplikačnímu serveru.
		/// </summary>
		/// <param name="profile">Název profilu aplikace, který má být otevřen.</param>
		/// <param name="username">Jméno uživatele.</param>
		/// <param name="password">Heslo uživatele.</param>
		/// <param name="language">Jazyk.</param>
		/// <param name="options">Možné parametry ...</param>
		/// <returns>Session token.</returns>
		public string LogOn(string profile, string username, string password, string language, string options)
		{
			try
			{
				return _ServiceGate.LogOn(profile, username, password, language, options);
			}
			catch (Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Metoda zpracuje vstupní XML zprávu.
		/// </summary>
		/// <param name="inputXml">Vstupní XML zpráva.</param>
		/// <returns>Výstupní XML zpráva.</returns>
		public string ProcessXml(string inputXml)
		{
			string output = string.Empty;

			try
			{
				if (string.IsNullOrEmpty(_ServiceGate.Url) || string.IsNullOrEmpty(_SessionToken))
					_Reconnect();
					
				output = _ServiceGate.ProcessXml(_SessionToken, inputXml);
				// The marker anywhere in the reply, including at its very start, triggers a
				// reconnect. At most one reconnect and retry happens
				// per call.
				if (0 <= output.IndexOf("ERROR: ServerToClientData is null. Session is not defined on server."))
				{
					_Reconnect();
					output = _ServiceGate.ProcessXml(_SessionToken, inputXml);
				}
			}
			catch(XmlConnectorException)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
			finally
			{
				_TimerTicks = 0;
			}

			return output;
		}

		public static string GetActiveServer(string url)
		{
			try
			{
				string urlData = url;

				if (!urlData.EndsWith("data.asmx"))
				{
					if (!urlData.EndsWith("/"))
						urlData += @"/";

					urlData += @"data.asmx";
				}

				global::XmlCommunicator.WsData.Data f = new global::XmlCommunicator.WsData.Data();
                f.Credentials = _Credentials;
                f.Url = urlData;
				
				string activeServer = f.GetInfo("GETREDIRECTINFO", "");

				if (activeServer == null || activeServer.StartsWith("ERROR:"))
				{

					throw new XmlConnectorException("Chyba GETREDIRECTINFO na adrese " + urlData + ": " + activeServer, null);
				}

				// An empty redirect answer means the given URL is itself the active server.
				if (activeServer == "")
					activeServer = url;

				return activeServer;
			}
			catch(Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
		}

		public static string[] GetProfiles(string activeServerUrl)
		{
			try
			{
				string urlData;
				if (!activeServerUrl.EndsWith("/data.asmx"))
					if (!activeServerUrl.EndsWith(@"/"))
						urlData = activeServerUrl + "/data.asmx";
					else
                        urlData = activeServerUrl = activeServerUrl + "data.asmx";
				else
					urlData = activeServerUrl;

				global::XmlCommunicator.WsData.Data f = new global::XmlCommunicator.WsData.Data();
                f.Credentials = _Credentials;
                f.Url = urlData;

				string profiles = f.GetInfo("GETPROFILES", "delimiter=;");

				if (profiles == null || profiles.StartsWith("ERROR:"))
				{
					throw new XmlConnectorException("Chyba GETPROFILES na adrese " + activeServerUrl + ": " + profiles, null);
				}

				return profiles.Split(';');
			}
			catch(Exception ex)
			{
				throw new XmlConnectorException(ex.Message, ex);
			}
		}
        
        public static void CreateCredential(string login, string heslo, string domain){
            _Credentials = null;
            Domain = domain;
            _Credentials = new NetworkCredential(login, heslo, Domain);
            if (_ServiceGate != null)
                _ServiceGate.Credentials = _Credentials;
        }
        
        public static string Domain
        {
            get { return _config_domain; }
            set
            {
                // Changing the domain, or clearing it, drops the stored credentials and also
                // removes them from the shared gate.
                if (string.IsNullOrEmpty(value) || _config_domain != value)
                {
                    _Credentials = null;
                    if (_ServiceGate != null)
                        _ServiceGate.Credentials = _Credentials;
                }
                _config_domain = value;
                
            }
        }

	    public static void ResetCredential()
	    {
	        _Credentials = null;
	    }

        public enum Authentication
	    {
            None,
            Logged,
            NotLogged,
            UserAndPassword = NotLogged, WindowsUser = Logged
	    }

        public static Authentication AuthenticationState
        {
            // No domain gives None; a domain without credentials gives NotLogged; both set gives
            // Logged.
            get
            {
                if (string.IsNullOrEmpty(Domain))
                    return Authentication.None;
                else if (_Credentials == null)
                    return Authentication.NotLogged;
                else
                    return Authentication.Logged;
            }
	    }

        public static ICredentials Credentials
        {
            get { return XmlConnector._Credentials; }
        }


        #endregion

        #region Public Exceptions
	    public class XmlConnectorException : ApplicationException
		{
			public XmlConnectorException(string text, Exception innerException)
                : base("Chyba připojení k webové službě: " + text, innerException)
			{

			}
		}
		#endregion
	}

}
