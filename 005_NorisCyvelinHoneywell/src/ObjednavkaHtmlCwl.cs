/*
 * Builds an HTML order document for the single selected record, saves it as a file and sends it by
 * mail with the file attached. The three public entry points differ only in the language and in
 * the two flags they pass to ObjednavkaHtml. ObjednavkaHtml reads the header row into ds and
 * writes the XHTML page with an XmlTextWriter. It then reads the item rows into ds2 and the
 * own-organisation row into dsx, and closes the file. Only after the file is closed does it hand
 * the file to a communicator, addressed to e-mails of records linked to the order. Init requires
 * exactly one selected record, because every later query uses RecordNumbers[0].
 */
using Noris.Srv;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Order-printing action class whose public parameterless methods are the entry points, each
	/// run against the current record selection.
	/// </summary>
	public class ObjednavkaHtmlCwl : NrsCowley
	{
		/// <summary>
		/// Raises error GatHoney000024 whenever the selection is not exactly one record; for
		/// example, 0 or 3 selected records both give Count != 1.
		/// </summary>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			bool bMessage = this.RecordNumbers.Count != 1 ? true : false;

			if (bMessage)
				Message.Error("GatHoney000024");
		}

		public void objednavka_v_html_cea()
		{
			// max() collapses the system configuration to a single legislation value, and "CZ" is
			// passed as the fallback; the result is used as the message language for the domestic
			// variant.
			string sSec2Lang = SqlSelect.GetString("select max(legislation) from lcs.system_config", "CZ");
			ObjednavkaHtml(false, sSec2Lang, false);
		}

		public void objednavka_zahr_v_html_cea()
		{
			// Foreign variant: English texts, foreign layout, no price columns.
			ObjednavkaHtml(true, "EN", false);
		}

		public void objednavka_zahr_v_html_s_cenou()
		{
			// Foreign variant in English that also adds unit price and currency columns to the
			// item table.
			ObjednavkaHtml(true, "EN", true);
		}


		/// <summary>
		/// zahranicni switches the layout. When it is false, the warehouse, order date, payment
		/// terms, registry mark, ico and dic rows are written and units come from mj_refer_refer.
		/// When it is true, shipping moves to the header, extra footer paragraphs and the customs
		/// country name appear, and units come from mj_refer. sCenou adds two item columns.
		/// </summary>
		public void ObjednavkaHtml(bool zahranicni, string language, bool sCenou)
		{
			Datastore ds = VD.VD.SqlSelect_CreateDatastore("execute lcs.nsp_dw_objednavka_oly", "@cislo_subjektu,int");
			// The selected record number is bound to @cislo_subjektu; the header data is expected
			// in a single row.
			ds.Retrieve(this.RecordNumbers[0]);
			// Exactly one header row is expected; every later ds read uses row 0.
			bool bMessageStav = ds.RowCount() != 1 ? true : false;

			if (bMessageStav) Message.Error("GatHoney000025");

			string sCaption = Message.GetMessageForLanguage("GatHoney000026", language); // Objednavka
			// docId names the file and also feeds the title and the mail subject; an empty
			// doklad_refer becomes "xxx". For example, "OBJ-17" gives Download/OBJ-17.html under
			// the application path, and a later run with the same reference writes to the same
			// path.
			string docId = ds.GetItemString(0, "doklad_refer", "xxx");
			string outputFile = gCache.PhysicalPath + "/Download/" + docId + ".html";

			// Constructing the writer with a path creates or truncates that file.
			XmlTextWriter w = new XmlTextWriter(outputFile, Encoding.Default);

			// Indented output only affects layout; inline text and the raw fragments are written
			// where they are called.
			w.Formatting = Formatting.Indented;
			w.WriteStartDocument();

			w.WriteDocType("html", "-//W3C//DTD XHTML 1.0 Transitional//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd", null);

			#region Body
			// The XHTML namespace is declared on the root, so the unprefixed child elements
			// written below inherit it.
			w.WriteStartElement("html", "http://www.w3.org/1999/xhtml");

			#region Head
			w.WriteStartElement("head");

			#region meta
			w.WriteStartElement("meta");
			w.WriteAttributeString("http-equiv", "Content-Type");
			// The charset announced to browsers is written as a fixed string, independent of the
			// writer's encoding argument.
			w.WriteAttributeString("content", "text/html; charset=windows-1250");
			w.WriteEndElement(); //meta
								 #endregion meta

			#region title
			w.WriteStartElement("title");
			// Caption and reference are concatenated with no separator, for example caption +
			// "OBJ-17".
			w.WriteString(sCaption + docId);
			w.WriteEndElement(); //title
								 #endregion title

			#region style
			// CSS rules go through WriteRaw so their text is not escaped. Each rule starts with
			// CRLF so it lands on its own line. The ids title and doklad_refer and the classes
			// italic_style and bold_weight are used later in the body.
			w.WriteStartElement("style");
			w.WriteAttributeString("type", "text/css");

			string style = "\r\nBODY  { font-family:serif; font-size:10pt }";
			w.WriteRaw(style);

			style = "\r\nTABLE  { font-family:serif; font-size:10pt;}";
			w.WriteRaw(style);

			style = "\r\nTD  { vertical-align:top;}";
			w.WriteRaw(style);

			style = "\r\nTH  { vertical-align:top; text-align:left;}";
			w.WriteRaw(style);

			style = "\r\n#title  { font-weight:bold; }";
			w.WriteRaw(style);

			style = "\r\n#doklad_refer { font-weight:bold; font-size:150%; }";
			w.WriteRaw(style);

			style = "\r\n.italic_style { font-style:italic;}";
			w.WriteRaw(style);

			style = "\r\n.bold_weight { font-weight:bold;}";
			w.WriteRaw(style);

			w.WriteEndElement(); //style
								 #endregion style
			w.WriteEndElement(); //head
								 #endregion Head

			#region Body
			// Page layout is one outer table. Its first row has a left cell (own branch,
			// recipient) and a right cell (document header, dates, customer). Further rows use
			// colspan 2 to span both cells.
			w.WriteStartElement("body");
			w.WriteStartElement("table");
			w.WriteAttributeString("cellspacing", "15");
			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("valign", "top");

			#region Vlastni firma
			// Own-branch block. The inner table has four columns so that the Tel label, phone, Fax
			// label and fax fill one row, while name, street and postcode/place rows span all
			// four.
			w.WriteStartElement("fieldset");
			w.WriteStartElement("legend");
			w.WriteString(Message.GetMessageForLanguage("GatHoney000027", language));
			w.WriteEndElement();

			w.WriteStartElement("table");
			w.WriteAttributeString("width", "100%");
			w.WriteAttributeString("cellpadding", "2");
			w.WriteAttributeString("cellspacing", "0");

			w.WriteStartElement("tr");
			w.WriteStartElement("th");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_nazev_plny", ""));
			w.WriteEndElement();

			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_ulice", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_psc", ""));
			// &nbsp; goes through WriteRaw because WriteString would escape the ampersand into
			// &amp; and the entity would show as text.
			w.WriteRaw(" &nbsp; ");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_misto", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteString("Tel:");
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_telefon", ""));
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteRaw(" &nbsp; ");
			w.WriteString("Fax:");
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "expozitura_vlastni_fax", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteEndElement(); //table
			w.WriteEndElement(); //fieldset
			#endregion Vlastni firma

			w.WriteStartElement("br");
			w.WriteEndElement();

			#region prijemce
			// Recipient block uses a single-column table; the same prijemce column is shown again
			// in the customer block.
			w.WriteStartElement("fieldset");
			w.WriteStartElement("legend");
			w.WriteString(Message.GetMessageForLanguage("GatHoney000028", language));
			w.WriteEndElement();

			w.WriteStartElement("table");
			w.WriteAttributeString("width", "100%");
			w.WriteAttributeString("cellpadding", "2");
			w.WriteAttributeString("cellspacing", "0");

			w.WriteStartElement("tr");
			w.WriteStartElement("th");
			w.WriteString(ds.GetItemString(0, "org_nazev", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "prijemce", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "org_ulice", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "org_psc", ""));
			w.WriteRaw(" &nbsp; ");
			w.WriteString(ds.GetItemString(0, "org_misto", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteEndElement(); //table
			w.WriteEndElement(); //fieldset
			#endregion prijemce

			w.WriteEndElement(); //td
			// Right-hand cell of the first layout row: document title, header dates and the
			// customer block.
			w.WriteStartElement("td");
			w.WriteAttributeString("align", "right");

			#region doklad
			w.WriteStartElement("table");
			w.WriteAttributeString("width", "100%");

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("align", "right");

			// Caption and reference sit in separate spans so the #title and #doklad_refer rules
			// style them differently.
			w.WriteStartElement("span");
			w.WriteAttributeString("id", "title");
			w.WriteString(sCaption);
			w.WriteEndElement();

			w.WriteStartElement("span");
			w.WriteAttributeString("id", "doklad_refer");
			w.WriteString(docId);
			w.WriteEndElement();

			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndElement(); //table
								 #endregion doklad

			#region Sklad odber
			// Rows of this header table depend on zahranicni; the issue-date row is the only one
			// written in both variants.
			w.WriteStartElement("table");
			w.WriteAttributeString("width", "100%");

			//sklad se tu neni pouzit pro zahranicni firmy
			if (!zahranicni)
			{
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000030", language));
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(ds.GetItemString(0, "sklad_refer", ""));
				w.WriteEndElement();

				w.WriteEndElement();
			}

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("align", "right");
			w.WriteString(Message.GetMessageForLanguage("GatHoney000031", language));
			w.WriteEndElement();

			w.WriteStartElement("td");
			// A null issue date leaves the cell empty rather than formatting a default value.
			if (!ds.IsNull(0, "datumvyst"))
				w.WriteString(Format.DateTimeToString(ds.GetItemDateTime(0, "datumvyst"), NrsFormatType.Date));
			w.WriteEndElement();

			w.WriteEndElement();

			// Domestic orders show the order date here, foreign ones show the shipping method
			// instead. Domestic orders show shipping later in the customer block, so each variant
			// prints zp_dopr_ref exactly once.
			if (!zahranicni)
			{
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000032", language));
				w.WriteEndElement();

				w.WriteStartElement("td");
				if (!ds.IsNull(0, "objednavka_datum"))
					w.WriteString(Format.DateTimeToString(ds.GetItemDateTime(0, "objednavka_datum"), NrsFormatType.Date));
				w.WriteEndElement();

				w.WriteEndElement();
			}
			else
			{
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000034", language));
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(ds.GetItemString(0, "zp_dopr_ref", ""));
				w.WriteEndElement();

				w.WriteEndElement();
			}
			w.WriteEndElement(); //table
								 #endregion Sklad odber

			#region odberatel
			// Customer block, laid out like the own-branch block with four columns; its phone and
			// fax come from the dod_ columns.
			w.WriteStartElement("fieldset");
			w.WriteStartElement("legend");
			w.WriteString(Message.GetMessageForLanguage("GatHoney000029", language));
			w.WriteEndElement();

			w.WriteStartElement("table");
			w.WriteAttributeString("width", "100%");
			w.WriteAttributeString("cellpadding", "2");
			w.WriteAttributeString("cellspacing", "0");

			w.WriteStartElement("tr");
			w.WriteStartElement("th");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "fak_nazev", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "prijemce", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "fak_ulice", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteAttributeString("colspan", "4");
			w.WriteString(ds.GetItemString(0, "fak_psc", ""));
			w.WriteRaw(" &nbsp; ");
			w.WriteString(ds.GetItemString(0, "fak_misto", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteStartElement("tr");
			w.WriteStartElement("td");
			w.WriteString("Tel:");
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "dod_telefon", ""));
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteRaw(" &nbsp; ");
			w.WriteString("Fax:");
			w.WriteEndElement();

			w.WriteStartElement("td");
			w.WriteString(ds.GetItemString(0, "dod_fax", ""));
			w.WriteEndElement();
			w.WriteEndElement();

			w.WriteEndElement(); //table

			// Domestic orders add payment terms and shipping method as a second table inside the
			// customer fieldset.
			if (!zahranicni)
			{
				w.WriteStartElement("table");
				w.WriteAttributeString("width", "100%");

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000033", language));
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(ds.GetItemString(0, "plat_podm_ref", ""));
				w.WriteEndElement();

				w.WriteEndElement();

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000034", language));
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(ds.GetItemString(0, "zp_dopr_ref", ""));
				w.WriteEndElement();

				w.WriteEndElement();
				w.WriteEndElement(); //table
			}

			w.WriteEndElement(); //fieldset
			#endregion odberatel

			// Closes the right-hand cell and the first layout row; the rows after this span both
			// layout cells.
			w.WriteEndElement(); //td
			w.WriteEndElement(); //tr

			#region Poznamky doklad
			// The note row is written only when the header note is not null; its label sits in a
			// div above the text.
			if (!ds.IsNull(0, "poznamka"))
			{
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "2");

				w.WriteStartElement("div");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000045", language));   //Poznamky :
				w.WriteEndElement(); //div

				w.WriteString(ds.GetItemString(0, "poznamka"));
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr
			}
			#endregion Poznamky doklad

			#region Zbozi / Polozky dokladu
			// Items are retrieved with the same record number plus the jazyk value from the header
			// row.
			Datastore ds2 = VD.VD.SqlSelect_CreateDatastore("execute lcs.nsp_dw_objednavka_oly_nested", "@cislo_subjektu,int,@jazyk,int");
			ds2.Retrieve(this.RecordNumbers[0], ds.GetItemInt32(0, "jazyk"));

			// colspan counts the item-table columns: No., date, article, name, quantity and unit
			// make 6, and unit price plus currency add 2 when sCenou, giving 8.
			int colspan = 0;
			if (sCenou)
				colspan = 8;
			else
				colspan = 6;

			// The item table and the whole footer, including contact and own-company data, are
			// written only when there is at least one item row; with none, the page ends after the
			// header blocks.
			if (ds2.RowCount() > 0)
			{
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "2");

				w.WriteStartElement("table");
				w.WriteAttributeString("width", "100%");
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", colspan.ToString());
				w.WriteStartElement("hr");
				w.WriteAttributeString("noshade", "noshade");
				w.WriteEndElement(); //hr
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr

				w.WriteStartElement("tr");
				w.WriteStartElement("th");
				w.WriteAttributeString("align", "right");
				w.WriteString("No.");
				w.WriteEndElement(); //th

				w.WriteStartElement("th");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000035", language));
				w.WriteEndElement(); //th

				w.WriteStartElement("th");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000036", language)); //artikl
				w.WriteEndElement(); //th

				w.WriteStartElement("th");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000046", language)); //nazev
				w.WriteEndElement(); //th

				if (sCenou)
				{
					w.WriteStartElement("th");
					w.WriteAttributeString("align", "right");
					w.WriteString(Message.GetMessageForLanguage("GatHoney000051", language)); //cena jednotkova
					w.WriteEndElement(); //th

					// Empty header cell above the currency column keeps the header at colspan
					// cells.
					w.WriteStartElement("th");
					w.WriteEndElement(); //th
				}

				w.WriteStartElement("th");
				w.WriteAttributeString("align", "right");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000037", language));
				w.WriteEndElement(); //th

				w.WriteStartElement("th");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000038", language));
				w.WriteEndElement(); //th

				w.WriteEndElement(); //tr

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", colspan.ToString());
				w.WriteStartElement("hr");
				w.WriteAttributeString("noshade", "noshade");
				w.WriteAttributeString("size", "1");
				w.WriteEndElement(); //hr
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr

				Datastore dsx;
				// Each item produces a main row and an alternative-name row, plus a third row when
				// the item note is not null.
				for (int i = 0; i < ds2.RowCount(); i++)
				{
					w.WriteStartElement("tr");

					w.WriteStartElement("td");
					w.WriteAttributeString("align", "right");
					// Line number printed with a trailing dot, for example 3 becomes "3.".
					w.WriteString(ds2.GetItemInt32(i, "cislo_radky").ToString() + ".");
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					if (!ds2.IsNull(i, "datum_plan"))
						w.WriteString(Format.DateTimeToString(ds2.GetItemDateTime(i, "datum_plan"), NrsFormatType.Date));
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					w.WriteAttributeString("class", "bold_weight");
					w.WriteString(ds2.GetItemString(i, "zdroj_refer", ""));
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					w.WriteString(ds2.GetItemString(i, "zdroj_nazev", ""));
					w.WriteEndElement(); //td

					if (sCenou)
					{
						w.WriteStartElement("td");
						w.WriteAttributeString("align", "right");
						// A missing unit price is read as 0 before formatting.
						w.WriteString(Format.NumberToString(ds2.GetItemDecimal(i, "cena_jedn", 0), "L10;D4;Z1;T0")); //cena jednotkova
						w.WriteEndElement(); //td

						w.WriteStartElement("td");
						w.WriteString(ds2.GetItemString(i, "kod_meny", "")); //mena
						w.WriteEndElement(); //td
					}

					w.WriteStartElement("td");
					w.WriteAttributeString("align", "right");
					w.WriteString(Format.NumberToString(ds2.GetItemDecimal(i, "pocet", 0), "L10;D2;Z1;T0"));
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					// Foreign orders take the unit from mj_refer, domestic ones from
					// mj_refer_refer.
					if (zahranicni)
						w.WriteString(ds2.GetItemString(i, "mj_refer", ""));
					else
						w.WriteString(ds2.GetItemString(i, "mj_refer_refer", ""));
					w.WriteEndElement(); //td
					w.WriteEndElement(); //tr

					// Two empty cells align under No. and date, and the alternative name spans
					// colspan - 2. For example, with prices 2 + 6 = 8 cells, matching the header
					// width.
					w.WriteStartElement("tr");

					w.WriteStartElement("td");
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					w.WriteEndElement(); //td

					w.WriteStartElement("td");
					w.WriteAttributeString("colspan", (colspan - 2).ToString());
					w.WriteAttributeString("class", "italic_style");
					w.WriteString(ds2.GetItemString(i, "alternativni_nazev", ""));
					w.WriteEndElement(); //td

					w.WriteEndElement(); //tr

					// Item note row: one empty cell plus colspan - 1, for example 1 + 5 = 6
					// without prices.
					if (!ds2.IsNull(i, "poznamka"))
					{
						w.WriteStartElement("tr");
						w.WriteStartElement("td");
						w.WriteEndElement(); //td
						w.WriteStartElement("td");
						w.WriteAttributeString("colspan", (colspan - 1).ToString());
						w.WriteString(ds2.GetItemString(i, "poznamka", ""));
						w.WriteEndElement(); //td
						w.WriteEndElement(); //tr
					}
				}

				w.WriteEndElement(); //table
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr
				#endregion Zbozi / Polozky dokladu

				#region Doplnek dokladu
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "2");

				w.WriteStartElement("table");
				w.WriteAttributeString("width", "100%");

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "4");

				// Text GatHoney000039 is always written; foreign orders append paragraphs
				// GatHoney000047 to GatHoney000050.
				w.WriteString(Message.GetMessageForLanguage("GatHoney000039", language));

				if (zahranicni)
				{
					w.WriteStartElement("p");
					w.WriteString(Message.GetMessageForLanguage("GatHoney000047", language));
					w.WriteEndElement(); //p

					w.WriteStartElement("p");
					w.WriteString(Message.GetMessageForLanguage("GatHoney000048", language));
					w.WriteEndElement(); //p

					w.WriteStartElement("p");
					w.WriteString(Message.GetMessageForLanguage("GatHoney000049", language));
					w.WriteStartElement("br");
					w.WriteEndElement(); //br
					w.WriteString(Message.GetMessageForLanguage("GatHoney000050", language));
					w.WriteEndElement(); //p
				}

				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "4");
				w.WriteStartElement("hr");
				w.WriteAttributeString("noshade", "noshade");
				w.WriteEndElement(); //hr
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr

				// Contact row reads buyer, phone, fax and e-mail from item row 0, which exists
				// because this block runs only when ds2 has rows.
				w.WriteStartElement("tr");
				w.WriteStartElement("td");

				w.WriteStartElement("span");
				w.WriteAttributeString("class", "bold_weight");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000040", language) + " ");
				w.WriteEndElement();

				w.WriteString(ds2.GetItemString(0, "nakupci", ""));

				w.WriteEndElement();

				w.WriteStartElement("td");

				w.WriteStartElement("span");
				w.WriteAttributeString("class", "bold_weight");
				w.WriteString("Tel.: ");
				w.WriteEndElement();

				w.WriteString(ds2.GetItemString(0, "telefon", ""));

				w.WriteEndElement();

				w.WriteStartElement("td");

				w.WriteStartElement("span");
				w.WriteAttributeString("class", "bold_weight");
				w.WriteString("Fax: ");
				w.WriteEndElement();

				w.WriteString(ds2.GetItemString(0, "zam_fax", ""));

				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");

				w.WriteStartElement("span");
				w.WriteAttributeString("class", "bold_weight");
				w.WriteString("E-mail: ");
				w.WriteEndElement();

				w.WriteStartElement("a");
				// The address goes into both the mailto link and the visible text; the writer
				// escapes attribute and text values.
				w.WriteAttributeString("href", "mailto:" + ds2.GetItemString(0, "e_mail", ""));
				w.WriteString(ds2.GetItemString(0, "e_mail", ""));
				w.WriteEndElement();

				w.WriteEndElement();
				w.WriteEndElement();

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "4");
				w.WriteStartElement("hr");
				w.WriteAttributeString("noshade", "noshade");
				w.WriteEndElement(); //hr
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr

				// Own-organisation data joined to its country for the customs name. The query has
				// no filter and only row 0 is read.
				dsx = VD.VD.SqlSelect_CreateDatastore(@"
select o.*, z.celni_nazev
 from lcs.organizace_vlastni o
left outer join lcs.zeme z on o.zeme=z.cislo_subjektu");
				dsx.Retrieve();

				// Own-company footer uses the same four-column layout: label, value, then two
				// cells that foreign orders leave empty.
				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteString(Message.GetMessageForLanguage("GatHoney000041", language));   //Firma:
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteAttributeString("class", "bold_weight");
				w.WriteString(dsx.GetItemString(0, "nazev_subjektu", ""));
				w.WriteRaw(" &nbsp; &nbsp; &nbsp; ");
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "2");
				w.WriteAttributeString("align", "right");
				// Registry mark is shown only on domestic orders.
				if (!zahranicni)
					w.WriteString(dsx.GetItemString(0, "spisova_znacka", ""));
				w.WriteEndElement();

				w.WriteEndElement();

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(dsx.GetItemString(0, "ulice", ""));
				w.WriteEndElement();

				w.WriteStartElement("td");
				// ico and dic are written only for domestic orders; foreign orders keep the cells
				// so rows stay four wide.
				if (!zahranicni)
				{
					w.WriteString(Message.GetMessageForLanguage("GatHoney000042", language));
					w.WriteString(dsx.GetItemString(0, "ico", ""));
					w.WriteRaw(" &nbsp; ");
				}
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteAttributeString("align", "right");
				if (!zahranicni)
				{
					w.WriteString(Message.GetMessageForLanguage("GatHoney000043", language));
					w.WriteString(dsx.GetItemString(0, "dic", ""));
				}
				w.WriteEndElement();

				w.WriteEndElement();

				w.WriteStartElement("tr");
				w.WriteStartElement("td");
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteString(dsx.GetItemString(0, "psc", ""));
				w.WriteRaw(" &nbsp; ");
				w.WriteString(dsx.GetItemString(0, "misto", ""));
				w.WriteEndElement();

				w.WriteStartElement("td");
				w.WriteAttributeString("colspan", "2");
				w.WriteEndElement();
				w.WriteEndElement();

				if (zahranicni)
				{ //kdyz je doklad k cizi firm, je treba uvest mezi kody i kod zeme
					w.WriteStartElement("tr");
					w.WriteStartElement("td");
					w.WriteEndElement();

					w.WriteStartElement("td");
					w.WriteString(dsx.GetItemString(0, "celni_nazev", ""));
					w.WriteEndElement();

					w.WriteStartElement("td");
					w.WriteAttributeString("colspan", "2");
					w.WriteEndElement();
					w.WriteEndElement();
				}

				w.WriteEndElement(); //table
				w.WriteEndElement(); //td
				w.WriteEndElement(); //tr
				#endregion Doplnek dokladu
			}

			// Closes the outer layout table, then body; the html element is closed after the
			// region marker.
			w.WriteEndElement(); //table
			w.WriteEndElement(); //body
			#endregion
			w.WriteEndElement(); //html
								 #endregion Body

			// The file is flushed and closed before the mail part attaches it.
			w.Flush();
			w.Close();

			#region Mail
			// The communicator is created for this class and folder and is disposed when the block
			// ends.
			using (CommunicatorCowley c = CommunicatorCowley.GetCommunicator(this.ClassNumber, this.FolderNumber, true))
			{
				// Binds the communicator to the selected record and to this action.
				c.Initialize(this.RecordNumbers[0], this);
				c.Properties.CloseOnSend = true;
				c.Properties.WriteToAuditlog = true;
				c.Properties.SendCopyToSender = false;
				string userName = gCache.UserName;
				string emailAddress = SqlSelect.GetCurrentUserEmailAddress();
				// Sender is built from the current user's name and the e-mail address looked up
				// for that user.
				c.MailMessage.SenderAddress = new MailRecipient(userName, emailAddress, MailRecipientType.Recepient).GetNameAndAddress();
				c.MailMessage.AddHegAttachments = true;
				c.MailMessage.DeliveryConfirmation = false;
				c.MailMessage.SendSeparately = false;
				// Subject uses the same caption + docId text as the page title.
				c.MailMessage.Subject = sCaption + docId;
				// Mail body is taken from Globals.GetPodpis for the current user number.
				c.MailMessage.Text = Globals.GetPodpis(gCache.UserNumber);

				List<MailRecipient> emtRecipients = new List<MailRecipient>();

				Int32Array records2;
				// Recipients are the records linked to the order through relation 10781, read from
				// the source side. Each one gets an entry with an empty name and the address from
				// Globals.GetEmail; no linked records leave the list empty.
				SqlSelect.GetRecordsForRelation(10781, this.RecordNumbers[0], RelationSide.SourceSide, out records2);
				foreach (int num in records2)
				{
					MailRecipient r = new MailRecipient("", Globals.GetEmail(num), MailRecipientType.Recepient);
					emtRecipients.Add(r);
				}

				c.AddRecipients(emtRecipients, true);
				// Attaches the HTML file written above by its path.
				c.AddAttachment(outputFile, CommunicatorCowley.Location.File);

				// ParamsOK is set before Run, after all properties, recipients and the attachment
				// are in place.
				c.ParamsOK = true;
				c.Run();
			}

			#endregion
		}
	}
}
