// Stands in for the ERP application server: its function that prints a PDF file of the server on a printer (computer class 13, "print_pdf_file"), as 012's carrier label printing calls it.
using System.IO;
using System.Text;
using Noris.Srv;

namespace Noris.LCS.Base
{
    /// <summary>
    /// The host's printing of a server file (parameters server_file, printer, copies). No printer is
    /// attached here: the stand-in checks that the file is a PDF and notes the print request in
    /// NorisHost.Database.Changes (file size, printer, copies).
    /// </summary>
    public partial class PrintPdfFileCwl : NrsCowley
    {
        public void print_pdf_file()
        {
            string file = Params.GetItemString(0, "server_file", "");
            byte[] content = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            if (content.Length < 5 || Encoding.ASCII.GetString(content, 0, 5) != "%PDF-")
                Message.Error("The file " + file + " is no PDF file.");
            NorisHost.Database.Changes.Add("print pdf (" + content.Length + " bytes) on " + Params.GetItemString(0, "printer", "") + " x" + Params.GetItemInt32(0, "copies", 1));
        }
    }
}
