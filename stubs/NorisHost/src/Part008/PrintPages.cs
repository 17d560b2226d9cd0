// Stands in for the ERP application server: its printing of records through print templates (Noris.Srv.PrintPages); no template engine is to be had here.
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>The host prints through its template engine; the stand-in records each request and produces no output.</summary>
    public static partial class PrintPages
    {
        public partial class PrintPagesArgs
        {
            public enum ActiveSideType { Server, Client, LeftSide }
            public enum ActionType { Print, SaveToFile }
            public enum FileSaveAsType { PDF }

            public PrintPagesArgs(int templateNumber) { TemplateNumber = templateNumber; }

            public int TemplateNumber { get; }
            /// <summary>A template named by its library and name (TemplateNumber 0), for records of the class.</summary>
            public int ClassNumber { get; set; }
            public string TemplateLibrary { get; set; }
            public string TemplateName { get; set; }
            public string LanguageId { get; set; }
            public ActiveSideType ActiveSide { get; set; }
            public ActionType Action { get; set; }
            public FileSaveAsType ExportType { get; set; }
            public string ExportPath { get; set; }
            public string PrinterName { get; set; }
            public int Copies { get; set; } = 1;
            public Int32Array RecordNumbers { get; set; } = new Int32Array();
            /// <summary>The arguments handed to the template.</summary>
            public ArgumentList ArgList { get; set; }
        }

        public static string PrintTemplate(PrintPagesArgs args) => PrintTemplate(args, false);

        public static string PrintTemplate(PrintPagesArgs args, bool showResults)
        {
            string template = args.TemplateNumber != 0 ? args.TemplateNumber.ToString() : args.TemplateLibrary + "/" + args.TemplateName + " of class " + args.ClassNumber;
            string what = "print template " + template + " records " + string.Join(",", args.RecordNumbers.Select(r => r.ToString()))
                + (args.Action == PrintPagesArgs.ActionType.SaveToFile ? " to " + args.ExportType + " " + args.ExportPath : " on " + args.PrinterName + " x" + args.Copies)
                + (string.IsNullOrEmpty(args.LanguageId) ? "" : " in " + args.LanguageId)
                + " (" + args.ActiveSide + ")";
            Database.Changes.Add(what);
            return args.ExportPath;
        }
    }
}
