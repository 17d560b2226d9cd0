/*
 * Creates expedice records for a single jizda record. The parameters loaded from that record must
 * mark at least one expozitura with generovat_expedici 'A'. The query lists the jizda's items for
 * those expozitury together with each customer order, the vydejka linked by relation 195, and any
 * expedice linked to that vydejka by relation 23582. All rows are checked before anything is
 * created. The rows are then grouped by expozitura and vydejka, and each group becomes one new
 * record that is linked to the jizda and to the group's vydejky and added to ResultSet.
 */
using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
	/// <summary>
	/// Kód CWL: generuj_wms_expedici
	/// </summary>
	[CWlKod(CWlDbCommands.GenerujWmsExpediciKod, CWlDbCommandsGener.GenerujWmsExpediciGener, (int)WorkbenchNrsClassnameType.JizdaHlavicka, 0)]
	[UsedImplicitly]
	public class GenerujWmsExpediciCwl : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
			// SetParams, the query and the relations below all read only RecordNumbers[0].
			if (RecordNumbers.Count != 1) Message.Error("Funkce musí být spuštěna nad právě jedním záznamem.");
		}

		protected override void SetParams(SetParamsEventArgs e)
		{
			// The parameter rows of the chosen record are what CheckParams and GenerujWmsExpedici
			// iterate over.
			Params.Retrieve(RecordNumbers[0]);
		}

        protected override void CheckParams(CheckParamsEventArgs e)
        {
			bool overit = false;
            for (int inx = 0; inx < Params.Rows.Count; inx++)
            {
                // A missing value reads as "N", so only rows set explicitly to "A" count.
                if (Params.GetItemString(inx, "generovat_expedici", "N") == "A")
                {
					overit = true;
					break;
                }
            }

			if (!overit) Message.Error("Nebyla vybrána žádná expozitura pro generování expedice.");
        }

        public void GenerujWmsExpedici()
        {
			Int32Array expoList = new Int32Array();
            for (int inx = 0; inx < Params.Rows.Count; inx++)
            {
                if (Params.GetItemString(inx, "generovat_expedici", "N") == "A") expoList.Add(Params.GetItemInt32(inx, "expozitura", 0));
            }

            // Outer joins keep orders that have no vydejka in the result. Their null vydejka reads
            // as 0 and is reported at the check below. The record number and the expozitura list
            // are formatted straight into the SQL text.
            var sql = "SELECT p.cislo_radky radek, p.datum_od, expozitura.cislo_subjektu expozitura, obj.cislo_subjektu objednavka, vyd.cislo_subjektu vydejka, vyd.stav stav_vydejky, vs2.cislo_subjektu expedice\r\n" +
				"FROM lcs.jizda_800_hlavicka h\r\n" +
				"JOIN lcs.jizda_800_polozka p ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
				"JOIN lcs.subjekty expozitura ON expozitura.cislo_subjektu = p.misto1_v\r\n" +
				"JOIN lcs.pozadavek_sbs_800 pozadavek on pozadavek.cislo_subjektu = p.substrat_v\r\n" +
				"JOIN lcs.sk_hlavicka obj ON obj.cislo_subjektu = pozadavek.zasilka \r\n" +
				"LEFT OUTER JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 195 AND vs1.cislo_subjektu = obj.cislo_subjektu\r\n" +
				"LEFT OUTER JOIN lcs.sk_hlavicka vyd ON vs1.cislo_vztaz_subjektu = vyd.cislo_subjektu\r\n" +
				"LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu = 23582 AND vs2.cislo_vztaz_subjektu = vyd.cislo_subjektu\r\n" +
				"WHERE h.cislo_subjektu = " + Format.ToSql(RecordNumbers[0]) + "\r\n" +
				"AND expozitura.cislo_subjektu IN (" + Format.ToSql(expoList) + ")\r\n" +
				"ORDER BY expozitura, vydejka";

			var data = SqlSelect.RetrieveDatastore(sql);

			// The error is raised when no item of the jizda falls into a chosen expozitura.
			if (data.RowCount() == 0) Message.ErrorWithContext(RecordNumbersClassNumber, 0, SqlSelect.GetFolderNumber(RecordNumbers[0]), "Zvolená jízda nemá přiřazenou žádnou zákaznickou objednávku.");

			for (int inx = 0; inx < data.RowCount(); inx++)
			{
                int radek = data.GetItemInt32(inx, "radek", 0);
                int objednavka = data.GetItemInt32(inx, "objednavka", 0);
                int vydejka = data.GetItemInt32(inx, "vydejka", 0);
                int expedice = data.GetItemInt32(inx, "expedice", 0);
                string stavVydejky = data.GetItemString(inx, "stav_vydejky", "");

                // Both checks run on every row before grouping starts.
                if (vydejka == 0) Message.ErrorWithContext(RecordNumbersClassNumber, 0, SqlSelect.GetFolderNumber(RecordNumbers[0]), "Objednávka '%0' na řádku %1 nemá vystavenu návaznou výdejku.", SqlSelect.GetReference(objednavka), radek.ToString());
                // Relation 23582 is the same one that _Generuj adds below. A vydejka that is
                // already linked to an expedice therefore stops a repeated run here.
                if (expedice > 0) Message.ErrorWithContext(RecordNumbersClassNumber, 0, SqlSelect.GetFolderNumber(RecordNumbers[0]), "Výdejka '%0' na řádku %1 již má přiřazenou expedici '%2'.", SqlSelect.GetReference(vydejka), radek.ToString(), SqlSelect.GetReference(expedice));
            }

            var view = new DsGroupVisitor(data, _Generuj, "expozitura", "vydejka");
			view.Grouping();
        }

		private void _Generuj(DsGroupVisitor.DsGroupEventArgs e)
		{
			using (var inst = NrsInstance.GetInstance(22388, 22352))
			{
				inst.Reset();
				// Each new record starts with stav_expedice 27, and its datum_plan and expozitura
				// come from the group's first row.
				inst.DataContainer.SetItem(inst.Master, 0, "stav_expedice", 27);
				inst.DataContainer.SetItem(inst.Master, 0, "datum_plan", Datastore.GetItem<DateTime>(e.View[e.StartGroup].Row, "datum_od"));
				inst.DataContainer.SetRelation(inst.Master, 0, "expozitura_vlastni", Datastore.GetItemInt32(e.View[e.StartGroup].Row, "expozitura", 0));
				// The vozidlo value is the jizda's "auto" attribute, read as a nullable int from
				// class 800031.
				inst.DataContainer.SetRelation(inst.Master, 0, "vozidlo", SqlSelect.GetAttribute<int?>(800031, RecordNumbers[0], "auto", Classes.AttributeTypes.Normal));
                // One relation 25011 to the jizda is added per record, and one relation 23582 is
                // added for each row of the group.
                inst.DataContainer.AddDynamicRelation(25011, RecordNumbers[0], RelationSide.Data2);
				for (int rowInx = e.StartGroup; rowInx <= e.EndGroup; rowInx++) inst.DataContainer.AddDynamicRelation(23582, Datastore.GetItemInt32(e.View[rowInx].Row, "vydejka", 0), RelationSide.Data2);
				inst.Update();
				ResultSet.Add(inst.RecordNumber);
			}
		}
	}
}
