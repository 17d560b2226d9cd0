using System;

namespace Noris.Cyvelin.WMS {
  public partial class RealizaceDokladuCwl {
    public delegate void UpdateAfterDocumentEventHandler(object sender, UpdateAfterDocumentEventArgs e);

    /// <summary>The realised WMS document after it is saved; a function extender may follow it up.</summary>
    public class UpdateAfterDocumentEventArgs : EventArgs {
      public UpdateAfterDocumentEventArgs(WmsDokladInst wmsDoklad) { WmsDoklad = wmsDoklad; }
      public WmsDokladInst WmsDoklad { get; }
    }

    public event UpdateAfterDocumentEventHandler UpdateAfterDocumentEvent;
  }
}
