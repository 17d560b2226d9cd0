/*
 * Input form that sends scanned barcodes to ParsovaniCarovehoKoduCwl to extract a code part, using
 * the form's warehouse and the calling action. Both constructors only forward their arguments to
 * InputForm.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using Swift;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsInputForm : InputForm
    {
        public WmsInputForm(int sklad, int uzivatel, string flowKey, string label, string defaultValue) :
        base(sklad, uzivatel, flowKey, label, defaultValue)
        {
        }

        public WmsInputForm(int sklad, int uzivatel, string flowKey, string label, string defaultValue,
            string title,
            bool required, bool multiline, bool scanonly,
            bool confirmScannedValue = true, SwiftDimension dimension = SwiftDimension.undefined) :
        base(sklad, uzivatel, flowKey, label, defaultValue,
            title, required, multiline, scanonly, confirmScannedValue, dimension)
        { }

        #region accessors

        /// <summary>
        /// Vycleneni casti snimaneho kodu
        /// </summary>
        /// <param name="codeType">Typ kodu</param>
        /// <param name="codeValue">Hodnota kodu</param>
        /// <param name="dimension">Dimenze</param>
        /// <returns>Vyclenena cast kodu</returns>
        public override string ParsovaniCarovehoKodu(string codeType, string codeValue, SwiftDimension dimension)
        {
            // Uses the form's _Dimension field, the warehouse number Sklad and the caller's action
            // object; the result is whatever part GetCodePart returns for the code type.
            return ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, _Dimension, Sklad,
                Caller.Cowley);
        }

        #endregion
    }
}
