/*
 * Fills the master's cislo_baleni from a packaging relation chosen on the master relations. When
 * relation 24883 (DynamicRelations.Baleni) gets a value in insert mode, the reference of that
 * value is written into master row 0. The instance is held weakly, and its relation event is
 * subscribed in Register.
 */
using Noris.Repo;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Extender whose only handler reacts to relation changes on its instance's master relations.
    /// </summary>
    public class VzorekCE : INrsClassExtender
    {
        /// <summary>
        /// WeakReference NrsInstance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Získání objektu NrsInstance
        /// </summary>
        private NrsInstance _Inst
        {
            get
            {
                NrsInstance mainDs;
                // Returns null once the instance has been garbage-collected.
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// Registrace událostí a inicializace třídy
        /// </summary>
        /// <param name="sender">Instance</param>
        /// <param name="e">parametry události</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            _InstWeakReference = new WeakReference<NrsInstance>(inst);
            _Inst.RelationChangedAfterEvent += RelationChangedAfterEvent;
        }

        

        /// <summary>
        /// Událost onRelationChangedAfter
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">parametry události</param>
        private void RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
        {
            // Relations changed in any other datastore are ignored.
            if (ReferenceEquals(e.ActualDs, _Inst.MasterRelations))
            {
                switch (e.RelationData.RelationNumber)
                {
                    case DynamicRelations.Baleni:

                        // Only when the relation is inserted; changing an existing one leaves
                        // cislo_baleni as it was.
                        if (e.InsertMode)
                        {
                            // Writes the chosen record's reference, not its number, into master
                            // row 0 through DataContainer.
                            _Inst.DataContainer.SetItem(_Inst.Master, 0, "cislo_baleni", SqlSelect.GetReference(e.NewValue));
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        #region Statické třídy pro rozhraní

        /// <summary>
        /// Relace rozhraní pro kontrolu a omezení.
        /// </summary>
        public class DynamicRelations
        {
            /// <summary>
            /// Relation number matched against RelationData.RelationNumber in
            /// RelationChangedAfterEvent.
            /// </summary>
            public const int Baleni = 24883;
            public const int BaleniPrirazena = 25098;

        }

        #endregion

    }
}
