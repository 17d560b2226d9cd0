/*
 * For each selected card, runs the card class's 'zpracovat' function for one month, then reads the
 * card's row for that month from lcs.karta_rozvrhovani_polozka. When both amounts are non-zero, it
 * rounds the internal document's items and runs 'zauctovani' on it under class 33. The 'ucetni'
 * period is switched to the document's date when it differs, and restored in finally after each
 * card. Cards that fail are collected into one warning. The folder of the first posted document
 * later drives 'PreuctovaniVyrobnichNakladu'.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using Noris.UI.DataForm;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.Kernel;
using Noris.Srv;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.General
{
  internal class RozvrzeniKartyCwl : NrsCowley
  {
    #region Override metody

    protected override void Init(InitEventArgs e)
    {
      if (RecordNumbers.Count == 0)
        Message.Error("Funkce musí být spuštěna alespoň nad jedním záznamem.");
    }
    #endregion

    public void RozvrzeniKarty()
    {
      string pristup = string.Empty;
      int cisloPoradace = 0;
      RecordPeriod ucetniObdobi = Periods.GetPeriod("ucetni");
      bool resetPeriod = false;

      int rokParam = Params.GetItemInt32(0, "rok", 0);
      int mesicParam = Params.GetItemInt32(0, "mesic", 0);

      // If either year or month is missing, both default to the previous month. A run in March
      // gives month 2 of the same year; January gives month 12 of the previous year.
      if (rokParam == 0 || mesicParam == 0)
      {
        // Defaultní nastavení roku a měsíce
        DateTime datum = Globals.GetDate();
        // In January this gives 0, which the block below replaces.
        mesicParam = datum.Month - 1;
        rokParam = datum.Year;
        // Pokud je januar potom rok a měsíc nastavím na prosinec
        if (datum.Month == 1)
        {
          mesicParam = 12;
          rokParam = (datum.Year - 1);
        }
      }

      foreach (int recno in RecordNumbers)
      {
        try
        {
          int rokKarty = SqlSelect.GetAttributeInt32(ClassNumber, recno, "year", false, 0);

          // Any exception raised in this try block lands in the catch below, which adds the card's
          // reference to the summary and moves on to the next card.
          if (rokParam != rokKarty)
            Message.ErrorWithContext(ClassNumber, FolderNumber, recno, "Rok rozvrhování (%0) se neshoduje s rokem na kartě (%1).", rokParam, rokKarty);

          // Controlled run
          using (INrsCowley cwl = NrsCowley.GetCowley(ClassNumber, "zpracovat", FolderNumber, true))
          {
            cwl.Initialize(recno, this);
            cwl.Params.SetItem(0, "nacist", "A");
            cwl.Params.SetItem(0, "rozvrhnout", "A");
            cwl.Params.SetItem(0, "doklad", "A");
            // Start and end month are the same, so the nested run covers exactly one month.
            cwl.Params.SetItem(0, "od_mesice", mesicParam);
            cwl.Params.SetItem(0, "do_mesice", mesicParam);
            cwl.ParamsOK = true;
            cwl.Run();
          }

          // Kontrola vytvoreného interního dokladu
          //  Získám castka na kartě + rozdeleno + interní doklad pro zvoleny mesic

          string sqlString = "SELECT interni_doklad, castka, castka_rz FROM lcs.karta_rozvrhovani_polozka " +
            "WHERE cislo_subjektu = " + Format.ToSql(recno) +
            " AND month = " + Format.ToSql(mesicParam);
          DataRow rozDataRow = VD.VD.SqlSelect_RetrieveDataRow(sqlString);
          decimal castka = rozDataRow.GetItemDecimal("castka", 0);
          decimal castkaCelkem = rozDataRow.GetItemDecimal("castka_rz", 0);
          int internidoklad = rozDataRow.GetItemInt32("interni_doklad", 0);

          // A zero card amount with a non-zero castka_rz only warns; no posting follows.
          if (castka == 0 && castkaCelkem != 0)
            Message.WarningWithContext(ClassNumber, FolderNumber, recno, "Částka na kartě pro měsíc %1 nemá žádné hodnoty.", mesicParam);
          // Posting happens only when both amounts are non-zero; the internal document number must
          // then be set.
          if (castka != 0 && castkaCelkem != 0)
          {
            if (internidoklad == 0)
              Message.ErrorWithContext(ClassNumber, FolderNumber, recno, "Nebyl vytvořen žádný interní doklad.");

            // Item amounts are rounded to two decimals before posting.
            sqlString = "UPDATE lcs.interni_doklad_polozka SET castka = ROUND(castka, 2), castka_celkem = ROUND(castka_celkem, 2)" +
              " WHERE cislo_subjektu = " + Format.ToSql(internidoklad);
            SqlSelect.ExecuteNonQuery(sqlString);

            int idClassNumber = 33;
            int idFolderNumber = SqlSelect.GetFolderNumber(idClassNumber, internidoklad);
            // If the document has no datum_pripadu, the last day of the parameter month is used.
            // For month 2 in a leap year that is day 29.
            DateTime datumPripadu = SqlSelect.GetAttributeDateTime(idClassNumber, internidoklad, "datum_pripadu", false, new DateTime(rokParam, mesicParam, DateTime.DaysInMonth(rokParam, mesicParam)));
            RecordPeriod ucetniObdobiProsinec = Periods.GetPeriod("ucetni", datumPripadu);
            // přepnutí účetního období podle data případu dokladu
            if (Noris.Srv.Periods.ComparePeriods("ucetni", ucetniObdobi, ucetniObdobiProsinec) != 0)
            {
              Noris.Srv.Periods.SetPeriod("ucetni", ucetniObdobiProsinec);
              resetPeriod = true;
            }

            using (INrsCowley cwl = NrsCowley.GetCowley(idClassNumber, "zauctovani", idFolderNumber, true))
            {
              cwl.Initialize(internidoklad, this);
              cwl.ParamsOK = true;
              cwl.Run();
            }
            // Only the first posted document's folder is kept, so the later function runs once for
            // that folder.
            if (cisloPoradace == 0)
              cisloPoradace = SqlSelect.GetAttributeInt32(idClassNumber, internidoklad, "cislo_poradac", false);
          }
        }
        catch (System.Exception)
        {
          string cislovkarte = SqlSelect.GetReference(recno, ClassNumber); ;
          // References are joined with ", " and a reference already in the string is not added
          // again.
          if (string.IsNullOrEmpty(pristup))
            pristup = cislovkarte;
          else
            pristup = pristup.Contains(cislovkarte) ? pristup :
              pristup + ", " + cislovkarte;
        }
        finally
        {
          if (resetPeriod)
          {
            // obnovení původního účetního období
            Noris.Srv.Periods.SetPeriod("ucetni", ucetniObdobi);
            resetPeriod = false;
          }
        }
      }

      if (!String.IsNullOrEmpty(pristup))
        Message.Warning("Funkce neproběhla správně nad kartami: %0", pristup);

      //  Spustit automatické přeúčtování výrobních nákladů
      if (cisloPoradace > 0)
      {
        // Runs only when both licence checks pass, and it starts with an empty record array.
        if (Noris.Repo.Classes.IsLicensed(22017) && Noris.Repo.Functions.IsLicensed(22826))
        {
          using (Noris.Srv.INrsCowley _cwl = Noris.Srv.NrsCowley.GetCowley(15, "PreuctovaniVyrobnichNakladu", cisloPoradace, true))
          {
            Int32Array array = new Int32Array();
            _cwl.Initialize(array, this);
            _cwl.ParamsOK = true;
            _cwl.Run();
          }
        }
      }
    }

  }
}
