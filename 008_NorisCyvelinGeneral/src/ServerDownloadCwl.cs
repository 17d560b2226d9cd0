/*
 * Copies each selected external document from the file server into a directory given on the form,
 * keeping the document's own name. CheckParams requires that directory to exist as seen from the
 * application server. ServerDownload then overwrites any file with the same name, after a warning.
 */
using System;
using Noris.UI.DataForm;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.Kernel;
using Noris.Srv;
using System.IO;

namespace Noris.Cyvelin.General
{
  internal class ServerDownloadCwl : NrsCowley
  {
    #region Override metody

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (!ConfigMode)
      {
        string destDirectory = Params.GetItemString(0, "adresar", string.Empty);
        if (string.IsNullOrEmpty(destDirectory))
          Message.Error("Cílový adresář musí být zadán.");
        else if (!Directory.Exists(destDirectory))
          Message.Error("Cílový adresář '%0' je z aplikačního serveru nedostupný.", destDirectory);
      }
    }
    #endregion

    public void ServerDownload()
    {
      string tempFilePath = "";

      string destinationDirectory = Params.GetItemString(0, "adresar", string.Empty);

      foreach (int recno in RecordNumbers)
      {
        try
        {
          ExternalDocumentItem documentItem = ExternalDocument.GetItem(recno);
          string docName = documentItem.DocumentName;
          // The document name is joined to the directory, so "D:\out" and "a.pdf" give
          // "D:\out\a.pdf".
          string destinationFilePath = Path.Combine(destinationDirectory, docName);

          // The warning is given once for each file that already exists; the copy below then
          // replaces it.
          if (File.Exists(destinationFilePath))
            Message.Warning("Soubor '%0' již v cílovém adresáři existuje a bude přepsán.", docName);

          ExternalDocument.Get(recno, destinationFilePath, ExternalDocument.DocumentLocationType.FileServer);

        }
        finally
        {
          // dočasný soubor smažu a zrušim i read-only atribut
          if (!String.IsNullOrEmpty(tempFilePath))
          {
            File.SetAttributes(tempFilePath, FileAttributes.Normal);
            File.Delete(tempFilePath);
          }
          tempFilePath = String.Empty;
        }
      }
    }

  }
}
