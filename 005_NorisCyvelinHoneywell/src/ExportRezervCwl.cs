/*
 * Exports the rows of the lcs.usp_reserve_gat_new procedure for the chosen utvar as an HTML table.
 * The table is written to a file in the Download folder under the cache path. On non-WIN32
 * platforms that file is handed to Download.File. On WIN32 the user picks a target in a save
 * dialog, and the file's bytes are copied there through IOTunnel. Progress is reported at 10, 80
 * and 100.
 */
using System;
using System.Text;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Srv.Platforms;
using System.IO;
using static Noris.Srv.IOTunnel;

namespace Noris.Cyvelin.Honeywell {
    public class ExportRezervCwl : NrsCowley {
        protected override void Init(InitEventArgs e) {
            // Init raises GatHoney000060 when the cowley runs as an inner cowley, then resets
            // progress for the export.
            if (this.InnerCowley) Message.Error("GatHoney000060");
            this.Progress.Init();
        }

        public void reserve_html() {
            // utvar comes from params row 0, defaults to 0, and is the only argument bound to
            // @utvar.
            int utvar = this.Params.GetItemInt32(0, "utvar", 0);
            this.Progress.DoProgress(10, Message.GetMessage("GatHoney000062"));
            Datastore ds = VD.VD.SqlSelect_CreateDatastore("execute lcs.usp_reserve_gat_new ","@utvar, int");
            ds.Retrieve(utvar);
            this.Progress.DoProgress(80, Message.GetMessage("GatHoney000063"));
            // The file name is built from the reference of utvar. Because StreamWriter is opened
            // with append false, a second export for the same utvar overwrites the earlier file.
            string filename = "rezervy_" + SqlSelect.GetReference(utvar) + ".html";
            filename = Path.Combine(Path.Combine(gCache.PhysicalPath, "Download"), filename);
            StreamWriter sw = new StreamWriter(filename, false, Encoding.Default);
            sw.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">");
            sw.WriteLine("<head>");
            sw.WriteLine("<title>RESERVE</title>");
            sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1250\">");
            sw.WriteLine("<style type='text/css'>");
            sw.WriteLine("  body  { font-family:serif; font-size: 10pt  }");
            sw.WriteLine("  table  { font-family:serif; font-size: 10pt  }");
            sw.WriteLine("</style>");
            sw.WriteLine("</head>");
            sw.WriteLine("<table border=0 width=\"100%\">");
            sw.WriteLine("<tr>");
            // The header row uses the result set's column names, escaped by Htmlize like every
            // cell value.
            for (int i = 0; i < ds.Columns.Count; i++) {
                sw.WriteLine("<th align=left>" + Srv.Globals.Htmlize(ds.Columns[i].ColumnName) + "</th>");
            }
            sw.WriteLine("</tr>");
            for (int j = 0; j < ds.RowCount(); j++) {
                sw.WriteLine("<tr>");
                for (int k = 0; k < ds.Columns.Count; k++) {
                    string align = "left";
                    string value = "";
                    // The column's CLR type name picks the formatting. Decimal uses the
                    // NumberToString mask, Int32 uses ToString and DateTime is date only; all
                    // three are right-aligned, while String stays left-aligned. Any other type
                    // raises GatHoney000061 with the type name.
                    switch (ds.Columns[k].DataType.Name) {
                        case "Decimal":
                            value = Format.NumberToString(ds.GetItemDecimal(j, k,0), "L10;D2;Z1;T0");
                            align = "right";
                            break;
                        case "String":
                            value = ds.GetItemString(j, k,"");
                            break;
                        case "Int32":
                            value = ds.GetItemInt32(j, k,0).ToString();
                            align = "right";
                            break;
                        case "DateTime":
                            // Dates are read as nullable so that a NULL value yields an empty cell
                            // instead of a formatted default date.
                            DateTime? dat = ds.GetItem<DateTime?>(j, k);
                            if (dat == null) value = "";
                            else value = Format.DateTimeToString(dat.Value,NrsFormatType.DateOnly);
                            align = "right";
                            break;
                        default:
                            Message.Error("GatHoney000061", ds.Columns[k].DataType.Name);
                            break;
                    }
                    sw.Write("<td align=" + align + ">");
                    sw.Write(Srv.Globals.Htmlize(value));
                    sw.WriteLine("</td>");

                }
                sw.WriteLine("</tr>");
            }
            sw.WriteLine("</table>");
            // The writer is flushed and closed first, because the WIN32 branch reopens the same
            // file to read its bytes.
            sw.Flush();
            sw.Close();
            this.Progress.DoProgress(100);
            // Only WIN32 goes through the save dialog. Every other platform serves the server-side
            // file directly and returns.
            if (!(Current.Platform is WIN32)) {
                Noris.Srv.Download.File(filename);
                return;
            }
            string tosave = Noris.Srv.IOTunnel.File.SaveFileDialog(null, Path.GetFileName(filename), "*.html|*.*", 0, true, "");
            // An empty path from the dialog ends the method without copying anything.
            if (tosave == "") return;
            // The target is created first, and then the whole export is appended to it in one
            // call.
            Noris.Srv.IOTunnel.File.Create(tosave);
            FileInfo file = new FileInfo(filename);
            // The length is cast to int and passed to ReadBytes, so exactly the bytes on disk are
            // read.
            int size = (int)file.Length;
            // FileShare.ReadWrite lets the file open even if another handle to it is still open.
            FileStream stream = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader reader = new BinaryReader(stream);

            byte[] data = reader.ReadBytes(size);
            stream.Flush();
            stream.Close();
            Noris.Srv.IOTunnel.File.Append(tosave, data);
        }
       
    }
}
