/*
 * Sets the default location of picked goods to a picked position. The position comes from the
 * context, KEY_OS_MISTO2 first and then KEY_OS_MISTO1, or else from a selection dialog. The goods
 * come from the context or from a multi-select. After an optional question, a Cowley run applies
 * the setting. _Misto and _MistoRefer keep the position between rounds, and FlowValues keeps the
 * goods while the question is open.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Nastavení implicitního umístění (22034): the picked position becomes the default location
    /// of the picked goods.
    /// </summary>
    [Serializable]
    public class F22034 : FFunction
    {
        /// <summary>
        /// Zero means no position. With function_repeat set to A, the same position serves every
        /// later goods selection.
        /// </summary>
        private int _Misto;
        private string _MistoRefer;

        public F22034(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override SwiftForm Inicializace()
        {
            // Each _Kontext call overwrites both fields, so when KEY_OS_MISTO2 is missing or 0 and
            // KEY_OS_MISTO1 is 7, _Misto ends as 7.
            if (_Kontext(KontextKeys.KEY_OS_MISTO2, KontextKeys.KEY_OS_MISTO2_REFER) || _Kontext(KontextKeys.KEY_OS_MISTO1, KontextKeys.KEY_OS_MISTO1_REFER))
                return _VyberZbozi();
            SelectForm.Config config = new SelectForm.Config("get_umisteni", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr implicitního umístění"));
            config.UserData = FuserData();
            return new SelectForm(Sklad, Uzivatel, "VyberPozice", config);
        }

        private bool _Kontext(KontextKeys misto, KontextKeys refer)
        {
            _Misto = InfoKontext.ContainsKey(misto) ? Convert.ToInt32(InfoKontext[misto]) : 0;
            // The reference is read only for a positive position, so a missing position leaves it
            // empty.
            _MistoRefer = _Misto > 0 && InfoKontext.ContainsKey(refer) ? Convert.ToString(InfoKontext[refer]) : "";
            return _Misto > 0;
        }

        /// <summary>
        /// A goods item passed in is used alone. Otherwise the goods are picked in a multi-select.
        /// </summary>
        private SwiftForm _VyberZbozi()
        {
            int zbozi = InfoKontext.ContainsKey(KontextKeys.KEY_OS_ZBOZI) ? Convert.ToInt32(InfoKontext[KontextKeys.KEY_OS_ZBOZI]) : 0;
            if (zbozi > 0) return _Potvrzeni(new Int32Array(zbozi));
            SelectForm.Config config = new SelectForm.Config("get_zdroj_zbozi", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr zboží"));
            config.MultiSelect = true;
            config.Dimension = SwiftDimension.Zbozi;
            config.UserData = FuserData();
            return new SelectForm(Sklad, Uzivatel, "VyberZbozi", config);
        }

        /// <summary>
        /// The question is asked when ask_before is "A".
        /// </summary>
        private SwiftForm _Potvrzeni(Int32Array zbozi)
        {
            // The goods are stored because the answer to the question comes back without them, and
            // the "Potvrzeni" branch reads them back from here.
            FlowValues.Reset("zbozi", zbozi);
            if (GetParametr("ask_before", "N") == "A")
                return new QuestionForm(Sklad, Uzivatel, Message.GetMessage("Nastavit implicitní umístění {0} pro vybrané zboží?", _MistoRefer), "Potvrzeni", false);
            return _Nastaveni(zbozi);
        }

        /// <summary>
        /// Sets the default location of the goods; with function_repeat A the next goods are
        /// picked for the same position.
        /// </summary>
        private SwiftForm _Nastaveni(Int32Array zbozi)
        {
            using (INrsCowley cowl = NrsCowley.GetCowley(343, "NastaveniImplUmisteni", 0, true))
            {
                // The Cowley is run over the selected goods records, with the position passed as
                // its misto parameter.
                cowl.Initialize(zbozi, Caller.Cowley);
                cowl.Params.SetItem(0, "misto", _Misto);
                cowl.ParamsOK = true;
                cowl.Run();
            }
            return _Dalsi();
        }

        private SwiftForm _Dalsi()
        {
            return GetParametr("function_repeat", "N") == "A" ? _VyberZbozi() : null;
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberPozice":
                    // Cancelling gives 0, which leaves newForm null, so the screen closes below.
                    _Misto = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
                    _MistoRefer = inputParams.GetString("reference", "");
                    if (_Misto > 0) newForm = _VyberZbozi();
                    break;
                case "VyberZbozi":
                    // An empty selection ends the function, so the user leaves by selecting no goods.
                    Int32Array zbozi = inputParams.GetBoolean("canceled", false) ? null : inputParams.Get("values", null) as Int32Array;
                    if (zbozi != null && zbozi.Count > 0) newForm = _Potvrzeni(zbozi);
                    break;
                case "Potvrzeni":
                    // Any answer other than yes skips the setting and goes on to the next round,
                    // or ends the function.
                    newForm = inputParams["answer"] as string == "yes" ? _Nastaveni(FlowValues.Get("zbozi", null) as Int32Array) : _Dalsi();
                    break;
                default:
                    // The early return keeps the closing rule below from applying to flow keys
                    // handled by the base class.
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    return;
            }
            if (newForm == null) closed = true;
        }
    }
}
