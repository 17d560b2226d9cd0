using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Tovární třída pro vytváření instancí funkcí.
    /// Obsahuje slovník, který mapuje čísla funkcí na odpovídající konstruktory tříd funkcí.
    /// </summary>
    public static class FFunctionFactory
    {
        /// <summary>
        /// Delegát pro konstruktory funkcí.
        /// </summary>
        public delegate FFunction FFunctionConstructor(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext);
        /// <summary>
        /// Slovník, který mapuje čísla funkcí na konstruktory.
        /// </summary>
        private static readonly Dictionary<int, FFunctionConstructor> _registry = new Dictionary<int, FFunctionConstructor>();
        /// <summary>
        /// Registruje konstruktor funkce pro dané číslo funkce.
        /// </summary>
        /// <param name="id">Číslo funkce.</param>
        /// <param name="ctor">Konstruktor funkce.</param>
        public static void Register(int id, FFunctionConstructor ctor)
        {
            // Only the first constructor registered for a number is kept. A later registration
            // with the same number is silently ignored and does not replace it. Calling
            // RegisterCyvelinWmsFunctions more than once therefore does nothing after the first
            // call. To swap an implementation, register it before this method runs.
            if (!_registry.ContainsKey(id))
                _registry.Add(id, ctor);
        }

        /// <summary>
        /// Vytvoří instanci funkce na základě jejího čísla.
        /// </summary>
        /// <param name="id">Číslo funkce.</param>
        /// <param name="cislo">Pořadové číslo akce.</param>
        /// <param name="sklad">Číslo skladu.</param>
        /// <param name="uzivatel">Číslo uživatele.</param>
        /// <param name="modul">Číslo modulu.</param>
        /// <param name="kontext">Kontext pro funkci.</param>
        /// <returns>Instance funkce.</returns>
        public static FFunction Create(int id, int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
        {
            // A missing number is reported through Message.Error with the key GatWMS023385 and the
            // number as text. This happens for every number that was never registered, including
            // the gaps in the list below, such as 22011, 22016 and 22019.
            if (!_registry.TryGetValue(id, out var ctor))
                Message.Error("GatWMS023385", id.ToString());

            // Each call runs the registered lambda, so every Create returns a new instance. The
            // context dictionary is passed by reference, so the created function and the caller
            // share the same dictionary.
            return ctor(cislo, sklad, uzivatel, modul, kontext);
        }

        /// <summary>
        /// Registruje všechny funkce pro Cyvelin WMS.
        /// Registruje všechny dostupné funkce WMS v systému.
        /// </summary>
        public static void RegisterCyvelinWmsFunctions()
        {
            // The numbers are the public identifiers of the functions, and Create looks them up
            // exactly. Their order here does not matter, but each number should appear only once,
            // because a repeated number keeps only its first entry. The static dictionary is not
            // synchronised. Registration should finish before Create is called from more than one
            // thread.
            Register(22001, (cislo, sklad, uzivatel, modul, kontext) => new F22001(cislo, sklad, uzivatel, modul, kontext));//Příjem na dodací list
            Register(22002, (cislo, sklad, uzivatel, modul, kontext) => new F22002(cislo, sklad, uzivatel, modul, kontext));//Inventura lokace
            Register(22003, (cislo, sklad, uzivatel, modul, kontext) => new F22003(cislo, sklad, uzivatel, modul, kontext));//Výdej na podkladě výdejky
            Register(22004, (cislo, sklad, uzivatel, modul, kontext) => new F22004(cislo, sklad, uzivatel, modul, kontext));//Přemístění
            Register(22005, (cislo, sklad, uzivatel, modul, kontext) => new F22005(cislo, sklad, uzivatel, modul, kontext));//Inventura zboží
            Register(22006, (cislo, sklad, uzivatel, modul, kontext) => new F22006(cislo, sklad, uzivatel, modul, kontext));//Příjem na podkladě Prvodního Dokladu
            Register(22007, (cislo, sklad, uzivatel, modul, kontext) => new F22007(cislo, sklad, uzivatel, modul, kontext));//Inventura - náhodný výběr
            Register(22008, (cislo, sklad, uzivatel, modul, kontext) => new F22008(cislo, sklad, uzivatel, modul, kontext));//Pozice zboží WMS - VS2
            Register(22009, (cislo, sklad, uzivatel, modul, kontext) => new F22009(cislo, sklad, uzivatel, modul, kontext));//Pohyby zboží dle lokace WMS - VS2
            Register(22010, (cislo, sklad, uzivatel, modul, kontext) => new F22010(cislo, sklad, uzivatel, modul, kontext));//Okamžitá dostupnost zboží WMS - AS2
            Register(22012, (cislo, sklad, uzivatel, modul, kontext) => new F22012(cislo, sklad, uzivatel, modul, kontext));//Prodej
            Register(22013, (cislo, sklad, uzivatel, modul, kontext) => new F22012(cislo, sklad, uzivatel, modul, kontext));//Příjem od odběratele
            Register(22014, (cislo, sklad, uzivatel, modul, kontext) => new F22014(cislo, sklad, uzivatel, modul, kontext));//Příjem z výroby
            Register(22015, (cislo, sklad, uzivatel, modul, kontext) => new F22015(cislo, sklad, uzivatel, modul, kontext));//Příjem na výdejku od odběratele
            Register(22017, (cislo, sklad, uzivatel, modul, kontext) => new F22017(cislo, sklad, uzivatel, modul, kontext));//Pozice zboží dle polohy 1 WMS - VS3
            Register(22018, (cislo, sklad, uzivatel, modul, kontext) => new F22018(cislo, sklad, uzivatel, modul, kontext));//Pozice zboží dle polohy 2 WMS - VS3
            Register(22020, (cislo, sklad, uzivatel, modul, kontext) => new F22020(cislo, sklad, uzivatel, modul, kontext));//Pohyby zboží dle lokace WMS - AS3
            Register(22021, (cislo, sklad, uzivatel, modul, kontext) => new F22021(cislo, sklad, uzivatel, modul, kontext));//Předvýroba
            Register(22022, (cislo, sklad, uzivatel, modul, kontext) => new F22022(cislo, sklad, uzivatel, modul, kontext));
            Register(22023, (cislo, sklad, uzivatel, modul, kontext) => new F22023(cislo, sklad, uzivatel, modul, kontext));//Pohyby zboží WMS - AS2
            Register(22025, (cislo, sklad, uzivatel, modul, kontext) => new F22025(cislo, sklad, uzivatel, modul, kontext));//Výroba prvků na VK
            Register(22026, (cislo, sklad, uzivatel, modul, kontext) => new F22026(cislo, sklad, uzivatel, modul, kontext));//Uložení HU
            Register(22027, (cislo, sklad, uzivatel, modul, kontext) => new F22027(cislo, sklad, uzivatel, modul, kontext));//Insp. kontrola při příjmu z výroby
            Register(22028, (cislo, sklad, uzivatel, modul, kontext) => new F22028(cislo, sklad, uzivatel, modul, kontext));//Odstranit podmínku prázdné výdejky
            Register(22030, (cislo, sklad, uzivatel, modul, kontext) => new F22030(cislo, sklad, uzivatel, modul, kontext));//Přijetí vratky od odběratele
            Register(22031, (cislo, sklad, uzivatel, modul, kontext) => new F22031(cislo, sklad, uzivatel, modul, kontext));//Fixace lokace
            Register(22032, (cislo, sklad, uzivatel, modul, kontext) => new F22032(cislo, sklad, uzivatel, modul, kontext));//Uložení HU
            Register(22033, (cislo, sklad, uzivatel, modul, kontext) => new F22033(cislo, sklad, uzivatel, modul, kontext));//Fixace lokace
            Register(22034, (cislo, sklad, uzivatel, modul, kontext) => new F22034(cislo, sklad, uzivatel, modul, kontext));//Střední varianta - Konsolidace lokace
            Register(22035, (cislo, sklad, uzivatel, modul, kontext) => new F22035(cislo, sklad, uzivatel, modul, kontext));//Jedna fyzická lokace pro potřeby Storno přemístění
            Register(22036, (cislo, sklad, uzivatel, modul, kontext) => new F22036(cislo, sklad, uzivatel, modul, kontext));//Jedna fyzická lokace pro potřeby Storno přemístění
            Register(22037, (cislo, sklad, uzivatel, modul, kontext) => new F22037(cislo, sklad, uzivatel, modul, kontext));//Zamezení prodeje obalového zboží zákazníkům
            Register(22038, (cislo, sklad, uzivatel, modul, kontext) => new F22038(cislo, sklad, uzivatel, modul, kontext));//Potvrzení storno kusovníku
            Register(22101, (cislo, sklad, uzivatel, modul, kontext) => new F22101(cislo, sklad, uzivatel, modul, kontext));//doplni sber dat pro VD
            Register(22102, (cislo, sklad, uzivatel, modul, kontext) => new F22102(cislo, sklad, uzivatel, modul, kontext));//doplni uzivatele pro formulare
            Register(22103, (cislo, sklad, uzivatel, modul, kontext) => new F22103(cislo, sklad, uzivatel, modul, kontext));//Replikace etiket ze skenu
            Register(22104, (cislo, sklad, uzivatel, modul, kontext) => new F22104(cislo, sklad, uzivatel, modul, kontext));//Tisk etikety z WMS
            Register(22105, (cislo, sklad, uzivatel, modul, kontext) => new F22105(cislo, sklad, uzivatel, modul, kontext));//Platnost do neaplikovat
            Register(22106, (cislo, sklad, uzivatel, modul, kontext) => new F22106(cislo, sklad, uzivatel, modul, kontext));//doplni sber dat pro VD naskladnění
            Register(22107, (cislo, sklad, uzivatel, modul, kontext) => new F22107(cislo, sklad, uzivatel, modul, kontext));//doplni sber dat pro VD vyskladnění
            Register(22108, (cislo, sklad, uzivatel, modul, kontext) => new F22108(cislo, sklad, uzivatel, modul, kontext));//Doplnění nositele alt. lokace
            Register(22109, (cislo, sklad, uzivatel, modul, kontext) => new F22109(cislo, sklad, uzivatel, modul, kontext));//doplni sber dat pro VD vyskladnění z HK
            Register(22110, (cislo, sklad, uzivatel, modul, kontext) => new F22110(cislo, sklad, uzivatel, modul, kontext));//Nahrání ze stavu skladu
            Register(22111, (cislo, sklad, uzivatel, modul, kontext) => new F22111(cislo, sklad, uzivatel, modul, kontext));//Doplnění typu lokace
            Register(22112, (cislo, sklad, uzivatel, modul, kontext) => new F22112(cislo, sklad, uzivatel, modul, kontext));//Doplnění HU na SP
            Register(22113, (cislo, sklad, uzivatel, modul, kontext) => new F22113(cislo, sklad, uzivatel, modul, kontext));//Kontrola lokace na zákazníka na SP
            Register(22114, (cislo, sklad, uzivatel, modul, kontext) => new F22114(cislo, sklad, uzivatel, modul, kontext));//Konečna u zákazníka
            Register(22115, (cislo, sklad, uzivatel, modul, kontext) => new F22115(cislo, sklad, uzivatel, modul, kontext));//Kontrola lokace u zákazníka
            Register(22116, (cislo, sklad, uzivatel, modul, kontext) => new F22116(cislo, sklad, uzivatel, modul, kontext));//Kontrola HU na jízdě nomadní
            Register(22117, (cislo, sklad, uzivatel, modul, kontext) => new F22117(cislo, sklad, uzivatel, modul, kontext));//Naskladnění HK
            Register(22118, (cislo, sklad, uzivatel, modul, kontext) => new F22118(cislo, sklad, uzivatel, modul, kontext));//Kontrola lokace na zákazníka na SP nomadní
            Register(22119, (cislo, sklad, uzivatel, modul, kontext) => new F22119(cislo, sklad, uzivatel, modul, kontext));//Vyskladnění HK
            Register(22120, (cislo, sklad, uzivatel, modul, kontext) => new F22120(cislo, sklad, uzivatel, modul, kontext));//Nahrání ze stavu skladu dle lokace a zboží
            Register(22121, (cislo, sklad, uzivatel, modul, kontext) => new F22121(cislo, sklad, uzivatel, modul, kontext));//Vytvoření pořízení PD D UOP na nomádním zásobníku SP
            Register(22122, (cislo, sklad, uzivatel, modul, kontext) => new F22122(cislo, sklad, uzivatel, modul, kontext));//Nastavení tiskárny
            Register(22123, (cislo, sklad, uzivatel, modul, kontext) => new F22123(cislo, sklad, uzivatel, modul, kontext));//SSCC
            Register(22124, (cislo, sklad, uzivatel, modul, kontext) => new F22124(cislo, sklad, uzivatel, modul, kontext));//Uložení HU prodej
            Register(22125, (cislo, sklad, uzivatel, modul, kontext) => new F22125(cislo, sklad, uzivatel, modul, kontext));//Příjem na výdejku od výrobce
            Register(22126, (cislo, sklad, uzivatel, modul, kontext) => new F22126(cislo, sklad, uzivatel, modul, kontext));//Mimořádné naskladnění podnikové PPP
            Register(22127, (cislo, sklad, uzivatel, modul, kontext) => new F22127(cislo, sklad, uzivatel, modul, kontext));
            Register(22128, (cislo, sklad, uzivatel, modul, kontext) => new F22128(cislo, sklad, uzivatel, modul, kontext));//Seznam dnešních skladových dokladů
            Register(22129, (cislo, sklad, uzivatel, modul, kontext) => new F22129(cislo, sklad, uzivatel, modul, kontext));//Evidence reklamací
            Register(22130, (cislo, sklad, uzivatel, modul, kontext) => new F22130(cislo, sklad, uzivatel, modul, kontext));//Výstup kontroly v dodacím listu
            Register(22131, (cislo, sklad, uzivatel, modul, kontext) => new F22131(cislo, sklad, uzivatel, modul, kontext));//Výstup kontroly ve výdejce
            Register(22132, (cislo, sklad, uzivatel, modul, kontext) => new F22132(cislo, sklad, uzivatel, modul, kontext));//Objednávka výroby
            Register(22133, (cislo, sklad, uzivatel, modul, kontext) => new F22133(cislo, sklad, uzivatel, modul, kontext));//Vystavení výroby
            Register(22134, (cislo, sklad, uzivatel, modul, kontext) => new F22134(cislo, sklad, uzivatel, modul, kontext));//Základní montáž Opal
            Register(22135, (cislo, sklad, uzivatel, modul, kontext) => new F22135(cislo, sklad, uzivatel, modul, kontext));//Základní montáž Cyvelin
            Register(22136, (cislo, sklad, uzivatel, modul, kontext) => new F22136(cislo, sklad, uzivatel, modul, kontext));//Kontrola Antistatická podložka
            Register(22137, (cislo, sklad, uzivatel, modul, kontext) => new F22137(cislo, sklad, uzivatel, modul, kontext));//Kontrola Boudra
            Register(22138, (cislo, sklad, uzivatel, modul, kontext) => new F22138(cislo, sklad, uzivatel, modul, kontext));//Boudra
            Register(22139, (cislo, sklad, uzivatel, modul, kontext) => new F22139(cislo, sklad, uzivatel, modul, kontext));//Balení HU Opal
            Register(22140, (cislo, sklad, uzivatel, modul, kontext) => new F22140(cislo, sklad, uzivatel, modul, kontext));//Balení HU Cyvelin
            Register(22141, (cislo, sklad, uzivatel, modul, kontext) => new F22141(cislo, sklad, uzivatel, modul, kontext));//Návaznost pozice dokladu
        }
    }

    /// <summary>
    /// Třída obsahující rozšířující metody pro slovníky a listy.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Rozšiřující metoda pro slovník, která získá hodnotu pro daný klíč.
        /// </summary>
        /// <typeparam name="T">Typ hodnoty.</typeparam>
        /// <param name="instance">Instance slovníku.</param>
        /// <param name="key">Klíč.</param>
        /// <returns>Hodnota pro daný klíč.</returns>
        public static T Get<T>(this Dictionary<KontextKeys, object> instance, KontextKeys key)
        {
            // A key that is absent yields default(T). That is null for reference types and 0 or
            // false for value types. A caller cannot tell a missing key from a stored default
            // value.
            T value = default(T);

            // The stored value is cast to T, which unboxes value types. The type must match
            // exactly. For example, an int stored under a key cannot be read as long, and the cast
            // throws InvalidCastException. A stored null read as a non-nullable value type throws
            // NullReferenceException.
            if (instance.TryGetValue(key, out var retrievedValue))
                value = (T)retrievedValue;

            return value;
        }

        /// <summary>
        /// Rozšiřující metoda pro slovník, která resetuje hodnotu pro daný klíč.
        /// </summary>
        /// <param name="instance">Instance slovníku.</param>
        /// <param name="key">Klíč.</param>
        /// <param name="newValue">Nová hodnota.</param>
        public static void Reset(this Dictionary<KontextKeys, object> instance, KontextKeys key, object newValue)
        {
            // Dictionary.Add throws ArgumentException for a key that is already present, so an
            // existing entry is removed first. The result is the same as assigning through the
            // indexer: after the call the key holds newValue, whether or not it was there before.
            // A null newValue is accepted and stored.
            if (instance.ContainsKey(key))
                instance.Remove(key);

            // At this point the key is always absent, so Add cannot fail on a duplicate key.
            instance.Add(key, newValue);
        }

        /// <summary>
        /// Rozšiřující metoda pro KeyValueList, která resetuje hodnotu pro daný klíč.
        /// </summary>
        /// <param name="instance">Instance KeyValueList.</param>
        /// <param name="key">Klíč.</param>
        /// <param name="newValue">Nová hodnota.</param>
        public static void Reset(this Noris.Srv.KeyValueList instance, string key, Object newValue)
        {
            // This follows the same remove-then-add order as the dictionary overload, so Add is
            // only ever given a key that is not present in the list.
            if (instance.ContainsKey(key))
                instance.Remove(key);

            // After this call the key holds newValue, whether it was present before or not.
            instance.Add(key, newValue);
        }
    }
}
