/*
 * Splits a scanned bar code before standard parsing by filling the WAR part of e.BarCodeParts. For
 * warehouse 49115345, the part is cut from the code itself: the tail of codes starting with
 * "CATAA", or the first line of long QR codes. For any other warehouse, codes of six or more
 * characters are passed to the procedure lcs.zsk_wms_barcode, and the first cell of its result is
 * used.
 */
using System;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS;

namespace Noris.Cyvelin.BribeRex
{
    public class ParsovaniCarovehoKoduFuncExt : IFunctionExtender
    {
        private ParsovaniCarovehoKoduCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as ParsovaniCarovehoKoduCwl;
            _Cwl.BeforeBarCodeParseEvent += _Cwl_BeforeBarCodeParseEvent;
        }

        private void _Cwl_BeforeBarCodeParseEvent(object sender, ParsovaniCarovehoKoduCwl.BeforeBarCodeParseArgs e)
        {
            if (e.Sklad == 49115345)
            {
                string pal = e.BarCode;
                if (e.BarCode.StartsWith("CATAA"))
                {
                    // Takes the last seven characters, or the last six when the seventh from the
                    // end is a space. Example: "CATAA 123456" gives " 123456" and then "123456".
                    // The part is set only when it differs from the whole code.
                    pal = e.BarCode.Substring(e.BarCode.Length - 7);
                    if (pal.StartsWith(" "))
                        pal = e.BarCode.Substring(e.BarCode.Length - 6);

                    if (pal != e.BarCode)
                        e.BarCodeParts[Swift.SwiftDimension.WAR] = pal;
                }
                else if (e.Type == "BCT_QRCODE" && pal.Length > 30)
                {
                    // priklad ::=  160\r\nIDNUM:187572271\r\nDELNUM:5005039110
                    string[] arr = pal.Split('\n');
                    // Only a first line of three or four characters is used. Splitting on '\n'
                    // keeps the '\r', so the sample's first line is "160\r", four characters long.
                    if (arr[0].Length == 3 || arr[0].Length == 4)
                        e.BarCodeParts[Swift.SwiftDimension.WAR] = arr[0];
                }
            }
            else 
            {
                if (e.BarCode.Length >= 6) // pouze pokud carovy kod roven a vetsi 6 znaku - standardni zbozi ma 6 znaku -> muzeme parsovat innodis
                {
                    // trosku hardcodu - v GC je pro proceduru normalni promenna - zde budu mit dannou procedur v datstore v CyveLin
                    string proc = "lcs.zsk_wms_barcode";
                    if (String.IsNullOrWhiteSpace(proc))
                    {
                        Message.Error("EASTWMS0080");
                    }
                    Noris.Srv.DbParameter dp1 = new Noris.Srv.DbParameter("@ck", e.BarCode);
                    // The scanned code goes in as @ck. An empty result raises EASTWMS0081, and
                    // otherwise the first column of the first row becomes the WAR part.
                    Datastore ds = SqlSelect.RetrieveDatastore("EXECUTE " + proc, dp1);
                    if (ds.RowCount() <= 0)
                    {
                        Message.Error("EASTWMS0081");
                    }

                    e.BarCodeParts[Swift.SwiftDimension.WAR] = ds.GetItem<string>(0, 0);
                }
            }
        }
    }
}
