/*
 * Info screen for a subject whose class, selection template, folder and context keys all come from
 * parameters. It lets one screen serve any configured class.
 */
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a subject of a configured class.
    /// </summary>
    [Serializable]
    public class F22025 : FInfo
    {
        public F22025(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// Parameter "trida" defaults to "0", giving class 0. Convert.ToInt32 throws
        /// FormatException for non-numeric text.
        /// </summary>
        protected override int GetClassNumber()
        {
            return Convert.ToInt32(GetParametr("trida", "0"));
        }

        protected override string GetParameterName()
        {
            return "cislo_subjektu";
        }

        /// <summary>
        /// Acts only when no selection code is preset. A positive "22025_sablona" selects that
        /// browse template and uses its name as the title; otherwise code "22025" is used. The
        /// "poradac" folder is assigned in both branches.
        /// </summary>
        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";

            if (string.IsNullOrWhiteSpace(cf.Code))
            {
                int sablona = Convert.ToInt32(GetParametr("22025_sablona", "0"));
                int poradac = Convert.ToInt32(GetParametr("poradac", "0"));

                if (sablona > 0)
                {
                    if (poradac == 0)
                    {
                        Message.Error(Message.GetMessage("GatWMS022729"));
                    }
                    cf.Template = sablona;
                    cf.Nadpis = Noris.Repo.BrowseTemplate.GetInfo(sablona).Name;
                }
                else
                {
                    cf.Code = "22025";
                }

                cf.Folder = poradac;
            }

            return 0;
        }

        /// <summary>
        /// "kontext_subjekt" names a KontextKeys member, matched case-sensitively; an unknown name
        /// makes Enum.Parse throw ArgumentException. Example: "Subjekt" reads
        /// InfoKontext[KontextKeys.Subjekt]. "kontext_reference" is checked only when
        /// "kontext_subjekt" is empty.
        /// </summary>
        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);

            string klic = GetParametr("kontext_subjekt", string.Empty);
            if (!string.IsNullOrEmpty(klic))
            {
                KontextKeys kontextKey = (KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false);
                kontextSubjekt = InfoKontext.Get<int>(kontextKey);
            }
            else
            {
                klic = GetParametr("kontext_reference", string.Empty);
                if (!string.IsNullOrEmpty(klic))
                {
                    KontextKeys kontextKey = (KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false);
                    kontextRefer = InfoKontext.Get<string>(kontextKey);
                }
            }
        }
    }
}
