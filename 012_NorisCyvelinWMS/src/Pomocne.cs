namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// States of a WMS shipment (stav_zasilky: 10 in preparation, 20 closed, 30 in transport, 40 cancelled,
    /// 50 replaced by a recycled copy) and of a shipping plan (stav_expedice: 10 in preparation, 30 handed over) that the functions compare with.
    /// </summary>
    public static class Pomocne
    {
        public const int StavZasilkaID_vPrepravez = 10;
        public const int StavZasilkaID_ukoncena = 20;
        public const int StavZasilkaID_ve_stavuVpreparave = 30;
        public const int StavExpediceID_vpreparave = 10;
    }
}
