/*
 * Runs the rules from lcs.iom that are marked as soft checks ("mekka kontrola") for one subject of
 * a class and function, and collects a message for each rule the subject fails. Init requires
 * exactly one selected record, and MekkeKontrolyPriUkonceni stores the result in OutputParams. For
 * each rule, MekkeKontroly may first count the subject against a condition filter. It then counts
 * the subject against the assertion filter. Both counts use a parser from _InitParser, restricted
 * by the master table's primary key.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
	class MekkeKontrolyPriUkonceniCwl : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
			base.Init(e);
			// Exactly one record is required, because MekkeKontrolyPriUkonceni reads only
			// RecordNumbers[0].
			if ((RecordNumbers).Count != 1)
				Message.Error("GatWMS022008");
		}


		/// <summary>
		/// Builds a count(*) query over the class's from clause. masterTable and primaryKey are
		/// returned so the caller can narrow the count to a single subject.
		/// </summary>
		private static SqlParser _InitParser(int trida, int poradac, out string masterTable, out string primaryKey)
		{
			string fromClause = Noris.Cyvelin.Srv.Globals.GetClassFromClause(trida, out masterTable, out primaryKey);
			string sel = "SELECT count(*) FROM " + fromClause;
			// to get at least something as select, not that important
			SqlParser parser = new SqlParser(sel, trida, -1, poradac);
			// no period allowed
			parser.ClearPeriod();
			return parser;
		}

		public void MekkeKontrolyPriUkonceni()
		{
			OutputParams = MekkeKontroly(C_WMS_PROCES, C_ZASILKA_PROCES, RecordNumbers[0], FUNKCE_WMS_PROCES_UKONCIT);
		}


		/// <summary>
		/// Returns one "hlaska" row per failed rule. An empty datastore means no matching rule
		/// failed.
		/// </summary>
		public static Datastore MekkeKontroly(int trida, int poradac, int subjekt, int funkce)
		{
			Datastore result = Datastore.CreateDatastore("hlaska,string");
			string sql = @"SELECT cislo_nonsubjektu, filtr_podminka, filtr_tvrzeni,
vztah,'' dbname,filtr_podminka,hlaska,lcs.filter_painter.cislo_tridy as trida_vztahu,
lcs.noris_relations.statdyn,lcs.noris_relations.typ,lcs.noris_relations.column_name,
skip_rpl,rozsah_platnosti,seznam_poradacu,lcs.iom.zpusob_kontroly,lcs.iom.funkce,lcs.iom.check_level_visual,lcs.iom.check_level_nonvisual,lcs.iom.func_ask,
isnull(lcs.iom.nepouzivat_permanentni_filtr, 'N') as nopermfilter 
FROM lcs.iom 
JOIN lcs.filter_painter ON lcs.iom.filtr_tvrzeni=lcs.filter_painter.cislo_filtru and lcs.filter_painter.cislo_vztahu=0 
LEFT OUTER JOIN lcs.noris_relations ON lcs.iom.vztah=lcs.noris_relations.cislo_vztahu 
WHERE lcs.iom.cislo_tridy = " + Format.ToSql(trida) + @"
and lcs.iom.typ_omezeni='A' and lcs.iom.druh = 'O'
and lcs.iom.check_level_visual = 'A' /* mekka kontrola */
and lcs.iom.funkce = " + Format.ToSql(funkce) + @"
and lcs.iom.aktivni='A'";
			Datastore ds = SqlSelect.CreateDatastore(sql);
			int rows = ds.Retrieve();
			for (int i = 0; i < rows; i++)
			{
				int filterRpl = ds.GetItemInt32(i, "filtr_podminka");
				int filter = ds.GetItemInt32(i, "filtr_tvrzeni");
				// A filtr_podminka above zero makes the rule conditional. Zero or a negative value
				// makes it apply unconditionally.
				bool exists = (filterRpl > 0);
				bool apply = true;
				if (exists)
				{
					string masterTable;
					string primaryKey;
					SqlParser parser = _InitParser(trida, poradac, out masterTable, out primaryKey);
					var bfRpl = new BigFilter(filterRpl);
					bfRpl.Parenthesize();
					bfRpl.Apply(parser);
					string sql2 = parser.BuildSql();
					// The built SQL may already contain a WHERE from the filter, so the key test
					// is joined with "and" or opens a new WHERE. For example, with a filter the
					// query ends "...WHERE (filter) and T.pk=123".
					if (sql2.IndexOf("WHERE") >= 0)
						sql2 += " and ";
					else
						sql2 += " WHERE ";
					sql2 += masterTable + "." + primaryKey + "=" + Format.ToSql(subjekt);
					// The rule is evaluated only when the subject matches the condition filter.
					apply = (SqlSelect.GetInt32(sql2) > 0);
				}
				if (apply)
				{
					string masterTable;
					string primaryKey;
					SqlParser parser = _InitParser(trida, poradac, out masterTable, out primaryKey);
					var bf = new BigFilter(filter);
					bf.Parenthesize();
					bf.Apply(parser);
					string sql2 = parser.BuildSql();
					if (sql2.IndexOf("WHERE") >= 0)
						sql2 += " and ";
					else
						sql2 += " WHERE ";
					sql2 += masterTable + "." + primaryKey + "=" + Format.ToSql(subjekt);
					int value = SqlSelect.GetInt32(sql2);
					// A zero count means the subject does not meet the assertion filter, so the
					// rule's message is reported.
					if (value == 0)
					{
						string txt = RecordRule.GetMessageTranslation(ds.GetItemInt32(i, "cislo_nonsubjektu"));
						// Falls back to the stored hlaska text when the translation is empty or
						// only whitespace.
						if (string.IsNullOrWhiteSpace(txt)) txt = ds.GetItemString(i, "hlaska");
						int p2 = result.InsertRow();
						// The message is prefixed with the rule number, for example "IOM 57:
						// text".
						result.SetItem<string>(p2, "hlaska", "IOM " + ds.GetItemInt32(i, "cislo_nonsubjektu").ToString() + ": " + txt);
					}
				}
			}

			return result;
		}
	}
}
