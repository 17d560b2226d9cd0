/*
 * Builds one HTML offer or order-confirmation document for each selected stock document and, when
 * run interactively, opens a mail communicator with those files attached. Init checks that all
 * selected records share one organization and picks the title from the first record's state. It
 * then gathers the recipients, subject and body text, and calls _NabigdkaVHtmlSingle for each
 * record. That method runs several SQL datastores in turn (header, items, VAT, credit, bank
 * footer), writes HTML to a file in the download folder and returns the file's path. Every visible
 * label passes through f_preklad, which swaps a Czech text for a stored translation in the
 * customer's language or keeps it unchanged.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.IO;

using Noris.Srv;
using Noris.LCS.Base;
using Noris.Clients;
using Global = Noris.LCS.Base.Globals;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;

using Noris.Repo;

#pragma warning disable CS0168 // disable warning for unused exception variables

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Action over the selected records. The base class supplies ClassNumber, RecordNumbers,
	/// Interactive and the folder number that Init uses.
	/// </summary>
	class NabidkaPdfCijCwl : Noris.Srv.NrsCowley
	{
/// <summary>
/// HTML line break followed by CRLF. It replaces lf in note texts so that their line breaks show in
/// the HTML output.
/// </summary>
private const string nl = "<BR>\r\n";
/// <summary>
/// Line break as it is stored in note texts; it is searched for and replaced by nl.
/// </summary>
private const string lf = "\r\n";
/// <summary>
/// Mail subject prefix. Init sets it from the first record's state, translates it and reads it only
/// there.
/// </summary>
private string typ;
public void nabidka_html_cij_gat()
{
}




	/// <summary>
	/// Needs at least one selected record, because the first record supplies the organization,
	/// state and language for all of them. Outside interactive mode only the check and the title
	/// choice run, and no files are written.
	/// </summary>
	protected override void Init(InitEventArgs e)
	{
		int organizace = SqlSelect.GetAttributeInt32(base.ClassNumber, base.RecordNumbers[0], "organizace", false);
		foreach(int doklad in base.RecordNumbers)
		{
			// Each record is compared with the first and a mismatch is reported through
			// Message.Error. One mail, with one language and one set of recipients, is built for
			// the whole selection.
			if(organizace != SqlSelect.GetAttributeInt32(base.ClassNumber, doklad, "organizace", false))
				Message.Error("Liší se organizace vybraných dokladů.");
		}			

		string stav = SqlSelect.GetAttributeString(base.ClassNumber, base.RecordNumbers[0], "stav", false);
		
		// State "0" gives the offer title and any other value the confirmed-order title.
		// _NabigdkaVHtmlSingle uses the same rule to pick the document heading.
		if(stav.Equals("0"))
			typ = "NABÍDKY :";
		else
			typ = "POTVRZENÉ OBJEDNÁVKY :";
		
		if(base.Interactive)	{
			// The communicator is bound to the selected records and to this object before any
			// property, recipient or attachment is set. Open at the end shows it to the user.
			Noris.Kernel.Browse.CommunicatorCowley cm = Noris.Kernel.Browse.CommunicatorCowley.GetCommunicator(base.ClassNumber, base.GetFolderNumber());
			cm.Initialize(base.RecordNumbers, this);
			
			cm.Properties.CloseOnSend = true;
			cm.Properties.WriteToAuditlog = true;
			cm.Properties.SendCopyToSender = true;
			cm.Properties.PdfExportFormat = true;
			// Finds the language subject for the first record's organization: the subject related
			// to it by relation 8237 or, when there is none, the subject with reference 'CZ' in
			// register 5253. _Jazyk runs the same query.
			int jazyk = SqlSelect.GetInt32("select isnull(v.cislo_vztaz_subjektu, s2.cislo_subjektu)"+
											"	from lcs.sk_hlavicka s left outer join lcs.vztahysubjektu v on v.cislo_vztahu = 8237 and v.cislo_subjektu = s.organizace left outer join lcs.subjekty s2 on s2.cislo_poradace = 5253 and s2.reference_subjektu = 'CZ'"+
											" where s.cislo_subjektu="+Format.ToSql(base.RecordNumbers[0]));
			// Translated before use. f_preklad keeps the Czech title when no translation exists.
			typ = f_preklad(jazyk, typ);
			
			/* Maily z tvar.zam.j.odpovědneho*/
			Int32Array tvar_zam_odp_os;
			// Collects the distinct subjects related to any selected record by relation 10830.
			// Each one becomes a To recipient below if it has an e-mail address.
			string sql2="select distinct cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu=10830 and cislo_subjektu in ("+Format.ToSql(base.RecordNumbers)+")";
			SqlSelect.GetInt32Array(sql2, out tvar_zam_odp_os);
			
			List<MailRecipient> RecipientList = new List<MailRecipient>();
			MailRecipient recipient = new MailRecipient();
			for (int i=0;i<tvar_zam_odp_os.Count;i++)
			{
				// The name is title, first name and surname. Under SQL Server's default null
				// handling, a null part makes the whole concatenation null, and isnull then yields
				// an empty name.
				string name = SqlSelect.GetString("select isnull(titul_pred+' '+ jmeno+' '+prijmeni ,'') from lcs.kontaktni_osoby where cislo_subjektu="+Format.ToSql(tvar_zam_odp_os[i]));
				
				
				string email = Globals.GetEmail(tvar_zam_odp_os[i]);
				// Subjects without an e-mail address are skipped. The To list can therefore end up
				// empty while the Bcc entries below are still added.
				if(string.IsNullOrEmpty(email))
					continue;
				recipient = new MailRecipient(name, email, MailRecipientType.To);
				RecipientList.Add(recipient);
			}
			// A fixed Bcc address from Globals is added every time. The logged-in user is also
			// added below as a Bcc recipient, under their subject name.
			recipient = new MailRecipient("", Globals.GetBccEmail(), MailRecipientType.Bcc);
			RecipientList.Add(recipient);
			
			/* pokud spolupracovnik není tvarovatelem a žádá Poptávku od CIJe, tak aby ho to cca hod na jeho  mail */
			int loginUserNr = gCache.UserNumber;
			recipient = new MailRecipient(SqlSelect.GetString("select nazev_subjektu from lcs.subjekty where cislo_subjektu = "+Format.ToSql(loginUserNr)), Globals.GetEmail(loginUserNr), MailRecipientType.Bcc);
			RecipientList.Add(recipient);
			
			cm.AddRecipients(RecipientList, true);

			StringArray doklady = new StringArray();
			foreach(int doklad in base.RecordNumbers)
			{
				// Collects each record's reference. The subject becomes the title followed by the
				// references joined by commas: "NABÍDKY :" with A1 and A2 gives "NABÍDKY :A1,A2".
				doklady.Add(SqlSelect.GetReference(doklad, ClassNumber));
			}
			cm.MailMessage.Subject = typ + doklady.ToString(",");
			// The mail body is the note of the helper text related to the logged-in user by
			// relation 22827, followed by two CRLF pairs so that the signature starts after a
			// blank line. With no such text, the empty default leaves the signature on its own.
			sql2 = "select cast(pt.poznamka as varchar(8000)) + CHAR(13) + CHAR(10) + CHAR(13) + CHAR(10) from lcs.pomocny_text pt join lcs.vztahysubjektu v on v.cislo_vztahu = 22827 and v.cislo_vztaz_subjektu = pt.cislo_subjektu"
										+" where v.cislo_subjektu =  "+Format.ToSql(loginUserNr);
			string text = SqlSelect.GetString(sql2, "");
			text = text + Globals.GetPodpis(loginUserNr);				
			cm.MailMessage.Text = text;
			
			int attachmentsCount = cm.Attachments.Count;
			// Existing attachments are removed from the last index down, so each deletion leaves
			// the lower indices unchanged.
			for(int i = attachmentsCount - 1; i >= 0; i--)
				cm.DeleteAttachment(i);
			
			// Adds one generated HTML file per record; each returned path is attached as a
			// server-side location.
			for(int i = 0; i < base.RecordNumbers.Count; i++)
			{			
				cm.AddAttachment(_NabigdkaVHtmlSingle(base.RecordNumbers[i]), Noris.Kernel.Browse.CommunicatorCowley.Location.Server);
			}

			cm.Open();
		}					
	}
	

	/// <summary>
	/// Looks up a translation of text for the language subject jazyk, among helper texts in
	/// register 22111 linked to the language by relation 22387. Texts shorter than 40 characters
	/// are matched against the subject name and longer ones against the note cast to varchar(1000);
	/// "NABÍDKY :" (9 characters) uses the name. An empty or missing result returns the input
	/// unchanged, so untranslated labels and keys such as "text_vop_1" appear exactly as given.
	/// </summary>
	private string f_preklad(int jazyk, string text)
	{
		string res;
		if(text.Length < 40)
			res = SqlSelect.GetString("select top 1 t.text"
									+"	from lcs.subjekty s join lcs.pomocny_text t on s.cislo_subjektu = t.cislo_subjektu join lcs.vztahysubjektu v on v.cislo_vztahu = 22387 and v.cislo_subjektu = t.cislo_subjektu"
									+" where s.cislo_poradace = 22111 and v.cislo_vztaz_subjektu ="+Format.ToSql(jazyk)+" and s.nazev_subjektu ="+Format.ToSql(text), string.Empty);
		else
			res = SqlSelect.GetString("select top 1 t.text"
									+"	from lcs.subjekty s join lcs.pomocny_text t on s.cislo_subjektu = t.cislo_subjektu join lcs.vztahysubjektu v on v.cislo_vztahu = 22387 and v.cislo_subjektu = t.cislo_subjektu"
									+" where s.cislo_poradace = 22111 and v.cislo_vztaz_subjektu ="+Format.ToSql(jazyk)+" and cast(t.poznamka as varchar(1000)) ="+Format.ToSql(text), string.Empty);
		if(string.IsNullOrEmpty(res))
			res = text;
		return res;
	}


	/// <summary>
	/// Writes the HTML for one record to the download path as the reference plus ".htm" and returns
	/// that path. The header datastore fills the address blocks and document data. It is then
	/// replaced by the item datastore, which drives the item table, VAT summary and seller
	/// contacts, and later by the credit and bank datastores. Values still needed after a
	/// replacement are copied into locals first.
	/// </summary>
	private string _NabigdkaVHtmlSingle(int doklad)
	{

		Datastore ds = _DwNabidkaOlyCij(doklad);

		string doklad_refer = ds.GetItemString(0, "doklad_refer", "");
		// Defaults to "0" when the column is null, which selects the offer wording.
		string stav = ds.GetItemString(0, "stav", "0");
		int jazyk = _Jazyk(doklad);
		string nab;
		if(stav == "0")
			nab = f_preklad(jazyk, "NABÍDKA č.") + " ";
		else
			nab = f_preklad(jazyk, "POTVRZENÍ OBJEDNÁVKY č.") + " ";
		
		string filename;
				
		string html;
		// File.CreateText creates or overwrites the file, so running again for the same reference
		// replaces the earlier output.
		filename = gCache.GetDownloadPath() + "/" + doklad_refer + ".htm";
		StreamWriter ws;
		ws = File.CreateText(filename);
 		// The writer is closed in finally even if a query or write throws. A partly written file
 		// then stays on disk.
 		try
		{
			#region    Header                                           	
			// Document head: the title holds the translated label and the reference, the declared
			// UTF-8 content type matches File.CreateText's encoding, and fonts are serif 10pt.
			html = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">" 
		+  "<head>\r\n" + "<title>" + f_preklad(jazyk, "Nabídka č.") + doklad_refer + "</title>\r\n"				
		+  "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">"
		+  "<STYLE TYPE='text/css'>\r\n"
		+  "  BODY  { font-family:serif; font-size: 10pt  }  TABLE  { font-family:serif; font-size: 10pt  }"
		+ "</STYLE>\r\n"
		+  "</head>\r\n"; 
			ws.Write(html);
			#endregion
			
			#region    Zahlavi                                            
			//Zahlavi
			html = "<table border=0 cellspacing=15>\r\n"
			+ "<tr><td valign=top>\r\n";
			// Opens the outer two-column layout. The left cell holds the address fieldsets; the
			// right cell, opened further down, holds the document number and terms.
			ws.Write(html);
		
			// Supplier block, taken from the own branch that relation 10820 links to the
			// document's warehouse. Fieldset bodies hold only table rows, because _FieldSetTable
			// adds the table tags.
			html = "<tr><td colspan=4><b>" 	+ ds.GetItemString(0,"expozitura_vlastni_nazev_plny", "")+ "</b></td></tr>\r\n"
			+"<tr><td colspan=4>"+ ds.GetItemString(0,"expozitura_vlastni_ulice", "") +"</td></tr>\r\n"	
			+"<tr><td colspan=4>" + ds.GetItemString(0,"expozitura_vlastni_psc", "") + " &nbsp; " + ds.GetItemString(0,"expozitura_vlastni_misto", "") + "</td></tr>\r\n"
			+"<tr><td>tel:</td><td>"	+ ds.GetItemString(0,"expozitura_vlastni_telefon", "") + "</td><td> &nbsp; fax:</td><td>"
			+ ds.GetItemString(0,"expozitura_vlastni_fax", "") + "</td></tr>\r\n"
			;
			
			html = _FieldSetTable(f_preklad(jazyk, "Provozovna dodavatele"), html) + nl;
			ws.Write(html);

			// The delivery address is already chosen in SQL, in this order of precedence:
			// recipient branch, recipient organization, branch, organization. The contact name and
			// phone come from the person linked to the record by relation 5510.
			html ="<tr><td colspan=4><b>" 	+ ds.GetItemString(0,"dod_nazev", "")+ "</b></td></tr>\r\n"
			+ "<tr><td colspan=4>"+ ds.GetItemString(0,"prijemce", "") +"</td></tr>\r\n"	
			+"<tr><td colspan=4>"+ ds.GetItemString(0,"dod_ulice", "") +"</td></tr>\r\n"	
			+ "<tr><td colspan=4>"		+ ds.GetItemString(0,"dod_psc", "") + " &nbsp; " + ds.GetItemString(0,"dod_misto", "") + "</td></tr>\r\n"
			+ "<tr><td>tel:</td><td>"	+ ds.GetItemString(0,"dod_telefon", "") + "</td><td> &nbsp; fax:</td><td>"
			+ ds.GetItemString(0,"dod_fax", "") + "</td></tr>\r\n"
			;
			html = _FieldSetTable(f_preklad(jazyk, "Dodací adresa"), html) + nl;
			ws.Write(html);
			
			// Customer block. The VAT number prefers the record's own entry in evidence_dic over
			// the organization's value.
			html = "<tr><td colspan=4>"
			+ "<b>" 	+ ds.GetItemString(0,"org_nazev", "")+ "</b></td></tr>\r\n"
			+ "<tr><td colspan=4>"+ ds.GetItemString(0,"org_ulice", "") +"</td></tr>\r\n"	
			+ "<tr><td colspan=4>"		+ ds.GetItemString(0,"org_psc", "") + " &nbsp; " + ds.GetItemString(0,"org_misto", "") + "</td></tr>\r\n"
			+ "<tr><td>"+ f_preklad(jazyk, "IČO") +":</td><td>"	+ ds.GetItemString(0,"org_ico", "") + "</td><td> &nbsp; "
			+ f_preklad(jazyk, "DIČ") +":</td><td>" + ds.GetItemString(0,"org_dic", "") + "</td></tr>\r\n"
			;
			html = _FieldSetTable(f_preklad(jazyk, "Odběratel"), html) + nl;
			ws.Write(html);
			
			// Closes the left layout cell and opens the right one.
			html = "</td><td valign=top>\r\n";
			ws.Write(html);
				
			html = "<table border=0 width=\"100%\">\r\n"
			+ "<tr><td align=right nowrap><b>"+ nab +"<font size=\"+2\">"+ doklad_refer 
			+ "</font></b></td></tr>\r\n"
			+ "</table><BR>\r\n";
			ws.Write(html);
		
			
			string zack = ds.GetItemString(0, "zakazka_refer", "");		
			// objednavka_refer and objednavka_datum come from the header's name and planned end
			// date.
			html = "<table border=0 width=\"100%\">\r\n" 
			
			+ "<tr><td align=right>"+ f_preklad(jazyk, "Číslo poptávky")+": </td><td>"
			+ ds.GetItemString(0, "objednavka_refer", "") + "</td></tr>\r\n"
			+ "<tr><td align=right>" + f_preklad(jazyk, "Datum poptávky")+": </td><td>"
			+ _ToStr(ds.GetItem<DateTime?>(0, "objednavka_datum"), "dd.MM.yyyy") + "</td></tr>\r\n"
			;
			// The order-number row is added only when the document has an order reference.
			if(zack != "")
				html = html + "<tr><td align=right>"+ f_preklad(jazyk, "Číslo zakázky")+": </td><td>"
			+ ds.GetItemString(0, "zakazka_refer", "") + "</td></tr>\r\n";
			html = html+ "<tr><td align=right>" + f_preklad(jazyk, "Datum vystavení nabídky")+": </td><td>"
			+ _ToStr((DateTime?)ds.GetItemDateTime(0, "datumvyst"), "dd.MM.yyyy") + "</td></tr>\r\n"
			+ "</table><BR>\r\n"
			;
			ws.Write(html);		

			// The billing address is already chosen in SQL: branch billing address, then the
			// branch itself if it pays alone, then the organization's billing address, then the
			// organization.
			html = "<tr><td colspan=4><b>"
			+ ds.GetItemString(0, "fak_nazev", "")
			+ "</b></td></tr>\r\n"
			+ "<tr><td colspan=4>"	+ ds.GetItemString(0, "fak_ulice", "") +	"</td></tr>\r\n"
			+ "<tr><td colspan=4>" + ds.GetItemString(0, "fak_psc", "") + " &nbsp; "
			+ ds.GetItemString(0, "fak_misto", "") + "</td></tr>\r\n"
			;
			html = _FieldSetTable(f_preklad(jazyk, "Fakturační adresa"), html) + nl;
			ws.Write(html);
		
			// The payment-term reference goes through f_preklad even though the SQL already
			// preferred the language-specific reference. The transport name is printed as the SQL
			// resolved it.
			html = "<table border=0 width=\"100%\">\r\n" 
			+ "<tr><td align=right>"+ f_preklad(jazyk, "Platební podmínka")+": </td><td>"
			+ f_preklad(jazyk, ds.GetItemString(0, "plat_podm_ref", "")) + "</td></tr>\r\n"
			+ "<tr><td align=right>"+ f_preklad(jazyk, "Způsob dopravy")+": </td><td>"
			+ ds.GetItemString(0, "zp_dopr_nazev", "") + "</td></tr>\r\n"

			+ "<tr><td align=right>"+ f_preklad(jazyk, "Sklad")+": </td><td>"
			+ ds.GetItemString(0, "sklad_refer", "") + "</td></tr>\r\n"

			+ "<tr><td align=right>"+ f_preklad(jazyk, "Objednávající")+": </td><td>"			
			+ ds.GetItemString(0, "objednavajici", "") + "</td></tr>\r\n"
			+ "</table><BR>\r\n"
			+ "</td></tr>\r\n"
			;
			ws.Write(html);
		
			#endregion

			#region Poznámka do tisku		
			// Poznamka do tisku
			html = ds.GetItemString(0, "poznamka", "");
			// Only "<" is escaped, and this happens before CRLF becomes "<BR>\r\n". Doing it
			// afterwards would escape the inserted breaks as well. An empty note writes an empty
			// string.
			if(!string.IsNullOrEmpty(html))
			{
				html = html.Replace("<", "&lt;");
				html = html.Replace(lf, nl);
				html = "<tr><td colspan=2>"+ f_preklad(jazyk, "Poznámka") +"<br>"+ html + "</td></tr>\r\n";
			}

			ws.Write(html);		
			#endregion
			
			#region Polozky
			// From here ds holds item rows ordered by line number. Header values used later (stav,
			// doklad_refer, language) were read before this point.
			ds = _DwNabidkaOlyCijNested(doklad, jazyk);

			// Everything from the item table to the bank footer, including the VAT summary, credit
			// block and terms, is written only when the item query returns rows.
			if(ds.Rows.Count > 0)
			{
				// Document currency ('Kč' when null in SQL), used later to pick the bank account
				// for the footer.
				string kod_meny = ds.GetItemString(0, "kod_meny", "");
				
				// Item table with 11 columns. The colspan values in the item, note and rule rows
				// add up to that count.
				html = "<tr><td colspan=2>\r\n"
					+ "<table border=0 width=\"100%\">\r\n"
						+ "<tr><td colspan=11><hr noshade size=2></td></tr>\r\n"
						+ "<tr valign=bottom><th align=right>No.</th><th align=center>"+ f_preklad(jazyk, "Datum dodávky")
						+ "</th><th align=left colspan=2>"+ f_preklad(jazyk, "Zboží/Služba")
						+ "<br>"+ f_preklad(jazyk, "Popis")+ "</th><th align=right>"+ f_preklad(jazyk, "Množství") +"</th><th align=right>"+ f_preklad(jazyk, "Jedn.")
						+"</th><th align=right>"+ f_preklad(jazyk, "Cena/jedn. END")+"</th><th align=right>"+ f_preklad(jazyk, "Sleva")+" %</th>"
						+ "<th align=right>" + f_preklad(jazyk, "Cena/jedn. dohodnutá") +"</th><th align=right>" + f_preklad(jazyk, "DPH")+"%</th><th align=right>" + f_preklad(jazyk, "Celkem bez DPH")
						+ "</th></tr>\r\n"
						+ "<tr><td colspan=11><hr noshade size=1></td></tr>\r\n";
				ws.Write(html);
				
				for (int i = 0; i < ds.Rows.Count; i++)
				{

					html = "<tr valign=top>\r\n"
						+ "<td align=right>"	+ _ToStr(ds.GetItem<int?>(i, "sk_polozka_cislo_radky"))	+ ".&nbsp;</td>\r\n"
						+ "<td>"				+ _ToStr(ds.GetItem<DateTime?>(i, "datum_plan"), "dd.MM.yyyy")	+ "</td>\r\n";
						
				html += "<td nowrap colspan=2>" + ds.GetItemString(i, "zdroj_refer", "") + "</td>\r\n"

						+ "<td nowrap align=right>" + _ToStr(ds.GetItem<decimal?>(i, "pocet_jednotka"), "###,###,##0.00") + "</td>\r\n"
						+ "<td nowrap align=right>"	+ ds.GetItemString(i, "mj_refer", "") + "</td>\r\n"
						;
						
				// Price columns are filled only when the end price is non-zero. The item query
				// returns null for it on 'S' cards with price origin B, C or E, and the default of
				// 0 turns that into blank cells.
				decimal cena_end_new = ds.GetItemDecimal(i, "cena_end_new", 0);
				if(cena_end_new != 0)
				{
					// Discount percent of the agreed unit price against the end price: (end −
					// base/quantity) / end × 100. End 200, base 900 and quantity 5 give a unit
					// price of 180, so (200 − 180) / 200 × 100 = 10. The non-zero check keeps the
					// outer division defined.
					decimal rabat = (cena_end_new - (ds.GetItemDecimal(i, "cena_zaklad", 0) / ds.GetItemDecimal(i, "pocet", 1))) / cena_end_new * 100;
					html = html 
						+ "<td nowrap align=right>"		+ _ToStr(ds.GetItem<decimal?>(i, "cena_end_new"), "###,###,##0.00") + "</td>\r\n"
						+ "<td nowrap align=right>"		+ _ToStr((decimal?)rabat, "###,###,##0.00") + "</td>\r\n"
						;
				}
				else 
				{
					html += "<td nowrap align=right>              </td>\r\n"
						+ "<td nowrap align=right>              </td>\r\n"; 
				}

				// Adds the agreed unit price (base divided by quantity in SQL), the VAT rate and
				// the line total without VAT. The second row then starts in the column under the
				// delivery date.
				html = html 
						+ "<td nowrap align=right>"+ _ToStr((decimal?)ds.GetItemDecimal(i, "cena_zaklad_new"), "###,###,##0.00")
						+ "</td>\r\n" + "<td nowrap align=right>"+ _ToStr((decimal?)ds.GetItemDecimal(i, "sazba_dph"), "###,###,##0.00")
						+ "</td>\r\n" + "<td nowrap align=right>"+ _ToStr((decimal?)ds.GetItemDecimal(i, "cena_zaklad"), "###,###,##0.00")
						+ "</td>\r\n" + "</tr>\r\n"
						
						+ "<tr><td></td><td>";
				// The item query returns 'A' for approximate delivery dates; such rows get a
				// translated marker under the date.
				if(ds.GetItemString(i, "dodani_priblizne") == "A")
					html += f_preklad(jazyk, "(přibližně)");
				html = html 
						+ "</td><td colspan=9 align=left><i>"+ ds.GetItemString(i, "zdroj_nazev", "") +"</i></td></tr>\r\n";
						
				// Item note, escaped and line-broken in the same order as the header note.
				string text = ds.GetItemString(i, "pomocny_text_poznamka", "");
				if(!string.IsNullOrEmpty(text))
				{
					text = text.Replace("<", "&lt;");
					text = text.Replace(lf, nl);
					html = html 
						 + "<tr><td></td><td colspan=10 align=left>" 
						 + text 
						 + "</td></tr>";
				}
				ws.Write(html);
			}

			//DPH
			html = "<tr><td colspan=11><hr noshade size=2></td></tr>\r\n"
				+ "<tr><td colspan=11 align=right>\r\n"
				+ _DphTableCij(doklad, jazyk) + "</td></tr>\r\n";

			
			// The seller contact table is built from the creator-employee columns of the first
			// item row while ds still holds items. It is written last, after the credit and terms
			// rows.
			string html2 = "<table border=0 width=\"100%\">\r\n" 
			+ "<tr><td align=left>"+ f_preklad(jazyk, "Prodávající") +": "
			+ ds.GetItemString(0, "nakupci", "") + "</td>"
			
			+ "<td align=center>tel.: "+ ds.GetItemString(0, "telefon", "") + "</td>"
			
			+ "<td align=center>fax: "+ds.GetItemString(0, "zam_zam_fax", "") +"</td>"
			
			+ "<td align=right>e-mail: <a href=\"mailto:" + ds.GetItemString(0, "e_mail", "")
			+ "\">" + ds.GetItemString(0, "e_mail", "") + "</a></td></tr>\r\n"
			;

			
			// The validity date, organization and order total are copied now, because the credit
			// query replaces ds next.
			string datum_splatnosti = _ToStr(ds.GetItem<DateTime?>(0, "plati_do"), "dd.MM.yyyy");
			
			int organizace = ds.GetItemInt32(0, "organizace");
			decimal cena_celkem = ds.GetItemDecimal(0, "cena_celkem");
			
			// po tisku informace o kreditu
			// zjištění Zda zákazník má kredit omezen

			
			ds = _DwVolnyKreditOlyCijNested(organizace);
			// The credit query returns a row only when the organization has a non-null sales
			// credit. Customers without one get no credit block.
			if(ds.Rows.Count > 0)
			{
				html = html
				+ "<tr><td colspan=11 align=left>\r\n"
				+ "<table border=0 width=\"100%\">\r\n"						
				+ "<tr><td nowrap>"+ f_preklad(jazyk, "Přidělený kredit celkem")+":</td><td nowrap align=\"right\">\r\n"
				+ _ToStr(ds.GetItem<decimal?>(0, "prideleny_kredit"), "###,###,##0.00") 
				+ "<td width=\"100%\">&nbsp;</td></tr>\r\n"
				
				+ "<tr><td nowrap>"+ f_preklad(jazyk, "Stav kreditu ke dni")+" "
				+ _ToStr(Global.GetDate(), "dd.MM.yyyy hh:mm") + ":</td><td nowrap align=\"right\">";

				decimal? volny_kredit = ds.GetItem<decimal?>(0, "volny_kredit");
				html = html
				+ _ToStr(volny_kredit, "###,###,##0.00") + "<td width=\"100%\">&nbsp;</td></tr>\r\n"

				+ "<tr><td nowrap>"+ f_preklad(jazyk, "Neuhrazené faktury celkem")+":</td><td nowrap align=\"right\">"
				+ _ToStr(ds.GetItem<decimal?>(0, "pohledavky"), "###,###,##0.00")
				+ "<td width=\"100%\">&nbsp;</td></tr>\r\n"
				
				+ "<tr><td nowrap>"+ f_preklad(jazyk, "Neuhrazené faktury po splatnosti")+":</td><td nowrap align=\"right\">";
				decimal? pohledavky_po = ds.GetItem<decimal?>(0, "pohledavky_po");
				html = html
				+ _ToStr(pohledavky_po, "###,###,##0.00") + "<td width=\"100%\">&nbsp;</td></tr>\r\n"

				
				;
				// Warns when the free credit is below the order total, for example free 50,000
				// against a 60,000 order. A null free credit shows no warning.
				if(volny_kredit.HasValue && volny_kredit.Value < cena_celkem)
				{
					string text = f_preklad(jazyk, "Pozor,  současný stav volného kreditu je nižší než hodnota objednávky. Je možné, že v požadovaný termín  dodání nebude volný kredit dostatečný na vykrytí této objednávky. Zvýšení volného kreditu můžete dosáhnout uhrazením dříve vystavených faktur.");
					html = html
					+ "<tr><td colspan=3>" + Srv.Globals.Htmlize(text) + "</td></tr>\r\n"
					;
				}
				// A second warning appears whenever the overdue unpaid amount is positive. Both
				// warnings are translated first and then encoded by Htmlize.
				if(pohledavky_po.HasValue && pohledavky_po.Value > 0)
				{
					string text = f_preklad(jazyk, "Pozor, v současné době nelze objednávku vykrýt, protože máte neuhrazené faktury po splatnosti. Prosím, uhraďte faktury po splatnosti.");
					html = html
					+ "<tr><td colspan=3>" + Srv.Globals.Htmlize(text) + "</td></tr>\r\n"
					;
				}
				html = html
				+ "</table>\r\n</td></tr>\r\n"
				;
			}
			
			
			html = html
			+ "<tr><td>&nbsp;</td></tr>\r\n"
			+ "<tr><td>&nbsp;</td></tr>\r\n"
			+ "<tr><td>&nbsp;</td></tr>\r\n"
			;
			
				// The terms text is built from three translated keys; text_vop_2 serves as both
				// link target and link text. An untranslated key appears as the key itself.
				string url_faktury = f_preklad(jazyk, "text_vop_2");
				
			html = html
				+ "<tr><td colspan=11>"+ f_preklad(jazyk, "text_vop_1") +" <a href=\"" + url_faktury + "\">"
						+ url_faktury + "</a> " + f_preklad(jazyk, "text_vop_3") + "</td></tr>\r\n"
				+ "<tr><td colspan=11><hr noshade size=2></td></tr>\r\n"
				;
				
				// The validity line appears only for offers (state "0"). plati_do is the document
				// date plus 30 days.
				if(stav == "0")
				{
					html = html
						+ "<tr><td colspan=11>"+ f_preklad(jazyk, "Platnost nabídky") +": " + datum_splatnosti + "</td></tr>\r\n"
						+ "<tr><td>&nbsp;</td></tr>\r\n"
						;
					}
			html = html 	+ "<tr><td colspan=11 align=right>\r\n"
			;
			
			// Writes everything built so far. html then restarts from the seller contacts, so the
			// bank footer is appended to that table.
			ws.Write(html);
			html = html2;
			
			// The bank footer appears only when an unlocked preferred account exists for the
			// document's currency. Company name and address come from Owner and bank details from
			// the first row.
			ds = _DwPatickaCijGat(kod_meny);
			if(ds.Rows.Count > 0)
			{
				html = html 
						 + "<tr><td colspan=4><hr noshade size=2></td></tr>\r\n"
						 + "<tr><td></td><td>"+ f_preklad(jazyk, "Sídlo firmy") +":&nbsp;</td><td></td>\r\n<td>"+ f_preklad(jazyk, "Banka") +":&nbsp;"
						 + ds.GetItemString(0, "subjekty_bank_ustav_nazev", "") + "</td></tr>\r\n"
						 
						 + "<tr><td></td><td>"
						 + Owner.Name + "</td><td></td>\r\n"
						 
						 + "<td>"+ f_preklad(jazyk, "SWIFT kód")+":&nbsp;" + ds.GetItemString(0, "bankovni_ustav_bank_ustav_swift", "") + "</td></tr>\r\n"
						 
						 + "<tr><td></td><td>"
						 + Owner.Street 
						 + "</td><td></td>"
						 
						 + "\r\n<td>"+ f_preklad(jazyk, "IBAN kód")+":&nbsp;" + ds.GetItemString(0, "bankovni_spojeni_vlastni_bank_spoj_iban", "") + "</td></tr>\r\n"
						 
						 + "<tr><td></td><td>"
						 + Owner.ZipCode + " " + Owner.Town 
						 + "</td><td></td>\r\n"
						 
						 + "<td>"+ f_preklad(jazyk, "Číslo účtu") +" (" + ds.GetItemString(0, "bankovni_spojeni_vlastni_bank_spoj_mena", "")
						 + "): "
						 + ds.GetItemString(0, "bankovni_spojeni_vlastni_bank_spoj_cislo_uctu", "")
						 + "/" + ds.GetItemString(0, "subjekty_bank_ustav_refer", "") + "</td></tr>\r\n"
						 
						 + "<tr><td></td><td>"+ f_preklad(jazyk, "Česká republika")+"</td><td></td>\r\n"
						 
						 + "<td>"+ f_preklad(jazyk, "Adresa banky") +":&nbsp;"
						 + ds.GetItemString(0, "bankovni_ustav_bank_ustav_ulice", "")
						 + ", " + ds.GetItemString(0, "bankovni_ustav_bank_ustav_psc", "")
						 + "  " + ds.GetItemString(0, "bankovni_ustav_bank_ustav_misto", "")
						 + "</td></tr>\r\n"
						 
						 + "<tr><td></td><td>"+ f_preklad(jazyk, "DIČ")+": " 
						 + Owner.Trn + "</td><td></td><td></td></tr>\r\n"
						 ;
						 
			}
			// Closes the seller table, the right-aligned cell, the item table and its cell.
			html = html + "</table></td></tr>\r\n</table>\r\n</td></tr>\r\n";
			
			ws.Write(html);
			}
			#endregion

			// Closes the outer layout table.
			html = "</table>\r\n";
			ws.Write(html);

			// Once all the HTML is written, attribute uzivatelsky_stav of the record in class 214
			// is set to "2". An exception earlier in the try block skips this step.
			SqlSelect.SetAttribute(214, doklad, "uzivatelsky_stav", false, "2"); //log stavu 
		}
		finally
		{
			ws.Close();
		}

		return filename;
	}
	
	/// <summary>
	/// Builds the VAT summary. The first row holds the sum of bases without VAT, followed by one
	/// row per VAT group with its tax, then rounding and the total due. The base sum is accumulated
	/// in the loop, so the opening row is built afterwards and placed in front: groups with bases
	/// 1,000 and 500 give 1,500. With no VAT rows the result is an empty string and the caller's
	/// cell stays empty.
	/// </summary>
	private string _DphTableCij(int recordNumber, int jazyk)
	{
	 string html = "";
	 string retezec="";
	 
	 Datastore ds = _DwSkDphTab(recordNumber);
	 if(ds.RowCount() > 0)
	 {
		decimal cena_zaklad;
		cena_zaklad = 0;
		for (int i = 0; i < ds.RowCount(); i++)
		{
			cena_zaklad += ds.GetItemDecimal(i, "cena_zaklad", 0);
			retezec = retezec 
			      +"<tr><td align=left>"+ f_preklad(jazyk, ds.GetItemString(i, "dph_text", ""))+"</td>"
					+ "<td align=right>"+ _ToStr(ds.GetItem<decimal?>(i, "dph_celkem"), "###,###,##0.00")
					+ "</td><td>" + ds.GetItemString(i, "kod_meny", "") + "</td></tr>\r\n";
		}
		// Rounding, total and currency are equal on every row because SQL aggregates them with
		// min, so row 0 is used.
		retezec = retezec
		      + "<tr><td align=left>"+ f_preklad(jazyk, "Zaokrouhlení") +"</td>"
				+ "<td align=right>"+ _ToStr(ds.GetItem<decimal?>(0, "zaokrouhleni"), "###,###,##0.00")
				+ "</td><td>" + ds.GetItemString(0, "kod_meny", "") + "</td></tr>\r\n"
				+ "<tr><td colspan=3><hr noshade size=2></td></tr>\r\n"
				+ "<tr><th align=left>"+f_preklad(jazyk, "Celkem k úhradě") +"</th>"
				+ "<th align=right>"+ _ToStr(ds.GetItem<decimal?>(0, "cena_celkem"), "###,###,##0.00")
				+ "</th><th align=left>" + ds.GetItemString(0, "kod_meny", "") + "</th></tr>\r\n"
				+ "<tr><td colspan=3><hr noshade size=2></td></tr>\r\n"
				+ "</table>\r\n";
	 	html ="<table border=0>\r\n"
			+ "<tr><td align=left>"+ f_preklad(jazyk, "Cena celkem bez DPH")+"</td>"
			+ "<td align=right>"+ _ToStr(cena_zaklad, "###,###,##0.00")
			+ "</td><td>" + ds.GetItemString(0, "kod_meny", "") + "</td></tr>\r\n"
			;
		
	 }
	 html = html + retezec; 
	 return html;
	}

	/// <summary>
	/// Wraps table rows in a fieldset whose legend is the title. body must consist of &lt;tr&gt;
	/// rows, because the table tags are added here.
	/// </summary>
	private string _FieldSetTable(string title, string body)
	{
		string res = 
"<fieldset>\r\n" 
+ "<legend>" + title +"</legend>\r\n"
+ "<table border=0 cellpadding=2 cellspacing=0>\r\n"
+ body
+ "</table>\r\n"
+ "</fieldset>\r\n";
		return res;
	}

	/// <summary>
	/// Returns the language subject for the organization of the first selected record, falling back
	/// to the 'CZ' subject. It runs the same query as Init.
	/// </summary>
	private int _Jazyk(int recordNumber)
	{
		int jazyk = SqlSelect.GetInt32("select isnull(v.cislo_vztaz_subjektu, s2.cislo_subjektu)"+
											"	from lcs.sk_hlavicka s left outer join lcs.vztahysubjektu v on v.cislo_vztahu = 8237 and v.cislo_subjektu = s.organizace left outer join lcs.subjekty s2 on s2.cislo_poradace = 5253 and s2.reference_subjektu = 'CZ'"+
											" where s.cislo_subjektu="+Format.ToSql(base.RecordNumbers[0]));
		return jazyk;
	}

	/// <summary>
	/// A null date gives an empty cell; any other date uses the given pattern with the current
	/// culture.
	/// </summary>
	private string _ToStr(DateTime? o, string format)
	{
		if(o.HasValue)
			return o.Value.ToString(format);
		return "";
	}
	/// <summary>
	/// A null line number prints as empty.
	/// </summary>
	private string _ToStr(int? o)
	{
		if(o.HasValue)
			return o.ToString();
		return "";
	}
	
	
	/// <summary>
	/// Uses the user's culture for separators. A pattern such as "###,###,##0.00" always shows two
	/// decimals and at least one integer digit, so 0.5 prints as 0.50 with that culture's decimal
	/// sign.
	/// </summary>
	private string _ToStr(decimal? o, string format)
	{
		if(o.HasValue)
			return o.Value.ToString(format, Current.UserCulture());
		return "";
	}




	/// <summary>
	/// Loads the document header as one row: own branch, customer, delivery and billing addresses,
	/// contacts, terms and translated names. The SQL picks the delivery and billing addresses by
	/// the precedence written in its comments. Transport and payment-term names come from cizjaznaz
	/// for the customer's language and fall back to the plain subject names. TOP 1 keeps a single
	/// row when joined relations match several.
	/// </summary>
	private Datastore _DwNabidkaOlyCij(int recordNumber)
	{
		string sql = 
		"SELECT TOP 1 " 
			+"	sh.cislo_subjektu, " 
			+"	sh.reference_subjektu doklad_refer, " 
			+"	sh.nazev_subjektu doklad_nazev, " 
			+"	sh.nazev_subjektu objednavka_refer, " 
			+"	sh.datum_plan_do objednavka_datum, " 
			+"	s2.reference_subjektu zakazka_refer, " 
			+"	/* Odberatel */ " 
			+"	org1.nazev_subjektu org_nazev, " 
			+"	org1.ulice org_ulice, " 
			+"	org1.psc org_psc, " 
			+"	org1.misto org_misto, " 
			+"	org1.ico org_ico, " 
			+"	isnull((select ed.dic"
			+" "+" "+"from lcs.evidence_dic ed where ed.cislo_subjektu = sh.dic), org1.dic) org_dic, "
			+"	/* Dodací adresa: " 
			+"	   1) Expozitura prijemce 2)Príjemce, 3) Expozitura, 4) Organizace */ " 
			+"	case when sh.expozitura2 is not null then s_expo_prij.nazev_subjektu " 
			+"	     when sh.organizace2 is not null then org2.nazev_subjektu " 
			+"	     when sh.expozitura is not null then s3.nazev_subjektu " 
			+"	     else org1.nazev_subjektu " 
			+"	end dod_nazev,   " 
			+"	case when sh.expozitura2 is not null then expo_prij.ulice " 
			+"	     when sh.organizace2 is not null then org2.ulice " 
			+"	     when sh.expozitura is not null then expo1.ulice  " 
			+"	     else org1.ulice  " 
			+"	end dod_ulice, " 
			+"	case when sh.expozitura2 is not null then expo_prij.psc " 
			+"	     when sh.organizace2 is not null then org2.psc " 
			+"	     when sh.expozitura is not null then expo1.psc  " 
			+"	     else org1.psc  " 
			+"	end dod_psc, " 
			+"	case when sh.expozitura2 is not null then expo_prij.misto " 
			+"	     when sh.organizace2 is not null then org2.misto " 
			+"	     when sh.expozitura is not null then expo1.misto " 
			+"	     else org1.misto  " 
			+"	end dod_misto,  " 
			+"	/* Fakturacní adresa " 
			+"	1) Fakturacní adresa expozitury, platí-li sama " 
			+"	2) Expozitura, platí-li sama " 
			+"	3) Fakturacní adresa organizace " 
			+"	4) Organizace */ " 
			+"	case when fadr_expo.cislo_subjektu is not null " 
			+"	then s6.nazev_subjektu " 
			+"	when sh.expozitura is not null " 
			+"	and uda_expo.plati_sama = 'A' then s3.nazev_subjektu " 
			+"	when fadr_org.cislo_subjektu is not null then s5.nazev_subjektu " 
			+"	else org1.nazev_subjektu end fak_nazev,  " 
			+"	case when fadr_expo.cislo_subjektu is not null " 
			+"	then fadr_expo.ulice " 
			+"	when sh.expozitura is not null " 
			+"	and uda_expo.plati_sama = 'A' then expo1.ulice " 
			+"	when fadr_org.cislo_subjektu is not null then fadr_org.ulice " 
			+"	else org1.ulice end fak_ulice,  " 
			+"	case when fadr_expo.cislo_subjektu is not null " 
			+"	then fadr_expo.psc " 
			+"	when sh.expozitura is not null " 
			+"	and uda_expo.plati_sama = 'A' then expo1.psc " 
			+"	when fadr_org.cislo_subjektu is not null then fadr_org.psc " 
			+"	else org1.psc end fak_psc,  " 
			+"	case when fadr_expo.cislo_subjektu is not null " 
			+"	then fadr_expo.misto " 
			+"	when sh.expozitura is not null " 
			+"	and uda_expo.plati_sama = 'A' then expo1.misto " 
			+"	when fadr_org.cislo_subjektu is not null then fadr_org.misto " 
			+"	else org1.misto end fak_misto,  " 
			+"	org2.ico fak_ico, " 
			+"	org2.dic fak_dic, " 
			+"	'' expo2_nazev, " 
			+"	'' expo2_ulice, " 
			+"	'' expo2_psc, " 
			+"	'' expo2_misto, " 
			+"	sh.misto_urceni, " 
			+"	sh.datum datumvyst, " 
			+"	s4.nazev_subjektu nakupci, " 
			+"	zam.telefon_prace telefon, " 
			+"	zam.e_mail e_mail, " 
			+"	sh.poznamka, " 
			+"	pp.reference_subjektu splatnost, " 
			+"	dateadd(day,pp.posun_splatnosti,sh.datum) datum_splat, " 
			+"	coalesce(cij_doprava1.reference_cij, doprava1.reference_subjektu, cij_doprava2.reference_cij, doprava2.reference_subjektu) zp_dopr_ref, " 
			+"	coalesce(cij_doprava1.nazev_cij, doprava1.nazev_subjektu, cij_doprava2.nazev_cij, doprava2.nazev_subjektu) zp_dopr_nazev, " 

			+"	isnull(cij_plat_podm.reference_cij, lcs.platebni_podminka.reference_subjektu) plat_podm_ref, " 
			+"	isnull(cij_plat_podm.nazev_cij, lcs.platebni_podminka.nazev_subjektu) plat_podm_nazev, " 
			+"	dateadd(day,30,sh.datum) plati_do,   " 

			+"	prijemce =  ltrim(isnull(kos.titul_pred,'')+' ')" 
      			+"				+ltrim(isnull(kos.jmeno,'')+' ')" 
      			+"				+ltrim(isnull(kos.prijmeni,'')+' ')" 
      			+"				+ltrim(isnull(kos.titul_po,'')+' '), "
			+"	/* Telefon a fax na dodací adrese: */ " 
			+"	case when isnull(kos.telefon_prace,'')<>'' then kos.telefon_prace " 
			+"	when sh.organizace2 is not null then org2.telefon " +"	when sh.expozitura is not null then expo1.telefon " 
			+"	else org1.telefon end dod_telefon, " 
			+"	case when isnull(kos.fax_prace,'')<>''  then kos.fax_prace " 
			+"	when sh.organizace2 is not null then org2.fax " +"	when sh.expozitura is not null then expo1.fax " 
			+"	else org1.fax end dod_fax, " 
			+"	zam.fax_prace zam_zam_fax, " 
			
			+"	sub_sklad.reference_subjektu sklad_refer, " 
			+"	sh.stav stav, " 
			+"	sh.dod_podm_doplnek, " 
			
			+"	lcs.expozitura_vlastni.nazev_plny expozitura_vlastni_nazev_plny,   " 
			+"	lcs.expozitura_vlastni.ulice expozitura_vlastni_ulice,   " 
			+"	lcs.expozitura_vlastni.misto expozitura_vlastni_misto,   " 
			+"	lcs.expozitura_vlastni.psc expozitura_vlastni_psc,   " 
			+"	lcs.expozitura_vlastni.telefon expozitura_vlastni_telefon,   " 
			+"	lcs.expozitura_vlastni.fax expozitura_vlastni_fax , " 
			+"	coalesce((select ed.dic from lcs.evidence_dic ed where ed.cislo_subjektu = sh.dic_vlastni), "
			  +"(select dic from lcs.organizace_vlastni)) org_vlast_dic, "
			+"	isnull(v_cij.cislo_vztaz_subjektu, s_cij.cislo_subjektu) jazyk, "
			+"	isnull(sh.kod_meny,'Kč') kod_meny,   "
			+"	objednavajici =  ltrim(isnull(kos3.titul_pred,'')+' ')"
      			+"				+ltrim(isnull(kos3.jmeno,'')+' ')" 
      			+"				+ltrim(isnull(kos3.prijmeni,'')+' ')" 
      			+"				+ltrim(isnull(kos3.titul_po,'')+' ')  "
			+" FROM lcs.sk_hlavicka sh " 
			+" LEFT OUTER JOIN lcs.vztahysubjektu v_cij ON v_cij.cislo_vztahu = 8237 AND v_cij.cislo_subjektu = sh.organizace "
			+" LEFT OUTER JOIN lcs.subjekty s_cij ON s_cij.cislo_poradace = 5253 AND s_cij.reference_subjektu = 'CZ' "
			+"	LEFT OUTER JOIN lcs.subjekty s1 " 
			+"		ON sh.cislo_subjektu = s1.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.zakazka s2 " 
			+"		ON sh.obchodni_pripad = s2.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.organizace org1 " 
			+"		ON sh.organizace = org1.cislo_subjektu " 
			+"	LEFT OUTER JOIN	lcs.expozitura_cizi expo1 " 
			+"		ON sh.expozitura = expo1.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s3 " 
			+"		ON sh.expozitura = s3.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.organizace org2 " 
			+"		ON sh.organizace2 = org2.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s4 " 
			+"		ON sh.zavedl = s4.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.zamestnanci zam " 
			+"		ON sh.zavedl = zam.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v1 " 
			+"		ON v1.cislo_subjektu = sh.obchodni_pripad AND v1.cislo_vztahu = 10743 " 
			+"	LEFT OUTER JOIN lcs.platebni_podminka pp " 
			+"		ON pp.cislo_subjektu = isnull(v1.cislo_vztaz_subjektu,sh.platebni_podminka) " 
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v2 " 
			+"		ON v2.cislo_subjektu = sh.organizace AND v2.cislo_vztahu = 10769 " 
			+"	LEFT OUTER JOIN	lcs.expozitura_cizi fadr_org " 
			+"		ON v2.cislo_vztaz_subjektu = fadr_org.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s5 " 
			+"		ON fadr_org.cislo_subjektu = s5.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v3 " 
			+"		ON v3.cislo_subjektu = sh.expozitura AND v3.cislo_vztahu = 10768 " 
			+"	LEFT OUTER JOIN	lcs.expozitura_cizi fadr_expo " 
			+"		ON v3.cislo_vztaz_subjektu = fadr_expo.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s6 " 
			+"		ON fadr_expo.cislo_subjektu = s6.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.uda_expozitura_cizi uda_expo " 
			+"		ON sh.expozitura = uda_expo.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.uda_expozitura_cizi uda_expo6 " 
			+"		ON fadr_expo.cislo_subjektu = uda_expo6.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty doprava1 " 
			+"		ON doprava1.cislo_subjektu = sh.zpus_dopravy " 
			+"	LEFT OUTER JOIN lcs.cizjaznaz cij_doprava1 " 
			+"		ON cij_doprava1.subjekt_cij = sh.zpus_dopravy AND cij_doprava1.jazyk = isnull(v_cij.cislo_vztaz_subjektu, s_cij.cislo_subjektu) " 
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v5 " 
			+"		ON v5.cislo_subjektu = sh.organizace AND v5.cislo_vztahu = 10707 " 
			+"	LEFT OUTER JOIN lcs.subjekty doprava2 " 
			+"		ON doprava2.cislo_subjektu = v5.cislo_vztaz_subjektu " 
			+"	LEFT OUTER JOIN lcs.cizjaznaz cij_doprava2 " 
			+"		ON cij_doprava2.subjekt_cij = doprava2.cislo_subjektu AND cij_doprava2.jazyk = isnull(v_cij.cislo_vztaz_subjektu, s_cij.cislo_subjektu) " 
			+"	LEFT OUTER JOIN lcs.platebni_podminka " 
			+"		ON lcs.platebni_podminka.cislo_subjektu = sh.platebni_podminka " 
			+"	LEFT OUTER JOIN lcs.cizjaznaz cij_plat_podm " 
			+"		ON cij_plat_podm.subjekt_cij = sh.platebni_podminka AND cij_plat_podm.jazyk = isnull(v_cij.cislo_vztaz_subjektu, s_cij.cislo_subjektu) " 
			

			+"	LEFT OUTER JOIN lcs.vztahysubjektu v7 " 
			+"		ON v7.cislo_subjektu = sh.cislo_subjektu AND v7.cislo_vztahu = 5510 " 
			+"	LEFT OUTER JOIN lcs.kontaktni_osoby kos " 
			+"		ON kos.cislo_subjektu = v7.cislo_vztaz_subjektu " 
			+"	LEFT OUTER JOIN lcs.kontaktni_osoby kos2 " 
			+"		ON kos2.cislo_subjektu = sh.organizace2 " 

			+"	LEFT OUTER JOIN lcs.subjekty sub_sklad " 
			+"		ON sub_sklad.cislo_subjektu = sh.sklad " 
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v_expv " 
			+"		ON v_expv.cislo_vztahu = 10820  " 
			+"		AND v_expv.cislo_vztaz_subjektu = sh.sklad " 
			+"	LEFT OUTER JOIN lcs.expozitura_vlastni" 
			+"		ON lcs.expozitura_vlastni.cislo_subjektu = v_expv.cislo_subjektu " 
			
			+"	LEFT OUTER JOIN lcs.expozitura_cizi expo_prij " 
			+"		ON sh.expozitura2 = expo_prij.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s_expo_prij " 
			+"		ON sh.expozitura2 = s_expo_prij.cislo_subjektu " 
			
			+"	LEFT OUTER JOIN lcs.vztahysubjektu v8 " 
			+"		ON v8.cislo_subjektu = sh.cislo_subjektu AND v8.cislo_vztahu = 10830 " 
			+"	LEFT OUTER JOIN lcs.kontaktni_osoby kos3 " 
			+"		ON kos3.cislo_subjektu = v8.cislo_vztaz_subjektu"

			+" WHERE sh.cislo_subjektu = " + Format.ToSql(recordNumber);

		// Retrieve runs the query. Callers read columns by alias, so renaming an alias also means
		// changing the matching GetItem call.
		Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
		ds.Retrieve();
		
		return ds;
	}


	/// <summary>
	/// Loads one row per item, ordered by line number. switch_mena 'A' switches prices and totals
	/// to the currency columns, and cena_zaklad_new is the line base divided by quantity. Header
	/// values such as creator contacts, organization, total and validity repeat on every row, so
	/// the caller reads them from row 0. Item code and name prefer the catalogue number from
	/// nf_katalove_cislo_gat, then the stock card, then the source subject.
	/// </summary>
	private Datastore _DwNabidkaOlyCijNested(int recordNumber, int jazyk)
	{
		// dodani_priblizne is 'A' for state '1' when the planned date falls after the header date
		// plus (8 − weekday number) days. The weekday number depends on the server's first-day
		// setting.
		string sql = "SELECT  " 
			+"	sh.cislo_subjektu, " 
			+"	coalesce(kc.reference_subjektu, s6.reference_subjektu) zdroj_refer, " 
			+"	coalesce(cast(kc.nazev_subjektu as varchar(80)), kmen.nazev_subjektu,s6.nazev_subjektu) zdroj_nazev, " 

			+"	sp.pocet_jednotka, " 
			+"	isnull(cij_mj.reference_cij,s7.reference_subjektu) mj_refer,"
			+"	 " 
			+"	s8.reference_subjektu vyr_cislo, " 
			+"	isnull(case when sh.switch_mena= 'A'  " 
				+"		then sp.cena_jedn_mena else sp.cena_jedn end,0) cena_jedn, " 
			+"	isnull(rabat_polozka, rabat_navic) rabat_polozka, " 
			+"	isnull(case when sh.switch_mena= 'A' then sp.cena_zaklad_mena else sp.cena_zaklad end,0) cena_zaklad, " 

			+"	isnull(case when sh.switch_mena= 'A' then sp.cena_zaklad_mena else sp.cena_zaklad end,0) / sp.pocet cena_zaklad_new, " 

			+"	isnull(case when sh.switch_mena= 'A'  " 
				+"		then sp.dph_celkem_mena else sp.dph_celkem end,0) dph_celkem, " 
			+"	isnull(sp.sazba_dph,0) sazba_dph, " 
			+"	isnull(sh.kod_meny,'Kč') kod_meny, " 
			+"	case when sh.switch_mena= 'A'  " 
				+"		then sh.cena_celkem_mena else sh.cena_celkem end cena_celkem, " 
			+"	sp.datum_plan, " 
			+"	sh.datum_plan_do, " 
			+"	case when sh.switch_mena= 'A' then zaokrouhleni_celkem_mena " 
				+"		else zaokrouhleni_celkem end zaokrouhleni, " 
			+"	case when kmen.typ_kmen_karta = 'S' and sp.puvod_ceny in ('B','C','E') then null else sp.koncova_cena_jedn end cena_end, " +"	case when kmen.typ_kmen_karta = 'S' and sp.puvod_ceny in ('B','C','E') then null else sp.koncova_cena_jedn end cena_end_new, "
			+"	isnull(sh.kurs/isnull(sh.prepocet_eur,1)/isnull(sh.jednotka_kursu,1),1) kurs, " 
			+"	pt.poznamka pomocny_text_poznamka, " 	
			+"	sp.cislo_radky sk_polozka_cislo_radky, " 
			+"	s9.reference_subjektu sarze, " 
			+"	kmen.typ_kmen_karta, " 
			+"	sp.pocet, " 
			+"	s4.nazev_subjektu nakupci, " 
			+"	zam.telefon_prace telefon, " 
			+"	zam.e_mail e_mail, " 
			+"	zam.fax_prace zam_zam_fax, " 
			+"	dateadd(day,30,sh.datum) plati_do, " 
			+"	sh.organizace, " 
			+"	sh.stav, " 
			+"	case when sh.stav = '1' and " 
			+"	datediff(day, sp.datum_plan, dateadd(day, 8 "
			+"	-DATEPART(dw, sh.datum),sh.datum)) < 0  " 
			+"	then 'A' else 'N' end dodani_priblizne " 
			+" FROM lcs.sk_hlavicka sh " 
			+"	LEFT OUTER JOIN lcs.sk_polozka sp " 
			+"		ON sh.cislo_subjektu = sp.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s6 " 
			+"		ON sp.zdroj = s6.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s7 " 
			+"		ON sp.jednotka = s7.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.cizjaznaz cij_mj " 
			+"		ON cij_mj.subjekt_cij = sp.jednotka AND cij_mj.jazyk = " + jazyk
			+"	LEFT OUTER JOIN lcs.subjekty s8 " 
			+"		ON sp.vyrobek = s8.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.objektsubjekt v1 " 
			+"		ON v1.cislo_dokladu = sh.cislo_subjektu " 
			+"		AND v1.cislo_objektu = sp.cislo_objektu " 
			+"		AND v1.cislo_vztahu = 10784 " 
			+"	LEFT OUTER JOIN lcs.pomocny_text pt " 
			+"		ON pt.cislo_subjektu = v1.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s9 " 
			+"		ON sp.vyrobni_cislo = s9.cislo_subjektu " 
			
			+"	LEFT OUTER JOIN lcs.kmenova_karta_skladu kmen " 
			+"		ON sp.zdroj = kmen.cislo_subjektu " 

			+"	LEFT OUTER JOIN lcs.katalogove_cislo kc ON kc.cislo_subjektu = lcs.nf_katalove_cislo_gat(sp.zdroj, sh.organizace, sp.varianta_zbozi, " + Format.ToSql(jazyk)+ ", 'O') "
			
			+"	LEFT OUTER JOIN lcs.subjekty s4 " 
				+"		ON sh.zavedl = s4.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.zamestnanci zam " 
				+"		ON sh.zavedl = zam.cislo_subjektu " 
			+"	LEFT OUTER JOIN lcs.subjekty s10 " 
			+"		ON s10.cislo_subjektu = sh.organizace " 
			+" WHERE sh.cislo_subjektu = " + Format.ToSql(recordNumber)
			+ " ORDER BY sp.cislo_radky ASC ";

		Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);        
		ds.Retrieve();
		return ds;
	}

	/// <summary>
	/// Groups the items by VAT text: 'Osvobozeno' for a null rate, otherwise 'DPH', the
	/// whole-number rate and '%', so 21.00 gives "DPH 21%". Bases and tax are summed per group;
	/// header values are taken with min because they are equal on every row.
	/// </summary>
	private Datastore _DwSkDphTab(int recordNumber)
	{
		string sql = "SELECT " 
			+"	sum(isnull(case when sh.switch_mena= 'A' then sp.cena_zaklad_mena else sp.cena_zaklad end,0)) cena_zaklad, " 
			+"	sum(isnull(case when sh.switch_mena= 'A' " 
				+"		then sp.dph_celkem_mena else sp.dph_celkem end,0)) dph_celkem, " 
			+"	min(sp.sazba_dph) sazba_dph, " 
			+"	min(isnull(sh.kod_meny,'Kč')) kod_meny, " 
			+"	min(case when sh.switch_mena= 'A'" 
				+"		then sh.cena_celkem_mena else sh.cena_celkem end) cena_celkem, " 
			+"	min(case when sh.switch_mena= 'A' then zaokrouhleni_celkem_mena" 
				+"		else zaokrouhleni_celkem end) zaokrouhleni, " 
			+"	case when sp.sazba_dph is null then 'Osvobozeno' " 
			+"	else 'DPH '+cast(cast(sp.sazba_dph as int) as varchar(2))+'%' end dph_text " 
			+" FROM lcs.sk_hlavicka sh " 
			+"	LEFT OUTER JOIN lcs.sk_polozka sp " 
				+"		ON sh.cislo_subjektu = sp.cislo_subjektu " 
			+" WHERE sh.cislo_subjektu = " 
			+ Format.ToSql(recordNumber) 
			+" GROUP BY case when sp.sazba_dph is null then 'Osvobozeno' " 
			+"	else 'DPH '+cast(cast(sp.sazba_dph as int) as varchar(2))+'%' end ";

		Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);        
		ds.Retrieve();
		return ds;
	}



	/// <summary>
	/// Returns credit figures for one organization, only if it has a non-null sales credit.
	/// volny_kredit is the credit, minus unpaid amounts on issued invoices not in state '7', minus
	/// the totals of uninvoiced, non-internal type '2' documents: 100,000 − 30,000 − 20,000 =
	/// 50,000. pohledavky sums unpaid invoices whose configuration type is not 'Z'; pohledavky_po
	/// keeps those with a due date before today.
	/// </summary>
	private Datastore _DwVolnyKreditOlyCijNested(int organizace)
	{
		string sql = "select volny_kredit =  isnull( lcs.kredit.kredit_prodej ,0) "
			+ "- isnull((select isnull( sum(a.zbyva_uhradit) ,0) " 
			+" from lcs.faktura_vydana_hlavicka a " 
			+" where a.organizace = lcs.kredit.organizace and a.stav <> '7'),0)"
			+ "- isnull((select isnull ( sum(cena_celkem),0) "
			+" from lcs.sk_hlavicka vyd where vyd.typ = '2' "
			+" and vyd.fakturovano = 'N' and vyd.interni_doklad = 'N' "
			+" and vyd.vydej_v_evidencni_cene  = 'N' "
			+" and vyd.organizace = lcs.kredit.organizace ),0), " 
			+" pohledavky = isnull((select sum(a.zbyva_uhradit)"
			+" from lcs.faktura_vydana_hlavicka a"
			+" 	join lcs.faktura_config" 
			+"		on a.cislo_poradace = lcs.faktura_config.cislo_poradace"
			+"		and not lcs.faktura_config.typ_faktury = 'Z'"
			+" where a.organizace = lcs.kredit.organizace"
			+" 	and a.zbyva_uhradit <> 0 and a.stav <> '7'),0), "
			+" pohledavky_po = isnull((select sum(a.zbyva_uhradit) "
			+" from lcs.faktura_vydana_hlavicka a"
			+" 	join lcs.faktura_config"
			+"		on a.cislo_poradace = lcs.faktura_config.cislo_poradace"
			+"		and not lcs.faktura_config.typ_faktury = 'Z'"
			+" where a.organizace = lcs.kredit.organizace"
			+" 	and a.zbyva_uhradit <> 0 and a.stav <> '7'"
			+" 	and datediff(day,getdate(),a.datum_splatnosti)< 0),0), "
			+" prideleny_kredit =  isnull( lcs.kredit.kredit_prodej ,0), "
			+"	null null_value, "
			+" pohledavky_po_tol = isnull((select sum(a.zbyva_uhradit) "
			+" from lcs.faktura_vydana_hlavicka a"
			+" 	join lcs.faktura_config"
			+"		on a.cislo_poradace = lcs.faktura_config.cislo_poradace"
			+"		and not lcs.faktura_config.typ_faktury = 'Z'"
			+" where a.organizace = lcs.kredit.organizace"
			+" 	and a.zbyva_uhradit <> 0 and a.stav <> '7'"
			+" 	and datediff(day,getdate(),a.datum_splatnosti) "
			+"		< (-1)*isnull(lcs.kredit.faktor_tolerance,0)),0) "
			
			+" from lcs.kredit " 
			+" 	where organizace = " + organizace
			+ "and lcs.kredit.kredit_prodej is not null";
			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);        
		ds.Retrieve();

		return ds;
	}

		/// <summary>
		/// Finds the own bank account for the given currency: not locked and preferred for that
		/// currency, with bank name, address and SWIFT. Each account row is joined to every
		/// own-company row, and the footer reads the first row.
		/// </summary>
		private Datastore _DwPatickaCijGat(string kodMeny)
	{
	     string sql = 
		"SELECT " 
			+"	bsv.cislo_subjektu bankovni_spojeni_vlastni_cislo_subjektu, " 
			+"	bsv.kod_meny"+"		bankovni_spojeni_vlastni_bank_spoj_mena, " 
			+"	bsv.cislo_uctu"+"		bankovni_spojeni_vlastni_bank_spoj_cislo_uctu, " 
			+"	bsv.cislo_uctu_iban"+"	bankovni_spojeni_vlastni_bank_spoj_iban, " 
			+"	s_bu.reference_subjektu subjekty_bank_ustav_refer, " 
			+"	s_bu.nazev_subjektu"+"	subjekty_bank_ustav_nazev, " 
			+"	bu.ulice_banky"+"		bankovni_ustav_bank_ustav_ulice, " 
			+"	bu.misto_banky"+"		bankovni_ustav_bank_ustav_misto, " 
			+"	bu.psc_banky"+"		bankovni_ustav_bank_ustav_psc, " 
			+"	bu.swift_adresa"+"		bankovni_ustav_bank_ustav_swift, " 
			+"	org_vlast.nazev_subjektu fg_org_vlast_nazev, " 
			+"	org_vlast.ico fg_org_vlast_ico,  " 
			+"	org_vlast.dic fg_org_vlast_dic,  " 
			+"	org_vlast.ulice fg_org_vlast_ulice,  " 
			+"	org_vlast.misto fg_org_vlast_misto,  " 
			+"	org_vlast.psc fg_org_vlast_psc,  " 
			+"	org_vlast.telefon fg_org_vlast_telefon,  " 
			+"	org_vlast.fax fg_org_vlast_fax,  " 
			+"	org_vlast.spisova_znacka fg_org_vlast_spisova_znacka  " 
			+"FROM lcs.bankovni_spojeni_vlastni bsv " 
			+"LEFT OUTER JOIN lcs.subjekty s_bu ON s_bu.cislo_subjektu = bsv.cislo_bank_ustav " 
			+"LEFT OUTER JOIN lcs.bankovni_ustav bu ON bu.cislo_subjektu = bsv.cislo_bank_ustav " 
			+"LEFT OUTER JOIN lcs.organizace_vlastni org_vlast ON 1 = 1 " 
			+"WHERE (bsv.zamek = 'N') and (bsv.prefer_ucet_pro_menu = 'A') and (bsv.kod_meny = " + Format.ToSql(kodMeny) + ") " ;                       

		Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);        
		ds.Retrieve();
		return ds;
	}
	}
	
	
}
