/*
 * Service-order variant of F22002. Goods, quantity and position come first, and the position field
 * is always shown. Before a new WMS document is created, it either takes the register from a
 * parameter or asks for one through a SelectForm. For class 211 it then issues and realises
 * follow-up reservations and issues exactly one follow-up issue document, which becomes Podklad.
 * The register choice returns through ZpracujUdalostComeBack, which finishes the base preparation,
 * and a picked source document is checked there and can switch Sklad.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
  [Serializable]
  public class F22113 : F22002
  {
    public F22113(int cislo, int sklad, int uzivatel, int modul,
      Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext)
    {
    }

    protected override List<SwiftDimension> RichBoxOrderStart()
    {
      List<SwiftDimension> sd = new List<SwiftDimension>();
      sd.Add(SwiftDimension.RICHBOX_ZBOZI);
      sd.Add(SwiftDimension.RICHBOX_MNOZSTVI);
      sd.Add(SwiftDimension.RICHBOX_UMISTENI_1);
      return sd;
    }

    protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
    {
      // Runs after the base, so the position field gets text even in default mode or check-only
      // mode. In default mode its text stays empty.
      base.TabSber_SetRichBoxEvent(sender, rb);
      switch (rb.Key)
      {
        case SwiftDimension.RICHBOX_UMISTENI_1:
          rb.PinAble = true;
          rb.HasText = true;
          break;
      }
    }

    protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool ret = false;
      switch (PodkladClassNumber)
      {
        // Only class 20365 is accepted. It uses the "vyber_podkladu" code in a single panel.
        case 20365:
          multiPanel = false;
          sqlCode = "vyber_podkladu";
          ret = true;
          break;
      }
      return ret;
    }


    /// <summary>
    /// Returns true for class 211, or for class 0 when organisations are not recorded.
    /// </summary>
    protected override bool VybiratZakazku(ref string reference)
    {
      // výstupní výdejku do servisní zakázky vystavuji já
      return PodkladClassNumber == 211
          || (PodkladClassNumber == 0
            && GetParametr("evidovat_organizaci", "N") == "N"
            );
    }
    
    protected override bool ShowTabDoklad()
    {
      // The tab is shown unless zalozka_1 is exactly "NO". An unset parameter gives an empty
      // string and so shows it.
      return PodkladClassNumber == 211
        && GetParametr("zalozka_1", string.Empty) != "NO";
    }

    protected override bool ShowTabRozdil()
    {
      return PodkladClassNumber == 211
        && GetParametr("zalozka_2", string.Empty) != "NO";
    }

    public override string Title
    {
      get
      {
        string title = string.Empty;
        // The priority is Zakazka, then Podklad, then the organisation name. The brackets are
        // added only when one of these produced text.
        if (Zakazka > 0) title = SqlSelect.GetReference(Zakazka);
        else if (DokladSPodkladem) title = SqlSelect.GetReference(Podklad);
        else if (Organizace > 0) title = SqlSelect.GetName(Organizace);
        if (!string.IsNullOrEmpty(title)) title = "(" + title + ") ";
        title += _title;
        return title;
      }
      set { _title = value; }
    }

    protected override SwiftForm BeforeNewWmsDocument()
    {
      SwiftForm form = null;

      // Runs only while no WMS document exists yet. Otherwise it goes straight to the base.
      if (WmsDoklad <= 0)
      {
        // založení nového dokladu
        if (PodkladClassNumber != 20365)
        {
          // A register id above zero skips the dialog. Its configured Sklad replaces the current
          // one only when it is non-zero and different, and the id is kept in Integer1.
          int idPoradac = Convert.ToInt32(GetParametr("poradac_pvnd_zakazek", "0"));
          if (idPoradac > 0)
          {
            int skladInt = SqlSelect.GetInt32(
              "select sklad from lcs.ino_srvszak_config where cislo_poradace = " + Format.ToSql(idPoradac));
            if (skladInt != 0 && skladInt != Sklad) Sklad = skladInt;

            Integer1 = idPoradac;
          }
          else
          {
            SelectForm.Config cnf = new SelectForm.Config("poradac_pvnd_zakazek", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS023116"))
            {
              UserData = FuserData(),
              AlwaysShowDialog = true
            };

            // A non-null form here means base.BeforeNewWmsDocument is skipped below. The
            // "PoradacPvnd" comeback calls it once the user picks a register.
            form = new SelectForm(Sklad, Uzivatel, "PoradacPvnd", cnf);
          }
        }



        // This block runs even while the register dialog is still pending, because class 211 also
        // passes the check above.
        if (PodkladClassNumber == 211)
        {
          if (Zakazka == 0) Message.Error("Nebyla zadána Servisní zakázka.");

          string sql =
            "select r.co_sklad \r\n" +
            "from lcs.nf_ino_get_sez_rezervace(" + Format.ToSql(Zakazka) + ") r\r\n" +
            "join lcs.sk_polozka p on p.cislo_objektu = r.co_sklad\r\n" +
            "where p.typ = '4'";

          Int32Array apolozky;
          SqlSelect.GetInt32Array(sql, out apolozky);

          // When items of type '4' are found, reservations are issued as one document wherever the
          // job has the ip_jeden_doklad parameter. Only results whose header state is '0' then go
          // to the realise job.
          if (apolozky.Count > 0)
          {
            using (INrsCowley c = NrsCowley.GetCowley(214,
                      "vystav_navaznou_rez", 0, true))
            {
              c.Initialize(apolozky, Caller.Cowley); 

              if (c.Params.Columns.Contains("ip_jeden_doklad"))
                c.Params.SetItem(0, "ip_jeden_doklad", "A");

              c.ParamsOK = true;
              c.Run();

              if (c.ResultSet.Count > 0)
              {
                Int32Array nerealizovane;
                if (SqlSelect.GetInt32Array(
                  "select cislo_subjektu from lcs.sk_hlavicka where stav = '0' and cislo_subjektu in (" + Format.ToSql(c.ResultSet) + ")",
                  out nerealizovane) > 0)
                {
                  using (INrsCowley r = NrsCowley.GetCowley(212, "realizuj", 0, true))
                  {
                    r.UserData.Add("WMS", true);
                    r.Initialize(c.ResultSet, this);
                    r.ParamsOK = true;
                    r.Run();
                  }
                }
              }
            }
          }

          sql =
            "select r.co_sklad \r\n" +
            "from lcs.nf_ino_get_sez_rezervace(" + Format.ToSql(Zakazka) + ") r\r\n" +
            "join lcs.sk_polozka p on p.cislo_objektu = r.co_sklad\r\n" +
            "where p.typ = '6'";

          Int32Array arezervace;
          SqlSelect.GetInt32Array(sql, out arezervace);

          // With no type '6' rows, an error is raised with context before the issue job is
          // started.
          if (arezervace.Count == 0)
            Message.ErrorWithContext(20365, 0, Zakazka, "K servisní zakázce '%0' se nepodařilo dohledat žádné rezervace.", SqlSelect.GetReference(Zakazka));

          using (INrsCowley c = NrsCowley.GetCowley(212,
              "vystav_navaznou_vyd_z_rez", 0, true))
          {
            c.Initialize(arezervace, Caller.Cowley);

            if (c.Params.Columns.Contains("ip_jeden_doklad"))
              c.Params.SetItem(0, "ip_jeden_doklad", "A");

            c.ParamsOK = true;
            c.Run();

            // Exactly one issue document is expected, and its number becomes Podklad.
            if (c.ResultSet.Count != 1) Message.Error("Nepodařilo se vystavit právě 1 (ale %0) návaznou výdejku. ", c.ResultSet.Count);

            Podklad = c.ResultSet[0];
          }
        }
      }

      if (form == null)
        form = base.BeforeNewWmsDocument();

      return form;
    }

    protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
    {
      return base.AfterNewWmsDocument(newWmsDocument);
    }

    protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      switch (flowKey)
      {
        case "PoradacPvnd":
          // A cancelled dialog closes the form. Otherwise the chosen id is applied the same way as
          // the parameter path, and the skipped base preparation runs now.
          if (!inputParams.GetBoolean("canceled", false))
          {
            int id = inputParams.GetInt32("value", 0);

            int skladInt = SqlSelect.GetInt32(
              "select sklad from lcs.ino_srvszak_config where cislo_poradace = " + Format.ToSql(id));
            if (skladInt != 0 && skladInt != Sklad) Sklad = skladInt;

            Integer1 = id;
            newForm = base.BeforeNewWmsDocument();
          }
          else
          {
            closed = true;
          }

          break;
        case "VyberSkDokladu":
          // výběr dokladu se skladovým podkladem - výstupní servisní výdejky
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          // After the base has stored the picked document, it must have no rows in
          // ino_srvszak_polozka. Its header's Sklad then replaces the current one when non-zero
          // and different.
          if (Podklad > 0)
          {
            if(SqlSelect.GetInt32("select count(*) from lcs.ino_srvszak_polozka where cislo_subjektu = " + Format.ToSql(Podklad)) != 0)
              Message.ErrorWithContext(0, 0, Podklad, "GatWMS023117", SqlSelect.GetReference(Podklad));

            int skladInt = SqlSelect.GetInt32(
              "select sklad from lcs.ino_srvszak_hlavicka where cislo_subjektu = " + Format.ToSql(Podklad));
            if (skladInt != 0 && skladInt != Sklad) Sklad = skladInt;
          }
          break;
        default:
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }
    }
  }
}
