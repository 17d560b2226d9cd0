/*
 * Info screen bound to one document. The subject comes from the incoming podklad key or, failing
 * that, from a document picker, and the class number is derived from that document. There is no
 * input box, so GetParameterValue ignores the scanned text and returns the stored Subject.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using WMS.Properties;
using BarCodeScanner;

namespace WMS
{
	/// <summary>
	/// Summary description for F22014.
	/// </summary>
	internal class F22014 : FInfo
	{
		public F22014(FFunction.FunctionInfo fi, Hashtable ht) : base (fi, ht)
		{
		}

		protected override void BtnOK_Click()
		{

		}

		protected override bool ShowInputBox()
		{
			return false;
		}

		protected override bool ShowButtons()
		{
			return false;
		}

		protected override int InfoClassNumber() {
			return GetClassFromPodklad(Subject);
		}

		protected override void ProcessParametres(Hashtable ht) {
			if (ht == null || !ht.Contains(HT_KEY_PODKLAD))
				Subject = 0;
			else
				Subject = Base.Others.ConvertToInt(ht[HT_KEY_PODKLAD], 0);

			// A missing, non-numeric or non-positive value opens the picker; TestReturnValue
			// checks the picked number and carries the "no document found" message.
			if (Subject <= 0) {
				string kod;
				int numfce = (int)Finfo.StdFunkce;
				UserDataParams par = new UserDataParams(Finfo.Funkce);
				Subject = Globals.VyberDokladu(PAR_PODKLAD, par, this, out kod);
				TestReturnValue(Subject, Base.Message.GetMessage("Nebyl nalezen žádný doklad ke zpracování."));
			}
			// An empty code is enough, because GetParameterValue does not read it.
			ProcessBarcode("");
		}

		protected override string GetParameterName() {
			return ":podklad";
		}

		protected override int GetParameterValue(string barcode, BarCodeScanner.BarCodeTypes CodeType) {
			return Subject;
		}

    
		
	}

}
