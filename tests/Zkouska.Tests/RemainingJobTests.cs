using System.Collections.Generic;
using System.Linq;
using Noris.Cyvelin.Zkouska;
using Noris.Srv;
using NorisHost;
using Xunit;

namespace Zkouska.Tests
{
    /// <summary>The forms of 014's classes, driven as the host's form drives them.</summary>
    public class RemainingJobTests
    {
        public RemainingJobTests()
        {
            Host.Load(typeof(ImportCwl).Assembly);
            Host.Reset();
        }

        private static NrsInstance Open(int classNumber, int recordNumber, params (string, object)[] values)
        {
            Database.Store(classNumber, recordNumber, 0, values.ToDictionary(v => v.Item1, v => v.Item2));
            NrsInstance inst = NrsInstance.GetInstance(classNumber);
            inst.Retrieve(recordNumber);
            return inst;
        }

        [Fact]
        public void ImportDefinition_ChoosingAFolderFillsItsClassAndFreesTheEntryColumnsOfAClassWithEntries()
        {
            Registration.ReadLines(new[] { "table 211 lcs.sk_hlavicka lcs.sk_polozka subject", "table 22664 lcs.hodnota_mereni_22 - nonsubject", "folder 27 211", "folder 28 22664" });
            NrsInstance definition = NrsInstance.GetInstance(ImportDefinitionInst.CisloTridy);

            definition.DataContainer.SetRelation(definition.Master, 0, "target_folder_number", 27, new KeyValueList(true));
            definition.ChangeFormData(FormDataChangedSource.Data);
            Assert.Equal(211, definition.Master.GetRelation(0, "target_class_number"));
            Assert.Empty(definition.Master.Form.Protected);

            definition.DataContainer.SetRelation(definition.Master, 0, "target_folder_number", 28, new KeyValueList(true));
            definition.ChangeFormData(FormDataChangedSource.Data);
            Assert.Equal(new[] { "entries_attributes", "entries_static_relations", "entries_dynamic_relations" }, definition.Master.Form.Protected);
        }

        [Fact]
        public void MerenaVlastnost_EnteringTheLastValueMarksItEnteredAndStampsTheMeasurementDate()
        {
            Open(VysledekZkouskyInst.CisloTridy, 10, ("zkouska", 5));
            NrsInstance vlastnost = Open(MerenaVlastnostInst.CisloTridy, 41, ("stav", "N"), ("vysledek_zkousky", 10), ("vlastnost_zkousky", 0));

            vlastnost.ChangeItem("vysledek_mereni", "2.5");
            vlastnost.Update();

            Assert.Equal("A", SqlSelect.GetAttributeString(MerenaVlastnostInst.CisloTridy, 41, "stav"));
            Assert.Contains(Database.Statements, s => s.Contains("FROM lcs.merena_vlastnost_22") && s.EndsWith("VysledekZkousky=10, StavNezadano='N'"));
            Assert.NotNull(SqlSelect.GetAttribute<object>(VysledekZkouskyInst.CisloTridy, 10, "datum_mereni"));
        }

        [Fact]
        public void MerenaVlastnost_LeavesTheDateWhileAnotherPropertyIsNotEntered()
        {
            Open(VysledekZkouskyInst.CisloTridy, 10, ("zkouska", 5));
            NrsInstance vlastnost = Open(MerenaVlastnostInst.CisloTridy, 41, ("stav", "N"), ("vysledek_zkousky", 10), ("vlastnost_zkousky", 0));
            Database.AddRows("FROM lcs.merena_vlastnost_22", "x,int", new object[] { 0 });

            vlastnost.ChangeItem("vysledek_mereni", "2.5");
            vlastnost.Update();

            Assert.Null(SqlSelect.GetAttribute<object>(VysledekZkouskyInst.CisloTridy, 10, "datum_mereni"));
        }

        [Fact]
        public void VlastnostZkousky_OffersTheMeasurementsOfItsTestOnly()
        {
            Registration.ReadLines(new[] { "table 22544 lcs.mereni_22 - nonsubject" });
            Noris.Repo.Relations.Register(MereniInst.CisloTridy, "lcs.mereni_22.zkouska", 24950);
            NrsInstance vlastnost = Open(VlastnostZkouskyInst.CisloTridy, 31, ("zkouska", 5));

            BigFilter filter = vlastnost.FillRelation(VlastnostZkouskyInst.DynamicRelations.ProvedeniMereni);

            Assert.Equal(new[] { "lcs.mereni_22.zkouska = 5 (relation 24950)" }, filter.Conditions);
        }

        [Fact]
        public void VlastnostZkousky_RefusesTheLookupBeforeTheTestIsChosen()
        {
            NrsInstance vlastnost = Open(VlastnostZkouskyInst.CisloTridy, 31, ("zkouska", 0));
            Assert.Throws<NrsException>(() => vlastnost.FillRelation(VlastnostZkouskyInst.DynamicRelations.Norma));
            Assert.Equal(new[] { "Error: 'Zkouška' musí být vyplněná." }, Host.Messages);
        }

        [Fact]
        public void VysledekZkousky_ANewSampleMovesToItsMeasuredProperties()
        {
            NrsInstance vysledek = Open(VysledekZkouskyInst.CisloTridy, 10, ("zkouska", 5), ("norma", 6), ("provedeni_mereni", 7), ("vzorek", 8));

            vysledek.DataContainer.SetRelation(vysledek.Master, 0, "vzorek", 9);
            vysledek.Update();

            Assert.Contains(Database.Statements, s => s.Contains("SET mv.vzorek = vz.vzorek") && s.Contains("FROM lcs.vysledek_zkousky_22 vz") && s.EndsWith("VysledekZkousky=10"));
            Assert.DoesNotContain(Database.Statements, s => s.Contains("FROM lcs.vlastnost_zkousky_22"));
        }

        [Fact]
        public void VysledekZkousky_ADuplicateKeepsTheSampleOnItsMeasuredProperties()
        {
            Open(VysledekZkouskyInst.CisloTridy, 10, ("zkouska", 5), ("vzorek", 8));
            Open(MerenaVlastnostInst.CisloTridy, 41, ("vysledek_zkousky", 10), ("vzorek", 8));
            Database.AddRows("SELECT cislo_nonsubjektu FROM lcs.merena_vlastnost_22 WHERE vysledek_zkousky", "cislo_nonsubjektu,int", new object[] { 41 });

            int duplicate = VysledekZkouskyInst.DuplicateVysledekZkousky(10);

            var copy = Database.Records.Single(r => r.ClassNumber == MerenaVlastnostInst.CisloTridy && r.RecordNumber != 41);
            Assert.Equal(new object[] { duplicate, 8 }, new[] { copy.Master.Rows[0]["vysledek_zkousky"], copy.Master.Rows[0]["vzorek"] });
        }

        [Fact]
        public void Vzorek_TheStateCanOnlyBeChangedByCode()
        {
            NrsInstance vzorek = Open(VzorekInst.CisloTridy, 8);
            vzorek.ChangeFormData(FormDataChangedSource.Retrieve);
            Assert.Equal(new[] { "stav" }, vzorek.Master.Form.Protected);
        }
    }
}
