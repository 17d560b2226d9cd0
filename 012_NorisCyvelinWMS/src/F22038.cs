/*
 * Takes one or more camera pictures and stores each as an external document related to one
 * subject. Inicializace builds the buttons and gets the subject from the context or from a select
 * dialog. ZpracujUdalostBody decodes incoming pictures into _images, and _RemakeTabs rebuilds one
 * tab page per picture in the same order. ReLoadSelectedPage sets the button states from the tab
 * count after every event. Saving runs through BUT_save or the Ulozit answer of the closing
 * dialog; both call _SaveAll and close the form.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Swift;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22038 : FFunction
    {
        private Button _addBtn;
        private Button _delBtn;
        private Button _saveBtn;

        /// <summary>
        /// Every saved picture is related to this subject. It is set in Inicializace or when the
        /// SelectPodklad dialog returns.
        /// </summary>
        private int _subjekt;
        /// <summary>
        /// Pictures are kept in capture order, and picture i is shown on tab page tab{i}, so the
        /// selected tab index also addresses the picture to delete.
        /// </summary>
        private List<Image> _images = new List<Image>();

        public F22038(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
        : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override SwiftForm Inicializace()
        {
            SwiftForm sf = null;

            // The controls must exist before ReLoadSelectedPage, which sets properties on all
            // three buttons.
            Finalizace();
            ZpracujKontext(out _subjekt, out string kontextRefer);

            // With no subject from the context, the select_podklad parameter is required. Without
            // it an error is reported with the form title. Otherwise the subject is picked, and
            // when it can't be resolved without the user, the select form is returned so it is
            // shown instead.
            if (_subjekt == 0)
            {
                if (GetParametr("select_podklad", "") == "")
                    Message.Error("GatWMS023358", Title);
                else
                {
                    _subjekt = _SelectSubjekt(_subjekt, kontextRefer, out SelectForm selectForm);
                    if (_subjekt == 0) sf = selectForm;
                }
            }

            ReLoadSelectedPage();

            return sf;
        }

        protected override void ReLoadSelectedPage()
        {
            // Tabs exist only for captured pictures, so a count of zero means there is nothing to
            // delete or save. When povolit_vice_souboru is anything other than A (the default is
            // A), the add button is hidden once one picture exists.
            if (TabControl.Controls.Count > 0)
            {
                _delBtn.Enabled = true;
                _saveBtn.Enabled = true;
                if (GetParametr("povolit_vice_souboru", "A") == "A") _addBtn.Invisible = false; else _addBtn.Invisible = true;
            } else
            {
                _delBtn.Enabled = false;
                _saveBtn.Enabled = false;
                _addBtn.Invisible = false;
            }

            base.ReLoadSelectedPage();
        }

        protected override void Finalizace()
        {
            // Barcode scanning is off. AutoGetPicture stays true only until the first body event,
            // which clears it.
            TriggerCodeScanned = false;
            AutoGetPicture = true;

            PictureSource = PictureSourceType.Camera;

            MakePanels(true);

            Buttons b = new Buttons(DirectionType.Horizontal);

            // Only the add button carries a camera picture source. Delete and save are plain
            // buttons, told apart by their ids BUT_del and BUT_save.
            _addBtn = new Button("BUT_add", Message.GetMenuMessage("GatWMS023359")) { Action = ButtonAction.Button, PictureSource = PictureSourceType.Camera };
            _delBtn = new Button("BUT_del", Message.GetMenuMessage("GatWMS022693"));
            _saveBtn = new Button("BUT_save", Message.GetMenuMessage("GatWMS023357"));

            b.AddChildControl(_addBtn);
            b.AddChildControl(_delBtn);
            b.AddChildControl(_saveBtn);

            Tail.InsertChildControl(b);
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);

            // Parameters can redirect the context. kontext_subjekt names a KontextKeys member
            // whose int replaces the subject. Only when it is empty does kontext_reference name a
            // member whose string replaces the reference. An unknown member name makes Enum.Parse
            // throw ArgumentException.
            string paraKontextSubjekt = GetParametr("kontext_subjekt", string.Empty);
            if (!string.IsNullOrEmpty(paraKontextSubjekt))
            {
                var kontext = (KontextKeys)Enum.Parse(typeof(KontextKeys), GetParametr("kontext_subjekt", string.Empty));
                kontextSubjekt = InfoKontext.Get<int>(kontext);
            }
            else
            {
                paraKontextSubjekt = GetParametr("kontext_reference", string.Empty);
                if (!string.IsNullOrEmpty(paraKontextSubjekt))
                {
                    var kontext = (KontextKeys)Enum.Parse(typeof(KontextKeys), GetParametr("kontext_reference", string.Empty));
                    kontextRefer = InfoKontext.Get<string>(kontext);
                }
            }
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            AutoGetPicture = false;

            switch (udalost)
            {
                case SwiftEvent.button_pictured:
                case SwiftEvent.canvas_captured:

                    // The picture arrives base64-encoded. An empty value adds nothing; otherwise
                    // it is decoded into a Bitmap and appended, and the new last tab is selected.
                    string pictureData = inputParams.GetItemString(0, "picture", "");

                    if (!string.IsNullOrEmpty(pictureData))
                    {
                        var picture = new Bitmap(new MemoryStream(Convert.FromBase64String(pictureData)));
                        _images.Add(picture);
                        _RemakeTabs();
                        TabControl.SelectedIndex = TabControl.Controls.Count - 1;
                    }

                    break;

                case SwiftEvent.button_clicked:

                    switch (objectId)
                    {
                        case "BUT_del":

                            // The selected tab index equals the picture's index in _images. After
                            // the rebuild, the selection moves one back unless it is already 0, so
                            // an index of 2 becomes 1.
                            _images.RemoveAt(TabControl.SelectedIndex);
                            _RemakeTabs();

                            if (TabControl.SelectedIndex > 0)
                                TabControl.SelectedIndex--;

                            break;

                        case "BUT_save":

                            _SaveAll();
                            closed = true;

                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }

                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            // This runs after every event, including those passed to the base, so the button
            // states follow the current picture count.
            ReLoadSelectedPage();
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectPodklad":

                    // Nebude-li vybrána žádná hodnota, formulář se uzavře.
                    if (inputParams.GetBoolean("canceled", false))
                    {
                        closed = true;
                        break;
                    }

                    // A positive value becomes the subject and the page is refreshed. A zero value
                    // closes the form, just like a cancel.
                    _subjekt = inputParams.GetInt32("value", 0);
                    if (_subjekt > 0)
                    {
                        ReLoadSelectedPage();
                    }
                    else
                        closed = true;

                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        protected override bool ShowUkoncitOnClosing() => false;
        protected override bool ShowStornoOnClosing() => true;

        protected override CloseDialog CloseDialogForm()
        {
            CloseDialog closeForm = base.CloseDialogForm();
            // The extra Ulozit answer is offered only when pictures exist. UzavreniFunkce turns
            // that answer into saving and closing.
            if (TabControl.Controls.Count > 0) closeForm.InsertButton(Message.GetMessage("GatWMS023357"), "Ulozit");

            return closeForm;
        }

        protected override void UzavreniFunkce(ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (inputParams["answer"] as string)
            {
                case "Ulozit":
                    _SaveAll();
                    closed = true;
                    break;
                default:
                    base.UzavreniFunkce(ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        private void _RemakeTabs()
        {
            TabControl.Controls.Clear();

            int tabNumber = 0;
            foreach (var img in _images)
            {
                // Tabs are rebuilt from scratch, so ids tab0, tab1 and captions 1., 2. stay
                // contiguous after a deletion; for example, three pictures give captions 1., 2.
                // and 3.
                var paginator = new TabPage("tab" + tabNumber, (tabNumber + 1) + ".", false);
                TabControl.AddChildControl(paginator);
                paginator.AddChildControl(new Picture("", img));
                tabNumber++;
            }
        }

        private int _SelectSubjekt(int kontextSubjekt, string kontextRefer, out SelectForm selectForm)
        {
            selectForm = null;

            // The dialog is forced when no reference is known. With a reference, Value can resolve
            // the subject directly; a zero result makes Inicializace show the returned form. The
            // select code comes from select_podklad and the caption from select_podklad_label.
            var select = new SelectForm.Config
            {
                Reference = kontextRefer,
                Subjekt = kontextSubjekt,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = _GetDimension(),
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = GetParametr("select_podklad_label", Message.GetMessage("GatWMS022786")),
                Code = GetParametr("select_podklad", "")
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectPodklad", select) { Audio = "Warning" };

            return selectForm.Value(out _);
        }

        private void _SaveAll()
        {
            // The relation type, relation side and target folder come from parameters. A
            // non-numeric number parameter makes Convert.ToInt32 throw FormatException.
            int docType = Convert.ToInt32(GetParametr("externi_dokument_vztah", "0"));
            string docRelation = GetParametr("externi_dokument_vztah_strana", "");
            int folder = Convert.ToInt32(GetParametr("externi_dokument_poradac", "0"));

            var cfg = ExternalDocumentObject.GetForFolder(folder);
            string path = cfg.ProviderBasePath;
            var target = cfg.ProviderBaseLocation;

            // For storage with local content, files are written to the download path and
            // registered with a Local location instead of the provider's base path. An empty path
            // or an HTTP location is reported as an error before any picture is written.
            if (cfg.StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Local)
            {
                path = gCache.GetDownloadPath();
                target = ExternalDocument.DocumentLocationType.Local;
            }

            if (string.IsNullOrEmpty(path))
                Message.ErrorWithContext(0, folder, 0, "GatWMS023360");

            if (target == ExternalDocument.DocumentLocationType.HTTP)
                Message.Error("GatWMS023361");

            foreach (var img in _images)
            {
                // Each picture gets a random file name with a .jpg extension and is saved as JPEG.
                // It is then registered through its own new instance in the configured folder.
                var pathFile = Path.Combine(path, Path.GetRandomFileName() + ".jpg");
                img.Save(pathFile, ImageFormat.Jpeg);

                using (var inst = NrsInstance.GetInstance(145, folder))
                {
                    inst.Reset();

                    // Only server-filesystem storage writes the file path into the record's soubor
                    // item.
                    if (cfg.StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ServerFilesystem)
                        inst.Master.SetItem(0, "soubor", pathFile);

                    // A side value of L relates the document on RelationSide.Right. Any other
                    // value, including empty, uses RelationSide.Left.
                    var side = docRelation == "L" ? RelationSide.Right : RelationSide.Left;
                    inst.MasterRelations.AddRelation(docType, _subjekt, side);

                    cfg.AddOrUpload(pathFile, target, inst);

                    // In local mode the written file is deleted after AddOrUpload. The record is
                    // updated only when it has changes.
                    if (cfg.StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Local)
                        File.Delete(pathFile);

                    if (inst.HasChanges)
                        inst.Update();
                }
            }
        }

        private SwiftDimension _GetDimension()
        {
            // A dimenze parameter that is empty, or that is not a SwiftDimension name, falls back
            // to pictures.
            SwiftDimension dimension = SwiftDimension.pictures;

            string dim = GetParametr("dimenze", "");

            if (!string.IsNullOrEmpty(dim))
            {
                try { dimension = (SwiftDimension)Enum.Parse(typeof(SwiftDimension), dim); }
                catch { dimension = SwiftDimension.pictures; }
            }

            return dimension;
        }
    }
}
