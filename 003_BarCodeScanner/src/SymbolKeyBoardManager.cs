/*
 * Reports the Symbol keypad's modifier state as a delimited text label for the KeyboardManager
 * base. Init creates the KeyPad and routes both key-state and alpha-mode notifications to one
 * handler, which rebuilds _CurrentState and then fires FireStateChangedEvent. _Dispose needs Init
 * to have run first.
 */
namespace BarCodeScanner
{
    class SymbolKeyBoardManager : KeyboardManager
    {
        private Symbol.Keyboard.KeyPad klavesnice;

        internal override void _Dispose()
        {
            klavesnice.Dispose();
        }

        internal override void Init()
        {
            klavesnice = new Symbol.Keyboard.KeyPad();
            klavesnice.KeyStateNotify += new Symbol.Keyboard.KeyPad.KeyboardEventHandler(klavesnice_KeyStateNotify);
            try
            {
                // AlphaNotify is optional; if subscribing throws, key-state notifications still
                // work.
                klavesnice.AlphaNotify += new Symbol.Keyboard.KeyPad.KeyboardEventHandler(klavesnice_KeyStateNotify);
            }
            catch
            {
            }
        }
        private string _CurrentState;
        private void klavesnice_KeyStateNotify(object sender, Symbol.Keyboard.KeyboardEventArgs e)
        {
            _CurrentState = string.Empty;

            // Each set bit appends a label joined by Delimiter. With short labels, KeyState 0x84
            // outside alpha mode gives F, then CTRL, then 1.
            if ((e.KeyState & 0x80) > 0) _AddKey(DisplayKeyShortCuts ? "F" : "FUNC");
            if ((e.KeyState & 0x20) > 0) _AddKey(DisplayKeyShortCuts ? "1" : "123");
            if ((e.KeyState & 0x08) > 0) _AddKey(ALT);
            if ((e.KeyState & 0x04) > 0) _AddKey(CTRL);

            if (klavesnice.AlphaMode)
            {
                // Upper case when shift (0x02) is set, or when 0x40 is set together with another
                // bit; 0x40 alone (KeyState 64) counts as lower case.
                if (((e.KeyState & 0x40) > 0 && e.KeyState != 64) || ((e.KeyState & 0x02) > 0))
                    _AddKey(DisplayKeyShortCuts ? "A" : "ABC");
                else
                    _AddKey(DisplayKeyShortCuts ? "a" : "abc");

            }
            else
            {
                if ((e.KeyState & 0x02) > 0) _AddKey(DisplayKeyShortCuts ? SHIFT : "SHIFT");
                _AddKey(DisplayKeyShortCuts ? "1" : "123");
            }

            FireStateChangedEvent();
        }

        private void _AddKey(string key)
        {
            _CurrentState += (!string.IsNullOrEmpty(_CurrentState) ? Delimiter : string.Empty) + key;
        }

        public override string CurrentKeyState
        {
            get { return _CurrentState; }
        }
    }
}
