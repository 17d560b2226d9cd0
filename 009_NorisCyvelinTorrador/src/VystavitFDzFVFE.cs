/*
 * Before an incoming invoice is saved from an outgoing invoice, this fills the incoming invoice's
 * organizace2 and each entry's kontace from data behind the outgoing invoice. Register stores the
 * function as a weak reference and hooks its update-before event. The handler then takes one of
 * two paths. If an outgoing invoice line is based on a header of typ '2', that header's
 * organizace2 and the ucet_pro_fv of each item's prefix are used. Otherwise the outgoing lines'
 * UDA prijemce, ucet_prijemce and puvodni_ucet values are used.
 */
using Noris.LCS.Invoice;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Noris.Repo; 
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.Srv.Extensions;
using Noris.LCS.Helios;

namespace Noris.Cyvelin.Torrador
{
	public class VystavitFDzFVFE : IFunctionExtender
	{
		/// <summary>
		/// Returns the registered function while the weak reference still holds it, otherwise null.
		/// </summary>
		VystavitFDzFVCwl _Cwl
		{
			get
			{
				return (__Cwl != null && __Cwl.IsAlive) ? __Cwl.Target as VystavitFDzFVCwl : null;
			}
		}
		/// <summary>
		/// Keeps only a weak reference to the sender, then subscribes through the property, so the
		/// handler runs on every later update-before event of that function.
		/// </summary>
		public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
		{
			__Cwl = new WeakReference(sender);
			_Cwl.onInvoiceInUpdateBeforeEvent += OnInvoiceInUpdateBeforeEvent;
		}

		void OnInvoiceInUpdateBeforeEvent(object sender, VystavitFDzFVCwl.InvoiceInUpdateBeforeEventArgs e)
		{
			// The outgoing invoice's record number becomes the one SQL parameter used to find the
			// header behind its lines.
			DbParameter paramFV = e.InvoiceOutInstance.RecordNumber.ToDbParameter("FakturaVydana");
			#region Získání výdejky, organizace pro FVP
			string replikujOrganizaci = string.Format(@"
                SELECT DISTINCT
                    skh.cislo_subjektu
                FROM lcs.faktura_vydana_polozka fvp
                    JOIN lcs.sk_hlavicka skh ON skh.cislo_subjektu = fvp.podklad AND skh.typ = '2' /*Výdejka*/
                WHERE fvp.cislo_subjektu = {0}", paramFV);
			// GetValue falls back to 0 when the query returns no row, and that sends control to
			// the UDA-based branch below.
			int vydejka = SqlSelect.GetValue<int>(replikujOrganizaci, 0, paramFV);
			if (vydejka > 0)
			{
				int orgPro = SqlSelect.GetAttribute<int>(211, vydejka, "organizace2", AttributeTypes.Standard);
				// When the header has no positive organizace2, the handler returns at once and
				// leaves neither the organisation nor any kontace set on the incoming invoice.
				if (orgPro <= 0)
				{
					return;
				}
				else
				{
					e.InvoiceInInstance.DataContainer.SetRelation(e.InvoiceInInstance.Master, 0, "organizace2", orgPro);

					// Both parameters are created once and formatted into the SQL text a single
					// time; the loop only changes their Value before each execution.
					DbParameter paramVydejka = 0.ToDbParameter("Podklad");
					DbParameter paramRadaVydejka = 0.ToDbParameter("PodkladPolozka");
					replikujOrganizaci = string.Format(@"
                    SELECT
                        uda_prefix.ucet_pro_fv
                    FROM lcs.sk_hlavicka skh
                        JOIN lcs.sk_polozka skp ON skp.cislo_subjektu = skh.cislo_subjektu
                            AND skp.cislo_objektu = {0}
                        JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj
                        JOIN lcs.uda_kmenova_karta_prefix uda_prefix ON uda_prefix.cislo_subjektu = kks.prefix
                    WHERE skh.cislo_subjektu = {1} AND skh.typ = '2' /*Výdejka*/", paramRadaVydejka, paramVydejka);
					// Incoming entries are paired with outgoing entries by matching the incoming
					// podklad_polozka against the outgoing cislo_objektu. Entries with 0 in
					// podklad_polozka, and entries with no match, are skipped.
					for (int i = 0; i < e.InvoiceInInstance.Entries.RowCount(); ++i)
					{
						int cisloRadkyVydejky = e.InvoiceInInstance.Entries.GetRelation(i, "podklad_polozka");
						if (cisloRadkyVydejky == 0)
							continue;

						int radkaFV = e.InvoiceOutInstance.Entries.FindRow("cislo_objektu=" + cisloRadkyVydejky.ToDataExpression());
						if (radkaFV >= 0)
						{
							paramVydejka.Value = e.InvoiceOutInstance.Entries.GetRelation(radkaFV, "podklad");
							paramRadaVydejka.Value = e.InvoiceOutInstance.Entries.GetRelation(radkaFV, "podklad_polozka");

							// A result of 0 (no row, or no ucet_pro_fv on the prefix) leaves that
							// entry's kontace unchanged.
							int ucetProFV = SqlSelect.GetValue<int>(replikujOrganizaci, 0, paramVydejka, paramRadaVydejka);
							if (ucetProFV > 0)
							{
								int cisloKontaceUcet = 0;
								string cisloKontaceUcetString = SqlSelect.GetReference(ucetProFV);
                                // The kontace depends only on the account reference's leading
                                // text: a reference beginning "604" gives 86273, and any other
                                // gives 86296.
                                if (cisloKontaceUcetString.StartsWith("604"))
                                    cisloKontaceUcet = 86273;
                                else
                                    cisloKontaceUcet = 86296;

								e.InvoiceInInstance.DataContainer.SetRelation(e.InvoiceInInstance.Entries, i, "kontace", cisloKontaceUcet);
							}
						}
					}
				}
			}
			else
			{
				// Collects the distinct positive UDA prijemce values across all outgoing entries;
				// rows with 0 are ignored.
				IEnumerable<int> prijemce = e.InvoiceOutInstance.Entries
					.AsEnumerable().Where(x => Datastore.GetRelation(x, e.InvoiceOutInstance.GetUdaEntriesPrefix() + "prijemce") > 0)
					.Select(x => Datastore.GetRelation(x, e.InvoiceOutInstance.GetUdaEntriesPrefix() + "prijemce")).Distinct();
				// organizace2 is set only when exactly one recipient occurs. With two different
				// recipients, or none, it stays as it was.
				if (prijemce.Count() == 1)
					e.InvoiceInInstance.DataContainer.SetRelation(e.InvoiceInInstance.Master, 0, "organizace2", prijemce.First());

				for (int i = 0; i < e.InvoiceInInstance.Entries.RowCount(); ++i)
				{
					int cisloRadkyVydejky = e.InvoiceInInstance.Entries.GetRelation(i, "podklad_polozka");
					if (cisloRadkyVydejky == 0)
						continue;

					int radkaFV = e.InvoiceOutInstance.Entries.FindRow("cislo_objektu=" + cisloRadkyVydejky.ToDataExpression());
					if (radkaFV >= 0)
					{
						int ucetPrijemce = e.InvoiceOutInstance.Entries.GetRelation(radkaFV, e.InvoiceOutInstance.GetUdaEntriesPrefix() + "ucet_prijemce");
						if (ucetPrijemce > 0)
						{
							int cisloKontaceUcet = 0;
							string cisloKontaceUcetString = SqlSelect.GetReference(ucetPrijemce);
							if (cisloKontaceUcetString.StartsWith("604"))
								cisloKontaceUcet = 86273;
							else
								cisloKontaceUcet = 86296;

							e.InvoiceInInstance.DataContainer.SetRelation(e.InvoiceInInstance.Entries, i, "kontace", cisloKontaceUcet);
						}

						// A positive puvodni_ucet is written straight into kontace after the
						// ucet_prijemce rule above. When both are present, puvodni_ucet wins:
						// ucet_prijemce giving 86296 followed by puvodni_ucet 500 leaves 500.
						int ucetDodavatele = e.InvoiceOutInstance.Entries.GetRelation(radkaFV, e.InvoiceOutInstance.GetUdaEntriesPrefix() + "puvodni_ucet");
						if (ucetDodavatele > 0)
							e.InvoiceInInstance.DataContainer.SetRelation(e.InvoiceInInstance.Entries, i, "kontace", ucetDodavatele);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Starts as null, so _Cwl yields null until Register has run.
		/// </summary>
		private WeakReference __Cwl = null;
	}
}
