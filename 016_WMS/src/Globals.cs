/*
 * Gathers the static helpers of a warehouse terminal client: a table of Czech message texts with
 * English equivalents, device beeps, exception reporting, lookups through named Retrieve data
 * sources, FSelect pick dialogs that return a record number plus its reference text, and writes of
 * WMS documents and items through XmlCommunicator function calls. Much of it reads or changes
 * shared state in Cache, such as the current stock, the user, the module's function list and the
 * one shared bar code parser. Writes build three DataTables (named static relations, numbered
 * dynamic relations and attributes) and attach only the non-empty ones to the call. DokladWMSArgs
 * and PolozkaWMSArgs load a stored document or item through Retrieve and are the inputs of
 * InsertUpdateDokladWMS and InsertUpdatePolozkaWMS. PrevzetiUkolu switches the current stock for
 * the length of one opened function and switches it back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Data.SqlTypes;

using BarCodeScanner;
using Base;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS
{
    /// <summary>
    /// statické metody
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Builds and returns a new lookup from Czech message texts to English ones on every call,
        /// so a caller that looks texts up repeatedly should keep the returned dictionary rather
        /// than rebuild it. Many keys are the very literals this class hands to Message.GetMessage,
        /// Message.Error and FFunctionException, for example "Výběr zboží" or "Nepodařilo se
        /// dohledat umístění.". The default comparer is case-sensitive and exact, so a key only
        /// matches text that is identical, including punctuation, trailing dots and spaces.
        /// </summary>
        public static Dictionary<string, string> WMSTranslates(string language)
        {
            // Dictionary.Add throws ArgumentException when a key is already present, so a new
            // entry must use a key not yet in the list. Values may repeat freely: "Odebrat" and
            // "Stornovat" both map to "Remove", and "Naložit" and "Nalož" both map to "Load up".
            // The order of the Add calls has no effect on lookups, so new entries can go anywhere.
            Dictionary<string, string> toReturn = new Dictionary<string, string>();

            // The key starts with a space and must be looked up with that space; the English value
            // keeps it too, so the text can be appended directly after another sentence.
            toReturn.Add(" Přejete si pokračovat?", " Do you wish to continue?");
            toReturn.Add("'{0}' musí být zadáno.", "'{0}' must be entered.");
            toReturn.Add("Aktualizuj", "Actualize");
            // Keys with numbered placeholders keep the same numbers in the value, so arguments
            // formatted into the looked-up text land in the same place in both languages: {0} is
            // the old stock and {1} the new one in either text.
            toReturn.Add("Aktuální sklad byl změněn z {0} na {1}.", "Actual stock was changed from {0} to {1}.");
            toReturn.Add("ANO", "YES");
            toReturn.Add("Aplikace je již jednou spuštěna.", "Aplication is already running.");
            toReturn.Add("Auditlog byl úspěšně odeslán.", "Auditlog send succesfully.");
            toReturn.Add("Balení", "Packing");
            toReturn.Add("Balení {0} dokladu {1}", "Packag. {0} of doc. {1}");
            toReturn.Add("Baterie{0}", "Battery{0}");
            toReturn.Add("Cena jedn.", "Unit price");
            toReturn.Add("Celk. mn.:", "Tot. am.:");
            toReturn.Add("Další čísla nelze generovat - vyčerpána maska.", "Other numbers can not be generated - mask overflow.");
            toReturn.Add("Datum{0}", "Date{0}");
            toReturn.Add("Datum do", "Date to");
            toReturn.Add("'Datum Do' musí být zadáno.", "'Date to' must be entered.");
            toReturn.Add("Datum od", "Date from");
            toReturn.Add("'Datum Od' musí být zadáno.", "'Date from' must be entered.");
            toReturn.Add("Dat.výroby", "Prod.Date");
            toReturn.Add("Dodací adresa {0} se liší od dodací adresy {1} již vybraných záznamů.", "Delivery address {0} differs from the delivery address {1} of selected records.");
            toReturn.Add("Doklad byl již zabalen.", "Document was already packed.");
            toReturn.Add("Doklad WMS byl uspěšně stornován.", "WMS document was succesfully removed.");
            toReturn.Add("Doklady.", "Documents.");
            toReturn.Add("Doklady inventury nelze zakládat v terminálu.", "Inventory documents can not be founded in the terminal.");
            toReturn.Add("Dotaz", "Message");
            toReturn.Add("Druh přepravy musí být zadán.", "Transport type must be entered.");
            toReturn.Add("Editace položky WMS", "Editing WMS item");
            toReturn.Add("Edituj", "Edit");
            toReturn.Add("Evidovat jako množství navíc?", "Register as an extra quantity?");
            toReturn.Add("Evidovat rozdíl ({0}) jako množství navíc?", "Register difference ({0}) as an extra quantity?");
            toReturn.Add("Existují nesplněné položky plánu, které budou uvolněny.", "There are unfulfilled planned items. They will be released.");
            toReturn.Add("Exspirace", "Expiration");
            // The key has two spaces after "{0}," and a lookup must reproduce them exactly.
            toReturn.Add("Funkce {0},  číslo {1}, není zatím zcela implementována.", "Function {0},  number {1}, not fully implemented yet.");
            toReturn.Add("Funkce neobdržela parametr >>Organizace<<.", "Function did not get parameter >>Organizace<<.");
            toReturn.Add("Funkce neobdržela parametr >>Zboží<<.", "Function did not get parameter >>Zboží<<.");
            toReturn.Add("Funkce nepodporuje v konfiguraci zvolený typ cílového umistění.", "Function does not support target place type used in its config.");
            toReturn.Add("Funkce vyžaduje přepravní zařízení!", "The function requires a transport device!");
            toReturn.Add("Funkce", "Function");
            toReturn.Add("Funkci {0} není povoleno spouštět z této funkce.", "Function {0} can not be run from this function.");
            toReturn.Add("Funkci lze spustit jen nad výdejkou nebo smlouvou o zápůjčce.", "This function can be run only over issue slips or contract to borrow.");
            toReturn.Add("Generuj", "Generate");
            toReturn.Add("Heslo{0}", "Password{0}");
            toReturn.Add("Hodnota musí být zadána.", "Value must be entered.");
            toReturn.Add("Chyba datového zdroje přehledu.", "Error of browse data source.");
            toReturn.Add("Chyba při dohledávání informací o funkci.", "Function info retrieval error.");
            toReturn.Add("Chyba při ukládání WMS položek: {0}", "WMS items save error: {0}");
            toReturn.Add("Chyba", "Error");
            toReturn.Add("Chybný formát data.", "Invalid date format.");
            toReturn.Add("Jakost", "Quality");
            toReturn.Add("K dispozici", "Available");
            toReturn.Add("K dokladu již existuje navázaná zásilka z daného pořadače! Pokračovat?", "For document already exists bound shipment of that folder! Continue?");
            toReturn.Add("K výdejce existuje zásilka z jiného pořadače. Přejete si vybrat jiný pořadač zásilek?", "For release note exists shipment from another folder. Do you want to choose a different folder of shipments?");
            toReturn.Add("K zabalení", "For packing");
            toReturn.Add("K zásilce jsou navázané výdejky, které nejsou kompletně zabalené: ", "To shipment is bound issue slips that are not completely packed: ");
            toReturn.Add("K zásilce se nedohledala šablona štítků.", "No shipment related label template found.");
            toReturn.Add("K zásilce se nedohledaly žádné informace.", "No shipment related informations found.");
            toReturn.Add("K výdejce existují již balené související výdejky.", "There are already packed related issue slips.");
            toReturn.Add("K výdejce existují dosud nebalené související výdejky.", "There are yet unpacked related issue slips.");
            toReturn.Add("K některé výdejce existují související dosud nebalené výdejky.", "There are some yet unpacked related issue slips.");
            toReturn.Add("Kam", "To");
            toReturn.Add("Konec", "Exit");
            toReturn.Add("Konfigurace", "Configuration");
            toReturn.Add("Konfigurační soubor {0} má chybný formát atributu {1}.", "The configuration file {0} has the wrong format attribute {1}.");
            toReturn.Add("Konfigurační soubor {0} nebyl nalezen.", "The configuration file {0} was not found.");
            toReturn.Add("Konfigurační soubor {0} nelze aktualizovat. Pravděpodobně nemá dostatečná oprávnění.", "The configuration file {0} can not be updated. Probably does not have sufficient permissions.");
            toReturn.Add("Konfigurační soubor {0} není správně definován.", "The configuration file {0} not properly defined.");
            toReturn.Add("Kontrola PartNumber.", "PartNumber control.");
            toReturn.Add("Login musí být zadán.", "Login must be entered.");
            toReturn.Add("Login{0}", "Login{0}");
            toReturn.Add("Lze zadávat pouze nezáporná čísla.", "Only non-negative numbers can be entered.");
            toReturn.Add("Maska výrobního čísla není správně sestavena.", "The mask of the serial number is not properly formatted.");
            toReturn.Add("Menu", "Menu");
            toReturn.Add("Místo", "Place");
            toReturn.Add("MJ Spec.", "MU Spec.");
            toReturn.Add("Množství musí být násobkem {0}.", "Quantity must be a multiple of {0}.");
            toReturn.Add("Množství", "Quantity");
            toReturn.Add("Množství v základní MJ musí být celočíselné!", "Base MU quantity must be integer!");
            toReturn.Add("Modul", "Module");
            toReturn.Add("Možnosti", "Options");
            toReturn.Add("Musí existovat právě jedna množina obsahující zástupný znak pro číslici #.", "There must be exactly one set containing a placeholder for a digit #.");
            toReturn.Add("Na pozici se nachází zboží.", "Goods are located on the position");
            toReturn.Add("Na pozici", "On position");
            toReturn.Add("Na skladě {0} nebyly nalezeny žádné expediční pozice!", "No dispatch position found on stock {0}!");
            toReturn.Add("Na vozíku", "On device");
            toReturn.Add("Na výdejové pozici je evidováno množství navíc, toto množství nelze vydat! Chcete opravdu realizovat doklad?", "At the dispatch position is registered extra amount, this amount can not issue! To really realize the document?");
            toReturn.Add("Načtený stav na pozici není shodný se stavem v systému. Chcete přesto realizovat doklad?", "Entered position stock level differs the system one. Do you wish to process anyway?");
            toReturn.Add("Nákladový kus musí být zadán.", "Load piece must be selected.");
            toReturn.Add("Nák.Okruh", "CostCirc.");
            toReturn.Add("Nákladový okruh musí být zadán.", "Cost circuit must be specified.");
            toReturn.Add("Nalezen rozdíl mezi načtenými položkami a položkami dokladu!", "Found difference between entered and document items!");
            toReturn.Add("Nalož vše", "Load up all");
            toReturn.Add("Nalož", "Load up");
            toReturn.Add("Naložit", "Load up");
            toReturn.Add("Následující položky neobsahují platné hodnoty:", "The following items do not contain valid values:");
            toReturn.Add("Nasnímané", "Collected");
            toReturn.Add("Nastavení Druhu přepravy", "Transport type setting");
            toReturn.Add("Nastavit implicitní umístění {0} pro vybrané zboží?", "Set implicit position {0} for selected goods?");
            toReturn.Add("Navázat osobu příjemce?", "Enter recipient person?");
            toReturn.Add("Návazná funkce není v modulu {0} definována.", "Follow-up function is in a module {0} defined.");
            toReturn.Add("Návrh", "Proposal");
            toReturn.Add("Název{0}", "Name{0}");
            toReturn.Add("NE", "NO");
            toReturn.Add("Nebyl nalezen nebo vybrán žádný výkres.", "No design was found or selected.");
            toReturn.Add("Nebyl nalezen žádný doklad ke zpracování.", "There are no documents to process.");
            toReturn.Add("Nebyl nalezen žádný úkol k převzetí.", "There are no tasks to take on.");
            toReturn.Add("Nebyl vybrán cílový sklad pro Meziskladový přesun.", "Target stock for inter-stock tranfer was not selected.");
            toReturn.Add("Nebyl vybrán zdrojový sklad.", "Source stock was not selected.");
            toReturn.Add("Nebyl vybrán žádný doklad.", "No document was selected.");
            toReturn.Add("Nebyla jednoznačně nalezena třída dokladu!", "Not clearly found the document class!");
            toReturn.Add("Nebyla vybrána zdrojová pozice.", "Source position was not selected");
            toReturn.Add("Nebylo vybráno žádné přepravní zařízení.", "No transport device was selected.");
            toReturn.Add("Nebylo zadáno ani jedno výrobní číslo.", "No serial number has been entered.");
            toReturn.Add("Nebyly vychystány všechny položky dokladu! Chcete pokračovat?", "Not all document items were picking! Do you want to continue?");
            toReturn.Add("Neexistují položky k zabalení do nové zásilky. Realizovat doklad?", "There are no items to package in a new shipment. Realize document?");
            toReturn.Add("Neexistují žádné rozpracované doklady pro tuto funkci.", "There are no documents in progress for this function.");
            toReturn.Add("Nejprve potvrdte hodnotu v editačním poli!", "First, confirm the value in the edit box!");
            toReturn.Add("Nelze zadat nulové množství. Použijte tlačítko Nenalezeno nebo Uvolnit.", "You can not enter a zero amount. Use Missing or Release buttons.");
            toReturn.Add("Nelze vybírat více záznamů najednou.", "Can not select multiple records at once.");
            toReturn.Add("Nelze vyložit větší množství než je množství na přepravním zařízení.", "Cannot be unloaded more then exists on transport device.");
            toReturn.Add("Nenalezeno", "Missing");
            toReturn.Add("Není zadána maska.", "Mask not entered.");
            toReturn.Add("Nepodařilo se dohledat expedici k předání.", "Unable to find dispatch to pass.");
            toReturn.Add("Nepodařilo se dohledat zásilku k předání.", "Unable to find shipment to pass.");
            toReturn.Add("Nepodařilo se dohledat nesplněnou položku.", "Unable to trace the unfulfilled item.");
            // The leading asterisk is part of the key, so a lookup has to include it; the English
            // value here has no asterisk.
            toReturn.Add("*Nepodařilo se dohledat osobu příjemce. Doklad nebude realizován.", "Unable to trace the person of the recipient. Document will not be realized.");
            toReturn.Add("Nepodařilo se dohledat umístění.", "Unable to find position.");
            toReturn.Add("Nepodařilo se dohledat zásilku k uzavření.", "Unable to find shipment for closure.");
            toReturn.Add("Nepodařilo se identifikovat sklad dokladu. Bude ponechán původní sklad {0}.", "Failed to identify the stock of document. Will leave the original stock {0}.");
            toReturn.Add("Nepodařilo se jednoznačně dohledat umístění.", "Unable to uniquely find position.");
            toReturn.Add("Nepodařilo se jednoznačně identifikovat uživatele.", "Failed to uniquely identify the user.");
            toReturn.Add("Nepodařilo se navázat novou zásilku.", "Failed to add new shipment.");
            toReturn.Add("Nepodařilo se uložit doklad WMS.", "Failed to save document WMS.");
            toReturn.Add("Nepodařilo se uzavřít zásilku.", "Failed to close the shipment.");
            toReturn.Add("Nepodařilo se založit doklad WMS.", "Failed to create WMS document.");
            toReturn.Add("Nesprávný formát vstupní hodnoty: {0}", "Incorrect format of input values: {0}");
            toReturn.Add("Neznámá pozice", "Unknown position");
            toReturn.Add("Nová verze aplikace je připravena k instalaci. Odhlásit a instalovat?", "New version ready to install. Logoff and install?");
            toReturn.Add("Nová zásilka", "New shipment");
            toReturn.Add("Nové balení", "New packing");
            toReturn.Add("Nové kat. číslo", "New cat. number");
            toReturn.Add("Nový", "New");
            toReturn.Add("Objednávka", "Order");
            toReturn.Add("Odebrat", "Remove");
            toReturn.Add("Odhlásit", "Logoff");
            toReturn.Add("Odhlásit uživatele {0}?", "Logoff user {0}?");
            toReturn.Add("Odkud", "From");
            toReturn.Add("Operace VP", "PO operation");
            toReturn.Add("Operace výrobního příkazu musí být zadána.", "Product order operation must be selected.");
            toReturn.Add("Opravdu naložit všechny položky z pozice {0} na přepravní zařízení?", "Realy load up all items from position {0} to transport device?");
            toReturn.Add("Opravdu přesunout všechny položky z přepravního zařízení?", "Really move all items from transport device?");
            toReturn.Add("Opravdu smazat označené položky?", "Really delete the selected items?");
            toReturn.Add("Opravdu ukončit {0}?", "Really finish {0}?");
            toReturn.Add("*Osoba přijemce nenalezena, přejete si přesto pokračovat?", "Person of recipient not found, do you want to continue anyway?");
            toReturn.Add("Part Number", "Part Number");
            toReturn.Add("Part Number {0} nebyl nalezen.", "Part Number {0} not found.");
            toReturn.Add("Plán", "Plan");
            toReturn.Add("Plánované položky", "Planned items");
            toReturn.Add("Počet kopií", "Number of copies");
            toReturn.Add("Počet kopií musí být kladné číslo.", "The number of copies must be a positive integer.");
            toReturn.Add("Podklad", "Base");
            toReturn.Add("Podkladový doklad není dosud zcela zabalen! Ukončit balení?", "Underlying document is not yet completely packed! End packaging?");
            toReturn.Add("Podle vstupního kódu nebylo nalezeno zboží.", "Unable to find goods by input code.");
            toReturn.Add("Položka: {0}", "Item: {0}");
            toReturn.Add("V.Č.: {0}", "S.N.: {0}");
            toReturn.Add("Osoba příjemce nebyla zadána.", "The recipient was not specified.");
            toReturn.Add("Položky dokl.", "Doc. items");
            toReturn.Add("Položky s výrobními čísly: {0} nelze vyložit. Nejsou na přepravním zařízení!", "Items with serial numbers: {0} cannot be unloaded. They are not on transport device!");
            toReturn.Add("Pořadač zásilek musí být zadán.", "Folder of shipments must be selected.");
            toReturn.Add("Pozice {0}", "Position {0}");
            toReturn.Add("Pozice 1", "Position 1");
            toReturn.Add("Pozice 2", "Position 2");
            toReturn.Add("Pozice je navázána na dokladu wms ve stavu zavedeno.", "Position is bound WMS document in the state introduced.");
            toReturn.Add("Pozice má navázaný skladový doklad ve stavu zavedeno.", "Position is bound stock document in the state introduced.");
            toReturn.Add("Pro novou WMS položku dosud nebyl založen WMS doklad!", "WMS document has not been created!");
            toReturn.Add("Pro šablonu {0} není v konfiguraci funkce {1} definován pořadač.", "For template {0} not defined folder in function {1} configuration.");
            toReturn.Add("Pro výrobní čísla {0} není množství stavem.", "Serial numbers {0} are not in stock.");
            // Placeholders may change order between languages as long as the indices stay the
            // same: the English text puts {1} and {2} before {0}, so for goods "A1", quantity 5
            // and stock 3 it still reads the quantity 5, the stock 3 and then the goods A1.
            toReturn.Add("Pro zboží {0} není zadané množství ({1}) stavem({2}).", "Entered quantity ({1}) is not in stock ({2}) for the goods{0}.");
            toReturn.Add("Pro zvolený doklad není konfiguraci definována funkce pro vychystání.", "For the selected document is not configured function for the picking.");
            toReturn.Add("Profil{0}", "Profile{0}");
            toReturn.Add("Přejete si přidat novou položku?", "Do you wish to add new item?");
            toReturn.Add("Přejete si spustit funkci {0}?", "Do you wish to run function {0}?");
            toReturn.Add("Přejete si spustit funkci pro přesun hned?", "Do you want to run the function to move now?");
            toReturn.Add("Přejete si spustit návaznou funkci nyní?", "Do you want to run a follow-up function now?");
            toReturn.Add("Přepr.zař.", "Transp.dev.");
            toReturn.Add("Přepravní zařízení je prázdné.", "Transport device is empty.");
            toReturn.Add("Přepravní zařízení musí být zadáno!", "Transport device must be selected.");
            toReturn.Add("Přerušit", "Defer");
            toReturn.Add("Přesun", "Move");
            toReturn.Add("Přesunuté položky", "Moved items");
            toReturn.Add("Přesunutou položku již nelze editovat.", "Moved item cannot be edited any more.");
            toReturn.Add("Při zadávání zboží s výrobním číslem musí být počet v základní MJ roven 1. Aktuálně {0}", "When entering goods with serial number, quantity in the MU must equal to 1. Currently {0}");
            toReturn.Add("Přidat/Odebrat", "Add/Remove");
            toReturn.Add("Přihlásit", "Login");
            toReturn.Add("Příjemce musí být zadán.", "Recipient must be entered.");
            toReturn.Add("Příjmová pozice nebyla zadána.", "Income position was not specified.");
            toReturn.Add("Pův. mn.:", "Or. am.:");
            toReturn.Add("Realizovanou položku již nelze editovat.", "Realized item cannot be edited any more.");
            toReturn.Add("Režim celé obrazovky", "Fullscreen mode");
            toReturn.Add("Rozdíl", "Difference");
            toReturn.Add("Rozpoznaný suffix výrobního čísla je příliš dlouhý.", "Recognized suffix of serial number is too long.");
            toReturn.Add("Rozpr.", "W.I.P.");
            toReturn.Add("Ruční párování", "Manual pairing");
            toReturn.Add("Sběr", "Input");
            toReturn.Add("Select pro formulář nevrátil právě jeden (ale {0}) záznam.", "Form select did not return just one (but {0}) records.");
            toReturn.Add("Serverová tiskárna", "Server printer");
            toReturn.Add("Seznam úkolů", "Task list");
            toReturn.Add("Sklad", "Stock");
            toReturn.Add("Smazat", "Delete");
            toReturn.Add("Smaž označené položky", "Delete selected items");
            toReturn.Add("Smaž ozn.", "Delete sel.");
            toReturn.Add("Spustit funkci {0} nad vybranými záznamy?", "Start function {0} on selected records?");
            toReturn.Add("Stornovat", "Remove");
            toReturn.Add("Šarže", "Batch");
            toReturn.Add("Tisk šablony '{0}' proběhl úspěšně.", "Template '{0}' printed successfully.");
            toReturn.Add("Tisk šablony štítků proběhl úspěšně.", "Label template printed successfully.");
            toReturn.Add("Tisk", "Print");
            toReturn.Add("Tisk štítků", "Print labels");
            toReturn.Add("Tisk štítku", "Print label");
            toReturn.Add("Tisk šarže", "Print batch");
            toReturn.Add("Úkoly", "Tasks");
            toReturn.Add("Ukončit a další", "Finish and next");
            toReturn.Add("Ukončit a uzavřít balení", "Finish and close packing");
            toReturn.Add("Ukončit a zavřít zásilku", "Finish and close shipment");
            toReturn.Add("Ukončit při odhlášení", "Terminate with logoff");
            toReturn.Add("Ukončit", "Finish");
            toReturn.Add("Uložit položku jako nenalezenou?", "Save as item not found?");
            toReturn.Add("Upozornění", "Warning");
            toReturn.Add("Útvar musí být zadán.", "Department must be specified.");
            toReturn.Add("Útvar", "Department");
            toReturn.Add("Uvolnit položku z plánu?", "Release the item from the plan?");
            toReturn.Add("Uvolnit", "Release");
            toReturn.Add("Uzavření - {0}", "Closing - {0}");
            toReturn.Add("Uzavření zásilky bylo přerušeno uživatelem.", "Closing the shipment was interrupted by the user.");
            toReturn.Add("Uzavři", "Close");
            toReturn.Add("Uzavřít zásilku {0}?", "Close the shipment {0}?");
            toReturn.Add("Uživ.ID1", "UserID1}");
            toReturn.Add("Uživ.ID2", "UserID2");
            toReturn.Add("Uživatel nemá přiřazen výchozí modul.", "User has assigned no default module.");
            toReturn.Add("Uživatel nemá přiřazen výchozí sklad.", "User has assigned no default stock.");
            toReturn.Add("Uživatel nemá přiřazen žádný modul.", "User has assigned no module.");
            toReturn.Add("Uživatel nemá přiřazen žádný sklad.", "User has assigned no stock.");
            toReturn.Add("Uživatel{0}", "User{0}");
            toReturn.Add("V konfiguraci funkce je navázána funkce, jež podporuje přepravní zařízení!", "The configuration function is established function, which supports transport device!");
            toReturn.Add("V konfiguraci funkce musí být navázána funkce nebo tisková šablona.", "Function on print template must be in function configuration.");
            toReturn.Add("V konfiguraci funkce není definována šablona pro tisk štítků.", "No template for labels defined in function configuration.");
            toReturn.Add("V konfiguraci funkce není navázán pořadač.", "No folder in function configuration.");
            toReturn.Add("V konfiguraci funkce není navázána přehledová šablona.", "No browse template in function configuration.");
            toReturn.Add("Varianta", "G. option");
            toReturn.Add("Verze{0}", "Version{0}");
            toReturn.Add("Vkládání výrobních čísel", "Inserting serial numbers");
            toReturn.Add("Všechny položky dokladu byly načteny v plném množství.", "All document items were entered in the full amount.");
            toReturn.Add("Všechny položky dokladu jsou již plně zabaleny! Chcete skutečně zakládat nové balení?", "All document items are already fully packed! Really to create new packaging?");
            toReturn.Add("Výběr cílové pozice", "Target position selection");
            toReturn.Add("Výběr cílového skladu", "Target stock selection");
            toReturn.Add("Výběr dodavatele", "Supplier selection");
            toReturn.Add("Výběr dokladů", "Documents selection");
            toReturn.Add("Výběr došlé pošty", "Received mail selection");
            toReturn.Add("Výběr druhu přepravy", "Transport type selection");
            toReturn.Add("Výběr expedice", "Dispatch selection");
            toReturn.Add("Výběr implicitního umístění", "Implicit position selection");
            toReturn.Add("Výběr jakosti", "Goods quality selection");
            toReturn.Add("Výběr masky pro {0}", "Mask selection for {0}");
            toReturn.Add("Výběr modulu", "Module selection");
            toReturn.Add("Výběr nákladového kusu", "Load piece selection");
            toReturn.Add("Výběr nákladového okruhu", "Cost circuit selection");
            toReturn.Add("Výběr objednávek", "Orders selection");
            toReturn.Add("Výběr operace výr. příkazu", "Product order operation must be selected.");
            toReturn.Add("Výběr osoby příjemce", "Recipient person selection");
            toReturn.Add("Výběr parametru", "Parameter selection.");
            toReturn.Add("Výběr poptávky", "Order selection");
            toReturn.Add("Výběr pořadače zásilek", "Folder of shipments selection");
            toReturn.Add("Výběr potvrzených objednávek", "Confirmed orders selection");
            toReturn.Add("Výběr pozice", "Position selection");
            toReturn.Add("Výběr přepravního zařízení", "Transport device selection");
            toReturn.Add("Výběr příjemce", "Recipient selection");
            toReturn.Add("Výběr příjemky", "Receipt selection");
            toReturn.Add("Výběr příjmové pozice skladu 2", "Income position of stock 2 selection");
            toReturn.Add("Výběr rezervací", "Reservation selection");
            toReturn.Add("Výběr rozpr. dokladu", "Unfinished document selection");
            toReturn.Add("Výběr skladového dokladu", "Warehouse document selection");
            toReturn.Add("Výběr skladu", "Stock selection");
            toReturn.Add("Výběr skupiny umístění", "Group of positions selection");
            toReturn.Add("Výběr skupiny zboží", "Group of goods selection");
            toReturn.Add("Výběr smluv o zápujčce", "Borrowing contracts selection");
            toReturn.Add("Výběr šarže", "Batch number selection");
            toReturn.Add("Výběr transportního balení", "Transport packaging selection");
            toReturn.Add("Výběr útvaru", "Department selection");
            toReturn.Add("Výběr varianty", "Goods options selection");
            toReturn.Add("Výběr výdejky", "Issue slip selection");
            toReturn.Add("Výběr výdejové pozice", "Dispatch position selection");
            toReturn.Add("Výběr výkresu", "Design selection");
            toReturn.Add("Výběr výrobního čísla", "Serial number selection");
            toReturn.Add("Výběr výrobního příkazu", "Product order selection");
            toReturn.Add("Výběr z existujich dokladů", "Selection from exists documents");
            toReturn.Add("Výběr zakázky", "Job order selection");
            toReturn.Add("Výběr zásilky", "Shipment selection");
            toReturn.Add("Výběr zásilek", "Shipments selection");
            toReturn.Add("Výběr záznamů", "Records selection");
            toReturn.Add("Výběr zboží", "Goods selection");
            toReturn.Add("Výběr zdrojové pozice", "Source position selection");
            toReturn.Add("Výběr zdrojového skladu", "Source stock selection");
            toReturn.Add("Vyber", "Select");
            toReturn.Add("Výběr", "Selection");
            toReturn.Add("Vyberte editační pole pro sejmutí čárového kódu.", "Select input field for scanning barcode.");
            toReturn.Add("Vybrané", "Selected");
            toReturn.Add("Vybrané záznamy musí mít shodnou organizaci.", "Selected records must have the same organization.");
            toReturn.Add("Vybraný doklad nemá navázanou právě jednu výdejovou pozici(vztah 22692). Chcete i přesto pokračovat?", "The selected document is not tied with just one dispatch position (relation 22692). Do you want to continue anyway?");
            toReturn.Add("Výdejky", "Issue slips");
            toReturn.Add("Výdejová pozice musí být zadána!", "Dispatch position must be entered!");
            toReturn.Add("Vylož vše", "Unload all");
            toReturn.Add("Vylož", "Unload");
            toReturn.Add("Vyložit", "Unload");
            toReturn.Add("Výr.Číslo", "Serial No");
            toReturn.Add("Výrobní číslo {0} není stavem.", "Serial number {0} is not on stock.");
            toReturn.Add("Výrobní číslo {0} již v seznamu existuje.", "Serial number {0} already exists in the list.");
            toReturn.Add("Výrobní příkaz musí být zadán.", "Product order must be selected.");
            toReturn.Add("Výr.Příkaz", "Prod.Order");
            toReturn.Add("Vytisknout šablonu {0} na tiskárně {1}?", "Print template {0} on printer {1}?");
            toReturn.Add("Vytvořen plný počet výrobních čísel.", "Created the full number of serial numbers.");
            toReturn.Add("WMS doklad a všechny načtené položky budou smazány. Pokračovat ve stornování dokladu?", "WMS document and all entered items will be deleted. Continue in removing?");
            toReturn.Add("WMS funkce není v aktuálním modulu {0} definována.", "WMS function not defined in actual module {0}.");
            toReturn.Add("Zadaná hodnota není platné číslo.", "Entered value is not valid number.");
            toReturn.Add("{0}: zadaná hodnota se liší od výchozí hodnoty.", "{0}: entered value differs from the default one.");
            toReturn.Add("Zadané hodnoty mají nekorektní formát.", "The entered values have incorrect format.");
            toReturn.Add("Zadané množství je vyšší než jaké zbývá k načtení.", "The entered quantity is greater than what remains to be processed.");
            toReturn.Add("Zadané množství je vyšší než plánované.", "The entered quantity is greater than planned.");
            toReturn.Add("Zadejte heslo pro ukončení.", "Enter the password to exit.");
            toReturn.Add("Zadejte katalogové číslo", "Enter a catalog number");
            toReturn.Add("Zakázka musí být zadána.", "Job order must be specified.");
            toReturn.Add("Zakázka", "Job order");
            toReturn.Add("Založit novou zásilku?", "Create new shipment?");
            toReturn.Add("Záložka s popisem {0} neni dostupná.", "The tab labeled {0} is not available.");
            toReturn.Add("Zápůjčky", "Borrowings");
            toReturn.Add("Zásilka musí být zadána", "Shipment must be selected.");
            toReturn.Add("Zásilka", "Shipment");
            toReturn.Add("Zásilky", "Shipments");
            toReturn.Add("Zásilka {0} již byla jednou přidána.", "Shipment {0} has been added already.");
            toReturn.Add("Zásilka již byla uzavřena a není možné ji měnit!", "Shipment has been closed already and cannot be modified.");
            toReturn.Add("Zboží nebylo dohledáno mezi položkami dokladu.", "The goods not trace the document item.");
            toReturn.Add("Zboží neprošlo řetězcovou kontrolou PartNumberu.", "Goods has not passed PartNumber string control.");
            toReturn.Add("Zboží se nenachází na přepravním zařízení.", "Goods is not on transport device.");
            toReturn.Add("Zboží", "Goods");
            toReturn.Add("Zbývá", "Remain");
            toReturn.Add("Zbývá obj.", "Remain ord.");
            toReturn.Add("Změna modulu", "Module change");
            toReturn.Add("Změna skladu", "Stock change");
            toReturn.Add("Zpět", "Return");
            toReturn.Add("Zprávy", "Messages");
            toReturn.Add("Způsob dopravy na dokladu ({0}) není shodný s dopravou na pořadači zásilky ({1}). Přejete si měnit způsob dopravy na dokladu?", "Transport method on the document ({0}) differs the one of shipment folder ({1}). Do you want to change transport method on the document?");
            toReturn.Add("Zrušit", "Cancel");

            // The caller receives a dictionary it can change without affecting later calls, since
            // each call builds a new one.
            return toReturn;
        }

        #region Static action Methods

        /// <summary>
        /// Asks the device notifier for a notification of duration 100 with two flags read from the
        /// bits of Cache.Beep: bit 0x1 sets the first flag and bit 0x2 the second. With Cache.Beep
        /// = 3 both flags are true, with 2 only the second, and with 0 the call is still made with
        /// both false. When MobileDevice.Notification is null nothing happens, so this is harmless
        /// on a device without a notifier.
        /// </summary>
        public static void Beep()
        {
            if (MobileDevice.Notification != null)
                MobileDevice.Notification.AsyncNotify(100, 
                    ((Cache.Beep & 0x1) > 0), ((Cache.Beep & 0x2) > 0));
        }

        /// <summary>
        /// Same scheme as Beep but with duration 2000 and the bits of Cache.Ring: Cache.Ring = 1
        /// sets only the first flag, 2 only the second. Nothing happens when
        /// MobileDevice.Notification is null.
        /// </summary>
        public static void Ring()
        {
            if (MobileDevice.Notification != null)
                MobileDevice.Notification.AsyncNotify(2000,
                    ((Cache.Ring & 0x1) > 0), ((Cache.Ring & 0x2) > 0));
        }

        public static void WriteEx(Exception ex, Base.Trace.TraceScope scope)
        {
            Type exType = ex.GetType();
            if (exType == typeof(FFunction.FSilentException))
                return;
        }

        /// <summary>
        /// Extension form that uses the exception's own Message as the text shown to the user, so a
        /// caller can write ex.CatchEx(). A call such as Globals.CatchEx(ex, null) also binds here,
        /// because the other overload needs a third argument.
        /// </summary>
        public static void CatchEx(this Exception ex, Base.Trace.TraceScope scope = null)
        {
            CatchEx(ex, scope, ex.Message);
        }

        public static void CatchEx(Exception ex, Base.Trace.TraceScope scope, string message)
        {
            // The check compares the exact runtime type, not "is", so only FSilentException itself
            // is swallowed without any log or dialog; a type derived from it would be reported
            // like any other error. This is what lets the FSilentException from
            // VyberVydejovePozice pass quietly when it reaches this handler.
            Type exType = ex.GetType();

            if (exType == typeof(FFunction.FSilentException))
                return;

            // Defaults: the caller's message as the short text and ex.ToString(), which includes
            // the type, message and stack trace, as the detail.
            string messageFromEx = message;
            string additionalInformation = ex.ToString();

            // For a server-side XML error the exception's Text replaces the caller's message even
            // when one was passed, and the server's Detail is appended under its own header after
            // the stack trace.
            if (exType == typeof(XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException))
            {
                // Chybová zpráva z databáze
                messageFromEx = ((XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException)ex).Text;
                // Další informace ze serveru o chybě - database trace
                additionalInformation = additionalInformation + "\r\n\r\nXML data detail:\r\n" +
                                        ((XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException)ex).Detail;
            }

            // The audit log gets the short text and the detail joined by a line break; only after
            // that is the dialog shown with the two parts kept separate.
            Auditlog.AddToAuditlog(messageFromEx + "\r\n" + additionalInformation);
            Base.Message.DetailError(messageFromEx, additionalInformation);
        }

        /// <summary>
        /// Vykonání funkce Převzít úkol
        /// </summary>
        /// <param name="ukol"></param>
        public static void PrevzetiUkolu(int ukol)
        {
            // Takes over the given WMS task and opens the module function that should handle it.
            // The first call sends the task as subject and the logged-in user as "operator"; the
            // same pair of identifiers is used again further down without "operator".
            XmlCommunicator.XMLRunArgs args = 
                new XmlCommunicator.XMLRunArgs(22899, 22342);
            args.SubjectID.Add(ukol);
            args.Parametry.Add("operator", Cache.UserId);

            XmlCommunicator.XmlResult result;
            XML.RunFunction(args, out result);

            // If the call does not succeed or returns no output table, the method returns without
            // opening anything and without touching the current stock. On success the output must
            // contain at least one row, because the first row is read unguarded.
            if (result.STATE == XmlCommunicator.XmlResult.ResultState.Success && result.OutputParams != null)
            {
                DataTable tablePar = result.OutputParams;

                // The first output row gives the stock, the underlying document and the WMS
                // function number; Convert.ToInt32 throws on DBNull, so these columns must carry
                // values.
                int sklad = Convert.ToInt32(tablePar.Rows[0]["sklad"]);
                int doklPod = Convert.ToInt32(tablePar.Rows[0]["podklad"]);
                int wmsFunkce = Convert.ToInt32(tablePar.Rows[0]["wms_funkce"]);

                bool success = false;
                // success is reassigned for each function in Cache.ModulFIs, so after the loop it
                // is true only when the loop ended through break. For example, with module
                // functions 5 and 8 and wmsFunkce 8, the second one matches and the loop stops;
                // with an empty list success stays false and the exception below is thrown.
                foreach (FFunction.FunctionInfo finfo in Cache.ModulFIs)
                {
                    success = finfo.Funkce == wmsFunkce;
                    if (success)
                    {
                        // Změna skladu
                        int sklad2 = Cache.Sklad;
                        string skladRefer2 = Cache.SkladRefer;
                        try
                        {
                            // Switches to the task's stock taken from the first row. sklad_refer
                            // is converted through object.ToString, so a DBNull there becomes an
                            // empty string instead of throwing.
                            FModul.ZmenaSkladu(Convert.ToInt32(tablePar.Rows[0]["sklad"]), ((object)tablePar.Rows[0]["sklad_refer"]).ToString());

                            // HT_KEY_PODKLAD is added only for a positive document number, so a
                            // zero or negative value leaves the key out entirely;
                            // findInProcessDocuments is passed as false on every call.
                            Hashtable newPar = new Hashtable();
                            if (doklPod > 0)
                                 newPar.Add("HT_KEY_PODKLAD", doklPod);
                            newPar.Add("findInProcessDocuments", false);
                            // If the opened function throws, the finally block still runs, so the
                            // stock is restored and the exception continues to the caller.
                            FModul.MenuAction(finfo, newPar);
                        }
                        finally
                        {
                            // Součástí akce byla změna skladu. Musí se nastavit zpět.
                            if (!Retrieved("ukol_wms_doklad", "ukol", ukol))
                            {
                                // When the "ukol_wms_doklad" lookup finds no row for this task,
                                // the same XML function is run again with the task as subject but
                                // without "operator". Its result overwrites result and is not
                                // checked.
                                args = new XmlCommunicator.XMLRunArgs(22899, 22342);
                                args.SubjectID.Add(ukol);

                                XML.RunFunction(args, out result);
                            }

                            // Restores the stock saved before the switch. This happens after the
                            // possible second XML call, so that call still runs while the task's
                            // stock is active.
                            FModul.ZmenaSkladu(sklad2, skladRefer2);
                        }
                        // Stops at the first matching function, so only one function is opened
                        // even if several share the number.
                        break;
                    }
                }

                // Thrown when the task's function is missing from the current module; the module
                // name fills {0}, and the text matches a key in the translation table.
                if (!success)
                    throw new FFunction.FFunctionException("WMS funkce není v aktuálním modulu {0} definována.", Cache.ModulName);
            }
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Funkce na zpracování obecných vychystávacích WMS funkcí.
        /// </summary>
        /// <returns>Číslo místa které se má použít.</returns>
        public static int RetrieveMisto(string input, UserDataParams parametry = null)
        {
            // Turns a scanned or typed position reference into its subject number through the
            // "retrieve_umisteni" source, returning 0 when that fails. parametry may be null and
            // is handed to Retrieve as it is.
            int cislo = 0;
            Retrieve rtr = new Retrieve("retrieve_umisteni", parametry);
            rtr.AddParameter("misto_refer", input);

            DataTable dtRetrieve = rtr.RetrieveDT();

            // Exactly one row gives the number, with 0 if the cell does not convert. No row
            // reports "not found", and two or more rows report "not unique". For example, a
            // reference that matches two positions shows the second message and returns 0. Callers
            // must treat 0 as failure, since the message does not stop execution here.
            if (dtRetrieve.Rows.Count == 1)
                cislo = Others.ConvertToInt(dtRetrieve.Rows[0]["cislo_subjektu"], 0);
            else if (dtRetrieve.Rows.Count < 1)
                Message.Error("Nepodařilo se dohledat umístění.");
            else
                Message.Error("Nepodařilo se jednoznačně dohledat umístění.");

            return cislo;
        }

        /// <summary>
        /// Obecná metoda, která načte odpovídající místo a vrátí jeho refernci.
        /// </summary>
        /// <param name="nadpis">Nadpis formuláře</param>
        /// <param name="reference">reference vybrané pozice pro label</param>
        /// <returns></returns>
        public static int VyberPozice(string nadpis, out string reference, UserDataParams parametry = null)
        {
            // reference is set to an empty string before the try block, so the out parameter is
            // assigned even when an exception is caught and 0 is returned.
            int pozice = 0;
            reference = "";

            try
            {
                // Bar code reading is enabled so a scanned label can drive the pick dialog for the
                // "get_umisteni" source.
                FSelect.Config cnfg = new FSelect.Config("get_umisteni", FSelect.ButtonsEnum.OkStorno, parametry, true, true);
                cnfg.Nadpis = nadpis;
                cnfg.AllowBarCodeRead = true;

                using (FSelect f = new FSelect(cnfg))
                {
                    // The reference is read from column 1 of the selected row only when a positive
                    // number came back and a row is selected, so the data source must keep the
                    // reference text at that index.
                    pozice = f.GetIntValue;
                    if ((pozice > 0) && (f.SelectedRow != null))
                        reference = f.SelectedRow[1].ToString();
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported through CatchEx and the method falls through to return
                // 0; an FSilentException gives 0 with no message.
                Globals.CatchEx(ex, null);
            }

            return pozice;
        }

        /// <summary>
        /// Fills the stock, extra and locked quantities for the breakdown described by sda. The
        /// lookup receives the source, stock, position, variant, job order, expiry, batch and
        /// serial number; MjSpecial, Jakost, UzId1, UzId2 and the unit price are not sent, so they
        /// do not narrow the result.
        /// </summary>
        public static void MnozstviNaRozpadu(Rozpad sda, out MnozstviRozpad mnozstvi)
        {
            // Pokud se bere rozpad za celou pozici, stačí místo, sklad a zboží
            Retrieve rtr = new Retrieve("mnozstvi_rozpad");
            rtr.AddParameter("zdroj", sda.Zdroj);
            rtr.AddParameter("sklad", sda.Sklad);
            rtr.AddParameter("misto", sda.Umisteni);
            rtr.AddParameter("varianta", sda.VariantaZbozi);
            rtr.AddParameter("obchodni_pripad", sda.ObchodniPripad);
            rtr.AddParameter("exspirace", sda.Exspirace);
            // An empty or null batch or serial number is sent as the literal text "???" rather
            // than as an empty value.
            rtr.AddParameter("sarze", string.IsNullOrEmpty(sda.VyrobniSarze) ? "???" : sda.VyrobniSarze);
            rtr.AddParameter("vyrobni_cislo", string.IsNullOrEmpty(sda.VyrobniCislo) ? "???" : sda.VyrobniCislo);

            DataTable dtRetrieve = rtr.RetrieveDT();

            // No row, or a first column equal to 0, sets all three quantities to zero. Both
            // branches assign every field of the struct, which C# requires for an out parameter.
            // The first column goes through Convert.ToInt32, so it must not be DBNull when a row
            // is returned.
            if ((dtRetrieve.Rows.Count == 0) || (Convert.ToInt32(dtRetrieve.Rows[0][0]) == 0))
                mnozstvi.Stavem = mnozstvi.Navic = mnozstvi.Zamceno = 0;
            else
            {
                // The three quantities fall back to 0 when their cell does not convert.
                mnozstvi.Stavem = Others.ConvertToDecimal(dtRetrieve.Rows[0]["stavem"], 0);
                mnozstvi.Navic = Others.ConvertToDecimal(dtRetrieve.Rows[0]["navic"], 0);
                mnozstvi.Zamceno = Others.ConvertToDecimal(dtRetrieve.Rows[0]["zamceno"], 0);
            }
        }
        /// <summary>
        /// Metoda dohledá zdroj dle vstupního kódu (libovolný identifikátor zboží, nebo EAN) a vráti jej spoelu se zbožím a jejich reference
        /// </summary>
        /// <param name="input">vstupní kód</param>
        /// <param name="codeType">typ čárového kódu</param>
        /// <param name="fFunction">Reference na konkrétní funkci, vyhleda info o ni a přidá dimenze</param>
        /// <param name="zbozi">výstupní zboží</param>
        /// <param name="referenceZbozi">výstupní reference zboží</param>
        /// <param name="referenceZdroje">výstupní reference zdroje</param>
        /// <param name="par">Parametry, pro výběr konkrétního skladu pokud je na datovém terminálu jeden, standardně bere z Cache.Sklad</param>
        /// <returns></returns>
        public static int GetZdroj(string input, BarCodeTypes codeType, FFunction fFunction, 
                                    out int zbozi, out string referenceZbozi, out string referenceZdroje,
                                    UserDataParams par)
        {
            // Finds a goods source from input text, shows a goods pick dialog and returns the
            // chosen source number together with the goods number and both references.
            int zdroj = 0;                                   
            referenceZbozi = string.Empty;
            referenceZdroje = string.Empty;

            // Cache.BcParser is one shared parser: Parse stores the parsed result and
            // GetWMSattribute reads the goods part of it straight away, which becomes the preset
            // search text of the dialog. A second Parse elsewhere between these two calls would
            // change what is read.
            Cache.BcParser.Parse(input, codeType);
            string reference = Cache.BcParser.GetWMSattribute(FFunction.WMSTextBoxesEnum.zbozi, true);

            FSelect.Config config = new FSelect.Config("get_zdroj_zbozi", FSelect.ButtonsEnum.OkStorno, par);
            config.Reference = reference;
            config.AllowBarCodeRead = true;
            config.Dimension = FFunction.WMSTextBoxesEnum.zbozi;
            config.Nadpis = Message.GetMessage("Výběr zboží");
            // The WMS function number is added to the dialog's parameters, so fFunction and its
            // Finfo must not be null.
            config.ConfigXmlRun.UserDataParams.AddParameter("funkceWMS", fFunction.Finfo.Funkce);

            using (FSelect f = new FSelect(config))
            {
                zdroj = f.GetIntValue;
      
                // A nonzero source gives uppercase references from columns 1 (source) and 2
                // (goods) and the goods number from the "_zbozi" column, e.g. "abc-1" becomes
                // "ABC-1". A zero source throws, and the throw is what satisfies the definite
                // assignment of zbozi on that path.
                if (zdroj != 0 )
                {
                    referenceZdroje = f.SelectedRow[1].ToString().ToUpper();
                    referenceZbozi = f.SelectedRow[2].ToString().ToUpper();
                    zbozi = Others.ConvertToInt(f.SelectedRow["_zbozi"], 0);            
                }
                else
                    throw new FFunction.FFunctionException("Podle vstupního kódu nebylo nalezeno zboží.");
            }

            return zdroj;
        }

        /// <summary>
        /// Metoda vrátí informace související se zbožím dle vstupních parametrů.
        /// </summary>
        public static void GetZboziInfo(int zbozi, int zdroj, 
                                        TypMerneJednotky typMj, out ZboziInfoArgs zia,
                                        string typPolozky, int wmsFunkce)
        {
            // Short form with no object, no item subject, no coupled document, no WMS document and
            // no position, using the current Cache.Sklad; the table of extra columns is discarded.
            System.Data.DataTable unneededinfo;

            GetZboziInfo(zbozi, zdroj, 0, typMj, out zia, typPolozky, wmsFunkce, 0, "", 0, Cache.Sklad, 0, out unneededinfo);
        }

        /// <summary>
        /// Metoda vrátí informace o zboží. STRUCT
        /// 
        /// </summary>
        public static void GetZboziInfo(int zbozi, int zdroj, int objekt,
                                        TypMerneJednotky typMj, out ZboziInfoArgs zia,
                                        string typPolozky, int wmsFunkce,
                                        int nonsubjekt, string coupleDoklad, int wmsDoklad,
                                        int sklad, int misto, out DataTable extInfo)
        {
            // zia starts as a fresh struct, so after a failed call the caller gets zeros and
            // nulls, e.g. CisloSubjektu 0.
            zia = new ZboziInfoArgs();
            // The enum's integer value is what is sent as "typMJ": Prodejni and Odberatelska both
            // give "2", and Mt, Skladova and Zakladni all give "0".
            int typ = (int)typMj;

            XmlCommunicator.XMLRunArgs args = 
                new XmlCommunicator.XMLRunArgs(22679, 22265);
            // The item is added as subject only when nonsubjekt is positive; 0 sends no subject at
            // all.
            if (nonsubjekt > 0)
                args.SubjectID.Add(nonsubjekt);

            // Every number is sent as text via ToString, e.g. sklad 12 as "12"; typPolozky and
            // coupleDoklad are passed through unchanged.
            args.Parametry.Add("zbozi", zbozi.ToString());
            args.Parametry.Add("zdroj", zdroj.ToString());
            args.Parametry.Add("sklad", sklad.ToString());
            args.Parametry.Add("objekt", objekt.ToString());
            args.Parametry.Add("typMJ", typ.ToString());
            args.Parametry.Add("typ_polozky", typPolozky); //P - příjem, V - výdej, Z - zápůjčka, L - přímá
            args.Parametry.Add("couple_podklad", coupleDoklad);
            args.Parametry.Add("wms_doklad", wmsDoklad.ToString());
            args.Parametry.Add("funkce_wms", wmsFunkce.ToString());
            args.Parametry.Add("misto", misto.ToString());

            XmlCommunicator.XmlResult XMLResult;
            XML.RunFunction(args, out XMLResult);

            // extInfo starts as an empty table so the column pruning below also runs after a
            // failed call and ends with null.
            extInfo = new DataTable();
            string desCena;

            if (XMLResult.STATE == XmlCommunicator.XmlResult.ResultState.Success && XMLResult.OutputParams != null)
            {
                extInfo = XMLResult.OutputParams; // obsahuje jen jeden řádek

                // Fields read with Convert.ToInt32 require their column to exist and hold a value,
                // since the DataRow indexer throws on a missing column and Convert rejects DBNull;
                // the fields read through Others.ConvertToInt pass a fallback of 0.
                zia.CisloSubjektu = Convert.ToInt32(extInfo.Rows[0]["zdroj"]);
                zia.Reference = Convert.ToString(extInfo.Rows[0]["zdroj_refer"]);
                zia.Nazev = Convert.ToString(extInfo.Rows[0]["zdroj_nazev"]);
                // The combined label is the reference and the name joined by " - ", e.g. "A100 -
                // Bolt".
                zia.ReferNazev = zia.Reference + " - " + zia.Nazev;
                zia.TypKmenKarta = Convert.ToString(extInfo.Rows[0]["typ_kmen_karta"]);
                zia.SledovatVyrobniCislo = Convert.ToString(extInfo.Rows[0]["sledovat_vyrobek"]);
                zia.SledovatVyrobniSarzi = Convert.ToString(extInfo.Rows[0]["sledovat_sarze"]);
                zia.SledovatMJSpecial = Convert.ToString(extInfo.Rows[0]["sledovat_mj_special"]);
                zia.SledovatVariantu = Convert.ToString(extInfo.Rows[0]["sledovat_varianta_zbozi"]);
                zia.SledovatExpiraci = Convert.ToString(extInfo.Rows[0]["sledovat_exspirace"]);
                zia.SledovatJakost = Convert.ToString(extInfo.Rows[0]["sledovat_jakost"]);
                zia.SledovatCenuZaJednotku = Convert.ToString(extInfo.Rows[0]["sledovat_rozpad_cena_jedn"]);
                zia.SledovatUzId1 = Convert.ToString(extInfo.Rows[0]["sledovat_uz_id1"]);
                zia.SledovatUzId2 = Convert.ToString(extInfo.Rows[0]["sledovat_uz_id2"]);
                zia.SledovatString1 = Convert.ToString(extInfo.Rows[0]["sledovat_string_1"]);
                zia.SledovatString2 = Convert.ToString(extInfo.Rows[0]["sledovat_string_2"]);
                zia.SledovatJakost = Convert.ToString(extInfo.Rows[0]["sledovat_jakost"]);
                zia.SledovatUmisteni = Convert.ToString(extInfo.Rows[0]["sledovat_umisteni"]);
                zia.SledovatZakazku = Convert.ToString(extInfo.Rows[0]["sledovat_obchodni_pripad"]);
                zia.PovinneVyrobniCislo = Convert.ToString(extInfo.Rows[0]["povin_dim_vyrobek"]);
                zia.PovinneVyrobniSarze = Convert.ToString(extInfo.Rows[0]["povin_dim_sarze"]);
                zia.PovinneMJSpecial = Convert.ToString(extInfo.Rows[0]["povin_dim_mj_special"]);
                zia.PovinnaVarianta = Convert.ToString(extInfo.Rows[0]["povin_dim_varianta_zbozi"]);
                zia.PovinnaZakazka = Convert.ToString(extInfo.Rows[0]["povin_dim_obchodni_pripad"]);
                zia.PovinnaExpirace = Convert.ToString(extInfo.Rows[0]["povin_dim_exspirace"]);
                zia.PovinnaJakost = Convert.ToString(extInfo.Rows[0]["povin_dim_jakost"]);
                zia.PovinnaCenaZaJednotku = Convert.ToString(extInfo.Rows[0]["povin_dim_rozpad_cena_jedn"]);
                zia.PovinneUzId1 = Convert.ToString(extInfo.Rows[0]["povin_dim_uz_id1"]);
                zia.PovinneUzId2 = Convert.ToString(extInfo.Rows[0]["povin_dim_uz_id2"]);
                zia.PovinneUmisteni = Convert.ToString(extInfo.Rows[0]["povin_dim_umisteni"]);
                zia.PovinnaZakazka = Convert.ToString(extInfo.Rows[0]["povin_dim_obchodni_pripad"]);
                zia.VyrobniCisloDodavatel = Convert.ToString(extInfo.Rows[0]["vyrobni_cislo_od_dodavatele"]);
                zia.SarzeDodavatel = Convert.ToString(extInfo.Rows[0]["sarze_od_dodavatele"]);
                zia.SarzeSledovatExpiraci = Convert.ToString(extInfo.Rows[0]["sarze_sledovat_exspiraci"]);
                zia.SarzeSledovatDatumVyroby = Convert.ToString(extInfo.Rows[0]["sarze_sledovat_datum_vyroby"]);
                zia.FifoSarze = Convert.ToString(extInfo.Rows[0]["fifo_sarze"]);
                // A conversion factor of 0 is replaced with 1, so quantities multiplied by it keep
                // their value; Delitelnost then turns 5 units into 5 base units instead of 0.
                zia.PrepocetMj = Others.ConvertToDecimal(extInfo.Rows[0]["prepocet_mj"]);
                if(zia.PrepocetMj == 0)
                    zia.PrepocetMj = 1;
                zia.Delitel = Others.ConvertToDecimal(extInfo.Rows[0]["delitel"]);
                zia.MernaJednotka = Convert.ToInt32(extInfo.Rows[0]["merna_jednotka"]);
                zia.MernaJednotkaRefer = Convert.ToString(extInfo.Rows[0]["merna_jednotka_refer"]);
                zia.MjZaklad = Convert.ToInt32(extInfo.Rows[0]["mj_zaklad"]);
                zia.MjZakladRefer = Convert.ToString(extInfo.Rows[0]["mj_zaklad_refer"]);
                zia.PodkladObjekt = Convert.ToInt32(extInfo.Rows[0]["podklad_objekt"]);
                // The special unit of measure starts out equal to the item's unit of measure;
                // callers can override it later.
                zia.MJSpecial = zia.MernaJednotka;
                zia.MJSpecialRefer = zia.MernaJednotkaRefer;
                zia.UmisteniDef = Convert.ToInt32(extInfo.Rows[0]["umisteni_def"]);
                zia.UmisteniReferDef = Convert.ToString(extInfo.Rows[0]["umisteni_refer_def"]);
                zia.Umisteni2Def = Convert.ToInt32(extInfo.Rows[0]["umisteni2_def"]);
                zia.Umisteni2ReferDef = Convert.ToString(extInfo.Rows[0]["umisteni2_refer_def"]);
                zia.VyrobniCisloDef = Convert.ToInt32(extInfo.Rows[0]["vyrobni_cislo_def"]);
                zia.VyrobniCisloReferDef = Convert.ToString(extInfo.Rows[0]["vyrobni_cislo_refer_def"]);
                zia.SarzeDef = Convert.ToInt32(extInfo.Rows[0]["sarze_def"]);
                zia.SarzeReferDef = Convert.ToString(extInfo.Rows[0]["sarze_refer_def"]);
                zia.SarzeNote = Convert.ToString(extInfo.Rows[0]["sarze_note"]);
                // The default expiry and production date are read only when the column exists and
                // is not null; otherwise they keep the struct's default value.
                if (extInfo.Columns.Contains("exspirace_def") && !extInfo.Rows[0].IsNull("exspirace_def")) zia.ExpiraceDef = Others.ConvertToDateTime(extInfo.Rows[0]["exspirace_def"].ToString());
                if (extInfo.Columns.Contains("datum_vyroby_def") && !extInfo.Rows[0].IsNull("datum_vyroby_def")) zia.DatumVyrobyDef = Others.ConvertToDateTime(extInfo.Rows[0]["datum_vyroby_def"].ToString());
                zia.VariantaDef = Convert.ToInt32(extInfo.Rows[0]["varianta_def"]);
                zia.VariantaReferDef = Convert.ToString(extInfo.Rows[0]["varianta_refer_def"]);
                zia.JakostDef = Convert.ToInt32(extInfo.Rows[0]["jakost_def"]);
                zia.JakostReferDef = Convert.ToString(extInfo.Rows[0]["jakost_refer_def"]);
                zia.ZakazkaDef = Convert.ToInt32(extInfo.Rows[0]["obchodni_pripad_def"]);
                zia.ZakazkaReferDef = Convert.ToString(extInfo.Rows[0]["obchodni_pripad_refer_def"]);
                zia.UtvarDef = Convert.ToInt32(extInfo.Rows[0]["utvar_def"]);
                zia.UtvarReferDef = Convert.ToString(extInfo.Rows[0]["utvar_refer_def"]);
                zia.UzID1Def = Others.ConvertToInt(extInfo.Rows[0]["uz_id1_def"], 0);
                zia.UzID1ReferDef = Convert.ToString(extInfo.Rows[0]["uz_id1_refer_def"]);
                zia.UzID2ReferDef = Convert.ToString(extInfo.Rows[0]["uz_id2_def"]);
                zia.String1Def = Convert.ToString(extInfo.Rows[0]["string_1_def"]);
                zia.String2Def = Convert.ToString(extInfo.Rows[0]["string_2_def"]);
                // PocetJednotkaDef stays at its null default unless the column has a value, so
                // callers can tell "no default quantity" apart from a default of zero.
                if (!extInfo.Rows[0].IsNull("pocet_jednotka_def"))
                    zia.PocetJednotkaDef = (SqlDecimal)Others.ConvertToDecimal(extInfo.Rows[0]["pocet_jednotka_def"]);
                // The unit price goes through DecimalOn2Digits as text; an empty result leaves
                // CenaJednotkaDef at 0 instead of parsing an empty string.
                desCena = FFunction.DecimalOn2Digits(extInfo.Rows[0]["cena_jedn_def"]);
                if (!string.IsNullOrEmpty(desCena))
                    zia.CenaJednotkaDef = Others.ConvertToDecimal(desCena);
                zia.Umisteni1 = Convert.ToInt32(extInfo.Rows[0]["umisteni1"]);
                zia.Umisteni1Refer = Convert.ToString(extInfo.Rows[0]["umisteni1_refer"]);
                zia.VyrobniCislo = Convert.ToInt32(extInfo.Rows[0]["vyrobni_cislo"]);
                zia.VyrobniCisloRefer = Convert.ToString(extInfo.Rows[0]["vyrobni_cislo_refer"]);
                zia.Sarze = Convert.ToInt32(extInfo.Rows[0]["sarze"]);
                zia.SarzeRefer = Convert.ToString(extInfo.Rows[0]["sarze_refer"]);
                zia.Umisteni2 = Convert.ToInt32(extInfo.Rows[0]["umisteni2"]);
                zia.Umisteni2Refer = Convert.ToString(extInfo.Rows[0]["umisteni2_refer"]);
                zia.PocetJednotka = Others.ConvertToDecimal(extInfo.Rows[0]["pocet_jednotka"]);
                zia.PocetPlan = Others.ConvertToDecimal(extInfo.Rows[0]["pocet_plan"]);
                // Expiry and production date are set only when present, so a null column leaves
                // the default.
                if(!extInfo.Rows[0].IsNull("exspirace")) zia.Expirace = Others.ConvertToDateTime(extInfo.Rows[0]["exspirace"].ToString());
                if (!extInfo.Rows[0].IsNull("datum_vyroby")) zia.DatumVyroby = Others.ConvertToDateTime(extInfo.Rows[0]["datum_vyroby"].ToString());
                zia.Varianta = Convert.ToInt32(extInfo.Rows[0]["varianta"]);
                zia.VariantaRefer = Convert.ToString(extInfo.Rows[0]["varianta_refer"]);
                zia.Jakost = Convert.ToInt32(extInfo.Rows[0]["jakost"]);
                zia.JakostRefer = Convert.ToString(extInfo.Rows[0]["jakost_refer"]);
                zia.Zakazka = Convert.ToInt32(extInfo.Rows[0]["obchodni_pripad"]);
                zia.ZakazkaRefer = Convert.ToString(extInfo.Rows[0]["obchodni_pripad_refer"]);
                zia.Utvar = Convert.ToInt32(extInfo.Rows[0]["utvar"]);
                zia.UtvarRefer = Convert.ToString(extInfo.Rows[0]["utvar_refer"]);
                zia.NakladovyOkruh = Convert.ToInt32(extInfo.Rows[0]["nakladovy_okruh"]);
                zia.NakladovyOkruhRefer = Convert.ToString(extInfo.Rows[0]["nakladovy_okruh_refer"]);
                zia.UzID1 = Convert.ToInt32(extInfo.Rows[0]["uz_id1"]);
                zia.UzID1Refer = Convert.ToString(extInfo.Rows[0]["uz_id1_refer"]);
                zia.UzID2Refer = Convert.ToString(extInfo.Rows[0]["uz_id2"]);
                zia.String1 = Convert.ToString(extInfo.Rows[0]["string_1"]);
                zia.String2 = Convert.ToString(extInfo.Rows[0]["string_2"]);
                zia.Umisteni1Kardex = Convert.ToString(extInfo.Rows[0]["umisteni1_kardex"]);
                zia.Umisteni2Kardex = Convert.ToString(extInfo.Rows[0]["umisteni2_kardex"]);
                zia.SkladPolozka = Others.ConvertToInt(extInfo.Rows[0]["sklad_polozka"], 0);

                // Same two-step handling for the current unit price: an empty text leaves
                // CenaJednotka at 0.
                desCena = FFunction.DecimalOn2Digits(extInfo.Rows[0]["cena_jedn"]);
                if (!string.IsNullOrEmpty(desCena))
                    zia.CenaJednotka = Others.ConvertToDecimal(desCena);

                zia.VyrobniPrikaz = Convert.ToInt32(extInfo.Rows[0]["vyrobni_prikaz"]);
                zia.VyrobniPrikazRefer = Convert.ToString(extInfo.Rows[0]["vyrobni_prikaz_refer"]);
                zia.OperaceVP = Convert.ToInt32(extInfo.Rows[0]["operace_vp"]);
                zia.OperaceVPRefer = Convert.ToString(extInfo.Rows[0]["operace_vp_refer"]);
                zia.KatalogoveCislo = Others.ConvertToInt(extInfo.Rows[0]["katalogove_cislo"], 0);
                zia.KatalogoveCisloRefer = Convert.ToString(extInfo.Rows[0]["katalogove_cislo_refer"]);
                zia.Baleni = Others.ConvertToInt(extInfo.Rows[0]["baleni"], 0);
                zia.BaleniRefer = Convert.ToString(extInfo.Rows[0]["baleni_refer"]);
                zia.Podklad = Convert.ToInt32(extInfo.Rows[0]["podklad"]);
                zia.PodkladRefer = Convert.ToString(extInfo.Rows[0]["podklad_refer"]);
                zia.StavWmsPolozky = Convert.ToString(extInfo.Rows[0]["stav_wms_polozky"]);
            }

            // Remove non-relevant cols
            DataColumn[] cols = new DataColumn[extInfo.Columns.Count];
            // The columns are copied to an array first, because removing from extInfo.Columns
            // while enumerating that same collection would throw InvalidOperationException.
            extInfo.Columns.CopyTo(cols, 0);

            foreach(DataColumn col in cols)
            {
                // Keeps only columns whose names start with "ext_" (case-sensitive): with columns
                // zdroj, ext_barva and ext_vaha, only ext_barva and ext_vaha remain, and the
                // caller receives the one row with just those values.
                if(!col.ColumnName.StartsWith("ext_"))
                {
                    extInfo.Columns.Remove(col.ColumnName);
                }
            }

            // With no "ext_" column left, which includes every failed call, the table is disposed
            // and null is returned, so callers must check extInfo for null before using it.
            if(extInfo.Columns.Count == 0)
            {
                extInfo.Dispose();
                extInfo = null;
            }
        }


        /// <summary>
        /// Výběr skladu 2
        /// </summary>
        /// <returns></returns>
        public static int VyberSkladu2()
        {
            // Convenience form that discards the chosen stock's reference.
            string reference;
            return VyberSkladu2(out reference);
        }

        /// <summary>
        /// Výběr Skladu 2
        /// </summary>
        /// <param name="refer"></param>
        /// <returns></returns>
        public static int VyberSkladu2(out string refer)
        {
            int sklad = 0;

            // Picks a stock from the "sklad2" source; the returned number is whatever the dialog's
            // GetIntValue reports, including after a cancel.
            FSelect.Config cfg = new FSelect.Config("sklad2", FSelect.ButtonsEnum.OkStorno, true, true, Message.GetMessage("Výběr cílového skladu"));

            using (FSelect f = new FSelect(cfg))
            {
                sklad = f.GetIntValue;
                // A cancel that leaves no selected row gives an empty reference.
                refer = (f.SelectedRow != null) ? f.SelectedRow[1].ToString() : "";
            }

            return sklad;
        }

        /// <summary>
        /// Výběr Skladu
        /// </summary>
        /// <param name="refer"></param>
        /// <returns></returns>
        public static int VyberSkladu(out string refer)
        {
            int sklad = 0;

            // Same as VyberSkladu2 but with the "sklad" source and the source-stock title.
            FSelect.Config cfg = new FSelect.Config("sklad", FSelect.ButtonsEnum.OkStorno, true, true, Message.GetMessage("Výběr zdrojového skladu"));

            using (FSelect f = new FSelect(cfg))
            {
                sklad = f.GetIntValue;
                // A cancel that leaves no selected row gives an empty reference here as well.
                refer = (f.SelectedRow != null) ? f.SelectedRow[1].ToString() : "";
            }

            return sklad;
        }


        /// <summary>
        /// Picks a transport packaging for an optional recipient; novy swaps the OK button set for
        /// one that offers creating a new record.
        /// </summary>
        public static int VyberTransportnibaleni(int prijemce, string typ_baleni, bool novy)
        {
            int baleni = 0;

            FSelect.Config config = new FSelect.Config("tr_baleni", novy ? FSelect.ButtonsEnum.StornoNew : FSelect.ButtonsEnum.OkStorno);

            // AlwaysShowDialog is false here, unlike in VyberZasilky, which sets it to true.
            config.AlwaysShowDialog = false;
            config.AllowBarCodeRead = true;
            config.Nadpis = Message.GetMessage("Výběr transportního balení");

            // A null or empty packaging type is replaced with "V" before it is sent, so the
            // "typ_baleni" filter is set on every call.
            if (String.IsNullOrEmpty(typ_baleni))
                typ_baleni = "V";

            // A recipient of 0 sends no "prijemce" filter rather than a filter on 0.
            if (prijemce != 0)
                config.ConfigXmlRun.UserDataParams.AddParameter("prijemce", prijemce);
            config.ConfigXmlRun.UserDataParams.AddParameter("typ_baleni", typ_baleni);

            using (var f = new FSelect(config))
            {
                baleni = f.GetIntValue;
            }

            return baleni;
        }

        /// <summary>
        /// Výběr zásilky, ev. vytvoření nové na základě seznamu existujících.
        /// </summary>
        public static int VyberZasilky(int prijemce, int druh_prepravy, bool novy)
        {
            int zasilka = 0;

            // Picks a shipment filtered by recipient and transport type; novy offers creating a
            // new one instead of OK.
            FSelect.Config cnfg = new FSelect.Config("wms_zasilka", novy ? FSelect.ButtonsEnum.StornoNew : FSelect.ButtonsEnum.OkStorno);
            cnfg.AlwaysShowDialog = true;
            cnfg.AllowBarCodeRead = true;
            cnfg.Nadpis = Message.GetMessage("Výběr zásilky pro balení");

            // Each filter is added only when its value is nonzero, so 0 means "do not filter"
            // rather than "match 0".
            if (prijemce != 0)
                cnfg.ConfigXmlRun.UserDataParams.AddParameter("prijemce", prijemce);
            if (druh_prepravy != 0)            
                cnfg.ConfigXmlRun.UserDataParams.AddParameter("druh_prepravy", druh_prepravy);
            
            using (FSelect f = new FSelect(cnfg))
            {
                zasilka = f.GetIntValue;
            }

            return zasilka;
        }

        /// <summary>
        /// Vyber pozice
        /// </summary>
        /// <param name="kontrola">Zda se má provést výolání metody CheckPosition</param>
        public static int VyberVydejovePozice(bool kontrola)
        {
            int pozice = 0;
            int pocetRadku = 0;
            
            // Picks a dispatch position from the "pozice_vydej" source; the row count read after
            // the dialog decides between the two cancel cases below.
            FSelect.Config cnfg = new FSelect.Config("pozice_vydej", FSelect.ButtonsEnum.OkStorno, true, true);
            cnfg.Nadpis = Message.GetMessage("Výběr výdejové pozice");

            using (FSelect f = new FSelect(cnfg))
            {
                pozice = f.GetIntValue;
                // The row count is read in every case, so after a cancel an empty list can be
                // told apart from one that had rows.
                pocetRadku = f.PocetRadku;
            }

            if (pozice > 0)
            {
                string error;
                // When the check fails, its text is shown if there is one and the dialog is opened
                // again by a recursive call. The position finally accepted is returned up the
                // chain, and each rejection adds one stack frame. With kontrola false, any
                // positive position is accepted as it is.
                if (kontrola && !CheckPosition(pozice, out error))
                {
                    if (!string.IsNullOrEmpty(error))
                        Message.Error(error);
                    return VyberVydejovePozice(kontrola);
                }
            }
            else
            {
                // A cancel with an empty list throws an error naming the current stock, which
                // matches a key in the translation table.
                if (pocetRadku == 0)
                    throw new FFunction.FFunctionException("Na skladě {0} nebyly nalezeny žádné expediční pozice!", Cache.SkladRefer);

                // A cancel with rows in the list throws FSilentException, which CatchEx swallows,
                // so the user sees no second message after choosing to cancel.
                throw new FFunction.FSilentException();
            }

            return pozice;
        }

        /// <summary>
        /// Výběr dokladu.
        /// </summary>
        public static int VyberDokladu(string code, UserDataParams param,
                                       Form callingForm, out string reference_subjektu)
        {
            // Form without a preset reference and without a title, so the title is chosen from
            // code.
            return VyberDokladu(code, string.Empty, param, callingForm, out  reference_subjektu, string.Empty);
        }

        /// <summary>
        /// Výběr dokladu.
        /// </summary>
        public static int VyberDokladu(string code, string reference, UserDataParams param,
                                       Form callingForm, out string reference_subjektu)
        {
            // Form without a title, so the title is chosen from code.
            return VyberDokladu(code, reference, param, callingForm, out reference_subjektu, string.Empty);
        }

        /// <summary>
        /// Výběr dokladu.
        /// </summary>
        public static int VyberDokladu(string code, string reference, UserDataParams param, 
                                       Form callingForm, out string reference_subjektu, string nadpis)
        {            
            // reference_subjektu starts as the passed reference, so a cancel hands back the
            // caller's own text unchanged.
            reference_subjektu = reference;

            int doklad = 0;

            // When the caller is an FFunction form and the parameters lack the function number, it
            // is added. If param is null, a new UserDataParams is created locally and the caller's
            // variable is not changed. A null callingForm fails the "is" test and adds nothing.
            if (callingForm is FFunction && (param == null || !param.ParametrFunkceExists()))
            {
                // Přidá funkci do parametrů, pokud tam není. 
                FFunction iForm = (FFunction)callingForm;
                if (param == null)
                    param = new UserDataParams(iForm.Finfo.Funkce);
                else
                    param.AddParameterFunkce(iForm.Finfo.Funkce);
            }

            FSelect.Config cnfg = new FSelect.Config(code, FSelect.ButtonsEnum.OkStorno, param);
            cnfg.AllowBarCodeRead = true;
            // A null or empty title triggers the choice of a title from code below.
            cnfg.Nadpis = nadpis;
            cnfg.Reference = reference;

            if (string.IsNullOrEmpty(cnfg.Nadpis))
            {
                switch(code)
                {
                    case "sarze":
                        cnfg.Nadpis = Message.GetMessage("Výběr šarže"); break;
                    case "vyrobni_cislo":
                        cnfg.Nadpis = Message.GetMessage("Výběr výrobního čísla"); break;
                    case "utvar":
                        cnfg.Nadpis = Message.GetMessage("Výběr útvaru"); break;
                    case "nakladovy_okruh":
                        cnfg.Nadpis = Message.GetMessage("Výběr nákladového okruhu"); break;
                    case "zakazka":
                        cnfg.Nadpis = Message.GetMessage("Výběr zakázky"); break;
                    case "varianta":
                        cnfg.Nadpis = Message.GetMessage("Výběr varianty");break;
                    case "jakost":
                        cnfg.Nadpis = Message.GetMessage("Výběr jakosti"); break;
                    case "poradac_zasilek": 
                        cnfg.Nadpis = Message.GetMessage("Výběr pořadače zásilek"); break;
                    case "podklad":
                    case "vyber_podkladu":
                        // Document selections force the dialog to show, and their title depends on
                        // the "trida" parameter.
                        cnfg.AlwaysShowDialog = true;
                        if ((param == null) || !param.HasParametr("trida"))
                            cnfg.Nadpis = Message.GetMessage("Výběr skladového dokladu");
                        else
                        {
                            // "trida" is read from the first parameter row with a fallback of 0.
                            // For example, 211 gives the issue slip title, 213 and 802 share the
                            // order title, -214 gives the borrowing contract title, and any other
                            // value, including 0, gives the generic stock document title.
                            int trida = param.GetItemInt32(0, "trida", 0);
                            switch (trida)
                            {
                                case 210: cnfg.Nadpis = Message.GetMessage("Výběr příjemky"); break;
                                case 211: cnfg.Nadpis = Message.GetMessage("Výběr výdejky"); break;
                                case 212: cnfg.Nadpis = Message.GetMessage("Výběr rezervací"); break;
                                case 214: cnfg.Nadpis = Message.GetMessage("Výběr poptávky"); break;
                                case 213: 
                                case 802: cnfg.Nadpis = Message.GetMessage("Výběr objednávek"); break;
                                case -214: cnfg.Nadpis = Message.GetMessage("Výběr smluv o zápujčce"); break;
                                default: cnfg.Nadpis = Message.GetMessage("Výběr skladového dokladu"); break;
                            }
                        }
                        break;
                    // Codes not listed here get the plain "Výběr" title.
                    default: cnfg.Nadpis = Message.GetMessage("Výběr"); break;
                }
            }

            using (FSelect f = new FSelect(cnfg))
            {
                doklad = f.GetIntValue;
                // The chosen document's reference is read from column 1 of the selected row, and
                // only when a positive number came back.
                if ((doklad > 0) && (f.SelectedRow != null))
                    reference_subjektu = f.SelectedRow[1].ToString();
            }

            return doklad;
        }

        /// <summary>
        /// Tisk dokladu.
        /// </summary>
        /// <param name="primyTisk">TRUE - tisk bez zobrazení dialogu.</param>
        public static bool TiskDokladu(int trida, string transformace, int sablona, string nazevSablony,
                                       string tiskarna, int pocetKopii,
                                       ArrayList records, bool primyTisk, bool warning)
        {
            // The using block disposes the print form even though both branches return from inside
            // it. primyTisk chooses printing without a dialog over the dialog-based print.
            using (FTisk Tisk = new FTisk(trida, transformace, sablona, nazevSablony, tiskarna, pocetKopii, records, warning))
            {                
                if (primyTisk)
                {
                    return Tisk.PrimyTisk();
                }
                
                return Tisk.Tisk();
            }
        }

        /// <summary>
        /// Vytvořit novou zásilku
        /// </summary>
        public static int VytvorNovouZasilku(int poradac, int vzor, int druhPrepravy)
        {
            int zasilka = 0;

            // Creates a shipment in folder poradac from template vzor and returns its number, or 0
            // when the call reports failure.
            XMLRunArgs argsZasilka = new XMLRunArgs();
            argsZasilka.Parametry.Add("vzor", vzor);
            argsZasilka.Parametry.Add("navazat_vzor", "N");
            argsZasilka.FunctionID = 22929;
            // The folder is set as FolderID on the arguments, next to the fixed FunctionID, and is
            // not sent as a parameter.
            argsZasilka.FolderID = poradac;

            UserDataParams dtParam = new UserDataParams();
            dtParam.AddParameter("sklad", Cache.Sklad);
            // The current Cache.Sklad is sent on every call; a transport type is added only when
            // it is positive.
            if (druhPrepravy > 0) dtParam.AddParameter("druh_prepravy", druhPrepravy);
            argsZasilka.UserData.Add(dtParam);

            XmlResult result;
            if (XML.RunFunction(argsZasilka, out result))
            {
                // The new shipment number is the first resulted record, so a successful call must
                // return at least one.
                zasilka = Convert.ToInt32(result.ResultedRecords[0]);
            }

            return zasilka;
        }

        /// <summary>
        /// Testuje, jestli pocet_jednotka je delitelny deliteli.
        /// </summary>
        public static bool Delitelnost(Globals.ZboziInfoArgs Zia, int pozice, decimal pocet_jednotka)
        {
            // Checks whether a quantity fits the goods' divisor at a position; the "delitelnost"
            // lookup must return a row, because its first row is read without a check.
            Retrieve rtr = new Retrieve("delitelnost");
            rtr.AddParameter("zdroj", Zia.CisloSubjektu);
            rtr.AddParameter("misto", pozice);

            // The check passes when the flag is "N" in either case, or when the divisor is 0;
            // otherwise the quantity is converted to base units and must leave no remainder. With
            // divisor 6 and factor 12, 2 units give 24 and pass, while 0.25 units give 3 and fail,
            // since decimal % also works on fractions.
            DataTable dtRetrieve = rtr.RetrieveDT();

            // Pokud se nemá delitelnost zohledňovat, je touto metodou testování odbyto
            if (Convert.ToString(dtRetrieve.Rows[0]["zohlednovat_delitele"]).ToUpper() == "N")
                return true;

            // Pokud není delitel definován (je 0) je touto metodou testování odbyto
            if (Zia.Delitel == 0)
                return true;

            // Převod počtu na základní merenou jednotku
            decimal pocet_zakladni_mj = pocet_jednotka * Zia.PrepocetMj;

            // Test jestli poměr počtu náležícího místu a příslušném místu a definovaného dělitele je 0-vý
            if (pocet_zakladni_mj % Zia.Delitel == 0)
                return true;

            // Delitelný počet není delitelný deliteli
            return false;
        }

        /// <summary>
        /// Metoda předpokládá dříve definovaný datový zdroj "check_position" v xml definici funkce.
        /// </summary>
        public static bool CheckPosition(int pozice, out string hlaska)
        {
            // Lists the reasons a position cannot be used; an empty text means it is free. The
            // "check_position" lookup must return a row.
            hlaska = "";
            Retrieve rtr = new Retrieve("check_position");            
            rtr.AddParameter("misto", pozice);

            DataTable dtRetrieve = rtr.RetrieveDT();

            // Stock and extra quantity count together: a position with 0 in stock but 2 extra
            // still gets the "goods on position" line.
            if ((Others.ConvertToDecimal(dtRetrieve.Rows[0]["pocet_stav"], 0) != 0) ||
                (Others.ConvertToDecimal(dtRetrieve.Rows[0]["pocet_navic"], 0) != 0))
            {
                hlaska = hlaska + Message.GetMessage("Na pozici se nachází zboží.") + "\r\n";
            }

            if (Others.ConvertToInt(dtRetrieve.Rows[0]["pocet_sk_dokladu"], 0) != 0)
            {
                hlaska = hlaska + Message.GetMessage("Pozice má navázaný skladový doklad ve stavu zavedeno.") + "\r\n";
            }

            if (Others.ConvertToInt(dtRetrieve.Rows[0]["pocet_wms_dokladu"], 0) != 0)
            {
                hlaska = hlaska + Message.GetMessage("Pozice je navázána na dokladu wms ve stavu zavedeno.") + "\r\n";
            }

            // Each reason adds a line ending in a line break. For example, goods on the position
            // plus one open stock document give two lines and false; no reason gives true.
            return (hlaska.Length <= 0);
        }

        /// <summary>
        /// Dohledá číslo vztahu dle druhu skladového dokladu.
        /// </summary>
        /// <param name="classNumber">Třída skl. dokladu</param>
        /// <returns>Číslo vztahu</returns>
        public static int GetVztahTridy(int classNumber)
        {
            // Maps a stock document class to the relation number used with it; any class not
            // listed returns 0, e.g. 211 gives 22676.
            switch (classNumber)
            {
                case 211: return 22676;
                case 210: return 22675;
                case 825: return 22674;
                case 802: return 22658;
                case 214: return 22709;
                case 212: return 22776;
                case 1188: return 22777;
                default: return 0;
            }
        }

        /// <summary>
        /// Several names share one value: Prodejni equals Odberatelska (2), Nakupni equals
        /// Dodavatelska (1), Podkladu equals Dokladova (3), and Skladova and Mt equal Zakladni (0).
        /// A switch cannot list two names with the same value as separate cases, and the numeric
        /// value is what GetZboziInfo sends.
        /// </summary>
        public enum TypMerneJednotky : int { Zakladni = 0, Dodavatelska = 1, Odberatelska = 2, Dokladova = 3, Prodejni = Odberatelska, Nakupni = Dodavatelska, Skladova = Zakladni, Podkladu = Dokladova, Mt = Zakladni };
        /// <summary>
        /// FUnkce na zapis WMS do databáze.
        /// </summary>
        /// <param name="Doklad">Doklad je v/ výstupní a vrací id zapsaného dokladu.</param>        
        public static bool InsertUpdateDokladWMS(DokladWMSArgs args, out int doklad)
        {
            // Saves a WMS document: with a positive DokladWMS the call gets that document as
            // subject, otherwise none. The function, the user, the document and the stock are sent
            // flagged true in trigger_item_changed; the other relations are flagged false.
            DataTable staticRelations = _StaticRelationsDataTable();
            DataTable attributes = _AttributesDataTable();
            DataTable dynamicRelations = _DynamicRelationsDataTable();
        
            _StaticRelationsAdd(staticRelations, "wms_funkce", args.FunkceWMS, true);            
            _StaticRelationsAdd(staticRelations, "operator", Cache.UserId, true);
            if(!args.Podklad.IsNull) _StaticRelationsAdd(staticRelations, "podklad", args.Podklad.Value, true);
            // A null stock is filled with Cache.Sklad on the caller's own args object, since
            // DokladWMSArgs is a class, so the caller sees the stock that was sent.
            if (args.Sklad.IsNull) args.Sklad = Cache.Sklad;
            _StaticRelationsAdd(staticRelations, "sklad", args.Sklad.Value, true);
            if(!args.Sklad2.IsNull) _StaticRelationsAdd(staticRelations, "sklad2", args.Sklad2.Value, false);
            if(!args.Organizace.IsNull) _StaticRelationsAdd(staticRelations, "organizace", args.Organizace.Value, false);
            if(!args.PrepravniZarizeni.IsNull) _StaticRelationsAdd(staticRelations, "prepravni_zarizeni", args.PrepravniZarizeni.Value, false);
            if(!args.Umisteni1.IsNull) _StaticRelationsAdd(staticRelations, "umisteni_1", args.Umisteni1.Value, false);
            if(!args.Umisteni2.IsNull) _StaticRelationsAdd(staticRelations, "umisteni_2", args.Umisteni2.Value, false);
            if(!args.Zakazka.IsNull) _StaticRelationsAdd(staticRelations, "obchodni_pripad", args.Zakazka.Value, false);
            if(!args.Utvar.IsNull) _StaticRelationsAdd(staticRelations, "utvar", args.Utvar.Value, false);
            if(!args.NakladovyOkruh.IsNull) _StaticRelationsAdd(staticRelations, "nakladovy_okruh", args.NakladovyOkruh.Value, false);
            if(!args.Zdroj.IsNull) _StaticRelationsAdd(staticRelations, "zdroj", args.Zdroj.Value, false);
            // Single-valued links are sent as numbered dynamic relations with side "L", and only
            // when they are not null.
            if (!args.Zasilka.IsNull)_DynamicRelationsAdd(dynamicRelations, 22694, args.Zasilka.Value, "L");
            if (!args.OsobaPrijemce.IsNull) _DynamicRelationsAdd(dynamicRelations, 22801, args.OsobaPrijemce.Value, "L");
            if (!args.PoziceProPrevod.IsNull) _DynamicRelationsAdd(dynamicRelations, 23586, args.PoziceProPrevod.Value, "L");
            if (!args.DruhPrepravy.IsNull) _DynamicRelationsAdd(dynamicRelations, 23417, args.DruhPrepravy.Value, "L");
            if (!args.Prijemce.IsNull) _DynamicRelationsAdd(dynamicRelations, 23744, args.Prijemce.Value, "L");
            if (!args.Region.IsNull) _DynamicRelationsAdd(dynamicRelations, 23613, args.Region.Value, "L");
            if (!args.Expedice.IsNull) _DynamicRelationsAdd(dynamicRelations, 23585, args.Expedice.Value, "L");
            
            // The lists are iterated directly, so every list must be non-null. Clean sets all of
            // them; Refresh creates new ones and creates PodkladyOperaceVP when it is missing.
            foreach (SqlInt32 vp in args.VyrobniPrikazy) _DynamicRelationsAdd(dynamicRelations, 22800, vp.Value, "L");
            // Each list entry becomes one dynamic relation row, so a list with three production
            // orders sends three rows with the same number.
            foreach (SqlInt32 pdd in args.PodkladoveDoklady) _DynamicRelationsAdd(dynamicRelations, 23008, pdd.Value, "L");
            foreach (SqlInt32 pvp in args.PodkladyOperaceVP) _DynamicRelationsAdd(dynamicRelations, 23009, pvp.Value, "L");
            foreach (SqlInt32 ovp in args.Operace_VP) _DynamicRelationsAdd(dynamicRelations, 23024, ovp.Value, "L");
            foreach (SqlInt32 tb in args.PodrizenaBaleni) _DynamicRelationsAdd(dynamicRelations, 23122, tb.Value, "L");
            foreach (SqlInt32 dp in args.DoslePosty) _DynamicRelationsAdd(dynamicRelations, 23555, dp.Value, "L");

            // Text attributes are sent only when neither null nor empty; dates and the round are
            // sent only when not null.
            if (!string.IsNullOrEmpty(args.Kontext)) _AttributesAdd(attributes, "kontext", args.Kontext, false);            
            if (!string.IsNullOrEmpty(args.SkupinaUmisteni)) _AttributesAdd(attributes, "skupina_umisteni", args.SkupinaUmisteni, false);
            if (!string.IsNullOrEmpty(args.SkupinaZbozi)) _AttributesAdd(attributes, "skupina_zbozi", args.SkupinaZbozi, false);
            if (!args.DatumOd.IsNull) _AttributesAdd(attributes, "datum_od", args.DatumOd.Value, false);
            if (!args.DatumDo.IsNull) _AttributesAdd(attributes, "datum_do", args.DatumDo.Value, false);
            if (!string.IsNullOrEmpty(args.String_1)) _AttributesAdd(attributes, "string_1", args.String_1, false);
            if (!string.IsNullOrEmpty(args.String_2)) _AttributesAdd(attributes, "string_2", args.String_2, false);
            if (!args.Kolo.IsNull) _AttributesAdd(attributes, "kolo", args.Kolo.Value, false);
            
            XmlCommunicator.XMLRunArgs xmlArgs = 
                new XmlCommunicator.XMLRunArgs(22985, 22264);

            if (args.DokladWMS > 0)
                xmlArgs.SubjectID.Add(args.DokladWMS);
            // Only tables that have rows are attached, so a document with no attributes sends no
            // Attributes table at all.
            if (staticRelations.Rows.Count > 0) xmlArgs.UserData.Add(staticRelations);
            if (dynamicRelations.Rows.Count > 0) xmlArgs.UserData.Add(dynamicRelations);
            if (attributes.Rows.Count > 0) xmlArgs.UserData.Add(attributes);

            XmlCommunicator.XmlResult XMLresult;
            XML.RunFunction(xmlArgs, out XMLresult);
            
            doklad = 0;
            bool success = true;
            ArrayList recs = XMLresult.ResultedRecords;
            // The saved document number is the first resulted record; an empty result gives false
            // with doklad set to 0.
            if (recs.Count > 0)
                doklad = Convert.ToInt32(recs[0]);
            else
                success = false;
            return success;
        }

        /// <summary>
        /// Throwing form of the save that returns the document number directly; a failed save
        /// raises the error text that matches the translation key.
        /// </summary>
        public static int InsertUpdateDokladWMS(DokladWMSArgs dokladArgs)
        {
            int doklad;
            if(!InsertUpdateDokladWMS(dokladArgs, out doklad))            
                throw new FFunction.FFunctionException("Nepodařilo se založit doklad WMS.");
            return doklad;
        }

        #region helper methods for XML service
        /// <summary>
        /// Creates the table of numbered relations; the table name and the columns number, value
        /// and side are part of what the XML call receives, so renaming them changes the data the
        /// server gets.
        /// </summary>
        private static DataTable _DynamicRelationsDataTable()
        {
            DataTable dt = new DataTable("DynamicRelations");
            dt.Columns.Add("number", typeof(int));
            dt.Columns.Add("value", typeof(int));
            dt.Columns.Add("side", typeof(string));
            return dt;
        }

        /// <summary>
        /// Creates the table of relations addressed by name, with an integer value and the
        /// trigger_item_changed flag; its name and columns are part of the data sent.
        /// </summary>
        private static DataTable _StaticRelationsDataTable()
        {
            DataTable dt = new DataTable("StaticRelations");
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("value", typeof(int));
            dt.Columns.Add("trigger_item_changed", typeof(bool));
            return dt;
        }
        /// <summary>
        /// The attribute value column is typed object so that text, dates, decimals and Sql types
        /// can share one column; the name and columns are part of the data sent.
        /// </summary>
        private static DataTable _AttributesDataTable()
        {
            DataTable dt = new DataTable("Attributes");
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("value", typeof(object));
            dt.Columns.Add("trigger_item_changed", typeof(bool));
            return dt;
        }

        /// <summary>
        /// Appends one numbered relation row; adding the same number twice gives two rows rather
        /// than a replacement.
        /// </summary>
        private static void _DynamicRelationsAdd(DataTable dt, int number, int value, string side)
        {
            DataRow row = dt.NewRow();

            row["number"] = number;
            row["value"] = value;
            row["side"] = side;

            dt.Rows.Add(row);
        }

        /// <summary>
        /// Appends one named relation row; adding the same name twice gives two rows.
        /// </summary>
        private static void _StaticRelationsAdd(DataTable dt, string name, int value, bool trigger_item_changed)
        {
            DataRow row = dt.NewRow();

            row["name"] = name;
            row["value"] = value;
            row["trigger_item_changed"] = trigger_item_changed;

            dt.Rows.Add(row);
        }
        
        /// <summary>
        /// Appends one attribute row holding the value exactly as passed.
        /// </summary>
        private static void _AttributesAdd(DataTable dt, string name, object value, bool trigger_item_changed)
        {
            DataRow row = dt.NewRow();

            row["name"] = name;
            row["value"] = value;
            row["trigger_item_changed"] = trigger_item_changed;

            dt.Rows.Add(row);
        }
        #endregion
        /// <summary>
        /// Metoda pro uložení položek wms dokladu do databáze
        /// </summary>
        public static ArrayList InsertUpdatePolozkaWMS(PolozkaWMSArgs args, DataTable serialNumbers, DataTable underlyingItems)
        {
            // Saves one WMS item together with optional tables of serial numbers and underlying
            // items. The document, source, stock and unit of measure relations, and the state and
            // quantity-per-unit attributes, are flagged true in trigger_item_changed; the rest are
            // flagged false.
            DataTable staticRelations = _StaticRelationsDataTable();
            DataTable attributes = _AttributesDataTable();
            DataTable dynamicRelations = _DynamicRelationsDataTable();

            if(!args.wms_doklad.IsNull) _StaticRelationsAdd(staticRelations,"wms_doklad", args.wms_doklad.Value, true);
            if(!args.zdroj.IsNull) _StaticRelationsAdd(staticRelations,"zdroj", args.zdroj.Value, true);
            if(!args.sklad.IsNull) _StaticRelationsAdd(staticRelations, "sklad", args.sklad.Value, true);
            if(!args.umisteni_1.IsNull) _StaticRelationsAdd(staticRelations,"umisteni_1", args.umisteni_1.Value, false);
            if(!args.umisteni_2.IsNull) _StaticRelationsAdd(staticRelations,"umisteni_2", args.umisteni_2.Value, false);
            if(!args.merna_jednotka.IsNull) _StaticRelationsAdd(staticRelations, "merna_jednotka", args.merna_jednotka.Value, true);
            if(!args.varianta.IsNull) _StaticRelationsAdd(staticRelations,"varianta_zbozi", args.varianta.Value, false);
            if(!args.obchodni_pripad.IsNull) _StaticRelationsAdd(staticRelations, "obchodni_pripad", args.obchodni_pripad.Value, false);
            if(!args.utvar.IsNull) _StaticRelationsAdd(staticRelations,"utvar", args.utvar.Value, false);
            if(!args.nakladovy_okruh.IsNull) _StaticRelationsAdd(staticRelations, "nakladovy_okruh", args.nakladovy_okruh.Value, false);
            if(!args.jakost.IsNull) _StaticRelationsAdd(staticRelations,"jakost", args.jakost.Value, false);
            if(!args.uz_id1.IsNull) _StaticRelationsAdd(staticRelations,"uz_id1", args.uz_id1.Value, false);
            if(!args.vyrobni_cislo_rel.IsNull) _StaticRelationsAdd(staticRelations, "vyrobni_cislo_rel", args.vyrobni_cislo_rel.Value, false);
            if(!args.vyrobni_sarze_rel.IsNull) _StaticRelationsAdd(staticRelations, "vyrobni_sarze_rel", args.vyrobni_sarze_rel.Value, false);
            if (!args.katalogove_cislo.IsNull) _StaticRelationsAdd(staticRelations, "katalogove_cislo", args.katalogove_cislo.Value, false);
            if (!args.baleni.IsNull) _StaticRelationsAdd(staticRelations, "baleni", args.baleni.Value, false);
            if (!args.podklad.IsNull) _StaticRelationsAdd(staticRelations, "podklad", args.podklad.Value, false);
            if (!args.vyrobni_prikaz.IsNull) _StaticRelationsAdd(staticRelations, "vyrobni_prikaz", args.vyrobni_prikaz.Value, false);
            if (!args.operace_vp.IsNull) _StaticRelationsAdd(staticRelations, "operace_vp", args.operace_vp.Value, false);

            // Text attributes here are checked for null only, so an empty string is still sent,
            // unlike the empty checks in InsertUpdateDokladWMS.
            if(args.vyrobni_cislo != null) _AttributesAdd(attributes, "vyrobni_cislo", args.vyrobni_cislo, false);
            if (args.vyrobni_sarze != null) _AttributesAdd(attributes, "vyrobni_sarze", args.vyrobni_sarze, false);
            if (args.typ != null) _AttributesAdd(attributes, "typ", args.typ, false);
            if (args.stav != null) _AttributesAdd(attributes, "stav", args.stav, true);
            if (!args.podklad_polozka.IsNull) _AttributesAdd(attributes, "podklad_polozka", args.podklad_polozka, false);
            if (args.uz_id2 != null) _AttributesAdd(attributes, "uz_id2", args.uz_id2, false);
            if (args.string_1 != null) _AttributesAdd(attributes, "string_1", args.string_1, false);
            if (args.string_2 != null) _AttributesAdd(attributes, "string_2", args.string_2, false);
            if (!args.cena_jedn.IsNull) _AttributesAdd(attributes, "cena_jedn", args.cena_jedn.Value, false);
            if (!args.exspirace.IsNull) _AttributesAdd(attributes, "exspirace", args.exspirace.Value, false);
            if (!args.datum_vyroby.IsNull) _AttributesAdd(attributes, "datum_vyroby", args.datum_vyroby.Value, false);
            if(!args.pocet.IsNull) _AttributesAdd(attributes,"pocet", args.pocet, false);
            if(!args.pocet_jednotka.IsNull)_AttributesAdd(attributes,"pocet_jednotka", args.pocet_jednotka, true);
            if(!args.pocet_plan.IsNull) _AttributesAdd(attributes,"pocet_plan", args.pocet_plan, false);
            if(!args.pocet_navic.IsNull) _AttributesAdd(attributes,"pocet_navic", args.pocet_navic, false);
            if(!args.pocet_nenalezeno.IsNull) _AttributesAdd(attributes,"pocet_nenalezeno", args.pocet_nenalezeno, false);


            XmlCommunicator.XMLRunArgs xmlArgs =
                new XmlCommunicator.XMLRunArgs(22982, 22265);

            // The item is sent as subject only when it is set and positive; a null or 0 item
            // number sends no subject.
            if (!args.wms_polozka.IsNull && args.wms_polozka.Value > 0)                
                xmlArgs.SubjectID.Add(args.wms_polozka.Value);
            if (staticRelations.Rows.Count > 0) xmlArgs.UserData.Add(staticRelations);
            if (dynamicRelations.Rows.Count > 0) xmlArgs.UserData.Add(dynamicRelations);
            if (attributes.Rows.Count > 0) xmlArgs.UserData.Add(attributes);
            // The two extra tables are attached as built by the caller, and only when not null and
            // not empty; this method does not define their columns.
            if (serialNumbers != null && serialNumbers.Rows.Count > 0) xmlArgs.UserData.Add(serialNumbers);
            if (underlyingItems != null && underlyingItems.Rows.Count > 0) xmlArgs.UserData.Add(underlyingItems);

            XmlCommunicator.XmlResult XMLResult;
            XML.RunFunction(xmlArgs, out XMLResult);


            // Returns the call's resulted records as is, without reading or checking them.
            return XMLResult.ResultedRecords;
        }

        /// <summary>
        /// Metoda vrací číslo standardní funkce pro zadané číslo funkce WMS.
        /// </summary>
        /// <param name="fce">číslo funkce WMS</param>
        public static int GetStdFunction(int fce)
        {
            // Translates a WMS function number into its standard function number, with 0 meaning
            // none.
            int fceStd = 0;

            // A number of 0 or less returns 0 without querying.
            if(fce > 0)
            {
                Retrieve rtr = new Retrieve("stdfunkce_from_funkceWMS");
                rtr.AddParameter("funkceWMS", fce);

                DataTable dtRetrieve = rtr.RetrieveDT();
                // Exactly one row is required; none or several give 0.
                if (dtRetrieve.Rows.Count == 1)
                    fceStd = Convert.ToInt32(dtRetrieve.Rows[0][0]);
            }
            return fceStd;
        }

        /// <summary>
        /// Metoda ověřuje, jestli byla specifikovaná informace dohledána.
        /// </summary>
        /// <param name="code">Kdon retrieve</param>
        /// <param name="parameter">Název parametru</param>
        /// <param name="value">Hodnota parametru</param>
        /// <returns>Bool</returns>
        public static bool Retrieved(string code, string parameter, object value)
        {
            // True when the named lookup returns at least one row for the single parameter given;
            // the row contents are not read.
            Retrieve rtr = new Retrieve(code);
            rtr.AddParameter(parameter, value);
            DataTable dtRetrieve = rtr.RetrieveDT();

            return (dtRetrieve.Rows.Count > 0);
        }

        /// <summary>
        /// Metoda zjistuje, jestli pozice je kardexová。
        /// </summary>
        public static bool JePoziceKardex(int pozice)
        {
            // Tells whether a position is a kardex position; the lookup must return a row.
            Retrieve rtr = new Retrieve("je_pozice_kardex");
            rtr.AddParameter("pozice", pozice);
            DataTable dtRetrieve = rtr.RetrieveDT();

            // Only the exact text "A" in the first cell counts as true; any other value, including
            // lowercase or an empty cell, gives false.
            return ((dtRetrieve.Rows[0][0]).ToString() == "A");
        }


    #endregion

        #region STRUCTS AND CONSTS
        /// <summary>
        /// Describes one stock breakdown for MnozstviNaRozpad. Every constructor ends in the
        /// two-argument one, which sets every field, so an unspecified dimension is null or an
        /// empty string rather than left unset.
        /// </summary>
        public struct Rozpad
        {
            public int Sklad;
            public SqlInt32 Zdroj;
            public SqlInt32 Umisteni;
            public string VyrobniCislo;
            public string VyrobniSarze;
            public SqlInt32 MjSpecial;
            public SqlInt32 VariantaZbozi;
            public SqlInt32 Jakost;
            public SqlInt32 UzId1;
            public SqlInt32 ObchodniPripad;
            public SqlDecimal PrepocetSpecial;
            public SqlDecimal RozpadCenaJedn;
            public string UzId2;
            public SqlDateTime Exspirace;

            /// <summary>
            /// Copies an item's dimensions, but the job order and special unit of measure are
            /// copied only when the goods info marks them with "A"; otherwise they stay null.
            /// </summary>
            public Rozpad(int zdroj, int sklad, PolozkaWMSArgs polozkaWMS, Globals.ZboziInfoArgs zia)
            : this(zdroj, sklad)
            {
                Umisteni = polozkaWMS.umisteni_1;
                VyrobniSarze = polozkaWMS.vyrobni_sarze;
                VyrobniCislo = polozkaWMS.vyrobni_cislo;
                VariantaZbozi = polozkaWMS.varianta;
                Jakost = polozkaWMS.jakost;
                UzId1 = polozkaWMS.uz_id1;

                if (zia.SledovatZakazku == "A") ObchodniPripad = polozkaWMS.obchodni_pripad;

                RozpadCenaJedn = polozkaWMS.cena_jedn;
                UzId2 = polozkaWMS.uz_id2;
                Exspirace = polozkaWMS.exspirace;
                if (zia.SledovatMJSpecial == "A") MjSpecial = polozkaWMS.merna_jednotka;
                PrepocetSpecial = polozkaWMS.prepocet_special;

            }

            /// <summary>
            /// The chain runs 5 → 4 → 3 → 2 arguments, each step adding one field on top of the
            /// previous one: the serial number, then the batch, then the position.
            /// </summary>
            public Rozpad(int zdroj, int sklad, int umisteni, string vyrobniSarze, string vyrobniCislo):this(zdroj,sklad,umisteni,vyrobniSarze)
            {
                VyrobniCislo = vyrobniCislo;
            }

            public Rozpad(int zdroj, int sklad, int umisteni, string vyrobniSarze): this(zdroj, sklad, umisteni)
            {
                VyrobniSarze = vyrobniSarze;
            }

            public Rozpad(int zdroj, int sklad, int umisteni):this(zdroj,sklad)
            {
                Umisteni = umisteni;
            }

            /// <summary>
            /// Base constructor: the int source converts implicitly to SqlInt32, and every other
            /// dimension is set to null or to an empty string.
            /// </summary>
            public Rozpad(int zdroj, int sklad)
            {
                Zdroj = zdroj;
                Sklad = sklad;
                Umisteni = SqlInt32.Null;
                VyrobniSarze = string.Empty;
                VyrobniCislo = string.Empty;
                MjSpecial = SqlInt32.Null;
                VariantaZbozi = SqlInt32.Null;
                Jakost = SqlInt32.Null;
                UzId1 = SqlInt32.Null;
                ObchodniPripad = SqlInt32.Null;
                PrepocetSpecial = SqlDecimal.Null;
                RozpadCenaJedn = SqlDecimal.Null;
                UzId2 = string.Empty;
                Exspirace = SqlDateTime.Null;
            }
            
        }

        /// <summary>
        /// Goods information filled by GetZboziInfo. Fields ending in Def hold default values, and
        /// the Sledovat and Povinn fields hold flag texts read as the lookup returned them. Being a
        /// struct, it is copied on assignment and when passed by value, so changes to a copy do not
        /// reach the original.
        /// </summary>
        public struct ZboziInfoArgs
        {
            public int CisloSubjektu;
            public string ReferNazev;
            public string Reference;
            public string Nazev;
            public string TypKmenKarta;
            public string SledovatVyrobniCislo;
            public string SledovatVyrobniSarzi;
            public string SledovatUmisteni;
            public string SledovatUzId1;
            public string SledovatMJSpecial;
            public string SledovatVariantu;
            public string SledovatExpiraci;
            public string SledovatJakost;
            public string SledovatUzId2;
            public string SledovatString1;
            public string SledovatString2;
            public string SledovatZakazku;
            public string SledovatCenuZaJednotku;
            public string PovinneMJSpecial;
            public string PovinnaVarianta;
            public string PovinnaExpirace;
            public string PovinnaJakost;
            public string PovinneUzId2;
            public string PovinnaZakazka;
            public string PovinnaCenaZaJednotku;
            public string PovinneVyrobniCislo;
            public string PovinneVyrobniSarze;
            public string PovinneUmisteni;
            public string PovinneUzId1;
            public string VyrobniCisloDodavatel;
            public string SarzeDodavatel;
            public string SarzeSledovatExpiraci;
            public string SarzeSledovatDatumVyroby;
            public string FifoSarze;
            public string MernaJednotkaRefer;
            public int MernaJednotka;
            public decimal Delitel;
            /// <summary>
            /// Set to at least 1 by GetZboziInfo when the lookup gives 0, so it can be used
            /// directly as a multiplier.
            /// </summary>
            public decimal PrepocetMj;
            public int MjZaklad;
            public string MjZakladRefer;
            public int UmisteniDef;
            public string UmisteniReferDef;
            public int Umisteni2Def;
            public string Umisteni2ReferDef;
            public int VyrobniCisloDef;
            public string VyrobniCisloReferDef;
            public int SarzeDef;
            public string SarzeReferDef;
            public string SarzeNote;
            public int Umisteni1;
            public string Umisteni1Refer;
            public int Umisteni2;
            public string Umisteni2Refer;
            public int VyrobniCislo;
            public string VyrobniCisloRefer;
            public int Sarze;
            public string SarzeRefer;
            public decimal PocetJednotka;
            public decimal PocetPlan;
            public int PodkladObjekt;
            public int Podklad;
            public string PodkladRefer;
            public int MJSpecial;
            public string MJSpecialRefer;
            public decimal CenaJednotka;
            public int Varianta;
            public string VariantaRefer;
            public int Zakazka;
            public string ZakazkaRefer;
            public int Utvar;
            public string UtvarRefer;
            public int NakladovyOkruh;
            public string NakladovyOkruhRefer;
            public int Jakost;
            public string JakostRefer;
            public SqlDateTime Expirace;
            public int UzID1;
            public string UzID1Refer;
            public string UzID2Refer;
            public string String1;
            public string String2;
            public string Umisteni1Kardex;
            public string Umisteni2Kardex;
            public int SkladPolozka;
            public decimal CenaJednotkaDef;
            /// <summary>
            /// Stays null when no default quantity was returned, which keeps "no default" apart
            /// from a default of 0.
            /// </summary>
            public SqlDecimal PocetJednotkaDef;
            public int VariantaDef;
            public string VariantaReferDef;
            public int ZakazkaDef;
            public string ZakazkaReferDef;
            public int UtvarDef;
            public string UtvarReferDef;
            public int NakladovyOkruhDef;
            public string NakladovyOkruhReferDef;
            public int JakostDef;
            public string JakostReferDef;
            public SqlDateTime ExpiraceDef;
            public int UzID1Def;
            public string UzID1ReferDef;
            public string UzID2ReferDef;
            public string String1Def;
            public string String2Def;
            public int VyrobniPrikaz;
            public string VyrobniPrikazRefer;
            public int OperaceVP;
            public string OperaceVPRefer;
            public int KatalogoveCislo;
            public string KatalogoveCisloRefer;
            public int Baleni;
            public string BaleniRefer;
            public string StavWmsPolozky;
            public SqlDateTime DatumVyroby;
            public SqlDateTime DatumVyrobyDef;

            public void Clear()
            {
            }
        }


        /// <summary>
        /// Kontejner pro WMS dokladAgrumenty Globals.InsertUpdateDokladWMS
        /// </summary>
        public class DokladWMSArgs
        {
            /// <summary>
            /// Number of the stored WMS document; a positive value makes InsertUpdateDokladWMS pass
            /// it as the subject. Neither Refresh nor Clean changes it.
            /// </summary>
            public int DokladWMS;
            public int FunkceWMS;
            public string Stav;
            public string ExpedicePodklad;
            public SqlInt32 Podklad;
            public string PodkladRefer;
            public string Kontext;
            public SqlInt32 Sklad;
            public string SkladRefer;
            public SqlInt32 Sklad2;
            public string Sklad2Refer;
            public SqlInt32 Organizace;
            public SqlInt32 Zakazka;
            public string ZakazkaRefer;
            public SqlInt32 Utvar;
            public string UtvarRefer;
            public SqlInt32 NakladovyOkruh;
            public string NakladovyOkruhRefer;
            public SqlInt32 PrepravniZarizeni;
            public string PrepravniZarizeniRefer;
            public SqlInt32 Umisteni1;
            public string Umisteni1Refer;
            public SqlInt32 Umisteni2;
            public string Umisteni2Refer;
            public SqlInt32 Zdroj;
            public string ZdrojRefer;
            public string SkupinaZbozi;
            public string SkupinaUmisteni;
            public SqlDateTime DatumOd;
            public SqlDateTime DatumDo;
            public string String_1;
            public string String_2;
            public SqlInt32 Kolo;
            public SqlInt32 Zasilka;
            public string ZasilkaRefer;
            public SqlInt32 OsobaPrijemce;
            public string OsobaPrijemceRefer;
            public SqlInt32 PoziceProPrevod;
            public string PoziceProPrevodRefer;
            public SqlInt32 DruhPrepravy;
            public string DruhPrepravyRefer;
            public SqlInt32 Prijemce;
            public string PrijemceRefer;
            public SqlInt32 Region;
            public string RegionRefer;
            public SqlInt32 Expedice;
            public string ExpediceRefer;
            /// <summary>
            /// Relations with several values; InsertUpdateDokladWMS iterates them directly, so they
            /// must not be null. Both Clean and Refresh create them.
            /// </summary>
            public DynamicRelation PodkladoveDoklady;
            /// <summary>
            /// Refresh creates this list only when it is missing, so entries added before a Refresh
            /// are kept.
            /// </summary>
            public List<SqlInt32> PodkladyOperaceVP;
            public DynamicRelation VyrobniPrikazy;
            public DynamicRelation Operace_VP;
            public DynamicRelation DoslePosty;
            public DynamicRelation PodrizenaBaleni;

            /// <summary>
            /// Starts an empty argument set through Clean; fields that Clean does not touch keep
            /// their null defaults.
            /// </summary>
            public DokladWMSArgs()
            {
                Clean();
            }

            /// <summary>
            /// Loads the stored document for the given function through Refresh; if nothing is
            /// found, Clean resets the fields, including FunkceWMS to 0.
            /// </summary>
            public DokladWMSArgs(int documentWms, int funkceWms)
            {
                DokladWMS = documentWms;
                FunkceWMS = funkceWms;
                Refresh();
            }

            /// <summary>
            /// Reloads from the "dokladWMS" lookup: scalar fields come from the first row, while
            /// the list relations are collected from every row. Every column read with IsNull must
            /// be present in the result, since DataRow.IsNull throws on an unknown column name.
            /// </summary>
            public void Refresh()
            {
                Retrieve rtr = new Retrieve("dokladWMS");
                rtr.AddParameter("wms_doklad", DokladWMS);
                rtr.AddParameter("funkceWMS", FunkceWMS);

                DataTable dt;
                if (rtr.RetrieveDT(out dt) && dt.Rows.Count > 0)
                {
                    // Each null column maps to SqlInt32.Null or to an empty string, not to 0, so
                    // InsertUpdateDokladWMS leaves those relations out.
                    Podklad = dt.Rows[0].IsNull("podklad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["podklad"]);
                    PodkladRefer = dt.Rows[0].IsNull("podklad_refer") ? "" : dt.Rows[0]["podklad_refer"].ToString();
                    FunkceWMS = dt.Rows[0].IsNull("wms_funkce") ? 0 : Convert.ToInt32(dt.Rows[0]["wms_funkce"]);
                    PrepravniZarizeni = dt.Rows[0].IsNull("prepravni_zarizeni") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["prepravni_zarizeni"]);
                    PrepravniZarizeniRefer = dt.Rows[0].IsNull("prepravni_zarizeni_refer") ? "" : dt.Rows[0]["prepravni_zarizeni_refer"].ToString();
                    Umisteni1 = dt.Rows[0].IsNull("umisteni_1") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["umisteni_1"]);
                    Umisteni1Refer = dt.Rows[0].IsNull("umisteni_1_refer") ? "" : dt.Rows[0]["umisteni_1_refer"].ToString();
                    Umisteni2 = dt.Rows[0].IsNull("umisteni_2") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["umisteni_2"]);
                    Umisteni2Refer = dt.Rows[0].IsNull("umisteni_2_refer") ? "" : dt.Rows[0]["umisteni_2_refer"].ToString();
                    Zdroj = dt.Rows[0].IsNull("zdroj") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["zdroj"]);
                    ZdrojRefer = dt.Rows[0].IsNull("zbozi") ? "" : dt.Rows[0]["zbozi"].ToString();
                    Zasilka = dt.Rows[0].IsNull("zasilka") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["zasilka"]);
                    ZasilkaRefer = dt.Rows[0].IsNull("zasilka_refer") ? "" : dt.Rows[0]["zasilka_refer"].ToString();
                    DruhPrepravy = dt.Rows[0].IsNull("druh_prepravy") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["druh_prepravy"]);
                    DruhPrepravyRefer = dt.Rows[0].IsNull("druh_prepravy_refer") ? "" : dt.Rows[0]["druh_prepravy_refer"].ToString();
                    Prijemce = dt.Rows[0].IsNull("prijemce") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["prijemce"]);
                    PrijemceRefer = dt.Rows[0].IsNull("prijemce_refer") ? "" : dt.Rows[0]["prijemce_refer"].ToString();
                    Expedice = dt.Rows[0].IsNull("expedice") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["expedice"]);
                    ExpediceRefer = dt.Rows[0].IsNull("expedice_refer") ? "" : dt.Rows[0]["expedice_refer"].ToString();
                    Stav = dt.Rows[0].IsNull("stav") ? "" : dt.Rows[0]["stav"].ToString();
                    Zakazka = dt.Rows[0].IsNull("obchodni_pripad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["obchodni_pripad"]);
                    ZakazkaRefer = dt.Rows[0].IsNull("obchodni_pripad_refer") ? "" : dt.Rows[0]["obchodni_pripad_refer"].ToString();
                    Utvar = dt.Rows[0].IsNull("utvar") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["utvar"]);
                    UtvarRefer = dt.Rows[0].IsNull("utvar_refer") ? "" : dt.Rows[0]["utvar_refer"].ToString();
                    NakladovyOkruh = dt.Rows[0].IsNull("nakladovy_okruh") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["nakladovy_okruh"]);
                    NakladovyOkruhRefer = dt.Rows[0].IsNull("nakladovy_okruh_refer") ? "" : dt.Rows[0]["nakladovy_okruh_refer"].ToString();
                    ExpedicePodklad = dt.Rows[0].IsNull("exped_podklad") ? "" : dt.Rows[0]["exped_podklad"].ToString();
                    Sklad = dt.Rows[0].IsNull("sklad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["sklad"]);
                    SkladRefer = dt.Rows[0].IsNull("sklad_refer") ? "" : dt.Rows[0]["sklad_refer"].ToString();
                    Sklad2 = dt.Rows[0].IsNull("sklad2") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["sklad2"]);
                    Sklad2Refer = dt.Rows[0].IsNull("sklad2_refer") ? "" : dt.Rows[0]["sklad2_refer"].ToString();
                    Organizace = dt.Rows[0].IsNull("organizace") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["organizace"]);
                    DatumOd = dt.Rows[0].IsNull("datum_od") ? SqlDateTime.Null : Convert.ToDateTime(dt.Rows[0]["datum_od"]);
                    DatumDo = dt.Rows[0].IsNull("datum_do") ? SqlDateTime.Null : Convert.ToDateTime(dt.Rows[0]["datum_do"]);
                    String_1 = dt.Rows[0].IsNull("string_1") ? "" : dt.Rows[0]["string_1"].ToString();
                    String_2 = dt.Rows[0].IsNull("string_2") ? "" : dt.Rows[0]["string_2"].ToString();
                    Kolo = dt.Rows[0].IsNull("kolo") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["kolo"]);

                    // The relation lists are replaced, not appended to, so earlier content is
                    // dropped; DoslePosty is reset here and is not filled from the rows.
                    PodrizenaBaleni = new DynamicRelation();
                    Operace_VP = new DynamicRelation();
                    VyrobniPrikazy = new DynamicRelation();
                    PodkladoveDoklady = new DynamicRelation();
                    DoslePosty = new DynamicRelation();
                    if (PodkladyOperaceVP == null) PodkladyOperaceVP = new List<SqlInt32>();

                    // Rows of the result are walked in order, and each row can add a production
                    // order, an operation, a subordinate packaging and an underlying document.
                    foreach (DataRow row in dt.Rows)
                    {
                        VyrobniPrikazy.AddRelation(row, "vyrobni_prikaz");
                        Operace_VP.AddRelation(row, "operace_vp");
                        PodrizenaBaleni.AddRelation(row, "tr_baleni_slave");
                        PodkladoveDoklady.AddRelation(row, "pdd");
                    }
                }
                else
                    Clean();
            }

            /// <summary>
            /// Resets the loaded fields. default(SqlInt32) and default(SqlDateTime) are null
            /// values, so InsertUpdateDokladWMS skips them. DokladWMS, Organizace, Kontext,
            /// Prijemce, Region, Expedice, OsobaPrijemce, DruhPrepravy and PoziceProPrevod are not
            /// touched here.
            /// </summary>
            public void Clean()
            {
                Podklad = default(SqlInt32);
                PodkladRefer = null;
                FunkceWMS = 0;
                PrepravniZarizeni = default(SqlInt32);
                PrepravniZarizeniRefer = null;
                Umisteni1 = default(SqlInt32);
                Umisteni1Refer = null;
                Umisteni2 = default(SqlInt32);
                Umisteni2Refer = null;
                Zdroj = default(SqlInt32);
                ZdrojRefer = null;
                Zasilka = default(SqlInt32);
                ZasilkaRefer = null;
                Stav = null;
                Zakazka = default(SqlInt32);
                ZakazkaRefer = null;
                Utvar = default(SqlInt32);
                UtvarRefer = null;
                NakladovyOkruh = default(SqlInt32);
                NakladovyOkruhRefer = null;
                PodkladoveDoklady = new DynamicRelation();
                PodkladyOperaceVP = new List<SqlInt32>();
                Operace_VP = new DynamicRelation();
                VyrobniPrikazy = new DynamicRelation();
                DoslePosty = new DynamicRelation();
                SkupinaUmisteni = SkupinaZbozi = null;
                ExpedicePodklad = null;
                Sklad = default(SqlInt32);
                SkladRefer = null;
                Sklad2 = default(SqlInt32);
                Sklad2Refer = null;
                PodrizenaBaleni = new DynamicRelation();
                DatumOd = default(SqlDateTime);
                DatumDo = default(SqlDateTime);
                String_1 = null;
                String_2 = null;
                Kolo = default(SqlInt32);
            }

        }

        /// <summary>
        /// Kontejner pro WMS Agrumenty globals.InsertUpdatePolozkaWMS
        /// </summary>
        public class PolozkaWMSArgs
        {
            /// <summary>
            /// Document the item belongs to; when set, it is sent as a static relation flagged true
            /// in trigger_item_changed.
            /// </summary>
            public SqlInt32 wms_doklad;
            /// <summary>
            /// Item number; only a set, positive value makes InsertUpdatePolozkaWMS send it as the
            /// subject.
            /// </summary>
            public SqlInt32 wms_polozka;
            public SqlInt32 podklad_polozka;
            public SqlInt32 zdroj;
            public string zdroj_refer;
            public SqlDecimal pocet;
            public SqlDecimal pocet_jednotka;
            public SqlDecimal pocet_navic;
            public SqlDecimal pocet_plan;
            public SqlDecimal pocet_nenalezeno;
            public string vyrobni_cislo;
            public SqlInt32 vyrobni_cislo_rel;
            public string vyrobni_sarze;
            public SqlInt32 vyrobni_sarze_rel;
            public SqlInt32 umisteni_1;
            public string umisteni_1_refer;
            public SqlInt32 umisteni_2;
            public string umisteni_2_refer;
            public SqlInt32 merna_jednotka;
            public string merna_jednotka_refer;
            public SqlDecimal cena_jedn;
            public SqlDecimal prepocet_special;
            public SqlInt32 varianta;
            public string varianta_zbozi_refer;
            public SqlInt32 obchodni_pripad;
            public string obchodni_pripad_refer;
            public SqlInt32 utvar;
            public string utvar_refer;
            public SqlInt32 nakladovy_okruh;
            public string nakladovy_okruh_refer;
            public SqlInt32 jakost;
            public string jakost_refer;
            public SqlDateTime exspirace;
            public SqlDateTime datum_vyroby;
            public SqlInt32 uz_id1;
            public string uz_id1_refer;
            public string uz_id2;
            public string string_1;
            public string string_2;
            public SqlInt32 sklad;
            public SqlInt32 vyrobni_prikaz;
            public string vyrobni_prikaz_refer;
            public SqlInt32 operace_vp;
            public string operace_vp_refer;
            public SqlInt32 katalogove_cislo;
            public string katalogove_cislo_refer;
            public SqlInt32 baleni;
            public string baleni_refer;
            public SqlInt32 podklad;
            public string podklad_refer;
            public string typ;
            public string stav;

            /// <summary>
            /// Starts with every loaded field null through Clean.
            /// </summary>
            public PolozkaWMSArgs()
            {
                Clean();
            }

            /// <summary>
            /// Loads the given item; if the lookup finds nothing, Clean sets wms_polozka back to
            /// null, so a later save sends no subject.
            /// </summary>
            public PolozkaWMSArgs(int polozkaWms)
            {
                wms_polozka = polozkaWms;
                Refresh();
            }

            /// <summary>
            /// Reloads the item from the "polozkaWMS" lookup using the first row. Serial number,
            /// batch, their relations, the special conversion, the type and the state are not set
            /// here, so they keep their earlier values.
            /// </summary>
            public void Refresh()
            {
                Retrieve rtr = new Retrieve("polozkaWMS");
                rtr.AddParameter("wms_polozka", wms_polozka);

                DataTable dt;
                if (rtr.RetrieveDT(out dt) && dt.Rows.Count > 0)
                {
                    wms_doklad = dt.Rows[0].IsNull("wms_doklad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["wms_doklad"]);
                    // The item number is taken from the "cislo_nonsubjektu" column and replaces
                    // the one used for the lookup.
                    wms_polozka = dt.Rows[0].IsNull("cislo_nonsubjektu") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["cislo_nonsubjektu"]);
                    podklad_polozka = dt.Rows[0].IsNull("podklad_polozka") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["podklad_polozka"]);
                    zdroj = dt.Rows[0].IsNull("zdroj") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["zdroj"]);
                    zdroj_refer = dt.Rows[0].IsNull("zdroj_refer") ? "" : dt.Rows[0]["zdroj_refer"].ToString();
                    pocet = dt.Rows[0].IsNull("pocet") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["pocet"]);
                    pocet_jednotka = dt.Rows[0].IsNull("pocet_jednotka") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["pocet_jednotka"]);
                    pocet_navic = dt.Rows[0].IsNull("pocet_navic") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["pocet_navic"]);
                    pocet_nenalezeno = dt.Rows[0].IsNull("pocet_nenalezeno") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["pocet_nenalezeno"]);
                    umisteni_1 = dt.Rows[0].IsNull("umisteni_1") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["umisteni_1"]);
                    umisteni_1_refer = dt.Rows[0].IsNull("umisteni_1_refer") ? "" : dt.Rows[0]["umisteni_1_refer"].ToString();
                    umisteni_2 = dt.Rows[0].IsNull("umisteni_2") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["umisteni_2"]);
                    umisteni_2_refer = dt.Rows[0].IsNull("umisteni_2_refer") ? "" : dt.Rows[0]["umisteni_2_refer"].ToString();
                    merna_jednotka = dt.Rows[0].IsNull("merna_jednotka") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["merna_jednotka"]);
                    merna_jednotka_refer = dt.Rows[0].IsNull("merna_jednotka_refer") ? "" : dt.Rows[0]["merna_jednotka_refer"].ToString();
                    pocet_plan = dt.Rows[0].IsNull("pocet_plan") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["pocet_plan"]);
                    obchodni_pripad = dt.Rows[0].IsNull("obchodni_pripad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["obchodni_pripad"]);
                    obchodni_pripad_refer = dt.Rows[0].IsNull("obchodni_pripad_refer") ? "" : dt.Rows[0]["obchodni_pripad_refer"].ToString();
                    utvar = dt.Rows[0].IsNull("utvar") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["utvar"]);
                    utvar_refer = dt.Rows[0].IsNull("utvar_refer") ? "" : dt.Rows[0]["utvar_refer"].ToString();
                    nakladovy_okruh = dt.Rows[0].IsNull("nakladovy_okruh") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["nakladovy_okruh"]);
                    nakladovy_okruh_refer = dt.Rows[0].IsNull("nakladovy_okruh_refer") ? "" : dt.Rows[0]["nakladovy_okruh_refer"].ToString();
                    varianta = dt.Rows[0].IsNull("varianta_zbozi") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["varianta_zbozi"]);
                    varianta_zbozi_refer = dt.Rows[0].IsNull("varianta_zbozi_refer") ? "" : dt.Rows[0]["varianta_zbozi_refer"].ToString();
                    jakost = dt.Rows[0].IsNull("jakost") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["jakost"]);
                    jakost_refer = dt.Rows[0].IsNull("jakost_refer") ? "" : dt.Rows[0]["jakost_refer"].ToString();                                     
                    uz_id1 = dt.Rows[0].IsNull("uz_id1") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["uz_id1"]);
                    uz_id1_refer = dt.Rows[0].IsNull("uz_id1_refer") ? "" : dt.Rows[0]["uz_id1_refer"].ToString();
                    uz_id2 = dt.Rows[0].IsNull("uz_id2") ? "" : dt.Rows[0]["uz_id2"].ToString();
                    cena_jedn = dt.Rows[0].IsNull("cena_jedn") ? SqlDecimal.Null : Others.ConvertToDecimal(dt.Rows[0]["cena_jedn"]);
                    exspirace = dt.Rows[0].IsNull("exspirace") ? SqlDateTime.Null :
                        Others.ConvertToDateTime(dt.Rows[0]["exspirace"].ToString());
                    datum_vyroby = dt.Rows[0].IsNull("datum_vyroby") ? SqlDateTime.Null :
                        Others.ConvertToDateTime(dt.Rows[0]["datum_vyroby"].ToString());

                    vyrobni_prikaz = dt.Rows[0].IsNull("vyrobni_prikaz") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["vyrobni_prikaz"]);
                    vyrobni_prikaz_refer = dt.Rows[0].IsNull("vyrobni_prikaz_refer") ? "" : dt.Rows[0]["vyrobni_prikaz_refer"].ToString();
                    operace_vp = dt.Rows[0].IsNull("operace_vp") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["operace_vp"]);
                    operace_vp_refer = dt.Rows[0].IsNull("operace_vp_refer") ? "" : dt.Rows[0]["operace_vp_refer"].ToString();

                    katalogove_cislo = dt.Rows[0].IsNull("katalogove_cislo") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["katalogove_cislo"]);
                    katalogove_cislo_refer = dt.Rows[0].IsNull("katalogove_cislo_refer") ? "" : dt.Rows[0]["katalogove_cislo_refer"].ToString();

                    baleni = dt.Rows[0].IsNull("baleni") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["baleni"]);
                    baleni_refer = dt.Rows[0].IsNull("baleni_refer") ? "" : dt.Rows[0]["baleni_refer"].ToString();


                    podklad = dt.Rows[0].IsNull("podklad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["podklad"]);
                    podklad_refer = dt.Rows[0].IsNull("podklad_refer") ? "" : dt.Rows[0]["podklad_refer"].ToString();
                    string_1 = dt.Rows[0].IsNull("string_1") ? "" : dt.Rows[0]["string_1"].ToString();
                    string_2 = dt.Rows[0].IsNull("string_2") ? "" : dt.Rows[0]["string_2"].ToString();
                    sklad = dt.Rows[0].IsNull("sklad") ? SqlInt32.Null : Convert.ToInt32(dt.Rows[0]["sklad"]);
                }
                else
                    Clean();
            }

            /// <summary>
            /// Resets the loaded fields to null. Unit price, special conversion, user fields,
            /// texts, stock, underlying document, type and state are not reset here; on a new
            /// object they are already null.
            /// </summary>
            public void Clean()
            {
                wms_doklad = SqlInt32.Null;
                wms_polozka = SqlInt32.Null;
                podklad_polozka = SqlInt32.Null;
                zdroj = SqlInt32.Null;
                vyrobni_cislo_rel = SqlInt32.Null;
                vyrobni_sarze_rel = SqlInt32.Null;
                vyrobni_cislo = null;
                vyrobni_sarze = null;
                zdroj_refer = null;
                pocet = SqlDecimal.Null;
                pocet_jednotka = SqlDecimal.Null;
                pocet_navic = SqlDecimal.Null;
                pocet_nenalezeno = SqlDecimal.Null;
                umisteni_1 = SqlInt32.Null;
                umisteni_1_refer = null;
                umisteni_2 = SqlInt32.Null;
                umisteni_2_refer = null;
                merna_jednotka = SqlInt32.Null;
                merna_jednotka_refer = null;
                pocet_plan = SqlDecimal.Null;
                exspirace = SqlDateTime.Null;
                datum_vyroby = SqlDateTime.Null;
                operace_vp = SqlInt32.Null;
                operace_vp_refer = null;
                vyrobni_prikaz = SqlInt32.Null;
                vyrobni_prikaz_refer = null;
                jakost = SqlInt32.Null;
                jakost_refer = null;
                obchodni_pripad = SqlInt32.Null;
                obchodni_pripad_refer = null;
                utvar = SqlInt32.Null;
                utvar_refer = null;
                nakladovy_okruh = SqlInt32.Null;
                nakladovy_okruh_refer = null;
                varianta = SqlInt32.Null;
                varianta_zbozi_refer = null;
                katalogove_cislo = SqlInt32.Null;
                katalogove_cislo_refer = null;
                baleni = SqlInt32.Null;
                baleni_refer = null;
            }
        }

        /// <summary>
        /// Množství na rozpadu.
        /// </summary>
        public struct MnozstviRozpad
        {
            /// <summary>
            /// Stock quantity, extra quantity and locked quantity of one breakdown, as filled by
            /// MnozstviNaRozpad; all are 0 when the lookup finds nothing.
            /// </summary>
            public decimal Stavem;
            public decimal Navic;
            public decimal Zamceno;
        }

        #endregion
    }
}
