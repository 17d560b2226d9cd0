using System;
using Noris.Srv;


namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Připojení rozšíření pro třídu WMS zásilka
    /// </summary>
    public class WmsZasilkaCE : INrsClassExtender
    {
        /// <summary>
        /// Udržuje odkaz na NrsInstance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Získává objekt NrsInstance
        /// </summary>
        private NrsInstance Inst
        {
            get
            {
                NrsInstance mainDs;
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// Požívá se k registraci povinných událostí
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argument události</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            // No events are registered; the class only holds the weak reference and exposes
            // constant names.
            _InstWeakReference = new WeakReference<NrsInstance>(inst);
        }

        #region Statické třídy pro rozhraní

        /// <summary>
        /// Atributy rozhraní pro kontrolu a omezení.
        /// </summary>
        public class Attributes
        {
            /// <summary>
            /// Atributy rozhraní UDA
            /// </summary>
            public class UDA
            {
                public const string NedokoncenaVyroba = "nedokoncena_vyroba";
            }
        }
        #endregion

        #region Statické třídy pro rozhraní

        /// <summary>
        /// Relace rozhraní pro kontrolu a omezení.
        /// </summary>
        public class DynamicRelations
        {
            /// <summary>
            /// UDA rozhraní relací  
            /// </summary>
            public class UDA
            {
                /// <summary>
                /// Same relation number that ProductOrderCE protects on the form and deletes when
                /// the order is set to status "A".
                /// </summary>
                public const int VPBlokovanaBaleni = 24831;
            }
        }
        #endregion
    }
}
