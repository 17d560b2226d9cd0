/*
 * Opens a browse for each selected record. The record's class number is read from the record, and
 * the browse uses that class and its first folder, positioned on the record.
 */
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.General
{
	public class OpenBrowseCwl : NrsCowley
	{
		#region Cowley code
		public void OpenBrowse()
		{
			foreach(int rn in RecordNumbers)
			{
				int classno = SqlSelect.GetAttributeInt32(20, rn, "cislo_tridy", Classes.AttributeTypes.Standard);
				int fol = Classes.GetClassFirstFolder(classno);
				Windows.OpenBrowse(classno, fol, rn);
			}
		}
		#endregion
	}
}
