/*
 * Moves each selected record's file to another folder. For every record, it checks that the file
 * named by the "soubor" attribute exists under the folder's external document base path. If it
 * exists, it runs the MoveToAnotherFolder cowley; if not, it logs a warning. Each record runs in
 * its own transaction.
 */
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.General
{
    class Test145Cwl : NrsCowley
    {
		protected override void Init(NrsCowley.InitEventArgs e)
        {
			if (RecordNumbers.Count == 0)
			{
				Message.Error("Funkci lze spustit alespoň nad jedním záznamem.");
			}
        }

		public void Test145()
        {
			ExternalDocumentObject edo = ExternalDocumentObject.GetForFolder(FolderNumber);
			string basePath = edo.ProviderBasePath;
			foreach (int i in RecordNumbers)
            {
				try
                {
					DbTransaction.Current.Begin();

					string file = SqlSelect.GetAttributeString(145, i, "soubor");
					if (!System.IO.File.Exists(System.IO.Path.Combine(basePath,file)))
                    {
						Message.WarningWithContext(ClassNumber, FolderNumber, i, "Soubor nebyl nalezen %0.", System.IO.Path.Combine(basePath, file));
                    }
					else
					{
						// Sets up the nested cowley for this one record, with KeepRefer set and
						// folder 11300 as the target, marks its parameters as valid, and runs it.
						using (INrsCowley cowley = NrsCowley.GetCowley(13, "MoveToAnotherFolder", FolderNumber, true))
						{
							cowley.RecordNumbersClassNumber = ClassNumber;
							cowley.Initialize(i, null);
							cowley.Params.SetItem(0, "KeepRefer", "A");
							cowley.Params.SetItem(0, "TargetFolder", 11300);
							cowley.ParamsOK = true;
							cowley.Run();
						}
					}

					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					// An NrsException skips SetComplete for this record, and the loop goes on. In
					// a nested transaction, the exception propagates instead.
					if (DbTransaction.Current.IsNested) throw;
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}
        }
	}
}
