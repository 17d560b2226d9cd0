/*
 * A class extender that registers four event handlers on its instance. The item-button handler
 * runs function 23659 for the entry row whose btnRunFunc23659 button was clicked and then reloads
 * the form.
 */
using System;

using Noris.Srv;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Torrador
{
	internal class ObecnaPrijemkaCE : INrsClassExtender, IClassExtenderBase
    {
		#region Private Fields

		private WeakReference<NrsInstance> _InstWeakReference;

		#endregion

		#region Properties

		private NrsInstance _Inst
		{
			get
			{
				NrsInstance instance;
				return this._InstWeakReference.TryGetTarget(out instance) ? instance : null;
			}
		}

		#endregion

		#region Public Methods

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			if (sender is NrsInstance inst)
			{
				this._InstWeakReference = new WeakReference<NrsInstance>(inst);
				this._Inst.ItemButtonClickedEvent += this._Inst_ItemButtonClickedEvent;
				this._Inst.ItemChangedAfterEvent += this._Inst_ItemChangedAfterEvent;
				this._Inst.ResetAfterEvent += this._Inst_ResetAfterEvent;
				this._Inst.DuplicateAfterEvent += this._Inst_DuplicateAfterEvent;
			}
		}

		private void _Inst_DuplicateAfterEvent(object sender, EventArgs e)
		{
		}

		private void _Inst_ResetAfterEvent(object sender, EventArgs e)
		{
		}

		private void _Inst_ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
		{
			switch (e.ActualDs.TableName)
			{
				case "MasterTable":
					break;
			}
		}

		private void _Inst_ItemButtonClickedEvent(object sender, ItemButtonClickedEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "btnRunFunc23659":
					// Unsaved changes are settled before the function runs. Answer 0 saves the
					// instance, and any other answer stops processing.
					if (this._Inst.HasChanges)
					{
						int answer = ModalWindows.YesNo(1, Message.GetMessage("TxtFuncSaveQuestion"));

						if (answer == 0)
							this._Inst.Update();
						else
							Message.StopProcess();
					}

					// The function's class and action are looked up by its number. The function is
					// created in the instance's folder, initialised with the clicked row's
					// cislo_objektu and the instance, and shown as a dialog.
					Repo.Functions.Info funcInfo = Repo.Functions.GetInfo(23659);
					NrsCowleySettings settings = new NrsCowleySettings();
					settings.CheckPermissionsType = NrsCowleySettings.CheckPermissionsKind.None;
					using (INrsCowley dispOp = NrsCowley.GetCowley(funcInfo.ClassNumber, funcInfo.Action, _Inst.FolderNumber, false, settings))
					{
						int classNum = _Inst.Entries.GetItemInt32(e.ActualRow, "cislo_objektu");
						dispOp.Initialize(classNum, this._Inst);
						dispOp.RunDialog();
					}
					// The form is re-read after the dialog closes so it shows the data as it
					// stands after the function has run.
					Windows.RetrieveForm(_Inst.PageId);
					break;
			}
		}
		#endregion Public Methods
	}
}
