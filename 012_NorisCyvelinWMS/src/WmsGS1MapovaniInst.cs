/*
 * Code-list record for GS1 mapping (class 22321, folder 22262). Before each save, ai must be
 * non-empty and not used by another record; a missing delka only gives a warning.
 */
using System.Data;
using Noris.Srv;   

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Třída pro číselník GS1 MAPOVÁNÍ
	/// </summary>
    internal class WmsGS1MapovaniInst : NrsInstance
    {
		//class
		public const int CisloTridy = 22321;
		//folder 
		public const int CisloPoradace = 22262;

		
		protected override void CheckBeforeUpdate(UpdateEventArgs ea)
		{
			string ai = this.Master.GetItemString(0, "ai", string.Empty);
			if (!string.IsNullOrEmpty(ai))
			{
				// The record's own number is excluded, so saving an existing record again does not
				// clash with itself.
				if (SqlSelect.GetInt32("SELECT cislo_nonsubjektu FROM lcs.wms_gs1_mapovani_22 WHERE ai=" + Format.ToSql(ai) + 
                    " and cislo_nonsubjektu<>" + Format.ToSql(RecordNumber)) > 0)
				{
					Message.Error("GatWMS022389", ai);
				}
				else if (this.Master.IsNull(0, "delka"))
				{
					Message.Warning("GatWMS022388");
				}
			}
			else
			{
				Message.Error("GatWMS022387");
			}
		}
    }
}
