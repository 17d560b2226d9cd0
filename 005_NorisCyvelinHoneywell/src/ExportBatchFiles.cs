using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Noris.Srv;
using System.IO;
using System.Threading;

namespace Noris.Cyvelin.Honeywell
{
  /// <summary>
  /// Exportuje data z databáze po dávkách do souborů a odešle je na SFTP server, na server nebo na klienta.
  /// </summary>
  public class ExportBatchFiles : NrsCowley
  {
    /// <summary>
    /// Název stored procedury, která je nastavena pro export Full a Delta dat z Client DB na ECom server.
    /// </summary>
    private readonly string _SqlProcedure = "lcs.EComm_Transfer_22";
    /// <summary>
    /// Výchozí hodnota databáze, ze které se mají tahat data.
    /// </summary>
    private readonly string _DataDbDefault = "ADIGlobal_EE_eComm.dbo";
    /// <summary>
    /// Základ výchozího dotazu který se podle parametrů doplní.
    /// </summary>
    protected virtual string SqlBase { get { return "SELECT * FROM"; } }
    /// <summary>
    /// Obsah hlavičkového řádku v CSV
    /// </summary>
    protected string Params_DataHeaderLine { get { return base.Params.GetItem<string>(0, "data_header_line", string.Empty); } }
    /// <summary>
    /// Název tabulky, ze které se mají exportovat data.
    /// </summary>
    protected string Params_DataCode { get { return base.Params.GetItem<string>(0, "data_code", string.Empty); } }
    /// <summary>
    /// Název databáze, ze které se mají exportovat data.
    /// </summary>
    protected string Params_DataDb { get { return base.Params.GetItem<string>(0, "data_db", _DataDbDefault); } }
    /// <summary>
    /// Index sloupce, od kterého se mají tahat data.
    /// </summary>
    protected int Params_DataStartColumnIndex { get { return base.Params.GetItem<int>(0, "data_start_column_index", 0); } }
    /// <summary>
    /// Maximální počet řádků, o který se bude export rozdělovat, 
    /// </summary>
    protected int Params_DataNumberOfRows { get { return base.Params.GetItem<int>(0, "data_number_of_rows", 20000); } }
    /// <summary>
    /// Delimiter v export souboru.
    /// </summary>
    protected string Params_DataDelimiter { get { return base.Params.GetItem<string>(0, "data_delimiter", ";"); } }
    /// <summary>
    /// Nahradíme hodnotou z parametru, pokud je nalezen.
    /// </summary>
    protected string Params_DataReplaceDelimiter { get { return base.Params.GetItem<string>(0, "data_replace_delimiter", ","); } }
    /// <summary>
    /// Nahradíme hodnotou z parametru, pokud je nalezen.
    /// </summary>
    public string Params_DataReplaceNewLine { get { return base.Params.GetItem<string>(0, "data_replace_new_line", "  "); } }
    /// <summary>
    /// Zda se mají soubory posílat na SFTP server.
    /// </summary>
    protected bool Params_SftpUse { get { return base.Params.GetItem<string>(0, "sftp_use", "A") == "A"; } }
    /// <summary>
    /// Uživatelské jméno pro připojení k SFTP serveru.
    /// </summary>
    protected string Params_SftpUsername { get { return base.Params.GetItem<string>(0, "sftp_username", string.Empty); } }
    /// <summary>
    /// Heslo pro připojení k SFTP serveru.
    /// Možnost zadat heslo, nebo nechat pole prázdné a nadefinovat privátní klíč.
    /// </summary>
    protected string Params_SftpPassword { get { return base.Params.GetItem<string>(0, "sftp_password", string.Empty); } }
    /// <summary>
    /// Cesta k privátnímu klíči.
    /// </summary>
    protected string Params_SftpPrivateKeyPath { get { return base.Params.GetItem<string>(0, "sftp_private_key_path", string.Empty); } }
    /// <summary>
    /// URL serveru, kde budou data posílána.
    /// Bez schematu, pouze host.
    /// </summary>
    protected string Params_SftpHost { get { return base.Params.GetItem<string>(0, "sftp_host", string.Empty); } }
    /// <summary>
    /// Port SFTP serveru.
    /// </summary>
    protected int Params_SftpPort { get { return base.Params.GetItem<int>(0, "sftp_port", 22); } }
    /// <summary>
    /// Cesta na serveru, kam se bude soubor ukládat.
    /// </summary>
    protected string Params_SftpFilePath { get { return base.Params.GetItem<string>(0, "sftp_file_path", string.Empty); } }
    /// <summary>
    /// Složka z cesty na SFTP serveru.
    /// </summary>
    protected string Params_SftpDirectory { get { return Path.GetDirectoryName(Params_SftpFilePath); } }
    /// <summary>
    /// Cesta k souboru.
    /// Vrátí první vyplněnou cestu souboru, priorita je:
    /// 1. Sftp
    /// 2. Soubory na serveru
    /// 3. Soubory na clientu
    /// </summary>
    protected string Params_FilePath
    {
      get
      {
        // SFTP path wins over the server path, which wins over the client path; the first
        // non-empty one only supplies the base name and extension for temp files.
        var x = Params_SftpFilePath;
        if (string.IsNullOrEmpty(x)) x = Params_ServerFilePath;
        if (string.IsNullOrEmpty(x)) x = Params_ClientFilePath;
        return x;
      }
    }
    /// <summary>
    /// Full export zajišťuje, že bude exportována celá databázová tabulka.
    /// Delta export pouze aktualizované a nové záznamy.
    /// </summary>
    protected bool Params_FullExport { get { return base.Params.GetItem<string>(0, "full_export", "N") == "A"; } }
    /// <summary>
    /// Záznam třídy 'Ukládat na disk klienta'
    /// </summary>
    protected bool Params_ClientSaveFiles { get { return base.Params.GetItem<string>(0, "client_save_files", "N") == "A"; } }
    /// <summary>
    /// Cesta k souboru, kam se mají ukládat vygenerované soubory, pokud je úložiště dostupné klientovi.
    /// </summary>
    protected string Params_ClientFilePath { get { return base.Params.GetItem<string>(0, "client_file_path", string.Empty); } }
    /// <summary>
    /// Záznam třídy 'Ukládat na server'
    /// </summary>
    protected bool Params_ServerSaveFiles { get { return base.Params.GetItem<string>(0, "server_save_files", "N") == "A"; } }
    /// <summary>
    /// Cesta k souboru, kam se mají ukládat vygenerované soubory, pokud je úložiště dostupné serveru.
    /// </summary>
    protected string Params_ServerFilePath { get { return base.Params.GetItem<string>(0, "server_file_path", string.Empty); } }
    /// <summary>
    /// Záznam, ze kterého se čerpají parametry funkce.
    /// </summary>
    protected RecordId FunctionParameter { get; set; }
    /// <summary>
    /// Obsahuje čas spuštění funkce.
    /// </summary>
    protected DateTime CurrentTime { get; set; }
    /// <summary>
    /// Obsahuje seznam dočasných souborů vytvořených funkcí.
    /// Pokud se bude dělit jeden soubor na více, budou přidány do této proměnné.
    /// Nejdříve jsou vytvořeny soubory na serveru, následně proběhne jejich odeslání.
    /// Podle nastavení Full/Delta a rozdělení souboru je jich několik.
    /// </summary>
    protected List<string> CreatedTempFilePaths { get; set; } = new List<string>();
    /// <summary>
    /// Zkratka z názvu funkce, která určuje jazyk, který bude součástí názvů exportovaných souborů.
    /// </summary>
    protected string GetLanguageString
    {
      get
      {
        // Takes the last two characters of the data code, so a code shorter than two characters
        // throws here; a code ending in "EX" is written as "CZENG" in file names.
        var x = Params_DataCode.Substring(Params_DataCode.Length - 2);
        if (x == "EX") x = "CZENG";
        return x;
      }
    }
    /// <summary>
    /// Vrátí aktuální čas exportu.
    /// </summary>
    protected string GetCurrentTimeString
    {
      get
      {
        // Zero-padded so names sort by time, e.g. 2024-03-07_09-05-02; seconds are the finest
        // unit, so two runs in the same second produce the same name.
        string x = string.Format("{0}-{1}-{2}", CurrentTime.Year, CurrentTime.Month.ToString("00"), CurrentTime.Day.ToString("00"));
        x += "_" + CurrentTime.Hour.ToString("00") + "-" + CurrentTime.Minute.ToString("00") + "-" + CurrentTime.Second.ToString("00");
        return x;
      }
    }
    /// <summary>
    /// Kontrola parametrů funkce.
    /// </summary>
    /// <param name="e"></param>
    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (!base.ConfigMode)
      {
      }
    }
    /// <summary>
    /// Zkusí se připojit k serveru.
    /// </summary>
    /// <param name="e"></param>
    protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
    {
      switch ((string)e.ActualItem)
      {
        case "btn_try_connection":
          TryConnection();
        break;
      }
    }
    /// <summary>
    /// Pokud se mění záznam 'Ukládat na klienta', tak se znovu načte formulář. 
    /// to samé i pro třídu 'Ukládat na server'
    /// </summary>
    /// <param name="e"></param>
    protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
    {
      e.AddItemName("client_save_files");
      e.AddItemName("server_save_files");
    }
    /// <summary>
    /// Zviditelnění/skrytí polí podle FormDataChanged
    /// </summary>
    /// <param name="e"></param>
    protected override void FormDataChanged(FormDataChangedEventArgs e)
    {
      Params.Form.CellInvisible(0, "client_file_path", !Params_ClientSaveFiles);
      Params.Form.CellInvisible(0, "server_file_path", !Params_ServerSaveFiles);
    }
    /// <summary>
    /// Zapamatuje si kvůli logování dohromady s jinými informacemi.
    /// </summary>
    /// <param name="eArgs"></param>
    protected override void ApplyParametersAfter(ApplyParametersEventArgs eArgs)
    {
      base.ApplyParametersAfter(eArgs);
      FunctionParameter = eArgs.FunctionParametersId;
    }
    /// <summary>
    /// Obsah exportního procesu.
    /// Vytvoří soubor v /lcs/temp a vyplní obsah, následně jeho obsah pošle na server, nebo na klienta.
    /// </summary>
    protected void ExportData()
    {
      // Captured once so every file of this run, and the error log record, share one timestamp.
      CurrentTime = Noris.LCS.Base.Globals.GetDate();
      // The procedure is started before any reading and is run again with start = false only after
      // all deliveries succeed; if delivery fails, the closing call is never made.
      _RunSqlProcedure(true);
      Message.Info("GatHoney000115");
      var tempFilePath = _GetTempFileName();
      _WriteHeaderLine(tempFilePath);
      Datastore page = null;
      int i = 0;
      int counter = i;
      bool done = false;
      while (!done)
      {
        // Rows already read minus the rows held by closed files gives the rows in the current
        // file, e.g. i = 40000 with 20000 per file and one closed file gives 20000, so a new file
        // is opened.
        counter = i - (CreatedTempFilePaths.Count * Params_DataNumberOfRows);
        if (counter >= Params_DataNumberOfRows)
        {
          Message.Info("GatHoney000114", Params_DataNumberOfRows);
          CreatedTempFilePaths.Add(tempFilePath);
          counter = 0;
          tempFilePath = _GetTempFileName();
          _WriteHeaderLine(tempFilePath);
        }
        // Without full export the "_delta" table is read instead; the name is bracketed per part
        // so the database and table names from parameters form a valid multi-part identifier.
        var sql = SqlBase + " " + _QuoteName(Params_DataDb + "." + Params_DataCode + (Params_FullExport ? "" : "_delta")) + _GetOffset(i);
        page = VD.VD.SqlSelect_RetrieveDatastore(sql);
        // An empty page ends the loop without writing, so an empty source still yields one file
        // holding only the header.
        done = page.RowCount() == 0;
        if (!done)
        {
          using (var streamWriter = new StreamWriter(tempFilePath, true, Encoding.UTF8))
          {
            foreach (DataRow dr in page.Rows)
            {
              string line = CreateLine(dr);
              streamWriter.WriteLine(line);
            }
          }
          i += page.RowCount();
        }
        // A page shorter than the page size means the source is exhausted, which saves one extra
        // empty query; the page size also sets the rows per file, so each file gets exactly one
        // page.
        if (page.RowCount() < Params_DataNumberOfRows) done = true;
      }
      //přidá se existující soubor, pokud nebyl přidaný maximálně na základě maximálního počtu řádků.
      if (!CreatedTempFilePaths.Contains(tempFilePath)) CreatedTempFilePaths.Add(tempFilePath);

      // posílání dat se zkusí maximálně pětkrát. Pokud se proces nezdaří, bude řešit správce.
      for (int retryInterval = 1; retryInterval <= 5; retryInterval++)
      {
        bool repeat = false;
        try
        {
          if (Params_SftpUse)
          {
            Message.Info("GatHoney000108", CreatedTempFilePaths.Count);
            SftpUploadFiles();
          }

          if (Params_ServerSaveFiles)
          {
            Message.Info("GatHoney000117", CreatedTempFilePaths.Count);
            // A single file gets no sequence suffix; with several files the suffix starts at 1 to
            // match the SFTP naming.
            if (CreatedTempFilePaths.Count == 1) _SaveFileToServer(_GetFilePath(Params_ServerFilePath, 0), CreatedTempFilePaths[0]);
            else
            {
              for (int i1 = 0; i1 < CreatedTempFilePaths.Count; i1++)
                _SaveFileToServer(_GetFilePath(Params_ServerFilePath, i1 + 1), CreatedTempFilePaths[i1]);
            }
          }

          if (Params_ClientSaveFiles)
          {
            Message.Info("GatHoney000110", CreatedTempFilePaths.Count);
            if (CreatedTempFilePaths.Count == 1) _SaveFileToClient(_GetFilePath(Params_ClientFilePath, 0), CreatedTempFilePaths[0]);
            else
            {
              for (int i1 = 0; i1 < CreatedTempFilePaths.Count; i1++)
                _SaveFileToClient(_GetFilePath(Params_ClientFilePath, i1 + 1), CreatedTempFilePaths[i1]);
            }
          }
        }
        catch (Exception)
        {
          // Attempts 1 to 4 wait 30 seconds and retry; the fifth failure writes an error log
          // record and rethrows.
          if (retryInterval < 5)
          {
            Message.Warning("GatHoney000119", retryInterval);
            repeat = true;
            Thread.Sleep(30000);
          }
          else
          {
            Message.Warning("GatHoney000120", retryInterval);
          }

          if (!repeat)
          {
            // The log record stores the run time, the parameter record and state "1", so the
            // failed run can be traced back to its settings.
            using (var inst = NrsInstance.GetInstance(LogChybECommerceInst.CisloTridy, Repo.Classes.GetClassFirstFolder(LogChybECommerceInst.CisloTridy)))
            {
              inst.Reset();
              inst.Master.SetItem<DateTime>(0, "datum", CurrentTime);
              inst.Master.SetRelation(0, "parametr_funkce", FunctionParameter.RecordNumber);
              inst.Master.SetItem<string>(0, "stav", "1");
              inst.Update();
            }
            throw;
          }
        }

        // A successful attempt leaves the loop; temp files are deleted only after success, so
        // after a final failure they stay on disk.
        if (!repeat)
        {
          break;
        }
      }

      //smaže dočasné soubory.
      foreach (var filePath in CreatedTempFilePaths)
        File.Delete(filePath);

      _RunSqlProcedure(false);
    }
    /// <summary>
    /// Vyplní první řádek souboru, pokud je soubor nově vytvořen.
    /// </summary>
    /// <param name="serverTempFilePath"></param>
    private void _WriteHeaderLine(string serverTempFilePath)
    {
      // Opened in append mode, so writing a header to an existing temp file would add it after the
      // existing content instead of replacing it.
      using (var streamWriter = new StreamWriter(serverTempFilePath, true, Encoding.UTF8))
      {
        streamWriter.WriteLine(Params_DataHeaderLine);
      }
    }
    /// <summary>
    /// Spuštění a ukončení procedury na straně Client DB.
    /// Spouští se před posláním celého obsahu souboru.
    /// </summary>
    /// <param name="start"></param>
    private void _RunSqlProcedure(bool start)
    {
      if (start) Message.Info("GatHoney000106");
      else Message.Info("GatHoney000112");
      var pars = new List<DbParameter>();
      pars.Add(new DbParameter("@start", DbType.String, 1) { Value = start ? "A" : "N" });
      pars.Add(new DbParameter("@full", DbType.String, 1) { Value = Params_FullExport ? "A" : "N" });
      pars.Add(new DbParameter("@code", DbType.String, 30) { Value = Params_DataCode });
      Srv.Globals.ExecuteNonQuerySqlProcedure(_SqlProcedure, pars);
    }
    /// <summary>
    /// Vrátí název nového dočasného souboru.
    /// </summary>
    /// <returns></returns>
    private string _GetTempFileName()
    {
      return Files.GetTempFileName(Path.GetFileNameWithoutExtension(Params_FilePath), Path.GetExtension(Params_FilePath), true, true);
    }
    /// <summary>
    /// Vrátí SQL dotaz pro omezený výčet záznamů.
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    private string _GetOffset(int count)
    {
      // Sorts by the table's first column, after the columns that SqlBase puts before its *, so
      // offset paging is repeatable; if that column is not unique, rows may repeat or be missed between pages.
      return string.Format(" ORDER BY {2} OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", count, Params_DataNumberOfRows, SqlBase.Split(',').Length);
    }
    /// <summary>
    /// Vrátí víceúrovňový název objektu (databáze.schéma.tabulka) s každou částí uzavřenou v hranatých závorkách.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private static string _QuoteName(string name)
    {
      var parts = name.Split('.');
      for (int p = 0; p < parts.Length; p++)
      {
        var part = parts[p].Trim();
        if (part.Length == 0) continue;
        // A part already in brackets is unwrapped first so it is not quoted twice, e.g. "[a]]b]"
        // becomes a]b and then "[a]]b]" again.
        if (part.Length > 1 && part.StartsWith("[") && part.EndsWith("]"))
          part = part.Substring(1, part.Length - 2).Replace("]]", "]");
        // A closing bracket inside a name is doubled, as SQL Server bracket quoting requires.
        parts[p] = "[" + part.Replace("]", "]]") + "]";
      }
      return string.Join(".", parts);
    }
    /// <summary>
    /// Vytvoří obsah řádku zahrnutím výchozího řádku + parametrů uživatele.
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    protected virtual string CreateLine(DataRow dr)
    {
      var values = new List<string>();
      var line = string.Empty;
      // Columns before the start index are skipped, which lets a subclass prepend a constant
      // column and hide it from the output.
      for (int i = Params_DataStartColumnIndex; i < dr.Table.Columns.Count; i++)
      {
        string text = Datastore.GetItem<string>(dr, i, string.Empty);
        // The delimiter and line breaks inside a value are replaced so that one row always stays
        // on one line with a fixed column count.
        text = text.Replace(Params_DataDelimiter, Params_DataReplaceDelimiter);
        text = text.Replace(Environment.NewLine, Params_DataReplaceNewLine);
        values.Add(text);
      }

      line = string.Join(Params_DataDelimiter, values);
      return line;
    }
    /// <summary>
    /// Uloží dočasný soubor na disk klienta.
    /// </summary>
    /// <param name="clientFilePath"></param>
    /// <param name="serverTempFilePath"></param>
    private void _SaveFileToClient(string clientFilePath, string serverTempFilePath)
    {
      // The client file is removed first so the write does not collide with an existing file of
      // the same name.
      if (IOTunnel.File.Exists(clientFilePath)) IOTunnel.File.Delete(clientFilePath);
      using (var stream = new FileStream(serverTempFilePath, FileMode.Open))
        IOTunnel.File.Write(clientFilePath, stream);
    }
    /// <summary>
    /// Zkopíruje dočasný soubor na server.
    /// </summary>
    /// <param name="serverFilePath"></param>
    /// <param name="serverTempFilePath"></param>
    private void _SaveFileToServer(string serverFilePath, string serverTempFilePath)
    {
      if (File.Exists(serverFilePath)) File.Delete(serverFilePath);
      File.Copy(serverTempFilePath, serverFilePath);
    }
    /// <summary>
    /// Vrátí cestu k souboru.
    /// </summary>
    /// <param name="originalFilePath"></param>
    /// <returns></returns>
    private string _GetFilePath(string originalFilePath, int i = 0)
    {
      var orgFilePathExtension = Path.GetExtension(originalFilePath);
      var txt = "_" + (Params_FullExport ? "Full" : "Delta");
      txt += "_" + GetCurrentTimeString;
      txt += "_" + GetLanguageString;
      // The suffix is padded to five digits, e.g. file 3 becomes "_00003", so split parts sort in
      // order.
      if (i > 0) txt += "_" + i.ToString("00000");
      // Inserts the suffix before the extension, e.g. "out.csv" becomes
      // "out_Full_2024-03-07_09-05-02_CZENG.csv"; Replace acts on every occurrence of the
      // extension text, and a path without an extension gets the suffix appended at its end.
      if (string.IsNullOrEmpty(orgFilePathExtension)) return originalFilePath + txt;
      return originalFilePath.Replace(orgFilePathExtension, txt + orgFilePathExtension);
    }
    /// <summary>
    /// Smaže soubory v adresáři na SFTP serveru.
    /// </summary>
    protected void SftpClearDirectory()
    {
      using (var sftp = new SftpClient(_GetConnectionInfo()))
      {
        sftp.Connect();
        // Every file entry returned by the listing is deleted; directories are skipped.
        var files = sftp.ListDirectory(Params_SftpDirectory);
        foreach (var file in files)
        {
          if (file.IsDirectory || file.Name == "." || file.Name == "..") continue;
          sftp.DeleteFile(file.FullName);
        }
        sftp.Disconnect();
      }
    }
    /// <summary>
    /// Pošle na SFTP server soubor.
    /// Rozdělí na více souboru, pokud došlo k rozdělení exportních dat.
    /// </summary>
    protected void SftpUploadFiles()
    {
      using (var sftp = new SftpClient(_GetConnectionInfo()))
      {
        sftp.Connect();
        if (CreatedTempFilePaths.Count == 1)
        {
          using (var stream = new FileStream(CreatedTempFilePaths[0], FileMode.Open))
          {
            sftp.UploadFile(stream, _GetFilePath(Params_SftpFilePath));
          }
        }
        else
        {
          for (int i = 0; i < CreatedTempFilePaths.Count; i++)
          {
            using (var stream = new FileStream(CreatedTempFilePaths[i], FileMode.Open))
            {
              sftp.UploadFile(stream, _GetFilePath(Params_SftpFilePath, i + 1));
            }
          }
        }

        sftp.Disconnect();
      }
    }
    /// <summary>
    /// Metoda pro aktivní ověření připojení.
    /// </summary>
    protected void TryConnection()
    {
      try
      {
        using (var sftp = new SftpClient(_GetConnectionInfo()))
        {
          sftp.Connect();
          sftp.Disconnect();
        }

        Message.Info("GatHoney000104");//Připojení proběhlo v pořádku.
      }
      catch (Exception x)
      {
        Message.Error("GatHoney000105", x.Message); //Nepodařilo se navázat spojení s ECommerce serverem.
      }
    }
    /// <summary>
    /// Sestaví informace pro připojení k SFTP serveru.
    /// </summary>
    /// <returns></returns>
    private ConnectionInfo _GetConnectionInfo()
    {
      var authenticationMethods = new List<AuthenticationMethod>();
      // Password and key methods are both offered when both are set; with neither set the
      // connection has no authentication method.
      if (!string.IsNullOrEmpty(Params_SftpPassword))
        authenticationMethods.Add(new PasswordAuthenticationMethod(Params_SftpUsername, Params_SftpPassword));
      if (!string.IsNullOrEmpty(Params_SftpPrivateKeyPath))
      {
        var keyFile = new PrivateKeyFile(Params_SftpPrivateKeyPath);
        authenticationMethods.Add(new PrivateKeyAuthenticationMethod(Params_SftpUsername, keyFile));
      }
      return new ConnectionInfo(Params_SftpHost, Params_SftpPort, Params_SftpUsername, authenticationMethods.ToArray());
    }
  }

  /// <summary>
  /// Cwl daná třída, nemá tedy žádnou logiku, která by odkazovala na více tříd - zapadá do kategorie "jedna třída = jeden cwl", což zajišťuje LCS Helper -> nástroje -> instalace.
  /// </summary>
  public class ExportBatchFileCustomersCwl : ExportBatchFiles
  {
    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFileCustomers()
    {
      ExportData();
    }
  }

  /// <summary>
  /// Cwl daná třída, nemá tedy žádnou logiku, která by odkazovala na více tříd - zapadá do kategorie "jedna třída = jeden cwl", což zajišťuje LCS Helper -> nástroje -> instalace.
  /// </summary>
  public class ExportBatchFileProductsCwl : ExportBatchFiles
  {
    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFileProducts()
    {
      ExportData();
    }
  }

  /// <summary>
  /// Cwl daná třída, nemá tedy žádnou logiku, která by odkazovala na více tříd - zapadá do kategorie "jedna třída = jeden cwl", což zajišťuje LCS Helper -> nástroje -> instalace.
  /// </summary>
  public class ExportBatchFileInventoryCwl : ExportBatchFiles
  {
    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFileInventory()
    {
      ExportData();
    }
  }

  /// <summary>
  /// Cwl daná třída, nemá tedy žádnou logiku, která by odkazovala na více tříd - zapadá do kategorie "jedna třída = jeden cwl", což zajišťuje LCS Helper -> nástroje -> instalace.
  /// </summary>
  public class ExportBatchFileCusPricingCwl : ExportBatchFiles
  {
    /// <summary>
    /// Základ dotazu doplněný o první sloupec.
    /// </summary>
    protected override string SqlBase { get { return "SELECT 1, * FROM"; } }

    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFileCusPricing()
    {
      ExportData();
    }
  }

  /// <summary>
  /// Cwl daná třída, nemá tedy žádnou logiku, která by odkazovala na více tříd - zapadá do kategorie "jedna třída = jeden cwl", což zajišťuje LCS Helper -> nástroje -> instalace.
  /// </summary>
  public class ExportBatchFilePromPricingCwl : ExportBatchFiles
  {
    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFilePromPricing()
    {
      ExportData();
    }
  }

  public class ExportBatchFileCwbabCwl : ExportBatchFiles
  {
    /// <summary>
    /// Obsah:
    /// - spustí export dat
    /// </summary>
    public void ExportBatchFileCwbab()
    {
      ExportData();
    }
  }
}
