/*
 * Builds an HTML price list for each selected record and sends it as an attachment through the
 * communicator, one message per record. CheckParams reads the mailkod parameter and then calls
 * _SendViaComunicator for every record number. That method collects recipient addresses and looks
 * up a language number. It renders the file with _CenikVHtmlSingle into each attachment row,
 * composes the translated body and subject, sets user state "2", and then either opens the dialog
 * or sends directly. _CenikVHtmlSingle writes the document from three datastores (header, body
 * rows, trade terms), and every visible caption passes through f_preklad, which falls back to the
 * source text when no translation exists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Noris.Srv;
using System.Text;
using System.Data;
using Noris.LCS.Base;
using System.Data.Common;
using Globals = Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Marketingový ceník ve formátu HTML/PDF odesílaný pomocí komunikátoru.
	/// </summary>
	internal class CenikCijPdfCwl : NrsCowley
	{
		/// <summary>
		/// Set once in CheckParams from parameter "mailkod" (0 when absent) and read by every send;
		/// a positive value selects recipients through the three-part SQL query, while 0 takes
		/// organisations from relation 5510 instead.
		/// </summary>
		private int _MailKod;
		/// <summary>
		/// Line break used as eol throughout the generated HTML.
		/// </summary>
		private const string CR = "\r\n";

		/// <summary>
		/// Načtení parametrů do vnitřních proměnných
		/// </summary>
		/// <param name="e">Parametry předané načítané z GIST, pokud je CWL spouštěný tímto způsobem.</param>
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// Načtení parametru (pokud je zadán v Param=.. => GIST nebo byl předán jako => hodnota předaná při volání CWL) do proměnné.
			_MailKod = Params.GetItemInt32(0, "mailkod", 0);
			// Kontrola, že každý z těchto parametrů je naplněný, pokud ne, aplikace spadne s chybovou hláškou.
			//  Pokud mám více záznamu a nemám mailkod, tak se jedná o chybu.
			if (RecordNumbers.Count > 1 && _MailKod == 0) Message.Error("Je třeba vybrat mailkód pro určení adresátů.");

			// Volání vykonání CWL samotné, kterého záznamu se to týká.
			foreach (int i in RecordNumbers)
			{
				// Records are handled in RecordNumbers order, and each one gets its own
				// communicator, recipient list, attachment and user-state update.
				_SendViaComunicator(i);
			}
		}

		public void cenik_v_html_cij_gat()
		{
		}

		/// <summary>
		/// Sends one price list header (doklad). The using block disposes the communicator after
		/// the dialog or the direct send returns.
		/// </summary>
		private void _SendViaComunicator(int doklad)
		{
			// použití komunikáru v19.5
			using (CommunicatorCowley comm = CommunicatorCowley.GetCommunicator(ClassNumber, GetFolderNumber(), false))
			{
				// Binds the communicator to record doklad and to this CWL before its properties,
				// recipients and attachments are set.
				comm.Initialize(doklad, this);
				comm.Properties.CloseOnSend = true; // Zavře se komunikátor po odeslání.
				comm.Properties.WriteToAuditlog = true; // +audlog
				comm.Properties.SendCopyToSender = true;
				comm.Properties.PdfExportFormat = true;

				// adrs collects every address found, including empty ones, while nAdrs counts only
				// the usable ones.
				StringArray adrs = new StringArray(); //list adres
				int nAdrs = 0;
				
				if (_MailKod > 0)
				{
					string sql =
						  "select o.e_mail from lcs.organizace o "
						+ "join lcs.sk_hlavicka s on s.organizace=o.cislo_subjektu "
						+ "join lcs.vztahysubjektu vs on vs.cislo_subjektu=o.cislo_subjektu and vs.cislo_vztahu=10703 " // subjekty v organizaci
						+ "where s.cislo_subjektu=" + Format.ToSql(doklad)
						+ " and vs.cislo_vztaz_subjektu=" + Format.ToSql(_MailKod)
						+ " and o.e_mail like '%@%.%' "
						+ "union select k.e_mail from lcs.kontaktni_osoby k "
						+ "join lcs.organizace o on k.cislo_organizace=o.cislo_subjektu "
						+ "join lcs.sk_hlavicka s on s.organizace=o.cislo_subjektu "
						+ "join lcs.vztahysubjektu vs on vs.cislo_subjektu=k.cislo_subjektu and vs.cislo_vztahu=10732 " // kontaktní osoby v organizaci
						+ "where s.cislo_subjektu=" + Format.ToSql(doklad)
						+ " and vs.cislo_vztaz_subjektu=" + Format.ToSql(_MailKod)
						+ " and k.e_mail like '%@%.%' "
						+ "union select e.e_mail from lcs.expozitura_cizi e "
						+ "join lcs.organizace o on e.cislo_organizace=o.cislo_subjektu "
						+ "join lcs.sk_hlavicka s on s.organizace=o.cislo_subjektu "
						+ "join lcs.vztahysubjektu vs on vs.cislo_subjektu=e.cislo_subjektu and vs.cislo_vztahu=10773 " // expozitury v organizaci
						+ "where s.cislo_subjektu=" + Format.ToSql(doklad)
						+ " and vs.cislo_vztaz_subjektu=" + Format.ToSql(_MailKod)
						+ " and e.e_mail like '%@%.%'"
					;
					// nAdrs takes the value returned by GetStringArray, and adrs is filled by
					// reference.
					nAdrs = SqlSelect.GetStringArray(sql, ref adrs);
				}
				else
				{
					Int32Array arrOrgs;
					// Without a mailkod, the addresses come from the records linked to doklad by
					// relation 5510 (destination side), one e-mail per record.
					int nOrgs = SqlSelect.GetRecordsForRelation(5510, doklad, RelationSide.Destination, out arrOrgs);
					if (nOrgs > 0)
					{
						foreach (int i in arrOrgs)
						{
							// An empty e-mail is still added to adrs but is not counted. It is
							// skipped later when recipients are built.
							string email = Globals.GetEmail(i);
							adrs.Add(email);
							if (!String.IsNullOrEmpty(email)) nAdrs++;
						}
					}

				}

				// Finding no recipients is an error only in a batch (more than one record) or in a
				// non-interactive run. A single interactive record continues with only the Bcc
				// recipient, so addresses can be entered in the dialog opened below.
				if ((nAdrs < 1) && ((RecordNumbers.Count > 1) || (!Interactive)))
					Message.Error("Nedohledali se adresáti pro hromadné odeslání.");

				List<MailRecipient> recipients = new List<MailRecipient>();
				MailRecipient recipient;

				foreach (string adr in adrs)
				{
					if (String.IsNullOrEmpty(adr)) continue;
					// Each non-empty address becomes a To recipient with an empty display name.
					recipient = new MailRecipient("", adr, MailRecipientType.To);
					recipients.Add(recipient);
				    
				}
				// The Bcc address from Globals is added on every send, whatever the count of To
				// recipients.
				recipient = new MailRecipient("", Globals.GetBccEmail(), MailRecipientType.Bcc); // skrytá kopie
				recipients.Add(recipient);

				comm.AddRecipients(recipients, true);

				// Jazyk pro překlady (CZ jako default)
				int jazyk = SqlSelect.GetInt32(
					"select isnull(v.cislo_vztaz_subjektu, s2.cislo_subjektu) " +
					" from lcs.sk_hlavicka s" +
					" left outer join lcs.vztahysubjektu v on v.cislo_vztahu = 8237 and v.cislo_subjektu = s.organizace" +
					" left outer join lcs.subjekty s2 on s2.cislo_poradace = 5253 and s2.reference_subjektu = 'CZ'" +
					" where s.cislo_subjektu=" + Format.ToSql(doklad));

				// A fresh HTML file is generated for every attachment row the communicator already
				// holds. The path depends only on the language and the record reference, so two
				// rows get the same rewritten file, and zero rows attach nothing.
				foreach (CommunicatorCowley.AttachmentsRowFacade attachment in comm.Attachments)
				{
					string path = _CenikVHtmlSingle(doklad, jazyk);
					attachment.File = path;
				}
				// preklady
				string nazzak0 = SqlSelect.GetString(
					"SELECT	" +
					"isnull(scij1.nazev_subjektu, s1.nazev_subjektu)  " +
					"FROM lcs.sk_hlavicka sk " +
					"JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_subjektu=sk.cislo_subjektu and vs1.cislo_vztahu=22277 " +
					"JOIN lcs.subjekty s1 ON s1.cislo_subjektu=vs1.cislo_vztaz_subjektu " +
					"LEFT OUTER JOIN lcs.cizjaznaz cij1 ON cij1.subjekt_cij = s1.cislo_subjektu AND cij1.jazyk = " + Format.ToSql(jazyk) + " " +
					"LEFT OUTER JOIN lcs.subjekty scij1 ON scij1.cislo_subjektu = cij1.cislo_subjektu " +
					"WHERE sk.cislo_subjektu=" + Format.ToSql(doklad)
					);
				// The body is built in this order: greeting, intro with the group name, validity
				// date, then the optional note and the signature.
				string pozn = string.Empty;
				Int32Array array1;
				// array1 is used only to decide whether nazzak0 (the translated name of the record
				// linked by relation 22277) appears in the intro.
				SqlSelect.GetRecordsForRelation(22277, doklad, RelationSide.Destination, out array1);
				
				// The validity date uses the format d.M.yyyy, so day and month have no leading
				// zeros, unlike the dd.MM.yyyy used inside the HTML.
				pozn = f_preklad(jazyk, "Vážení zákazníci") + ",\r\n"
						+ f_preklad(jazyk, "zasíláme Vám v příloze nový ceník ") 
						+ " " + (array1.Count > 0 ? nazzak0 : string.Empty) + " "
						+ f_preklad(jazyk, "s platností od") + " " + SqlSelect.GetAttributeDateTime(ClassNumber, doklad, "datum_ceny", false).ToString("d.M.yyyy");

				Int32Array array;
				// A note from attribute "poznamka" of class 78 is appended only when exactly one
				// record is linked by relation 22368. Zero or several linked records add nothing.
				int pocet = SqlSelect.GetRecordsForRelation(22368, doklad, RelationSide.Destination, out array);
				if (pocet == 1) pozn += "\r\n\r\n" + SqlSelect.GetAttributeString(78, array[0], "poznamka", false);
				// The current user's signature always closes the text.
				pozn += "\r\n\r\n" + Globals.GetPodpis(gCache.UserNumber);

				comm.MailMessage.Text = pozn;
				// The subject comes from parameter "mailkod_nazev" when it is given, otherwise
				// from the translated word "Ceník".
				comm.MailMessage.Subject = Params.GetItemString(0, "mailkod_nazev", f_preklad(jazyk, "Ceník"));

				// Hodit znak, že se poslal.
				SqlSelect.SetAttribute(ClassNumber, doklad, "uzivatelsky_stav", false, "2");

				// Only a lone record in an interactive run opens the dialog. Every other case sets
				// ParamsOK and calls Run with no user step.
				if (RecordNumbers.Count == 1 && Interactive) // Pokud je jeden zaznam
				{
					comm.RunDialog(); // dialog
				}
				else
				{
					comm.ParamsOK = true;
					comm.Run(); // poslat bez dialogu
				}
			}

		}

		/// <summary>
		/// Writes the full price list into the download folder as translated "cenik" + "_" + record
		/// reference + ".html" and returns that path. Sections are written in this order: head and
		/// CSS, logos and titles, branch addresses, contents, price table, trade terms.
		/// </summary>
		private string _CenikVHtmlSingle(int doklad, int jazyk)
		{
			string eol = CR;
			string nl = "<BR>" + eol;
			Datastore ds;

			// Vytvoření html souboru v downloads
			string htmlfile = gCache.GetDownloadPath() + "/" + f_preklad(jazyk, "cenik") +
				"_" + SqlSelect.GetReference(doklad) + ".html";

			// File.CreateText creates or overwrites the file with UTF-8 encoding, which matches
			// the charset declared in the meta tag below.
			System.IO.StreamWriter sw = System.IO.File.CreateText(htmlfile);
			try
			{
				string line;

				// CVS - do html jen obsah doklada
				ds = _DwNested22CenikHeader(doklad);

				// ds holds the header datastore here; it is later replaced by the body and footer
				// datastores in turn.
				line = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">" + eol
					+ "<head>" + eol
					+ "<title>" + f_preklad(jazyk, "Telmedex ceník") + "</title>" + eol
					+ "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">";
				sw.Write(line);

				// Zacatek stylů pro doklad
				line = "<STYLE TYPE=\"text/css\">" + eol;
				sw.Write(line);

				// Styl ze šablony skupiny, jinak výchozí styl
				line = string.Empty;
				// Finds the style template for the group linked by relation 22277. Among series
				// 22070 subjects whose reference is a prefix of the group reference, the longest
				// one wins, so for group "0102" the entry "0102" beats "01". The subject linked to
				// it by relation 22279 is then taken.
				string sql =
					" select top 1 (select top 1 vs2.cislo_subjektu from lcs.subjekty s " +
					" join lcs.subjekty s2 on s.reference_subjektu like s2.reference_subjektu+'%' and s2.cislo_poradace=22070" +
					" join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=22279 and vs2.cislo_vztaz_subjektu=s2.cislo_subjektu" +
					" where s.cislo_subjektu=vs.cislo_vztaz_subjektu order by len(s2.reference_subjektu) desc) from lcs.vztahysubjektu vs where vs.cislo_vztahu=22277" +
					" and vs.cislo_subjektu=" + Format.ToSql(doklad);
				// Yields 0 when no template is found, which leaves line empty and selects the
				// built-in CSS.
				int sablona = SqlSelect.GetInt32(sql, 0);
				if (sablona > 0)
					line = SqlSelect.GetAttributeString(SqlSelect.GetClassNumber(sablona), sablona, "poznamka", false);
				// The built-in CSS applies both when there is no template and when the template's
				// "poznamka" text is empty. The header1–header6, poznamka1–6 and footer1–6 classes
				// match the depth s used for group rows.
				if (string.IsNullOrEmpty(line))
				{
					line = "body   { font-family:sans-serif;font-size:10pt;background-color:ffffff;}         " + eol +
						" table  { font-size:9pt;}                                                         " + eol +
						" table  { border-color:black;border-collapse:collapse }                           " + eol +
						" td     { border-color:black}                                                     " + eol +
						" th     { border-color:black}                                                     " + eol +
						" tr     { border-color:white}                                                     " + eol +
						" a             { color:#000000;text-decoration:none;}                             " + eol +
						" a:hover       { text-decoration:underline}                                       " + eol +
						" table.obsah  { border-color:white;}                                              " + eol +
						" td.obsah     { font-size:9pt; }                                                  " + eol +
						" td.obsah     { border-color:white;}                                              " + eol +
						" th.obsah     { border-color:white;}                                              " + eol +
						" tr.detail     { background-color:#ccffcc}                                        " + eol +
						" tr.header0    { background-color:#227722;color:#ffffff}                          " + eol +
						" tr.header1    { background-color:#55ff55;color:#000000;font-size:16pt; }         " + eol +
						" tr.header2    { background-color:#66ee66;color:#000000;font-size:15pt; }         " + eol +
						" tr.header3    { background-color:#77dd77;color:#000000;font-size:14pt; }         " + eol +
						" tr.header4    { background-color:#88cc88;color:#000000;font-size:13pt; }         " + eol +
						" tr.header5    { background-color:#55bb55;color:#000000;font-size:12pt; }         " + eol +
						" tr.header6    { background-color:#55dd55;color:#000000;font-size:11pt; }         " + eol +
						" tr.poznamka1  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.poznamka2  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.poznamka3  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.poznamka4  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.poznamka5  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.poznamka6  { background-color:#ccffcc;color:#000000;font-style:italic; }      " + eol +
						" tr.footer1    { background-color:#55ff55;color:#000000;font-style:italic; }      " + eol +
						" tr.footer2    { background-color:#66ee66;color:#000000;font-style:italic; }      " + eol +
						" tr.footer3    { background-color:#77dd77;color:#000000;font-style:italic; }      " + eol +
						" tr.footer4    { background-color:#88cc88;color:#000000;font-style:italic; }      " + eol +
						" tr.footer5    { background-color:#55bb55;color:#000000;font-style:italic; }      " + eol +
						" tr.footer6    { background-color:#55bb55;color:#000000;font-style:italic; }      " + eol +
						" col.status            { text-align: left }       " + eol +
						" col.zdroj_refer       { text-align: left }       " + eol +
						" col.zdroj_nazev       { text-align: left }       " + eol +
						" col.cena              { text-align: right }      " + eol +
						" col.koncova_cena      { text-align: right }      " + eol +
						" col.marze             { text-align: right }      " + eol +
						" td.op_number          { text-align: right;font-weight:bold }      " + eol +
						" td.op_nazev           { text-align: left;font-weight:bold }      " + eol +
						" td.op_obsah           { text-align: left }      " + eol;
				}
				// Writes either the template CSS or the default CSS inside the STYLE element
				// opened above.
				sw.Write(line);

				// Volitelna čast html
				line = "</STYLE>" + eol
					+ "</head>";
				sw.Write(line);

				// A two-cell table holds the two logo images, left and right.
				line = "<TABLE WIDTH=\"100%\">" + eol
					+ "<TR>" + eol
					+ "<TD width=\"50%\"  align=left >" + eol
					+ "<IMG SRC=\"http://www.distributor.example/noris/logo_adi_international.gif\" BORDER=0>" + eol
					+ "</TD>" + eol
					+ "<TD width=\"50%\"  align=right >" + eol
					+ "<IMG SRC=\"http://www.distributor.example/noris/logo_distributor.gif\" ALT=\"Distributor\" BORDER=0>" + eol
					+ "</TD>" + eol
					+ "</TR>" + eol
					+ "</TABLE>" + eol;
				sw.Write(line);

				// The H1 title lists the names of all records linked by relation 22277, separated
				// by commas, and is HTML-escaped as a whole.
				line = "<H1 ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(_ListVztahZleva(doklad, 22277, "N"))
					+ eol;
				sw.Write(line);

				// The H3 line shows today's date via _ToStr, as dd.MM.yyyy.
				line = "</H1>" + nl
					+ "<H2 ALIGN=CENTER>" + f_preklad(jazyk, "PRO") + "</H2>" + nl
					+ "<H2 ALIGN=CENTER>" + Srv.Globals.Htmlize(ds.GetItemString(0, "org_nazev")) + "</H2>" + nl
					// datum
					+ "<H3 ALIGN=CENTER>" + _ToStr(Noris.LCS.Base.Globals.GetDate()) + "</H3>" + nl
					+ nl + nl + nl;
				sw.Write(line);

				// platnost
				line = "<DIV ALIGN=RIGHT>" + f_preklad(jazyk, "Platnost od") + ": "
					+ _ToStr(ds.GetItem<DateTime?>(0, "datum_ceny")) + "</DIV>" +
					"<DIV ALIGN=RIGHT>" + f_preklad(jazyk, "Ceny jsou uvedeny v") + " "
					+ ds.GetItemString(0, "kod_meny") + " "
					+ f_preklad(jazyk, "a bez DPH")
					+ "</DIV>";
				sw.Write(line);

				// expozitury
				line = "<HR NOSHADE><TABLE WIDTH=\"100%\">" +
					"<TR><TD ALIGN=LEFT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "nazev_subjektu")) + "</TD>" + eol
					+ "<TD ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(ds.GetItemString(1, "nazev_subjektu")) + "</TD>" + eol
					+ "<TD ALIGN=RIGHT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(2, "nazev_subjektu")) + "</TD></TR>" + eol
					+ "<TR><TD ALIGN=LEFT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "ulice")) + "</TD>" + eol
					+ "<TD ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(ds.GetItemString(1, "ulice")) + "</TD>" + eol
					+ "<TD ALIGN=RIGHT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(2, "ulice")) + "</TD></TR>" + eol
					+ "<TR><TD ALIGN=LEFT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "misto")) + "</TD>" + eol
					+ "<TD ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(ds.GetItemString(1, "misto")) + "</TD>" + eol
					+ "<TD ALIGN=RIGHT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(2, "misto")) + "</TD></TR>" + eol
					+ "<TR><TD ALIGN=LEFT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "telefon")) + "</TD>" + eol
					+ "<TD ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(ds.GetItemString(1, "telefon")) + "</TD>" + eol
					+ "<TD ALIGN=RIGHT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(2, "telefon")) + "</TD></TR>" + eol
					+ "<TR><TD ALIGN=LEFT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "fax")) + "</TD>" + eol
					+ "<TD ALIGN=CENTER>"
					+ Srv.Globals.Htmlize(ds.GetItemString(1, "fax")) + "</TD>" + eol
					+ "<TD ALIGN=RIGHT>"
					+ Srv.Globals.Htmlize(ds.GetItemString(2, "fax")) + "</TD></TR>" + eol
					+ "</TABLE>" + eol;
				sw.Write(line);

				// The first branch name is repeated in the trademark sentence.
				line = nl
					+ "<TABLE WIDTH=\"100%\">" + eol
					+ "<TR><TD ALIGN=LEFT>" + f_preklad(jazyk, "ADI je obchodní značkou") + " "
					+ Srv.Globals.Htmlize(ds.GetItemString(0, "nazev_subjektu")) + "</TD></TR>" + eol
					+ "</TABLE>" + eol
					+ nl + nl + nl;
				sw.Write(line);

				// OBSAH - Odkazy na jednotlivé úseky
				line = "<DIV ALIGN=CENTER><TABLE CLASS=\"obsah\" CELLPADDING=1 CELLSPACING=1 BORDER=0 WIDTH=\"80%\">" + eol
					+ "<CAPTION>" + f_preklad(jazyk, "OBSAH") + "</CAPTION>";
				sw.Write(line);
				// The body datastore feeds both the contents list and the price table below.
				ds = _DwNested22CenikBody(doklad, jazyk);
				for (int i = 0; i < ds.Rows.Count; i++)
				{
					string poradi = ds.GetItemString(i, "poradi");
					// Only group rows (poradi "0") enter the contents; item rows and note rows are
					// skipped.
					if (poradi == "0") // skupinu vypiseme, bezne subjekty ne
					{
						string skupina_refer = Srv.Globals.Htmlize(ds.GetItemString(i, "skupina_refer"));
						string skupina_nazev = Srv.Globals.Htmlize(ds.GetItemString(i, "skupina_nazev"));
						// s is the group depth from 1 to 6. It picks the CSS class headerN, and
						// the padding grows with s * 14 (for example 28 for depth 2). The "#a" +
						// reference link targets the anchor written for the same group in the
						// price table.
						int s = ds.GetItemInt32(i, "s");
						line = "<tr class=\"header" + s + "\"><td colspan=6 class=\"obsah\">"
							+ cString.Fill(" &nbsp;", s * 14)
							+ "<A HREF=\"#a" + skupina_refer + "\">" + skupina_nazev + "</A></td></tr>";
						sw.Write(line);
					}
				}
				// The trade terms entry is always added last at depth 1 and links to the
				// "zarucni_podminky" anchor written before the terms table.
				int sIndent = 1;
				line =
				       "<tr class=\"header" + sIndent + "\"><td colspan=6 class=\"obsah\">"
						+ cString.Fill(" &nbsp;", sIndent * 14)
						+ "<A HREF=\"#zarucni_podminky\">" + f_preklad(jazyk, "Obchodní podmínky") + "</A></td></tr>" +
						"</TABLE></DIV>"
						+ nl + nl;

				sw.Write(line);

				// CENIK (544)
				line = "<DIV ALIGN=CENTER><TABLE CLASS=\"cenik\" CELLPADDING=2 CELLSPACING=0 BORDER=1 WIDTH=\"90%\">" + eol
					+ "<COLGROUP VALIGN=TOP>" +
					"<COL class=\"status\">" +
					"<COL class=\"zdroj_refer\"><COL class=\"zdroj_nazev\">" +
					"<COL class=\"cena\"><COL class=\"koncova_cena\">" +
					"<COL class=\"marze\">" +
					"</COLGROUP>";
				sw.Write(line);

				// Pro cely dataset

				string _poradi = "";
				// _poradi and _skupina_refer hold the previous row's poradi and grupa values, so
				// each row can compare itself with the one before it.
				string _skupina_refer = "";
				// Rows arrive sorted by skupina_refer, poradi and zdroj_refer, so a group row
				// ("0") precedes the item rows ("1") sharing its reference.
				for (int i = 0; i < ds.Rows.Count; i++)
				{
					string poradi = ds.GetItemString(i, "poradi");
					string grupa = ds.GetItemString(i, "grupa");
					if (poradi == "1") // pokud nejsou subjekty, preskoci se to
					{
						string status = Srv.Globals.Htmlize(ds.GetItemString(i, "status"));
						string zdroj_refer = Srv.Globals.Htmlize(ds.GetItemString(i, "zdroj_refer"));
						string zdroj_nazev = Srv.Globals.Htmlize(ds.GetItemString(i, "zdroj_nazev"));
						decimal cena = ds.GetItemDecimal(i, "cena");
						decimal koncova_cena_jedn = ds.GetItemDecimal(i, "koncova_cena_jedn");

						// The column header row is written only at the start of a run of item
						// rows. For poradi values 0,1,1,0,1 it appears before the second and the
						// fifth row.
						if (poradi != _poradi) // toleruj dalsi subjekty
						{
							line = "<tr class=\"header0\" valign=\"bottom\">" + eol
								+ "<th>" + f_preklad(jazyk, "Poz.") + "</th>" +
								"<th nowrap>" + f_preklad(jazyk, "Objednací číslo") + "</th>" +
								"<th nowrap>" + f_preklad(jazyk, "Popis") + "</th>" +
								"<th nowrap>" + f_preklad(jazyk, "Cena speciál") + "</th>" +
								"<th nowrap>" + f_preklad(jazyk, "Cena END") + "</th>" +
								"<th nowrap>" + f_preklad(jazyk, "Sleva") + " %</th> " + eol +
								"</tr>" + eol;
						}
						else
							line = "";

						// The discount is (end price − special price) / end price × 100; for an
						// end price of 200 and a special price of 150 it gives 25.00. A zero end
						// price prints &nbsp; and skips the division. All numbers use "#,##0.00"
						// in the user culture.
						line += "<tr class=\"detail\">" +
							"<td>" + status + "</td>" +
							"<td>" + zdroj_refer + "</td>" +
							"<td>" + zdroj_nazev + "</td>" +
							"<td>" + cena.ToString("#,##0.00", Current.UserCulture()) + "</td>" +
							"<td>" + koncova_cena_jedn.ToString("#,##0.00", Current.UserCulture()) + "</td>" +
							"<td>" +
							(koncova_cena_jedn != decimal.Zero
								? ( (koncova_cena_jedn - cena) / koncova_cena_jedn * 100M)
										.ToString("#,##0.00", Current.UserCulture())
								: "&nbsp;"
							) +
							"</td>" +
							"</tr>" + eol;
					}
					else
					{
						// Identifikace
						string skupina_refer = Srv.Globals.Htmlize(ds.GetItemString(i, "skupina_refer"));
						string skupina_nazev = Srv.Globals.Htmlize(ds.GetItemString(i, "skupina_nazev"));
						string text = Srv.Globals.Htmlize(ds.GetItemString(i, "text"));
						// Depth s is kept as a string here because it is only concatenated into
						// class names.
						string s = ds.GetItemInt32(i, "s").ToString();

						if (poradi == "0") // Pokud je to skupina
						{
							// The group row carries the anchor targeted from the contents. A
							// poznamkaN row follows it only when the group text is non-empty.
							line =
								"<tr><th colspan=6>" +
								"<A NAME=\"a" + skupina_refer + "\">&nbsp</A>" +
								"</th></tr>" + eol + // jen v novem radku , protoze se do noveho newstylu tahne tloustka predchoziho
								"<tr class=\"header" + s + "\"><th colspan=6>" + skupina_nazev + "</th></tr>";
							if (!String.IsNullOrEmpty(text))
								line +=
									eol +
									"<tr class=\"poznamka" + s + "\"><td colspan=6>" + text +
									"</td></tr>";
						}
						else // Pokud je to subkupina
						{
							// Note rows (poradi "2") show the group's note under a translated
							// "Poznámka pro" label with the group name in quotes.
							line =
								"<tr class=\"footer" + s + "\"><td colspan=6>" + f_preklad(jazyk, "Poznámka pro") + ": \"" + skupina_nazev + "\"" + nl
								+ text + "</td></tr>";

							// A spacer row is added when grupa changes. Items of group "0102"
							// carry grupa "01" while its note carries "0102", so a note after
							// items gets a spacer, but a note right after its own group row does
							// not.
							if (grupa != _skupina_refer)
								line =
									"<tr><th colspan=6>&nbsp</th></tr>" + eol +
									line;
						}
					}
					// The previous-row values are updated after every row, including group and
					// note rows.
					_poradi = poradi;
					_skupina_refer = grupa;
					sw.Write(line);
				}

				// Closes the price table; its enclosing DIV is closed at the start of the trade
				// terms section.
				line = "</TABLE>";
				sw.Write(line);

				// ZARUCNI PODMINKY
				ds = _DwNested22CenikFooter(jazyk);
				// The footer datastore depends only on the language, not on the record.
				line =
						"</DIV>" + nl + nl +
						"<DIV ALIGN=LEFT><A NAME=\"zarucni_podminky\">&nbsp;</A>" +
						"<H3 ALIGN=CENTER>" + f_preklad(jazyk, "Obchodní podmínky") + "</H3>" + nl +
						"<TABLE>" + eol;

				sw.Write(line);
				// Each term produces two rows: the number with the title, then an indented text
				// cell.
				for (int i = 0; i < ds.Rows.Count; i++)
				{
					// number comes from the subject reference cast to int in SQL, which also gives
					// the sort order.
					int num = ds.GetItemInt32(i, "number");
					string nazev = Srv.Globals.Htmlize(ds.GetItemString(i, "subjekty_nazev_subjektu"));
					string text = Srv.Globals.Htmlize(ds.GetItemString(i, "pomocny_text_poznamka"));
					line =
						"<tr>" +
						"<td class=\"op_number\">" + num + ".</td>" +
						"<td class=\"op_nazev\">" + nazev + "</td>" +
						"</tr>" +
						eol +
						"<tr>" +
						"<td>&nbsp;</td>" +
						"<td class=\"op_obsah\">" + text + "</td>" +
						"</tr>" + eol;
					sw.Write(line);
				}
				line =
					"</TABLE>" + eol +
					"</DIV>";
				sw.Write(line);
			}
			finally
			{
				// The file is closed even when rendering throws; in that case the exception
				// propagates and no path is returned.
				sw.Close();
			}
			return htmlfile;
		}

		/// <summary>
		/// Joins, for every record on the destination side of relationNumber, its reference when
		/// refernazev is "R" in either case, otherwise its name. Values are separated by a comma
		/// with no space, so two names A and B give "A,B", and no records give "".
		/// </summary>
		private string _ListVztahZleva(int recordNumber, int relationNumber, string refernazev)
		{
			string line = "";
			Int32Array arr;
			int n = SqlSelect.GetRecordsForRelation(relationNumber, recordNumber, RelationSide.Destination, out arr);
			if (n > 0)
			{
				foreach (int num in arr)
				{
					if (line.Length > 0) line += ",";
					line += refernazev.ToUpper() == "R" ? SqlSelect.GetReference(num)
						: SqlSelect.GetName(num);
				}
			}

			return line;
		}

		/// <summary>
		/// Formats a nullable date as dd.MM.yyyy and returns an empty string for null.
		/// </summary>
		private string _ToStr(DateTime? o)
		{
			if (o != null) return o.Value.ToString("dd.MM.yyyy");
			else return "";
		}

		private void _Write(StringWriter sw, String text)
		{
		}

		/// <summary>
		/// Cross-joins the company's own branches whose subject reference is a single character
		/// (LIKE '_') with the price list header, so each branch row carries the same organisation
		/// name, price date and currency. The currency is the header's kod_meny when switch_mena is
		/// 'A', otherwise 'Kč'.
		/// </summary>
		private Datastore _DwNested22CenikHeader(int recordNumber)
		{
			string sql =
				/* 000 */
				"SELECT o.nazev_plny nazev_subjektu, o.ulice ulice, rtrim(o.psc) +'  '+o.misto misto, o.psc psc, 'tel.:'+o.telefon telefon, 'fax :'+o.fax fax, s_org.nazev_subjektu org_nazev, sk.datum_ceny datum_ceny, " +
				/* 10 */
				" case when sk.switch_mena = 'A' then sk.kod_meny else 'Kč' end kod_meny " +
				"FROM lcs.expozitura_vlastni o JOIN lcs.subjekty s ON o.cislo_subjektu = s.cislo_subjektu, lcs.sk_hlavicka sk" +
				" LEFT OUTER JOIN lcs.organizace s_org ON s_org.cislo_subjektu = sk.organizace" +
				" WHERE s.reference_subjektu like '_' and sk.cislo_subjektu=" + recordNumber; // jen jednomístná reference expozitury
			// The datastore is retrieved here, so callers can read rows at once.
			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
			ds.Retrieve();
			return ds;
		}

		/// <summary>
		/// Returns one sorted set from a three-part UNION: item rows (poradi '1'), group rows ('0')
		/// and group note rows ('2', whose skupina_refer gets the suffix 'žž'). Items take the type
		/// 'O' catalogue number for country = jazyk; the organisation-specific number is used when
		/// one exists, otherwise the one with organisation 0. Depth s maps reference length 1–3 to
		/// 1, 4–5 to 2, and so on up to 12–13 to 6, so length 6 gives 3. Group and note rows come
		/// only from groups that have a sub-group exactly two characters longer, and UNION
		/// collapses the duplicates that the s3 join creates when a group has several sub-groups.
		/// </summary>
		private Datastore _DwNested22CenikBody(int recordNumber, int jazyk)
		{
			string sql =
			   /* 000 */
				"SELECT  sh.cislo_subjektu, cast(null as varchar(1)) cenik_refer, cast(null as varchar(1)) cenik_nazev, cast(null as varchar(1)) org_nazev, cast(null as datetime) datum, " +
				/* 013 */
				"lcs.nf_22_preklad(" + Format.ToSql(jazyk) + ",va.display_value) status, " +
				/* 033 */
				"cast(null as varchar(1)) vyrobce_nazev, " +
				"ktc.reference_subjektu zdroj_refer, " +
				/* -033 */
				"coalesce(cast(uda_ktc.popis_cenik as varchar(1200)),'') zdroj_nazev, " +
				/* -111 */
				"cast(null as varchar(1)) typ_kategorie, cast(null as varchar(1)) typ_homologace, " +
				/* -022 */
				"case when sh.switch_mena = 'A' then sp.cena_zaklad_mena else sp.cena_zaklad end cena, sp.koncova_cena_jedn, " +
				"s2.reference_subjektu skupina_refer, " +
				"isnull((select scij2.nazev_subjektu from lcs.subjekty scij2 " +
				" join lcs.cizjaznaz cij2 on scij2.cislo_subjektu = cij2.cislo_subjektu where cij2.subjekt_cij = s2.cislo_subjektu and cij2.jazyk = " + Format.ToSql(jazyk) + "), s2.nazev_subjektu) skupina_nazev, " +
				"cast(null as varchar(1)) text, cast(null as varchar(1)) nic, '1' poradi, " +
				"0 s, substring(s2.reference_subjektu,1,len(s2.reference_subjektu)-2) grupa " +
				/* FROM */
				"FROM lcs.sk_hlavicka sh " +
				"JOIN lcs.sk_polozka sp ON sh.cislo_subjektu = sp.cislo_subjektu " +
				"JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = sp.zdroj " +
				"JOIN lcs.katalogove_cislo ktc       " +
				" ON ktc.zdroj = kks.cislo_subjektu AND ktc.typ_katalogoveho_cisla = 'O'      " +
				" AND ktc.zeme = " + Format.ToSql(jazyk) +
				/* skupina */
				" LEFT OUTER JOIN lcs.uda_katalogove_cislo uda_ktc ON uda_ktc.cislo_subjektu = ktc.cislo_subjektu " +
				"JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_subjektu=sh.cislo_subjektu and vs1.cislo_vztahu=22277" +
				" JOIN lcs.subjekty s1 ON s1.cislo_subjektu=vs1.cislo_vztaz_subjektu " +
				"JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_subjektu = kks.cislo_subjektu and vs2.cislo_vztahu=22243" +
				" JOIN lcs.subjekty s2 ON s2.cislo_subjektu=vs2.cislo_vztaz_subjektu and s2.reference_subjektu like s1.reference_subjektu +'%' " +
				/* hodnota */
				"LEFT OUTER JOIN lcs.uda_kmen uda ON uda.cislo_subjektu = sp.zdroj " +
				"LEFT OUTER JOIN lcs.noris_valuation va ON va.cislo_tridy = 343 AND va.db_name = 'lcs.uda_kmen.status' AND va.value_string = uda.status " +
				/* | */
				"WHERE sh.cislo_subjektu=" + recordNumber + " AND " +
				"isnull(ktc.organizace,0) = case when exists (select * from lcs.katalogove_cislo b" +
				" where b.zdroj = kks.cislo_subjektu and b.typ_katalogoveho_cisla = 'O' " +
				" and b.zeme = " + Format.ToSql(jazyk) + " and b.organizace = sh.organizace) " +
				" then sh.organizace else 0 end " +
				"AND (not exists (select * from lcs.varianta_zbozi b where b.zdroj = sp.zdroj and kks.sledovat_varianta_zbozi = 'A') " +
				" or exists (select * from lcs.vztahysubjektu v1 " +
				" where v1.cislo_vztahu = 6228 and v1.cislo_subjektu = ktc.cislo_subjektu))" +
				/* Sjednocujeme */
				" UNION " +
				/* 000 */
				"SELECT  sh.cislo_subjektu, cast(null as varchar(1)) cenik_refer, cast(null as varchar(1)) cenik_nazev, cast(null as varchar(1)) org_nazev, cast(null as datetime) datum, " +
				/* 013 */
				"cast(null as varchar(1)) status, " +
				/* 014 */
				"cast(null as varchar(1)) vyrobce_nazev, " +
				"cast(null as varchar(1)) zdroj_refer, " +
				/* 015 */
				"cast(null as varchar(1)) zdroj_nazev, " +
				"cast(null as varchar(1)) typ_kategorie, cast(null as varchar(1)) typ_homologace, " +
				/* 015 -022 */
				"cast(null as money) cena, cast(null as money) koncova_cena_jedn, " +
				"s2.reference_subjektu skupina_refer, isnull(scij2.nazev_subjektu, s2.nazev_subjektu) skupina_nazev, " +
				/* 085 - přeložen text ze subjektu skupiny */
				"isnull(cij2.nazev_cij,pt.text) text, cast(null as varchar(1)) nic, " +
				"'0' poradi, " +
				"case when len(s2.reference_subjektu) between 1 and 3 then 1 " +
				"when len(s2.reference_subjektu) between 4 and 5 then 2 " +
				"when len(s2.reference_subjektu) between 6 and 7 then 3 " +
				"when len(s2.reference_subjektu) between 8 and 9 then 4 " +
				"when len(s2.reference_subjektu) between 10 and 11 then 5 " +
				"when len(s2.reference_subjektu) between 12 and 13 then 6 end s, s2.reference_subjektu grupa " +
				/* FROM */
				"FROM lcs.sk_hlavicka sh " +
				/* skupina */
				"JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_subjektu = sh.cislo_subjektu and vs2.cislo_vztahu=22277" +
				" JOIN lcs.subjekty s1 ON s1.cislo_subjektu=vs2.cislo_vztaz_subjektu " +
				"JOIN lcs.subjekty s2 ON s2.cislo_poradace=22070 and s2.reference_subjektu like s1.reference_subjektu +'%' " +
				// jen skupiny, které mají podskupiny
				"JOIN lcs.subjekty s3 ON s3.cislo_poradace=22070 and s3.reference_subjektu like s2.reference_subjektu +'__' " +
				"LEFT OUTER JOIN lcs.pomocny_text pt ON pt.cislo_subjektu = s2.cislo_subjektu " +
				"LEFT OUTER JOIN lcs.cizjaznaz cij2 ON cij2.subjekt_cij = s2.cislo_subjektu " +
				"AND cij2.jazyk = " + Format.ToSql(jazyk) +
				" LEFT OUTER JOIN lcs.subjekty scij2 ON scij2.cislo_subjektu = cij2.cislo_subjektu " +
				/* | */
				"WHERE sh.cislo_subjektu=" + recordNumber +
				" UNION SELECT sh.cislo_subjektu, cast(null as varchar(1)) cenik_refer, cast(null as varchar(1)) cenik_nazev, cast(null as varchar(1)) org_nazev, cast(null as datetime) datum, " +
				/* 013 */
				"cast(null as varchar(1)) status, " +
				/* 014 */
				"cast(null as varchar(1)) vyrobce_nazev, " +
				"cast(null as varchar(1)) zdroj_refer, " +
				/* 015 */
				"cast(null as varchar(1)) zdroj_nazev, " +
				"cast(null as varchar(1)) typ_kategorie, cast(null as varchar(1)) typ_homologace, " +
				/* 015 -022 */
				"cast(null as money) cena, cast(null as money) koncova_cena_jedn, " +
				"s2.reference_subjektu + 'žž' skupina_refer, isnull(scij2.nazev_subjektu, s2.nazev_subjektu) skupina_nazev, " +
				/* přeložená poznámka ze subjektu skupiny */
				"isnull(cast(uda_cij.popis_cenik as varchar(8000)),cast(pt.poznamka as varchar(8000))) text, cast(null as varchar(1)) nic, " +
				"'2' poradi, " +
				"case when len(s2.reference_subjektu) between 1 and 3 then 1 " +
				"when len(s2.reference_subjektu) between 4 and 5 then 2 " +
				"when len(s2.reference_subjektu) between 6 and 7 then 3 " +
				"when len(s2.reference_subjektu) between 8 and 9 then 4 " +
				"when len(s2.reference_subjektu) between 10 and 11 then 5 " +
				"when len(s2.reference_subjektu) between 12 and 13 then 6 end s, s2.reference_subjektu grupa " +
				/* FROM */
				"FROM lcs.sk_hlavicka sh " +
				/* skupina */
				"JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_subjektu = sh.cislo_subjektu and vs2.cislo_vztahu=22277" +
				" JOIN lcs.subjekty s1 ON s1.cislo_subjektu=vs2.cislo_vztaz_subjektu " +
				"JOIN lcs.subjekty s2 ON s2.cislo_poradace=22070 and s2.reference_subjektu like s1.reference_subjektu +'%' " +
				// jen skupiny, které mají podskupiny
				"JOIN lcs.subjekty s3 ON s3.cislo_poradace=22070 and s3.reference_subjektu like s2.reference_subjektu +'__' " +
				"LEFT OUTER JOIN lcs.pomocny_text pt ON pt.cislo_subjektu = s2.cislo_subjektu " +
				"LEFT OUTER JOIN lcs.cizjaznaz cij2 ON cij2.subjekt_cij = s2.cislo_subjektu " +
				"AND cij2.jazyk = " + Format.ToSql(jazyk) +
				" LEFT OUTER JOIN lcs.subjekty scij2 ON scij2.cislo_subjektu = cij2.cislo_subjektu " +
				"LEFT OUTER JOIN lcs.uda_cizjaznaz uda_cij ON uda_cij.cislo_subjektu = cij2.cislo_subjektu " +
				/* | */
				"WHERE pt.poznamka IS NOT null AND sh.cislo_subjektu=" + recordNumber +
				// a seradit
				" ORDER BY skupina_refer ASC, poradi ASC, zdroj_refer ASC"
				;

			// Retrieved before returning, like the header and footer datastores.
			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
			ds.Retrieve();
			return ds;
		}

		/// <summary>
		/// Selects trade terms in series 22099 that are linked to the language by relation 22384,
		/// ordered by their numeric reference.
		/// </summary>
		private Datastore _DwNested22CenikFooter(int jazyk)
		{
			string sql =
				"select cast(s.reference_subjektu as int) number," +
				"s.nazev_subjektu subjekty_nazev_subjektu," +
				"pt.poznamka pomocny_text_poznamka,1 grupa " +
				"from lcs.pomocny_text pt " +
				"join lcs.subjekty s on pt.cislo_subjektu=s.cislo_subjektu " +
				"join lcs.vztahysubjektu v on v.cislo_vztahu = 22384 and v.cislo_subjektu = pt.cislo_subjektu " +
				" where s.cislo_poradace=22099 and v.cislo_vztaz_subjektu = " + Format.ToSql(jazyk) +
				"order by	1";
			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
			ds.Retrieve();
			return ds;
		}

		/// <summary>
		/// Looks up a translation among series 22111 texts linked to language jazyk by relation
		/// 22387 and takes the first match. Texts shorter than 40 characters are matched on the
		/// subject name, so "Vážení zákazníci" (16 characters) uses the name; longer texts are
		/// matched on the note cast to varchar(1000). Every call runs its own query.
		/// </summary>
		private string f_preklad(int jazyk, string text)
		{
			string tr;
			if (text.Length < 40)
			{
				tr = SqlSelect.GetString(
	"select top 1 t.text	" +
	"from lcs.subjekty s " +
	"join lcs.pomocny_text t on s.cislo_subjektu = t.cislo_subjektu " +
	"join lcs.vztahysubjektu v on v.cislo_vztahu = 22387 and v.cislo_subjektu = t.cislo_subjektu " +
	"where s.cislo_poradace = 22111 " +
	"and v.cislo_vztaz_subjektu =" + Format.ToSql(jazyk) +
	" and s.nazev_subjektu =" + Format.ToSql(text));
			}
			else
			{
				tr = SqlSelect.GetString(
	"select top 1 t.text	" +
	"from lcs.subjekty s " +
	"join lcs.pomocny_text t on s.cislo_subjektu = t.cislo_subjektu " +
	"join lcs.vztahysubjektu v on v.cislo_vztahu = 22387 and v.cislo_subjektu = t.cislo_subjektu " +
	"where s.cislo_poradace = 22111 " +
	"and v.cislo_vztaz_subjektu =" + Format.ToSql(jazyk) +
	" and cast(t.poznamka as varchar(1000)) =" + Format.ToSql(text));

			}
			// A null or empty lookup result falls back to the source text, so untranslated
			// captions stay in Czech.
			if (String.IsNullOrEmpty(tr)) tr = text;
			return tr;
		}
	}
}
