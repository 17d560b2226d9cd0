/*
 * Static lookups used by the services, each running one SQL query or attribute read. They fetch
 * the BCC address, the SMTP server, a contact's e-mail and an employee signature. They also
 * resolve an order state subject, read the per-function service configuration and fetch defect
 * descriptions of the entry linked to an activity.
 */
using System;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell
{
    #region Globals
    /// <summary>
    /// Summary description for Globals.
    /// </summary>
    public class Globals
    {
        public static String GetBccEmail()
        {
            // The result has the form "Surname Name" <e-mail>, taken from the employee whose
            // subject reference is 'bcc'.
            String sql = "select '\"'+z.prijmeni+' '+z.jmeno+'\" <'+z.e_mail+'>' "+
                                          "from lcs.zamestnanci z "+
                                            "join lcs.subjekty s on s.cislo_subjektu=z.cislo_subjektu "+
                                          "where s.reference_subjektu='bcc'";
            return Noris.Srv.SqlSelect.GetString(sql);
        }

        public static String GetSMPTServer()
        {
            String sql = "select max(smtp_server) from lcs.system_config";

            return Noris.Srv.SqlSelect.GetString(sql);
        }

        public static String GetEmail(int adresat)
        {
            String email = "";
            int trida = SqlSelect.GetClassNumber(adresat);

            // Classes 12, 24, 22 and 40 are read from "e_mail". All except 40 fall back to
            // "e_mail2" when the first is empty. Any other class returns "".
            switch (trida)
            {
                case 12:
                case 24:
                case 22:
                case 40:
                    email = SqlSelect.GetAttributeString(trida, adresat, "e_mail");
                    if ((email == "") && (trida != 40))
                    {
                        email = SqlSelect.GetAttributeString(trida, adresat, "e_mail2");
                    }
                    break;
                default:
                    break;
            }
            return email;
        }

        public static String GetPodpis(int recordNumber)
        {
            String retVal = "";
            
            String sql = ""; 
            
            // Only class 22 records get a signature. For any other record sql stays empty and ""
            // is returned.
            if (SqlSelect.GetClassNumber(recordNumber) == 22)
            {
                sql = SqlSelect.GetString("select top 1 pt.poznamka "+
                                  "from lcs.subjekty s "+
                             "join lcs.pomocny_text pt on s.cislo_subjektu=pt.cislo_subjektu "+
                                 "where s.cislo_poradace = 22202 and s.reference_subjektu = 'PODPIS'");

                if (sql.Length == 0)
                    sql = "select case when z.titul_pred >'' then z.titul_pred+' ' else '' end + "+
                                  "z.jmeno+' ' +z.prijmeni + CHAR(13) + CHAR(10) + " +
                                  "case when e.cislo_subjektu is null then isnull(o.nazev_subjektu,'') else isnull(e.nazev_plny,'') end + CHAR(13) + CHAR(10) + " +
                                  "case when e.cislo_subjektu is null then '' else isnull(rtrim(e.psc),'')+'  '+isnull(e.misto,'')+', '+isnull(e.ulice,'') + CHAR(13) + CHAR(10) end + "+
                                  "'tel.: '+isnull(z.telefon_prace,'')+', fax: '+isnull(z.fax_prace,'') + CHAR(13) + CHAR(10)+isnull(z.adresa_www,'') "+
                             "from "+
                                "lcs.zamestnanci z "+
                                  "join lcs.organizace_vlastni o on 1=1 "+
                             "left outer join lcs.expozitura_vlastni e on e.cislo_subjektu = z.pobocka  "+
                                 "where z.cislo_subjektu = ";
                sql += Format.ToSql(recordNumber);
            }
            if (sql.Length > 0) retVal = SqlSelect.GetString(sql);

            return retVal;
        }

        public static int GetSubjektForZakazkaStatus(String refer)
        {
            String sql = "select s.cislo_subjektu "+
                         "from lcs.zakazka_stav zs "+
                         "join lcs.subjekty s on s.cislo_subjektu=zs.cislo_subjektu "+
                         "where s.reference_subjektu=" + Format.ToSql(refer);//tabulku lcs.zakazka_stav je nutne mit naplnenou a navic musi byt referencni 

            Int32Array data;
            int pocet = SqlSelect.GetInt32Array( sql, out data);

            // Exactly one state subject must match the reference. Zero or several matches are
            // reported with the reference and the count.
            if (pocet!=1) Message.Error("TaldeZo000010", refer, pocet.ToString());

            return data[0];
        }

        public static String[] GetKonfiguraceServisu(int functionNumber, int folderNumber)
        {
            // The note belongs to the subject in folder 10890 whose reference is the function
            // number and whose name is the folder number.
            String sql = "SELECT poznamka FROM lcs.pomocny_text pt "+
                         "LEFT OUTER JOIN lcs.subjekty s ON s.cislo_subjektu = pt.cislo_subjektu "+
                         " WHERE s.cislo_poradace = 10890"+
                         " AND s.reference_subjektu = '"+ functionNumber.ToString()+"' "+
                         " AND s.nazev_subjektu = '"+ folderNumber.ToString() + "'";

            String konfigurace = Noris.Srv.SqlSelect.GetString(sql);
            char[] delimitace = ",".ToCharArray();
            
            // Splitting "120,340" returns {"120","340"}. `SetParams` reads the values by position.
            String[] data = konfigurace.Split(delimitace);

            return data;
        }

        public static String GetPopisZavady(int aktivita)
        {
            // Relation PrijemkaPolAktivita leads from the activity to source entries. When several
            // are linked, the highest object number wins.
            String sql = "SELECT top 1 uda.poznamka from lcs.udapol_sk_polozka uda "+
                        "join lcs.sk_polozka p on p.cislo_objektu=uda.cislo_objektu "+
                        " join lcs.objektsubjekt os on os.cislo_vztahu = "+Format.ToSql(ServisRelations.PrijemkaPolAktivita)+
                        " and os.cislo_objektu = p.cislo_objektu and os.cislo_subjektu = "+ Format.ToSql(aktivita)+
                        " order by p.cislo_objektu desc";
            return Noris.Srv.SqlSelect.GetString(sql);
        }

        public static String GetInterniPopisZavady(int aktivita)
        {
            // This is the same lookup as `GetPopisZavady`, but it returns the internal defect
            // description column.
            String sql = "SELECT top 1 uda.interni_popis_zavady from lcs.udapol_sk_polozka uda "+
                        "join lcs.sk_polozka p on p.cislo_objektu=uda.cislo_objektu "+
                        " join lcs.objektsubjekt os on os.cislo_vztahu = "+Format.ToSql(ServisRelations.PrijemkaPolAktivita)+
                        " and os.cislo_objektu = p.cislo_objektu and os.cislo_subjektu = "+ Format.ToSql(aktivita)+
                        " order by p.cislo_objektu desc";
            return Noris.Srv.SqlSelect.GetString(sql);
        }

    }
    #endregion
}
