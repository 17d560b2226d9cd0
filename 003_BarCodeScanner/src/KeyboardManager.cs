using System;

namespace BarCodeScanner
{
    /// <summary>
    /// Událost změny stavu klávesnice (FUNC, ALT, CTRL, SHIFT, ABC/123)
    /// </summary>
    public delegate void OnKeyStateChangedHandler(object sender, string keyStatus);

    /// <summary>
    /// Je basová třída pro jednotlivé device pří získaní stavu KLÁVESNICE
    /// </summary>
    public abstract class KeyboardManager : IDisposable
    {
        protected const string ALT = "ALT";
        protected const string CTRL = "CTRL";
        protected const string SHIFT = "S";

        /// <summary>
        /// Oddělovač jednotlivých stavů v CurrentKeyState
        /// </summary>
        protected string Delimiter = " ";

        /// <summary>
        /// Zkrácené popisy stavů (F, 1, A) místo celých (FUNC, 123, ABC)
        /// </summary>
        public bool DisplayKeyShortCuts = true;

        /// <summary>
        /// Aktuální stav klávesnice
        /// </summary>
        public abstract string CurrentKeyState { get; }

        /// <summary>
        /// Event pro změnu stavu klávesnice
        /// </summary>
        public event OnKeyStateChangedHandler OnKeyStateChanged;

        /// <summary>
        /// Init runs from the base constructor, before derived constructors, as in BatteryManager.
        /// </summary>
        internal KeyboardManager()
        {
            Init();
        }

        internal abstract void _Dispose();
        internal abstract void Init();

        public void Dispose()
        {
            _Dispose();
        }

        /// <summary>
        /// Oznámení změny stavu klávesnice
        /// </summary>
        protected void FireStateChangedEvent()
        {
            if (OnKeyStateChanged != null) OnKeyStateChanged(this, CurrentKeyState);
        }
    }

    /// <summary>
    /// Správce klávesnice pro zařízení bez hlášení stavu
    /// </summary>
    class EmptyKeyBoardManager : KeyboardManager
    {
        internal override void _Dispose()
        {
        }

        internal override void Init()
        {
        }

        public override string CurrentKeyState
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// Dolphin keyboard manager. The maker's keyboard library is not part of this source, so the
    /// state is reported as by the empty manager.
    /// </summary>
    class DoplphinKeyBoardmanager : EmptyKeyBoardManager
    {
    }
}
