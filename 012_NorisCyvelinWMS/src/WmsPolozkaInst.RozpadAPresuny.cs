using System;




using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using static Noris.LCS.Warehouse.StavSkRozpadSrv;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.WMS
{
      /// <summary>
      /// Dokladová instance pro pohyb zboží ve WMS
      /// </summary>
      public partial class WmsPolozkaInst : NrsInstance
      {
        #region delegate
        #region MyUpdateBeforeHandler
        /// <summary>
        /// Delegate MyUpdateBeforeHandler slo-li by jakymkoliv zpusobem upravit
        /// prehazovaci Datastore.
        /// </summary>
        public delegate void MyUpdateBeforeHandler(object sender, UpdateEventArgs e);
        #endregion
        #region PrenosPolozkyHandler
        /// <summary>
        /// Delegate pro udalost UpdateTransInWarehouse \n
        /// Udalost co přenesl jeden WHD řádek do domovského dokaldu
        /// </summary>
        /// <param name="inst">Dokladová instance</param>
        /// <param name="row">Řádek, který byl přenesen</param>
        public delegate void PrenosPolozkyHandler(object sender, WhdInst inst, int row);
        #endregion
        #region VcReferHandler
        /// <summary>
        /// Delegate jenž jako parametr vyžaduje STRING hodnotu. Do této hodnoty se pak uloží
        /// vlastní výrobní číslo.
        /// </summary>
        public delegate void VcReferHandler(object sender, ref string vcRefer);
        #endregion
        #region SarzeReferHandler
        /// <summary>
        /// Delegate jenž jako parametr vyžaduje STRING hodnotu. Do této hodnoty se pak uloží
        /// vlastní sarže.
        /// </summary>
        public delegate void SarzeReferHandler(object sender, ref string sarzeRefer, ref int poradac);
        #endregion
        #endregion

        #region General
        #region struct KontextInfoStr

        /// <summary>
        /// Struktura se vstupnimi udaji, ktere zrizuje autor pluginu
        /// a ktere kompiler potrebuje.
        /// </summary>
        public struct KontextInfoStr {
          #region Zdroj
          /// <summary>
          /// Zdroj      ... id dokladu, odkud se budou prebirat data a bude se pocitat
          /// </summary>
          public int Zdroj;
          #endregion
          #region Sklad
          /// <summary>
          /// Sklad      ... id skladu, odkud pocitat dostupne zdroje
          /// </summary>
          public int Sklad;
          #endregion
          #region Operator
          /// <summary>
          /// Operator  ... RefUf Subjektu, za plateni ktereho se muze pohnout ve skladu
          /// </summary>
          public int Operator;
          #endregion
          #region WmsDoklad
          /// <summary>
          /// WmsDoklad  ... soutez - pouzije se refer uLogisticDocument, vychozi hodnota je
          ///                odpovidajici Universal pro WmsFunkci
          /// </summary>
          public int WmsDoklad;
          #endregion
          #region WmsFunkce
          /// <summary>
          /// WmsFunkce  ... id skladove funkce
          /// </summary>
          public int WmsFunkce;
          #endregion
          #region WmsFunkceParams
          /// <summary>
          /// WmsFunkceParams ... parametry skladove funkce, "params.xml"
          ///                     viz popis parametru funkce
          /// </summary>
          public string WmsFunkceParams;
          #endregion
          #region StdFunkce
          /// <summary>
          /// StdFunkce ... standardni funkce pokryta WMS rutinamy (viz WMSFunkce)
          /// </summary>
          public WMSFunkce StdFunkce;
          #endregion
          #region SledVyrobek
          /// <summary>
          /// SledVyrobek  ... true=false.M., conj.
          /// </summary>
          public string SledVyrobek;
          #endregion
          #region SledSarze
          /// <summary>
          /// SledSarze  ... true=false.s.
          /// </summary>
          public string SledSarze;
          #endregion
          #region SledUmisteni
          /// <summary>
          /// SledUmisteni  ... true=false.u.
          /// </summary>
          public string SledUmisteni;
          #endregion
          #region SledMjSpecial
          /// <summary>
          /// SledMjSpecial  ... true=false.j.
          /// </summary>
          public string SledMjSpecial;
          #endregion
          #region SledRozpadCenaJedn
          /// <summary>
          /// SledRozpadCenaJedn  ... true=false.c.
          /// </summary>
          public string SledRozpadCenaJedn;
          #endregion
          #region SledVariantaZbozi
          /// <summary>
          /// SledVariantaZbozi  ... true=false.z.
          /// </summary>
          public string SledVariantaZbozi;
          #endregion
          #region SledObchodniPripad
          /// <summary>
          /// SledObchodniPripad  ... true=false.o.
          /// </summary>
          public string SledObchodniPripad;
          #endregion
          #region SledExspirace
          /// <summary>
          /// SledExspirace  ... true=false.e.
          /// </summary>
          public string SledExspirace;
          #endregion
          #region SledJakost
          /// <summary>
          /// SledJakost  ... true=false.q.
          /// </summary>
          public string SledJakost;
          #endregion
          #region SledUzId1
          /// <summary>
          /// SledUzId1  ... true=false.1.
          /// </summary>
          public string SledUzId1;
          #endregion
          #region SledUzId2
          /// <summary>
          /// SledUzId2  ... true=false.2.
          /// </summary>
          public string SledUzId2;
          #endregion
          #region SledString1
          /// <summary>
          /// SledString1  ... true=false.t1.
          /// </summary>
          public string SledString1;
          #endregion
          #region SledString2
          /// <summary>
          /// SledString2  ... true=false.t2.
          /// </summary>
          public string SledString2;
          #endregion
          #region SledBaleni
          /// <summary>
          /// SledBaleni  ... true=false.b.
          /// </summary>
          public string SledBaleni;
          #endregion
          #region PovinnaDimVyrobek
          /// <summary>
          /// PovinnaDimVyrobek  ... true=false.M.
          /// </summary>
          public string PovinnaDimVyrobek;
          #endregion
          #region PovinnaDimSarze
          /// <summary>
          /// PovinnaDimSarze  ... true=false.s.
          /// </summary>
          public string PovinnaDimSarze;
          #endregion
          #region PovinnaDimUmisteni
          /// <summary>
          /// PovinnaDimUmisteni  ... true=false.u.
          /// </summary>
          public string PovinnaDimUmisteni;
          #endregion
          #region PovinnaDimMjSpecial
          /// <summary>
          /// PovinnaDimMjSpecial  ... true=false.j.
          /// </summary>
          public string PovinnaDimMjSpecial;
          #endregion
          #region PovinnaDimRozpadCenaJedn
          /// <summary>
          /// PovinnaDimRozpadCenaJedn  ... true=false.c.
          /// </summary>
          public string PovinnaDimRozpadCenaJedn;
          #endregion
          #region PovinnaDimVariantaZbozi
          /// <summary>
          /// PovinnaDimVariantaZbozi  ... true=false.z.
          /// </summary>
          public string PovinnaDimVariantaZbozi;
          #endregion
          #region PovinnaDimObchodniPripad
          /// <summary>
          /// PovinnaDimObchodniPripad  ... true=false.o.
          /// </summary>
          public string PovinnaDimObchodniPripad;
          #endregion
          #region PovinnaDimExspirace
          /// <summary>
          /// PovinnaDimExspirace  ... true=false.e.
          /// </summary>
          public string PovinnaDimExspirace;
          #endregion
          #region PovinnaDimJakost
          /// <summary>
          /// PovinnaDimJakost  ... true=false.q.
          /// </summary>
          public string PovinnaDimJakost;
          #endregion
          #region PovinnaDimUzId1
          /// <summary>
          /// PovinnaDimUzId1  ... true=false.1.
          /// </summary>
          public string PovinnaDimUzId1;
          #endregion
          #region PovinnaDimUzId2
          /// <summary>
          /// PovinnaDimUzId2  ... true=false.2.
          /// </summary>
          public string PovinnaDimUzId2;
          #endregion
          #region VyrobniCisloDodavatel
          /// <summary>
          /// VyrobniCisloDodavatel ... VyrobniCislaPevna: False/0(default)=VyrobniCislaPovolena;
          ///                           True/1=VyrobniCislaPevna
          /// </summary>
          public bool VyrobniCisloDodavatel;
          #endregion
          #region SarzeDodavatel
          /// <summary>
          /// SarzeDodavatel ... SarzePevna: False/0(default)=SarzePovolena;
          ///                    True/1=SarzePevna
          /// </summary>
          public bool SarzeDodavatel;
          #endregion
          #region SarzeSledovatExpiraci
          /// <summary>
          /// SarzeSledovatExpiraci ... false/true.NeZadavat/Zadavat
          /// </summary>
          public bool SarzeSledovatExpiraci;
          #endregion
          #region SarzeSledovatDatumVyroby
          /// <summary>
          /// SarzeSledovatDatumVyroby ... false/true.NeZadavat/Zadavat
          /// </summary>
          public bool SarzeSledovatDatumVyroby;
          #endregion
          #region VlastniVyrobniCisla
          /// <summary>
          /// VlastniVyrobniCisla ... false/true.KeTvorbe/PreferujVlastni
          /// </summary>
          public bool VlastniVyrobniCisla;
          #endregion
          #region VlastniSarze
          /// <summary>
          /// VlastniSarze ... false/true.KeTvorbe/PreferujVlastni
          /// </summary>
          public bool VlastniSarze;
          #endregion
          #region MjZaklad
          /// <summary>
          /// MjZaklad	... id mj, default je userMeasurementUnit
          /// </summary>
          public int MjZaklad;
          #endregion
          #region TypKmenKarta
          /// <summary>
          /// TypKmenKarta	... universal.uVyrobnyTyp
          /// </summary>
          public string TypKmenKarta;
          #endregion
          #region WmsPodklad
          /// <summary>
          /// WmsPodklad ... pokud je v soutezi definovano, pak se ulozi do tohoto integeru
          /// </summary>
          public int WmsPodklad;
          #endregion
          #region WmsDokladUmisteni1
          /// <summary>
          /// WmsDokladUmisteni1 ... pri 2D presunu se sem ulozi integer umisteni odkud
          /// </summary>
          public int WmsDokladUmisteni1;
          #endregion
          #region WmsDokladUmisteni2
          /// <summary>
          /// WmsDokladUmisteni2 ... pri 2D a 2Umisteni presunu se sem ulozi integer umisteni kam
          /// </summary>
          public int WmsDokladUmisteni2;
          #endregion
          #region WmsDokladSklad1
          /// <summary>
          /// WmsDokladSklad1 ... integer s "domovskym" skladem = FMODE-N: WMS_DOKLAD.SKLAD
          /// </summary>
          public int WmsDokladSklad1;
          #endregion
          #region WmsDokladSklad2
          /// <summary>
          /// WmsDokladSklad2 ... "cilovy" sklad pokud je to pohyb mezi dvemi sklady: "Primo",
          ///  pri prevodu soutez WMS_DOKLAD.SKLAD2
          /// </summary>
          public int WmsDokladSklad2;
          #endregion
          #region WmsDokladPrepavniZarizeni
          /// <summary>
          /// WmsDokladPrepavniZarizeni ... pokud v rozpadu disponuju PZ, pak:
          /// pokud je 2Sklady, pak se toto cislo promítne do WMS_DOKLAD.PZ2
          /// </summary>
          public int WmsDokladPrepavniZarizeni;
          #endregion
          #region WmsDokladUtvar
          /// <summary>
          /// WmsDokladUtvar ... pokud v rozpadu disponuju Utvar, pak:
          /// pokud je 2Sklady, pak se toto cislo promítne do WMS_DOKLAD.UTVAR2
          /// </summary>
          public int WmsDokladUtvar;
          #endregion
          #region WmsDokladNakladovyOkruh
          /// <summary>
          /// WmsDokladNakladovyOkruh ... pokud v rozpadu disponuju Nakladovy okruh, pak:
          /// pokud je 2Sklady, pak se toto cislo promítne do WMS_DOKLAD.NAKLADOVY_OKRUH2
          /// </summary>
          public int WmsDokladNakladovyOkruh;
          #endregion
          #region WmsDokladZakazka
          /// <summary>
          /// WmsDokladZakazka ... pokud v rozpadu disponuju Zakazka, pak:
          /// pokud je 2Sklady, pak se toto cislo promítne do WMS_DOKLAD.ZAKAZKA2
          /// </summary>
          public int WmsDokladZakazka;
          #endregion
          #region WmsDokladStav
          /// <summary>
          /// WmsDokladStav - datumovy stav
          /// </summary>
          public string WmsDokladStav;
          #endregion
        } // struct KontextInfoStr
        #endregion
        #endregion

#region Analyza

        #region GetRozpad1FromPolozka

        /// <summary>
        /// 1. Rozpad položky dle vlastností rozpadu zboží na skladu položky
        /// </summary>
        public StavSkRozpadSrv.Rozpad GetRozpad1FromPolozka()
        {
          return GetRozpad1FromPolozka(WmsGlobals.VlastnostiRozpadu(KontextInfo.Zdroj, SkladPolozka));
        }

        /// <summary>
        /// Z konkrétniho StockItem se zkusi 1 Rozpad: první umístění položky a dimenze, které karta sleduje
        /// </summary>
        public StavSkRozpadSrv.Rozpad GetRozpad1FromPolozka(VlastnostiRozpadu vlastnostiRozpadu)
        {
          StavSkRozpadSrv.Rozpad rozpad = new StavSkRozpadSrv.Rozpad();
          rozpad.Umisteni = Master.GetItem<int?>(0, Tables.cWmsPolozka.Umisteni1);
          if (vlastnostiRozpadu.Tracks(Dimenze.Sarze)) rozpad.Sarze = Master.GetItem<int?>(0, Tables.cWmsPolozka.VyrobniSarzeRel);
          if (vlastnostiRozpadu.Tracks(Dimenze.Vyrobek)) rozpad.Vyrobek = Master.GetItem<int?>(0, Tables.cWmsPolozka.VyrobniCisloRel);
          if (vlastnostiRozpadu.Tracks(Dimenze.VariantaZbozi)) rozpad.VariantaZbozi = Master.GetItem<int?>(0, Tables.cWmsPolozka.VariantaZbozi);
          if (vlastnostiRozpadu.Tracks(Dimenze.Jakost)) rozpad.Jakost = Master.GetItem<int?>(0, Tables.cWmsPolozka.Jakost);
          if (vlastnostiRozpadu.Tracks(Dimenze.ObchodniPripad)) rozpad.ObchodniPripad = Master.GetItem<int?>(0, Tables.cWmsPolozka.ObchodniPripad);
          if (vlastnostiRozpadu.Tracks(Dimenze.Exspirace)) rozpad.Exspirace = Master.GetItem<DateTime?>(0, Tables.cWmsPolozka.Exspirace);
          if (vlastnostiRozpadu.Tracks(Dimenze.RozpadCenaJedn)) rozpad.RozpadCenaJedn = Master.GetItem<decimal?>(0, Tables.cWmsPolozka.CenaJedn);
          if (vlastnostiRozpadu.Tracks(Dimenze.UzId1)) rozpad.UzId1 = Master.IsNull(0, Tables.cWmsPolozka.UzId1) ? null : Master.GetItemString(0, Tables.cWmsPolozka.UzId1);
          if (vlastnostiRozpadu.Tracks(Dimenze.UzId2)) rozpad.UzId2 = Master.GetItemString(0, Tables.cWmsPolozka.UzId2, string.Empty);
          return rozpad;
        }

        /// <summary>
        /// Z konkrétniho StockItem se zkusi vyhledat nebo založit a získat 1.Rozpad
        /// </summary>
        /// <returns>id rozpadu</returns>
        public int GetRozpadId1FromPolozka()
        {
          Datastore tbl = _GetRozpadStavuSkladu(SkladPolozka, KontextInfo.Zdroj, GetRozpad1FromPolozka(), false, true);
          return tbl.GetItemInt32(0, "rozpad", 0);
        }

        /// <summary>
        /// 2. Rozpad položky dle vlastností rozpadu zboží na skladu položky
        /// </summary>
        public StavSkRozpadSrv.Rozpad GetRozpad2FromPolozka()
        {
          return GetRozpad2FromPolozka(WmsGlobals.VlastnostiRozpadu(KontextInfo.Zdroj, SkladPolozka));
        }
        #endregion

        #region SetRozpadToPolozka

        /// <summary>
        /// Naplní do položky umístění 1 a dimenze rozpadu, které karta sleduje
        /// </summary>
        public void SetRozpadToPolozka(StavSkRozpadSrv.Rozpad rozpad, VlastnostiRozpadu vlastnostiRozpadu)
        {
          _SetRelation(Tables.cWmsPolozka.Umisteni1, rozpad.Umisteni);
          if (vlastnostiRozpadu.Tracks(Dimenze.Sarze)) _SetRelation(Tables.cWmsPolozka.VyrobniSarzeRel, rozpad.Sarze);
          if (vlastnostiRozpadu.Tracks(Dimenze.Vyrobek)) _SetRelation(Tables.cWmsPolozka.VyrobniCisloRel, rozpad.Vyrobek);
          if (vlastnostiRozpadu.Tracks(Dimenze.VariantaZbozi)) _SetRelation(Tables.cWmsPolozka.VariantaZbozi, rozpad.VariantaZbozi);
          if (vlastnostiRozpadu.Tracks(Dimenze.Jakost)) _SetRelation(Tables.cWmsPolozka.Jakost, rozpad.Jakost);
          if (vlastnostiRozpadu.Tracks(Dimenze.ObchodniPripad)) _SetRelation(Tables.cWmsPolozka.ObchodniPripad, rozpad.ObchodniPripad);
          if (vlastnostiRozpadu.Tracks(Dimenze.UzId1)) _SetRelation(Tables.cWmsPolozka.UzId1, string.IsNullOrEmpty(rozpad.UzId1) ? (int?)null : Convert.ToInt32(rozpad.UzId1));
          if (vlastnostiRozpadu.Tracks(Dimenze.Exspirace) && rozpad.Exspirace != null) DataContainer.SetItem(Master, 0, Tables.cWmsPolozka.Exspirace, rozpad.Exspirace);
          if (vlastnostiRozpadu.Tracks(Dimenze.RozpadCenaJedn) && rozpad.RozpadCenaJedn != null) DataContainer.SetItem(Master, 0, Tables.cWmsPolozka.CenaJedn, rozpad.RozpadCenaJedn);
          if (vlastnostiRozpadu.Tracks(Dimenze.UzId2) && !string.IsNullOrEmpty(rozpad.UzId2)) DataContainer.SetItem(Master, 0, Tables.cWmsPolozka.UzId2, rozpad.UzId2);
        }

        /// <summary>
        /// Naplní do položky rozpad stavu skladu (číslo): zboží, sklad, jeho dimenze a vztah "rozpad"
        /// </summary>
        public void SetRozpadIdToPolozka(int rozpadId)
        {
          Datastore ds = SqlSelect.RetrieveDatastore("select zdroj, sklad from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad", new DbParameter("rozpad", rozpadId));
          int zdroj = ds.GetItemInt32(0, "zdroj", 0);
          int sklad = ds.GetItemInt32(0, "sklad", 0);
          DataContainer.SetRelation(Master, 0, Tables.cWmsPolozka.Zdroj, zdroj);
          SkladPolozka = sklad;
          SetRozpadToPolozka(new StavSkRozpadSrv.Rozpad(rozpadId), WmsGlobals.VlastnostiRozpadu(zdroj, sklad));
          DataContainer.SetRelation(Master, 0, "rozpad", rozpadId);
        }

        private void _SetRelation(string column, int? value)
        {
          if (value.HasValue && value.Value != 0)
            DataContainer.SetRelation(Master, 0, column, value.Value);
        }
        #endregion

        /// <summary>
        /// Vyvolá událost přenosu položky do řádku skladového dokladu
        /// </summary>
        public void CallPrenosPolozkyEvent(WhdInst inst, int row)
        {
          PrenosPolozkyEvent?.Invoke(this, inst, row);
        }

        #region GetRozpad2FromPolozka

        /// <summary>
        /// Z konkrétniho StockItem se zkusi 2 Rozpad - dle nastavených vlastností
        /// </summary>
        /// <param name="vlastnostiRozpadu">Specifikace vlastnosti Rozpadu dle kterych se bude dotazovat, co může WMS špediný zadat v API</param>
        /// <returns>Rpzpad</returns>
        public StavSkRozpadSrv.Rozpad GetRozpad2FromPolozka(VlastnostiRozpadu vlastnostiRozpadu)
        {
          // The second breakdown starts as a full copy of the first one, so every tracked
          // dimension (batch, serial number, quality and the rest) is taken from the same line and
          // only the location differs.
          StavSkRozpadSrv.Rozpad rozpad=GetRozpad1FromPolozka(vlastnostiRozpadu);
          // Only the location is replaced, with the line's "umisteni_2" column from row 0 of
          // Master; the second warehouse is not swapped in here, so the breakdown keeps whatever
          // warehouse GetRozpad1FromPolozka put into it.
          rozpad.Umisteni = Master.GetItemInt32(0, "umisteni_2");
          return rozpad;
        }
        #endregion

        #region GetRozpadId2FromPolozka

        /// <summary>
        /// Z konkrétniho StockItem se zkusi vyhledat nebo založit a získat 2.Rozpad - dle nastavených vlastností
        /// </summary>
        /// <returns>id rozpadu</returns>
        public int GetRozpadId2FromPolozka()
        {
          // The parameterless overload calls GetRozpad2FromPolozka with no argument, so the
          // breakdown is built with whatever tracked properties that overload applies, not with a
          // caller's VlastnostiRozpadu.
          StavSkRozpadSrv.Rozpad rozpad = GetRozpad2FromPolozka();
          return GetRozpadId2FromPolozka(rozpad);
        }
        /// <summary>
        /// Zkusi vyhledat nebo založit a vrátit ID na základe zadaného Rozpadu v parametr
        /// </summary>
        /// <param name="rozpad">Rozpad</param>
        /// <returns>id rozpadu</returns>
        public int GetRozpadId2FromPolozka(StavSkRozpadSrv.Rozpad rozpad)
        {
          // The breakdown is looked up for the line's warehouse SkladPolozka and the source
          // document KontextInfo.Zdroj; the two flags passed as false and true decide the
          // search-or-create behaviour, so swapping them changes whether a missing breakdown
          // record is created.
          Datastore tbl= _GetRozpadStavuSkladu(SkladPolozka, KontextInfo.Zdroj, rozpad, false, true);
          // The id is read from row 0 of the returned table with 0 as the fallback value, so a
          // caller gets 0 rather than an exception when the table has no usable "rozpad" value and
          // must treat 0 as "no breakdown".
          int id= tbl.GetItemInt32(0, "rozpad", 0);
          return id;
        }
        #endregion

        #region GenerujVnitroskladovyPrevod

        /// <summary>
        /// Creates an internal warehouse transfer (class 825, the warehouse's default folder) moving
        /// pocet of the item from the breakdown rozpad to cilovaPozice, and carries it out unless
        /// bezRealizace. With vcetnePrebytku the surplus of the source breakdown moves along. As
        /// in the position transfer of the plug-in, the entry takes two rows: the source with the
        /// quantity, then the target position. Returns the transfer created (none without a
        /// quantity); the callers link it to wmsDoklad. wmsPolozka names the line moved.
        /// </summary>
        public static Int32Array GenerujVnitroskladovyPrevod(int sklad, int zdroj, int wmsPolozka, int wmsDoklad, decimal pocet, StavSkRozpadSrv.Rozpad rozpad, int cilovaPozice, bool bezRealizace, bool vcetnePrebytku)
        {
          Int32Array prevody = new Int32Array();
          if (pocet <= decimal.Zero)
            return prevody;
          int porvyd = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(sklad);
          using (INrsInstance vp = NrsInstance.GetInstance(825, porvyd))
          {
            vp.Reset();
            vp.DataContainer.SetRelation(vp.Master, 0, "sklad", sklad);
            int item = vp.NewEntry();
            vp.DataContainer.SetRelation(vp.Entries, item, "zdroj", zdroj);
            rozpad.NaplnDoPolozky(vp, item);
            rozpad.NaplnDoPolozky(vp, item + 1);
            int mjSpecial = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", Noris.Repo.Classes.AttributeTypes.Master);
            vp.DataContainer.SetRelation(vp.Entries, item, "mj_special", mjSpecial);
            vp.DataContainer.SetItem(vp.Entries, item, "pocet", pocet);
            vp.DataContainer.SetRelation(vp.Entries, item + 1, "umisteni", cilovaPozice);
            vp.Update();
            if (!bezRealizace)
            {
              using (INrsCowley prov = NrsCowley.GetCowley(825, "realizace_dokladu", porvyd))
              {
                prov.Initialize(vp.RecordNumber);
                prov.Run();
              }
            }
            prevody.Add(vp.RecordNumber);
          }
          if (vcetnePrebytku)
          {
            int zdrojovy = _GetRozpadStavuSkladu(sklad, zdroj, rozpad, false, false).GetItemInt32(0, "rozpad", 0);
            if (zdrojovy != 0)
            {
              decimal prebytek = SqlSelect.RetrieveDatastore("select isnull(u.pocet_navic,0) pocet_navic from " + WmsGlobals.UDARozpadStavuSkladu + " u where u.cislo_nonsubjektu=@rozpad",
                new DbParameter("rozpad", zdrojovy)).GetItemDecimal(0, "pocet_navic", decimal.Zero);
              if (prebytek > decimal.Zero)
              {
                rozpad.Umisteni = cilovaPozice;
                SetPrebytekNaRozpadu(zdrojovy, decimal.Zero);
                Prebytek(sklad, zdroj, wmsPolozka, wmsDoklad, prebytek, rozpad);
              }
            }
          }
          return prevody;
        }
        #endregion

        #region ProcessPresun

        /// <summary>
        /// Moves the line's quantity from its breakdown on umisteni_1 to umisteni_2 by an internal
        /// transfer linked to the WMS document, and gives the line the state stav. With doDatabaze
        /// the state is also written to the stored line (after the line was saved); otherwise the
        /// caller saves it.
        /// </summary>
        public void ProcessPresun(bool doDatabaze, string stav)
        {
          int umisteni1 = Master.GetItemInt32(0, "umisteni_1", 0);
          int umisteni2 = Master.GetItemInt32(0, "umisteni_2", 0);
          decimal pocet = Master.GetItemDecimal(0, "pocet", decimal.Zero);
          if (umisteni2 > 0 && umisteni2 != umisteni1 && pocet > decimal.Zero)
          {
            Int32Array prevody = GenerujVnitroskladovyPrevod(SkladPolozka, KontextInfo.Zdroj, RecordNumber, KontextInfo.WmsDoklad, pocet, GetRozpad1FromPolozka(), umisteni2, false, false);
            SqlSelect.AddDynamicRelations(KontextInfo.WmsDoklad, prevody, 22730);
          }
          DataContainer.SetItem(Master, 0, "stav", stav);
          if (doDatabaze)
            SqlSelect.SetAttribute(base.ClassNumber, base.RecordNumber, "stav", false, stav);
        }
        #endregion

        #region Procesy plánu

        /// <summary>
        /// Loading line (typ N) of a planned move: once a quantity is loaded, it moves from
        /// umisteni_1 onto the transport equipment (umisteni_2), counts as loaded (pocet) on the
        /// planned lines linked by 22683 and the line is realised.
        /// </summary>
        private void _ProcessNalozeniPlanu()
        {
          decimal pocet = Master.GetItemDecimal(0, "pocet", decimal.Zero);
          if (pocet <= decimal.Zero) return;
          ProcessPresun(true, "R");
          _RozpocitejNaPlan(22683, pocet, true, false);
        }

        /// <summary>
        /// Unloading line (typ V) of a planned move: the quantity moves from the transport
        /// equipment (umisteni_1) to umisteni_2, counts as unloaded (pocet_real) on the planned
        /// lines linked by 22684 and the line is realised.
        /// </summary>
        private void _ProcessVylozeniPlanu()
        {
          decimal pocet = Master.GetItemDecimal(0, "pocet", decimal.Zero);
          if (pocet <= decimal.Zero) return;
          ProcessPresun(true, "R");
          _RozpocitejNaPlan(22684, pocet, false, true);
        }

        /// <summary>
        /// Direct move line (typ T, or O without item realisation) of a plan: the quantity moves
        /// from umisteni_1 to umisteni_2, counts as both loaded and unloaded on the planned lines
        /// linked by 22683 and the line is realised.
        /// </summary>
        private void _ProcessPresunPlanu()
        {
          decimal pocet = Master.GetItemDecimal(0, "pocet", decimal.Zero);
          if (pocet <= decimal.Zero) return;
          ProcessPresun(true, "R");
          _RozpocitejNaPlan(22683, pocet, true, true);
        }

        /// <summary>
        /// Issue line (typ O) of a packaging issue realised item by item: nothing moves between
        /// locations, the quantity counts as done on the planned lines linked by 22683 and the
        /// line is realised.
        /// </summary>
        private void _ProcessVydejPlanu()
        {
          decimal pocet = Master.GetItemDecimal(0, "pocet", decimal.Zero);
          if (pocet <= decimal.Zero) return;
          _RozpocitejNaPlan(22683, pocet, true, true);
          DataContainer.SetItem(Master, 0, "stav", "R");
          SqlSelect.SetAttribute(base.ClassNumber, base.RecordNumber, "stav", false, "R");
        }

        /// <summary>
        /// Spreads pocet over the planned lines the relation links to this line, each up to what it
        /// has left: loading up to pocet_plan - pocet - pocet_nenalezeno (into pocet, and with
        /// vylozeno also pocet_real), unloading alone up to pocet - pocet_real (into pocet_real).
        /// </summary>
        private void _RozpocitejNaPlan(int vztah, decimal pocet, bool nalozeno, bool vylozeno)
        {
          if (SqlSelect.GetRecordsForRelation(vztah, RecordNumber, RelationSide.Right, out Int32Array plan) == 0) return;
          using (INrsInstance ni = NrsInstance.GetInstance(22265, 22164))
          {
            foreach (int planovana in plan)
            {
              if (pocet <= decimal.Zero) break;
              ni.Retrieve(planovana);
              decimal nalozenoPlan = ni.Master.GetItemDecimal(0, "pocet", decimal.Zero);
              decimal vylozenoPlan = ni.Master.GetItemDecimal(0, "pocet_real", decimal.Zero);
              decimal zbyva = nalozeno
                ? ni.Master.GetItemDecimal(0, "pocet_plan", decimal.Zero) - nalozenoPlan - ni.Master.GetItemDecimal(0, "pocet_nenalezeno", decimal.Zero)
                : nalozenoPlan - vylozenoPlan;
              decimal podil = Math.Min(pocet, zbyva);
              if (podil <= decimal.Zero) continue;
              if (nalozeno) ni.DataContainer.SetItem(ni.Master, 0, "pocet", nalozenoPlan + podil);
              if (vylozeno) ni.DataContainer.SetItem(ni.Master, 0, "pocet_real", vylozenoPlan + podil);
              ni.Update();
              pocet -= podil;
            }
          }
        }
        #endregion

        #region Plánovaný příjem

        /// <summary>
        /// Links this receipt-check line (22118) to the line of the receipt plan document
        /// (planDoklad, 22120) for the same item through 22683: the line it is already linked to,
        /// else the first plan line (by poradi_1) that still has quantity left, else the first one
        /// for the item. With prepocet the plan line's counts are recalculated at once.
        /// </summary>
        public void ProcesAutoPrijem(int planDoklad, bool prepocet)
        {
          int planPolozka = SqlSelect.GetInt32("select top 1 vs.cislo_subjektu from lcs.vztahysubjektu vs join lcs.wms_polozka_22 pp on pp.cislo_nonsubjektu = vs.cislo_subjektu" +
            " where vs.cislo_vztahu = 22683 and vs.cislo_vztaz_subjektu = @polozka and pp.wms_doklad = @doklad", 0,
            new DbParameter("polozka", RecordNumber), new DbParameter("doklad", planDoklad));
          if (planPolozka == 0)
          {
            planPolozka = SqlSelect.GetInt32("select top 1 pp.cislo_nonsubjektu from lcs.wms_polozka_22 pp where pp.wms_doklad = @doklad and pp.zdroj = @zdroj" +
              " order by case when isnull(pp.pocet_plan,0) > isnull((select sum(p.pocet) from lcs.vztahysubjektu vs join lcs.wms_polozka_22 p on p.cislo_nonsubjektu = vs.cislo_vztaz_subjektu" +
              " where vs.cislo_vztahu = 22683 and vs.cislo_subjektu = pp.cislo_nonsubjektu),0) then 0 else 1 end, pp.poradi_1", 0,
              new DbParameter("doklad", planDoklad), new DbParameter("zdroj", Master.GetItemInt32(0, "zdroj", KontextInfo.Zdroj)));
            if (planPolozka == 0) return;
            SqlSelect.ExecuteNonQuery("insert into lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values (22683, @plan, @polozka)",
              new DbParameter("plan", planPolozka), new DbParameter("polozka", RecordNumber));
          }
          if (!prepocet) return;
          using (WmsPolozkaInst planInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
          {
            planInst.Retrieve(planPolozka);
            planInst.PrepocetAutoPrijem();
            planInst.Update();
          }
        }

        /// <summary>
        /// Recalculates this receipt plan line from the check lines linked to it by 22683: pocet
        /// is what they received, pocet_nenalezeno what is still missing of pocet_plan and
        /// pocet_navic what came over it. The caller saves the line.
        /// </summary>
        public void PrepocetAutoPrijem()
        {
          decimal prijato = SqlSelect.GetDecimal("select isnull(sum(p.pocet),0) from lcs.vztahysubjektu vs join lcs.wms_polozka_22 p on p.cislo_nonsubjektu = vs.cislo_vztaz_subjektu" +
            " where vs.cislo_vztahu = 22683 and vs.cislo_subjektu = @plan", decimal.Zero, new DbParameter("plan", RecordNumber));
          decimal plan = Master.GetItemDecimal(0, "pocet_plan", decimal.Zero);
          DataContainer.SetItem(Master, 0, "pocet", prijato);
          DataContainer.SetItem(Master, 0, "pocet_nenalezeno", Math.Max(plan - prijato, decimal.Zero));
          DataContainer.SetItem(Master, 0, "pocet_navic", Math.Max(prijato - plan, decimal.Zero));
        }
        #endregion

        #region Kontrola pozice

        /// <summary>
        /// Location check (22008): the counted quantity (pocet) of the line is set against the stock
        /// of its breakdown at umisteni_1. With provadetKorekce the breakdown's surplus
        /// (pocet_navic) becomes what was counted over the stock, so a line counted 0 clears it.
        /// The line is realised; returns the breakdown.
        /// </summary>
        public int Process_22008(bool provadetKorekce)
        {
          int rozpad = GetRozpadId1FromPolozka();
          if (rozpad != 0 && provadetKorekce)
          {
            decimal stav = SqlSelect.GetDecimal("select isnull(pocet_stav,0) from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad", decimal.Zero, new DbParameter("rozpad", rozpad));
            SetPrebytekNaRozpadu(rozpad, Math.Max(Master.GetItemDecimal(0, "pocet", decimal.Zero) - stav, decimal.Zero));
          }
          DataContainer.SetItem(Master, 0, "stav", "R");
          return rozpad;
        }
        #endregion

        #region KontrolaZaplanovani

        /// <summary>
        /// Checks the stock of the line's item at the location umisteni against the tasks already
        /// planned from it. krizPocet is the quantity that other open planned tasks (type "P", state
        /// "Z") have still to take from the same breakdowns; miPocet is the stock left for this line.
        /// With dleRozpadu only the breakdown of the line's dimensions counts, otherwise every
        /// breakdown of the item at the location.
        /// </summary>
        public void KontrolaZaplanovani(bool dleRozpadu, int umisteni, out decimal krizPocet, out decimal miPocet)
        {
          int zdroj = Master.GetItemInt32(0, "zdroj", KontextInfo.Zdroj);
          Datastore rozpady;
          if (dleRozpadu)
          {
            StavSkRozpadSrv.Rozpad rozpad = GetRozpad1FromPolozka();
            rozpad.Umisteni = umisteni;
            rozpady = _GetRozpadStavuSkladu(SkladPolozka, zdroj, rozpad, false, false);
          }
          else
            rozpady = SqlSelect.RetrieveDatastore("select r.cislo_nonsubjektu rozpad, r.pocet_stav from lcs.stav_sk_rozpad r where r.sklad=@sklad and r.zdroj=@zdroj and isnull(r.umisteni,0)=@umisteni",
              new DbParameter("sklad", SkladPolozka), new DbParameter("zdroj", zdroj), new DbParameter("umisteni", umisteni));
          decimal stav = decimal.Zero;
          krizPocet = decimal.Zero;
          for (int i = 0; i < rozpady.RowCount(); i++)
          {
            stav += rozpady.GetItemDecimal(i, "pocet_stav", decimal.Zero);
            Datastore planovano = SqlSelect.RetrieveDatastore("select isnull(sum(isnull(p.pocet_plan,0)-isnull(p.pocet,0)-isnull(p.pocet_nenalezeno,0)),0) pocet from lcs.wms_polozka_22 p where p.typ='P' and p.stav='Z' and p.rozpad=@rozpad and p.cislo_nonsubjektu<>@polozka",
              new DbParameter("rozpad", rozpady.GetItemInt32(i, "rozpad", 0)), new DbParameter("polozka", RecordNumber));
            krizPocet += planovano.GetItemDecimal(0, "pocet", decimal.Zero);
          }
          miPocet = stav - krizPocet;
        }
        #endregion

        #region Rozpad stavu skladu

        /// <summary>
        /// The stock breakdown (class 816) of the warehouse and item whose dimensions equal those of
        /// rozpad, as the column "rozpad". With pouzeSeStavem only breakdowns holding stock count;
        /// with zalozit a missing breakdown is created first.
        /// </summary>
        private static Datastore _GetRozpadStavuSkladu(int sklad, int zdroj, StavSkRozpadSrv.Rozpad rozpad, bool pouzeSeStavem, bool zalozit)
        {
          string sql = "select r.cislo_nonsubjektu rozpad, r.pocet_stav from lcs.stav_sk_rozpad r where r.sklad=@sklad and r.zdroj=@zdroj" +
            " and isnull(r.umisteni,0)=isnull(@umisteni,0) and isnull(r.sarze,0)=isnull(@sarze,0) and isnull(r.vyrobek,0)=isnull(@vyrobek,0)" +
            " and isnull(r.mj_special,0)=isnull(@mj_special,0) and isnull(r.varianta_zbozi,0)=isnull(@varianta_zbozi,0)" +
            " and isnull(r.exspirace,'1950.01.01')=isnull(@exspirace,'1950.01.01') and isnull(r.jakost,0)=isnull(@jakost,0)" +
            " and isnull(r.rozpad_cena_jedn,0)=isnull(@rozpad_cena_jedn,0) and isnull(r.uz_id1,0)=isnull(@uz_id1,0)" +
            " and isnull(r.uz_id2,'')=isnull(@uz_id2,'') and isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0)";
          if (pouzeSeStavem) sql += " and r.pocet_stav > 0";
          DbParameter[] parametry = {
            new DbParameter("sklad", sklad), new DbParameter("zdroj", zdroj), new DbParameter("umisteni", rozpad.Umisteni),
            new DbParameter("sarze", rozpad.Sarze), new DbParameter("vyrobek", rozpad.Vyrobek), new DbParameter("mj_special", rozpad.MjSpecial),
            new DbParameter("varianta_zbozi", rozpad.VariantaZbozi), new DbParameter("exspirace", rozpad.Exspirace), new DbParameter("jakost", rozpad.Jakost),
            new DbParameter("rozpad_cena_jedn", rozpad.RozpadCenaJedn), new DbParameter("uz_id1", rozpad.UzId1), new DbParameter("uz_id2", rozpad.UzId2),
            new DbParameter("obchodni_pripad", rozpad.ObchodniPripad) };
          Datastore tbl = SqlSelect.RetrieveDatastore(sql, parametry);
          if (tbl.RowCount() == 0 && zalozit)
          {
            using (INrsInstance rozpadInst = NrsInstance.GetInstance(Tables.cStavSkRozpad.ClassNumber))
            {
              rozpadInst.Reset();
              // The dimension columns carry the parameter names.
              foreach (DbParameter parametr in parametry)
                rozpadInst.Master.SetItem(0, parametr.Name, parametr.Value);
              rozpadInst.Update();
            }
            tbl = SqlSelect.RetrieveDatastore(sql, parametry);
          }
          return tbl;
        }

        /// <summary>
        /// Sets the surplus quantity (pocet_navic of the WMS attributes) of the stock breakdown.
        /// </summary>
        public static void SetPrebytekNaRozpadu(int rozpad, decimal pocet)
        {
          using (INrsInstance rozpadInst = NrsInstance.GetInstance(Tables.cStavSkRozpad.ClassNumber))
          {
            rozpadInst.Retrieve(rozpad);
            rozpadInst.Master.SetItem<decimal>(0, WmsGlobals.UDARozpadStavuSkladu.Replace('.', '_') + "_pocet_navic", pocet);
            rozpadInst.Update();
          }
        }

        /// <summary>
        /// Adds the surplus to the breakdown of rozpad in the warehouse, creating the breakdown
        /// when it is missing. wmsPolozka and wmsDoklad name the task that found it.
        /// </summary>
        public static void Prebytek(int sklad, int zdroj, int wmsPolozka, int wmsDoklad, decimal prebytek, StavSkRozpadSrv.Rozpad rozpad)
        {
          int id = _GetRozpadStavuSkladu(sklad, zdroj, rozpad, false, true).GetItemInt32(0, "rozpad", 0);
          string pole = WmsGlobals.UDARozpadStavuSkladu.Replace('.', '_') + "_pocet_navic";
          using (INrsInstance rozpadInst = NrsInstance.GetInstance(Tables.cStavSkRozpad.ClassNumber))
          {
            rozpadInst.Retrieve(id);
            rozpadInst.Master.SetItem<decimal>(0, pole, rozpadInst.Master.GetItemDecimal(0, pole, decimal.Zero) + prebytek);
            rozpadInst.Update();
          }
        }
        #endregion
#endregion
      }
    }
