/*
 * Creates a requested number of package records for each selected stock card and can also assign a
 * primary packaging to them. The count and the packaging come from the command's parameters, and
 * CheckParams validates them before VytvoreniBaleni runs. VytvoreniBaleni then walks the selected
 * record numbers, handles each card in its own transaction and collects every created record
 * number into the result set.
 */
using System.Collections.Generic;
using Noris.Srv;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Torrador
{

    /// <summary>
    /// Pomocný příkaz pro vytvoření balení
    /// </summary>
    public class VytvoreniBaleniCwl : NrsCowley
    {
        /// <summary>
        /// Parametry příkazu
        /// </summary>
        protected int Param_PocetBaleni
        {
            // Reads the first parameter row. A missing value falls back to 0, which CheckParams
            // rejects.
            get { return this.Params.GetItem<int>(0, "pocet_baleni", 0); }
        }

        protected int Param_Obal
        {
            // The packaging is optional: VytvoreniBaleni sets it only when this value is above 0.
            get { return this.Params.GetRelation(0, "obal"); }
        }

        protected override void Init(InitEventArgs e)
        {
            Noris.Cyvelin.Srv.Globals.CheckRunable(this, false);
            this.UseProgress = true;

            this.Progress.Init();
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (this.ConfigMode)
            {
                return;
            }

            // The negated comparison rejects both zero and negative counts.
            if (!(this.Param_PocetBaleni > 0))
            {
                Message.Error("Počet balení musí být zadáno a větší než 0.");
            }
        }

        protected override void RelationData(RelationDataEventArgs e)
        {
            switch (e.RelationColumnName)
            {
                case "obal":
                    e.ClassNumber = 343;
                    break;
            }
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "obal":
                    // Limits the packaging lookup to stock cards whose type code is V or O.
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.kmenova_karta_skladu.typ_kmen_karta",
                        $"lcs.kmenova_karta_skladu.typ_kmen_karta IN ({Format.ToSql("V")}, {Format.ToSql("O")})");
                    break;
            }
        }

        public void VytvoreniBaleni()
        {
            var i = 1;
            Progress.Init($"Vytváření balení pro kmenovou kartu {i}/{RecordNumbers.Count}", 0, RecordNumbers.Count);
            foreach (int kmenovaKarta in RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    ResultSet.AddRange(VytvoreniBaleni(kmenovaKarta));
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // A failure on one card is swallowed so the remaining cards still run. Inside
                    // a nested transaction the exception is rethrown so the outer transaction sees
                    // it.
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    DbTransaction.Current.End();
                    i++;
                    Progress.DoProgressRelative(1, $"Vytváření balení pro kmenovou kartu {i}/{RecordNumbers.Count}");
                }
            }
        }

        private IEnumerable<int> VytvoreniBaleni(int kmenovaKarta)
        {
            var result = new List<int>();
            // One instance of class 22351 is reused for all packages of this card. For example,
            // with pocet_baleni 3 the loop saves three records, each with zdroj set to this card,
            // and returns their three record numbers.
            using (var balik = NrsInstance.GetInstance(22351, Noris.Repo.Classes.GetClassFirstFolder(22351)))
            {
                for (var i = 1; i <= Param_PocetBaleni; i++)
                {
                    // Clears the previous package's values before the next package is set up on
                    // the same instance.
                    balik.Reset();

                    balik.DataContainer.SetRelation(balik.Master, 0, "zdroj", kmenovaKarta);
                    if (Param_Obal > 0)
                    {
                        balik.DataContainer.SetRelation(balik.Master, 0, "primarni_obal", Param_Obal);
                    }
                    balik.Update();
                    result.Add(balik.RecordNumber);
                }
            }

            return result;
        }
    }
}
