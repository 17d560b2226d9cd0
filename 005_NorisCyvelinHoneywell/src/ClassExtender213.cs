/*
 * After each save, runs the inherited order handling and then rebuilds this record's relation 2301
 * rows from the relation 10831 targets of its sk_hlavicka sklad.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// Řada 502 - Doplnění evidence
    /// </summary>
    public class ClassExtender213 : ClassExtenderObjednavky
    {
		protected override void UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			base.UpdateAfterEvent(sender, e);
			string _SqlCommand;

			// Deleting first means each save leaves exactly what the insert below yields, and none
			// at all if the sklad has no 10831 link.
			_SqlCommand = "delete lcs.vztahysubjektu where cislo_vztahu=2301 and cislo_subjektu=" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
			Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
			_SqlCommand = @"insert lcs.vztahysubjektu
					(cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu)
					select 2301, sh.cislo_subjektu, v.cislo_vztaz_subjektu
					from lcs.sk_hlavicka sh
					join lcs.vztahysubjektu v 
					on  v.cislo_vztahu = 10831 and v.cislo_subjektu = sh.sklad
					where sh.cislo_subjektu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
			Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
		}
	}
}
