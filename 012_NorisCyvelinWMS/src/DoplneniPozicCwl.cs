/*
 * Opens a dynamic page bound to this form when DoplneniPozic runs.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS {
    class DoplneniPozicCwl : NrsCowley {

        public void DoplneniPozic() {

            DynStranka dynamickaStranka = new DynStranka(this);
            dynamickaStranka.Open();           
        }
    }
}
