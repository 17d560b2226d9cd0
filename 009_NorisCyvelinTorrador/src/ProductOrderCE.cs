/*
 * Extends the production order instance through events it subscribes to once Register receives an
 * NrsInstance, which it holds weakly and reads back through Inst. While an order is being
 * inserted, choosing a constr_element copies the element's cetnost_mereni and may preselect a
 * single matching test template. Choosing a template creates a defined test from it. When an
 * existing order is saved with a changed status, the before-save handler drops blocked-packaging
 * relations for status A. The after-save handler maintains the order's production planning record:
 * status N can also create a sample and run a function, and status A ends the recipe.
 */
using Noris.Cyvelin.Srv.Extensions;
using Noris.Repo;
using Noris.Srv;
using System;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>   
    /// Připojení rozšíření pro třídu Výrobní příkaz
    /// </summary>    
    public class ProductOrderCE : INrsClassExtender
    {
        /// <summary>
        /// WeakReference NrsInstance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Získání objektu NrsInstance
        /// </summary>
        private NrsInstance Inst
        {
            // Returns null once the order instance has been garbage-collected, because the weak
            // reference keeps this extender from holding the instance alive. Every handler below
            // reaches the instance through here, after Register has stored it.
            get
            {
                NrsInstance mainDs;
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// Serveer extender metoda na registraci povinných událostí
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // A sender that is not an NrsInstance is ignored, so no reference is stored and no
            // events are subscribed.
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            // The reference is stored first because each subscription below reaches the instance
            // through Inst.
            _InstWeakReference = new WeakReference<NrsInstance>(inst);
            Inst.RegisterItemChangeEvent += RegisterItemChangeEvent;
            Inst.Form.DataChangedEvent += FormDataChangedEvent;
            Inst.ItemChangedAfterEvent += ItemChangedAfterEvent;
            Inst.RelationFillEvent += RelationFillEvent;
            Inst.RelationChangedAfterEvent += RelationChangedAfterEvent;
            Inst.UpdateBeforeEvent += UpdateBeforeEvent;
            Inst.UpdateAfterEvent += UpdateAfterEvent;
        }

        private void RegisterItemChangeEvent(object sender, RegisterItemChangeEventArgs e)
        {
            // Registers the master's cetnost_mereni UDA item under its prefixed name. This is the
            // same prefixed key that RelationChangedAfterEvent writes and CreateVzorek reads.
            e.AddItemNames(new[] { Inst.GetUdaMasterPrefix() + "cetnost_mereni" });
        }

        /// <summary>
        /// Událost formuláře - DataChanged
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void FormDataChangedEvent(object sender, FormDataChangedEventArgs e)
        {
            // On each form data change, protects the child side of the dynamic relation
            // WmsZasilkaCE.DynamicRelations.UDA.VPBlokovanaBaleni (24831) on the master relations.
            Inst.MasterRelations.Form.ColumnDynamicRelationProtect(WmsZasilkaCE.DynamicRelations.UDA.VPBlokovanaBaleni, RelationSide.OneToChild, true);
        }

        /// <summary>
        /// Událost datového pole - ItemChangedAfter
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
        {
            // Only UDA columns of the master are translated to their plain name for the switch;
            // every other item is ignored.
            if (Inst.IsMasterUdaColumn(e.ActualItem))
            {
                string itemName = Inst.GetMasterUdaColumnName(e.ActualItem);
                switch (itemName)
                {
                    case Attributes.UDA.CetnostMereni:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Událost datového pole - RelationFillEvent
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void RelationFillEvent(object sender, RelationFillEventArgs e)
        {
            if (ReferenceEquals(e.ActualDs, Inst.MasterRelations))
            {
            }
            // For the definovana_zkouska_vzor UDA relation, the browse offered to the user is
            // narrowed to templates whose dilec equals the order's constr_element and whose typ is
            // not R. Other relations keep their default browse.
            if (Inst.IsMasterUdaColumn(e.RelationData.RelationColumnName))
            {
                string relationName = Inst.GetMasterUdaColumnName(e.RelationData.RelationColumnName);
                if (relationName == StaticRelations.UDA.DefinovanaZkouskaVzor)
                {
                    // The order's element is read from master row 0, and every offered template's
                    // dilec must equal it.
                    int dilec = Inst.Master.GetRelation(0, "constr_element");
                    // Builds the qualified column name, such as "<master table>.dilec". It is used
                    // both to look up the relation number and as the filtered column.
                    string zkouskaVzor = Classes.GetInfo(DefinovanaZkouskaVzorInst.CisloTridy).MasterTable + ".dilec";
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(DefinovanaZkouskaVzorInst.CisloTridy, zkouskaVzor), zkouskaVzor, "=", dilec);
                    // Templates of typ R are left out here. GetDefinovanaZkouskaVzorRychleUvolneni
                    // looks up exactly that type for quick release, so those templates are not
                    // offered for manual choice.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, Classes.GetInfo(DefinovanaZkouskaVzorInst.CisloTridy).MasterTable + ".typ", "!=", "R");
                }
            }
            else
            {
                switch (e.RelationData.RelationColumnName)
                {
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Událost datového pole - RelationChangedAfter připravená pro testování
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
        {
            // UDA relations are matched by their plain name and other relations by the raw column
            // name, since the two switches below test different kinds of names.
            if (Inst.IsMasterUdaColumn(e.RelationData.RelationColumnName))
            {
                string relationName = Inst.GetMasterUdaColumnName(e.RelationData.RelationColumnName);
                switch (relationName)
                {
                    case StaticRelations.UDA.DefinovanaZkouskaVzor:

                        // Picking a template creates a defined test from it, written into the same
                        // datastore and row in which the template changed.
                        CreateDefinovanaZkouska(e.ActualDs, e.ActualRow);

                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case "constr_element":
                        // This applies only while inserting. A later change of constr_element on
                        // an existing order copies nothing and preselects no template.
                        if (e.InsertMode)
                        {
                            // Reads the newly chosen element's cetnost_mereni as a remote
                            // attribute of class 1151 and copies it into the order's prefixed UDA
                            // item in the current row.
                            string cetnostMereni = SqlSelect.GetAttribute<string>(1151, e.NewValue, "cetnost_mereni", Classes.AttributeTypes.Remote);
                            Inst.DataContainer.SetItem(e.ActualDs, e.ActualRow, Inst.GetUdaMasterPrefix() + "cetnost_mereni", cetnostMereni);

                            var constrElement = e.NewValue.ToDbParameter("ConstrElement");
                            var typRychleUvolneni = "R".ToDbParameter("TypRychleUvolneni");
                            // This is the same selection as the browse filter in
                            // RelationFillEvent: templates for this element whose typ is not R.
                            // The values are passed as DbParameters together with the text.
                            var zkouskaVzorSql = $@"
                                    SELECT
                                        {"cislo_subjektu"}
                                    FROM {Classes.GetInfo(DefinovanaZkouskaVzorInst.CisloTridy).MasterTable}
                                    WHERE {"dilec"} = {constrElement}
                                        AND {"typ"} != {typRychleUvolneni}";

                            NrsArray<int> zkouskaVzorValues = SqlSelect.GetValues<int>(zkouskaVzorSql, new[] { constrElement, typRychleUvolneni });

                            // A template is filled in only when exactly one matches. With none, or
                            // with several (for example two templates for the element), the
                            // relation stays as it was and the user chooses.
                            if (zkouskaVzorValues.Count == 1)
                            {
                                Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, Inst.GetUdaMasterPrefix() + "definovana_zkouska_vzor", zkouskaVzorValues.First());
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Událost instance - UpdateBefore připravená pro testování
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            // Runs only when an existing record with changes is saved and its master status was
            // modified, so a save that leaves status untouched skips the status handling.
            if (Inst.OpenFor == OpenForType.Update && Inst.HasChanges && Inst.Master.IsModified(0, "status"))
            {
                HandleUpdateBeforeStatus();
            }
        }

        /// <summary>
        /// Událost instance - UpdateAfter připravená pro testování
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void UpdateAfterEvent(object sender, UpdateEventArgs e)
        {
            if (Inst.OpenFor == OpenForType.Update && Inst.HasChanges && Inst.Master.IsModified(0, "status"))
            {
                // Uses the same condition as UpdateBeforeEvent. The status-driven work that
                // creates or deletes related records runs after the order itself has been saved.
                HandleUpdateAfterStatus();
            }
        }

        private void HandleUpdateBeforeStatus()
        {
            // Before the save, status A removes the child side of the VPBlokovanaBaleni relation
            // from the master relations; any other status changes nothing here.
            var status = Inst.Master.GetItem<string>(0, "status");

            switch (status)
            {
                case "A":
                    Inst.MasterRelations.DeleteRelations(WmsZasilkaCE.DynamicRelations.UDA.VPBlokovanaBaleni, RelationSide.OneToChild);
                    break;
                default:
                    break;
            }
        }

        private void HandleUpdateAfterStatus()
        {
            // Dispatches on the new status after the save. P removes planning; N rebuilds planning
            // and may create a sample; A removes planning without a warning and ends the recipe.
            // Other values do nothing.
            var status = Inst.Master.GetItem<string>(0, "status");

            switch (status)
            {
                case "P":
                    DeleteExistujiciPlanovaniVyroby();
                    break;

                case "N":
                    // Serial numbers are generated only when the order has no child relations of
                    // number 100131 yet, so a repeated switch to N generates nothing while such
                    // relations exist.
                    Inst.MasterRelations.GetRelations(100131, RelationSide.OneToChild, out Int32Array vzorekRelations);
                    if (!vzorekRelations.Any())
                        Noris.Cyvelin.Srv.Globals.Manufacturing.SerialNumbersGenerate(Inst, this, 1);

                    // The existing planning record is deleted before a new one is created.
                    // CreateVzorek runs last and reads the same 100131 relations for its sarze
                    // value, so it comes after the generation step.
                    DeleteExistujiciPlanovaniVyroby();
                    CreatePlanovaniVyroby();
                    CreateVzorek();
                    break;

                case "A":
                    // Silent, so a confirmed plan is removed without the warning that statuses P
                    // and N show.
                    DeleteExistujiciPlanovaniVyroby(true);
                    UkonceniReceptury();
                    break;

                default:
                    break;
            }
        }

        private void CreateVzorek()
        {
            // Kept nullable so that a missing element just skips the quick-release lookup: for a
            // null or non-positive artikl, the comparison below is false.
            int? artikl = Inst.Master.GetRelation(0, "constr_element");

            bool isRychleUvolneni = false;
            if (artikl > 0)
            {
                // Reads the element's rychle_uvolneni attribute with N as the default; the order
                // counts as quick release only when the value equals A.
                isRychleUvolneni = SqlSelect.GetAttribute<string>(1151, artikl.Value, "rychle_uvolneni", Classes.AttributeTypes.Remote, "N") == "A";
            }
            string cetnostMereni = Inst.Master.GetItem<string>(0, Inst.GetUdaMasterPrefix() + "cetnost_mereni", "N");

            // A sample is wanted only for quick release or when cetnost_mereni is P. For example,
            // rychle_uvolneni N with cetnost_mereni P proceeds, while N for both returns here.
            if (!isRychleUvolneni && cetnostMereni != "P")
                return;

            DbParameter vyrobniPrikaz = Inst.RecordNumber.ToDbParameter("VyrobniPrikaz");
            string sql = $@"
                SELECT TOP 1
                    1
                FROM {Classes.GetInfo(22546).MasterTable}
                WHERE {"vyrobni_prikaz"} = {vyrobniPrikaz}";

            // GetValue falls back to 0 when no row matches, so exists is true only if a sample
            // already points to this order. This keeps repeated status N saves from creating a
            // second sample.
            bool exists = SqlSelect.GetValue<int>(sql, 0, vyrobniPrikaz) == 1;
            if (exists)
                return;

            //nacteni polotovaru
            int source = Inst.Master.GetRelation(0, "source");
            string polotovarReference = null, polotovarTypZmeny = null;
            // Fills both strings by ref from the order's source relation; they become the sample's
            // specifikace and typ_materialu.
            SqlSelect.GetRefName(source, ref polotovarReference, ref polotovarTypZmeny);

            //založení vzorku
            using (var vzorekInst = NrsInstance.GetInstance(22546, Classes.GetClassFirstFolder(22546)))
            {
                // Reset prepares an empty new record in the fresh instance before the fields are
                // written.
                vzorekInst.Reset();
                vzorekInst.DataContainer.SetItem(vzorekInst.Master, 0, "specifikace", polotovarReference);
                vzorekInst.DataContainer.SetItem(vzorekInst.Master, 0, "typ_materialu", polotovarTypZmeny);
                // This link to the order is what the exists query above finds on a later run.
                vzorekInst.DataContainer.SetRelation(vzorekInst.Master, 0, "vyrobni_prikaz", Inst.RecordNumber);

                Inst.MasterRelations.GetRelations(100131, RelationSide.OneToChild, out Int32Array sarzeRelations);
                if (sarzeRelations.Any())
                {
                    // Only the first of the 100131 relations supplies the sarze reference; without
                    // any such relation, sarze is left unset.
                    vzorekInst.DataContainer.SetItem(vzorekInst.Master, 0, "sarze", SqlSelect.GetReference(sarzeRelations.First(), 161));
                }
                vzorekInst.Update();
            }

            //spuštění funkce
            using (INrsCowley cowley = NrsCowley.GetCowley(Inst.ClassNumber, Functions.GetInfo(23693).Action, Inst.FolderNumber, true))
            {
                // The function runs against this order's instance, and the template is added to
                // UserData only for quick release.
                cowley.Initialize(Inst);
                if (isRychleUvolneni)
                {
                    // artikl.Value cannot be null here, since isRychleUvolneni becomes true only
                    // after the artikl > 0 check.
                    int definovanaZkouskaVzor = GetDefinovanaZkouskaVzorRychleUvolneni(artikl.Value);
                    cowley.UserData.Add("DefinovanaZkouskaVzor", definovanaZkouskaVzor);
                }
                cowley.ParamsOK = true;
                cowley.Run();
            }

        }

        private int GetDefinovanaZkouskaVzorRychleUvolneni(int dilec)
        {
            DbParameter constrElement = dilec.ToDbParameter("Dilec");
            DbParameter typRychleUvolneni = "R".ToDbParameter("TypRychleUvolneni");
            string sql = $@"
                SELECT
                    {"cislo_subjektu"}
                FROM {Classes.GetInfo(DefinovanaZkouskaVzorInst.CisloTridy).MasterTable}
                WHERE {"typ"} = {typRychleUvolneni}
                    AND {"dilec"} = {constrElement}";

            // Returns 0 when no typ R template exists for the element, which the check below
            // treats as missing.
            var definovanaZkouskaVzor = SqlSelect.GetValue<int>(sql, 0, constrElement, typRychleUvolneni);

            // zkontrolovat zda definovana_zkouska_vzor existuje
            if (!(definovanaZkouskaVzor > 0))
            {
                // The %0 placeholder receives the element's reference from SqlSelect.GetReference.
                Message.Error("Pro dílec '%0' neexistuje definovaná zkouška vzor typu 'Rychlé uvolnění'. Nelze vytvořit požadavek na měření pro rychlé uvolnění.", SqlSelect.GetReference(dilec));
            }

            return definovanaZkouskaVzor;
        }

        /// <summary>
        /// Odstránění výrazů plánování 
        /// </summary>
        private void DeleteExistujiciPlanovaniVyroby(bool isSilent = false)
        {
            var vyrobniPrikaz = Inst.RecordNumber.ToDbParameter("VyrobniPrikaz");

            var sql = $@"
                SELECT
                    {"cislo_nonsubjektu"},
                    {"poradi_plan"},
                    {"potvrzeni_plan"},
                    {"pracoviste"}
                FROM {Classes.GetInfo(PlanovaniVyrobyInst.CisloTridy).MasterTable}
                WHERE {"vyrobni_prikaz"} = {vyrobniPrikaz}";

            // Reads a single planning row for this order; if there is none, nothing is deleted or
            // recalculated.
            System.Data.DataRow row = SqlSelect.RetrieveDataRow(sql, vyrobniPrikaz);
            if (row != null)
            {
                int cisloNonsubjektu = Datastore.GetRelation(row, "cislo_nonsubjektu");
                int pracoviste = Datastore.GetRelation(row, "pracoviste");
                int? poradiPlan = Datastore.GetItem<int?>(row, "poradi_plan");
                // The warning appears only for a plan already confirmed with A and only when the
                // caller did not ask for silence. The record is deleted either way.
                if (Datastore.GetItem<string>(row, "potvrzeni_plan") == "A" && !isSilent)
                {
                    Message.Warning("Plánování výroby pro výrobní příkaz '%0' již bylo potvrzeno, výrobní příkaz byl vyřazen z plánu.", Inst.Reference);
                }
                NrsInstance.Delete(PlanovaniVyrobyInst.CisloTridy, cisloNonsubjektu);
                if (poradiPlan != null)
                {
                    // When the deleted record held a position, its workplace and that position are
                    // passed to PrepocetPoradiVyrazeni; a null position skips the call.
                    PlanovaniVyrobyInst.PrepocetPoradiVyrazeni(pracoviste, poradiPlan);
                }
            }
        }

        /// <summary>
        /// vytvoření instance plánování výroby
        /// </summary>
        protected void CreatePlanovaniVyroby()
        {
            var vyrobniPrikaz = Inst.RecordNumber.ToDbParameter("VyrobniPrikaz");

            // Picks the workplace of the order's first operation, by ascending line, whose
            // standard operation has operation_planning A. ProductOrderOperationCE uses the same
            // query.
            var sql = $@"
                SELECT TOP 1
	                product_order_operation.workplace
                FROM lcs.product_order_operation product_order_operation
	                JOIN lcs.standard_mfr_operations standard_mfr_operations ON standard_mfr_operations.cislo_subjektu = product_order_operation.standard_mfr_operation
                WHERE product_order_operation.product_order = {vyrobniPrikaz}
	                AND standard_mfr_operations.operation_planning = 'A'
                ORDER BY product_order_operation.line ASC";

            var planovatelnePracoviste = SqlSelect.GetValue<int>(sql, 0, vyrobniPrikaz);
            // GetValue returns 0 without a match, so an order with no plannable operation gets no
            // planning record.
            if (!(planovatelnePracoviste > 0))
                return;

            using (var planovaniVyrobyInst = NrsInstance.GetInstance(PlanovaniVyrobyInst.CisloTridy, Classes.GetClassFirstFolder(PlanovaniVyrobyInst.CisloTridy)))
            {
                planovaniVyrobyInst.Reset();
                // The new planning record links this order and the chosen workplace, and it is
                // saved straight away.
                planovaniVyrobyInst.DataContainer.SetRelation(planovaniVyrobyInst.Master, 0, "vyrobni_prikaz", Inst.RecordNumber);
                planovaniVyrobyInst.DataContainer.SetRelation(planovaniVyrobyInst.Master, 0, "pracoviste", planovatelnePracoviste);
                planovaniVyrobyInst.Update();
            }
        }

        /// <summary>
        /// stornování receptury provyrobni prikaz
        /// </summary>
        private void UkonceniReceptury()
        {
            // Ending the recipe is delegated entirely to RecepturaAPodavaceInst, keyed by this
            // order's record number.
            RecepturaAPodavaceInst.UkonceniProVyrobniPrikaz(Inst.RecordNumber);
        }

        /// <summary>
        /// vytvoření instance definované zkoušky
        /// </summary>
        /// <param name="actualDs">Data aktuální</param>
        /// <param name="actualRow">Aktuální data</param>
        protected void CreateDefinovanaZkouska(Datastore actualDs, int actualRow)
        {
            // The template is read from the row that changed, not necessarily master row 0, and
            // the new test is written back to that same row.
            int zkouskaVzor = actualDs.GetRelation(actualRow, Inst.GetUdaMasterPrefix() + "definovana_zkouska_vzor");

            // A cleared or empty template relation creates nothing and leaves definovana_zkouska
            // unchanged.
            if (zkouskaVzor <= 0)
                return;

            int definovanaZkouska = DefinovanaZkouskaInst.CreateDefinovanaZkouska(zkouskaVzor);
            Inst.DataContainer.SetRelation(actualDs, actualRow, Inst.GetUdaMasterPrefix() + "definovana_zkouska", definovanaZkouska);
        }

        #region Statické třídy pro rozhraní

        /// <summary>
        /// Relace rozhraní pro kontrolu a omezení.
        /// </summary>
        public class StaticRelations
        {
            /// <summary>
            /// UDA rozhraní relací  
            /// </summary>
            public class UDA
            {
                /// <summary>
                /// Plain UDA names compared with the results of GetMasterUdaColumnName; the stored
                /// column name is GetUdaMasterPrefix() plus this value.
                /// </summary>
                public const string DefinovanaZkouskaVzor = "definovana_zkouska_vzor";
                public const string DefinovanaZkouska = "definovana_zkouska";
            }
        }

        /// <summary>
        /// Atributy rozhraní pro kontrolu a omezení.
        /// </summary>
        public class Attributes
        {
            /// <summary>
            /// UDA rozhraní atributů 
            /// </summary>
            public class UDA
            {
                /// <summary>
                /// Plain UDA item name, compared in ItemChangedAfterEvent against the unprefixed
                /// column name.
                /// </summary>
                public const string CetnostMereni = "cetnost_mereni";
            }
        }
        #endregion
    }
}
