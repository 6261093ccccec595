/*
 * Wraps one commercial document (DokumentHandlowy) in a COM-visible object, turning plain string
 * and integer properties into lookups of document definitions, warehouses, contractors, payment
 * methods and cash desks. A caller gets the object from getInstance, which drops any earlier
 * transaction, opens a new one from the parent's session, adds the document row and sets defaults.
 * The caller then fills the document through the properties and Pozycja, and calls Save, which
 * verifies the document, may add a cash receipt, sets its state and commits. One static instance
 * is reused, so only one document is edited at a time, and Save or Delete always ends that editing
 * by disposing the transaction and clearing the document. The Bufor, ForceSave and All flags
 * decide whether an incomplete or rejected document is kept in the buffer with a marker in its
 * description or whether the save fails.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Magazyny;

namespace ZenneTix
{
    [
        Description("Klasa dokumentu handlowego.\r\nUWAGA! Kolejność:\r\nKontrahent lub MagazynDo, ..., Pozycje, ..., SposobZaplaty, TerminZaplaty, Kasa, ..."),
        ComVisible(true),
        ClassInterface(ClassInterfaceType.AutoDual)
    ]
    public class FenlevelDokumentHa
    {
        /// <summary>
        /// Gives access to the session and to the handel, magazyny, crm and kasa modules that every
        /// lookup below uses.
        /// </summary>
        internal FenlevelEnova mscenova;                          // parent mscenova
        /// <summary>
        /// Opened in getInstance and released in Delete; a null value means no document is being
        /// edited, and Save then does nothing.
        /// </summary>
        private ITransaction transaction;                    // transakcja
        internal DokumentHandlowy dokument;                  // dokument

        private bool bBufor = true;                          // czy dokument w buforze		
        private bool bForceSave = false;                     // czy zapisać do bufora dokument jeżeli nie udalo się wprowadzić wszystkich pozycji
        private bool bOk = false;                            // czy powiodło się zapisywanie dokumentu
        /// <summary>
        /// Internal, so other classes in the assembly can clear it. Save reads it to decide between
        /// failing and force-saving to the buffer.
        /// </summary>
        internal bool bAll = true;                           // czy udało się wprowadzic wszystkie pozycje; ustawiane jesli wyjątek

        /// <summary>
        /// Shared by every getInstance call, so a new document discards the one still being edited.
        /// </summary>
        private static FenlevelDokumentHa instance;

        /// <summary>
        /// Hidden from COM. It resets the shared instance and prepares a fresh document; if any
        /// step fails, the new transaction is disposed before the exception propagates.
        /// </summary>
        [ComVisible(false)]
        public static FenlevelDokumentHa getInstance(FenlevelEnova parent, String Typ, Boolean OdBrutto = false)
        {
            if (instance == null) instance = new FenlevelDokumentHa();	
            instance.mscenova = parent;        

            // Disposes the previous transaction first, so nothing from an unsaved earlier document
            // can be committed with the new one.
            instance.Delete();
            instance.transaction = instance.mscenova.session.Logout(true);
            try
            {                                
                // typ dokumentu
                if (!instance.mscenova.IsTypHa(Typ)) throw new InvalidOperationException("Nie odnaleziono definicja dokumentu o symbolu: '" + Typ + "'. ");
                // The definition must be assigned before AddRow, and the Typ setter below then
                // checks it again, rejecting categories it does not accept.
                instance.dokument = new DokumentHandlowy();
                instance.dokument.Definicja = instance.mscenova.handelmodule.DefDokHandlowych.WgSymbolu[Typ];
                instance.mscenova.handelmodule.DokHandlowe.AddRow(instance.dokument);                
                // The private setter looks the symbol up again and throws for any category outside
                // its list, so getInstance fails for such definitions.
                instance.Typ = Typ;
                instance.OdBrutto = OdBrutto;
                // magazyn
                instance.dokument.Magazyn = instance.mscenova.magazynymodule.Magazyny.Firma;
                // rabat
                instance.dokument.Rabat = new Percent(0);
                // opcje
                instance.bBufor = true;
                // Flags are reset because the instance is reused; otherwise values from the
                // previous document would carry over.
                instance.bForceSave = false;
                instance.bOk = false;
                instance.bAll = true;
            }
            catch (Exception e) {instance.Delete(); throw e;}
            return instance;
        }

        /// <summary>
        /// Validates and commits the document. Whether it succeeds or throws, the finally block
        /// calls Delete, so the object cannot be edited afterwards and only Ok, Bufor and All keep
        /// meaningful values.
        /// </summary>
        [Description("Zapisanie w pamięci obiektu dokumentu handlowego.\r\nZapis do bazy nastąpi po wywołaniu session.Save()")]
        public void Save()
        {
            Naleznosc naleznosc = null;
            Wplata wplata = null;
            // Save does nothing and Ok stays false when it is called before getInstance or after
            // Delete.
            if (instance == null) return;
            if (transaction == null) return;
            try
            {                
                // weryfikacja zatwierdzenia oraz forcesave
                if (!bAll)
                {
                    // With ForceSave, a document with missing lines is kept in the buffer and gets
                    // a marker prepended to its description; without it, the exception skips the
                    // commit and the finally block discards the document.
                    if (bForceSave)
                    {
                        bBufor = true;
                        dokument.Opis = ("[DOKUMENT NIEPEŁNY: Nie udało się wprowadzić wszystkich pozycji.]\r\n" + dokument.Opis).Trim();
                    }
                    else throw new InvalidOperationException("Nie udało się wprowadzić wszystkich pozycji.");
                }
                // weryfikacja błędów
                mscenova.session.Events.Invoke();
                // Runs pending business events before verification, so errors raised by those
                // events are also reported here, before any payment is touched.
                mscenova.session.Verifiers.VerifyAllErrors();
                // sposób i termin zapłaty (sprzedaż)
                if (dokument.Kategoria == KategoriaHandlowa.Sprzedaz)
                {                    
                    // Only the first payment is used, here and in every payment-related property
                    // below; a sale without a receivable skips the receipt.
                    naleznosc = (Naleznosc)dokument.Platnosci.GetNext();
                    // zapłata gotówką
                    if ((naleznosc != null) && (SposobZaplaty == "G") && (TerminZaplaty == 0) && !bBufor)
                    {
                        // Only a sale that is to be approved gets its receipt. The cash desk is taken
                        // from the payment's EwidencjaSP, so Kasa or KasaId must be set before Save;
                        // a new report is opened on the document date for the receipt.
                        wplata = new Wplata(dokument, ((Soneta.Kasa.Kasa)naleznosc.EwidencjaSP).NowyRaport(dokument, dokument.Data));
                        // The receipt is added to the table before its fields are set, and it is
                        // committed together with the document in the same transaction.
                        mscenova.kasamodule.Zaplaty.AddRow(wplata);
                        wplata.Podmiot = dokument.Kontrahent;
                        wplata.SposobZaplaty = naleznosc.SposobZaplaty;
                        wplata.Opis = naleznosc.Opis;
                        wplata.Kwota = naleznosc.Kwota;
                    }
                }
                // zapis                
                try {dokument.Stan = bBufor ? StanDokumentuHandlowego.Bufor : StanDokumentuHandlowego.Zatwierdzony;}
                catch (Exception blad)
                {
                    // A failed state change is rethrown when the buffer was requested or ForceSave
                    // is off. Otherwise the receipt added above is removed, the document is put in
                    // the buffer, and the error text is prepended as a DOKUMENT WADLIWY marker.
                    if (bBufor || !bForceSave) throw blad;
                    if (wplata != null) wplata.Delete();
                    bBufor = true;
                    dokument.Stan = bBufor ? StanDokumentuHandlowego.Bufor : StanDokumentuHandlowego.Zatwierdzony;
                    dokument.Opis = ("[DOKUMENT WADLIWY: " + blad.Message + "]\r\n" + dokument.Opis).Trim();
                }
                // zatwierdzenie
                transaction.Commit();
                // Set only after a successful commit; any exception above leaves it false.
                bOk = true;
            }
            finally               
            {
                // The finally block runs on success and on failure, so the transaction is always
                // disposed here; after a commit this only releases it.
                wplata = null;
                naleznosc = null;
                Delete();
            }            
        }

        /// <summary>
        /// Drops the current document without saving by disposing the transaction. It is safe to
        /// call repeatedly, because every step checks for null first.
        /// </summary>
        [Description("Usunięcie z pamięci obiektu dokumentu handlowego bez zapisywania.")]
        public void Delete()
        {
            // Checks the shared field, not this object, so a wrapper created with the implicit
            // public constructor before any getInstance call does nothing here.
            if (instance == null) return;
            if (transaction != null)
            {
                transaction.Dispose();
            }
            transaction = null;
            dokument = null;
        }        

        /// <summary>
        /// Sets a named feature on the document; the name must exist as a feature for this table,
        /// and the value is passed as given.
        /// </summary>
        [Description("Ustawienie wartości cechy.\r\nnazwa - nazwa cechy\r\nwartosc - wartość dowolnego typu ustawiana dla cechy")]
        public void Cecha(String nazwa, Object wartosc)
        {
            dokument.Features[nazwa] = wartosc;
        }

        /// <summary>
        /// Creates a line item for this document through FenlevelPozycjaHa.getInstance, with this
        /// wrapper as its parent.
        /// </summary>
        [
        Description("Utworzenie obiektu pozycji dokumentu handlowego")
        ]
        public FenlevelPozycjaHa Pozycja()
        {
            return FenlevelPozycjaHa.getInstance(this);
        }

        /// <summary>
        /// Exposes the definition symbol; the getter returns an empty string after Save or Delete,
        /// when dokument is null.
        /// </summary>
        public String Typ
        {
            [Description("Typ dokumentu.")]
            get
            {
                try {return dokument.Definicja.Symbol;}
                catch (Exception) {return "";}                
            }
            // The symbol is first resolved to an ID, so an unknown symbol fails with a clear
            // message. Only sales, warehouse receipts and issues, inter-warehouse moves, customer
            // orders and reservations are accepted; the definition is then reassigned by that ID.
            private set
            {
                int defid;
                try{defid = mscenova.handelmodule.DefDokHandlowych.WgSymbolu[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono definicja dokumentu o symbolu: '" + value + "'. " + e.Message);}
                // kategoria
                switch (mscenova.handelmodule.DefDokHandlowych.WgSymbolu[value].Kategoria)
                {
                    case KategoriaHandlowa.Sprzedaz :
                    case KategoriaHandlowa.PrzyjecieMagazynowe :
                    case KategoriaHandlowa.WydanieMagazynowe :
                    case KategoriaHandlowa.PrzesuniecieMiedzymagazynowe :
                    case KategoriaHandlowa.PrzyjecieMiedzymagazynowe :
                    case KategoriaHandlowa.ZamowienieOdbiorcy :
                    case KategoriaHandlowa.RezerwacjaOdbiorcy :
                        break;
                    default :
                        throw new InvalidOperationException("Bladna kategoria definicji dokumentu o symbolu: '" + value + "'");
                }
                // zmiana
                try {dokument.Definicja = mscenova.handelmodule.DefDokHandlowych[defid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zeminić definicji dokumentu. " + e.Message);}
            }
        }

        /// <summary>
        /// Reads and writes the number part of the document's numbering; there is no range check.
        /// </summary>
        public int Numer
        {
            [Description("Numer.")]
            get {return dokument.Numer.Numer;}
            set {dokument.Numer.Numer = value;}
        }
        /// <summary>
        /// Passes through to the document's series.
        /// </summary>
        public String Seria
        {
            [Description("Seria.")]
            get {return dokument.Seria;}
            set {dokument.Seria = value;}
        }
        /// <summary>
        /// Converts between System.DateTime and the Soneta Date type.
        /// </summary>
        public System.DateTime Data
        {
            [Description("Data.")]
            get {return (System.DateTime)dokument.Data;}
            // The operation date always follows the document date, so both stay equal when set
            // here.
            set {dokument.Data = (Date)value; dokument.DataOperacji = (Date)value;}
        }
        /// <summary>
        /// Reads or sets the warehouse by symbol. The default set in getInstance is the company
        /// warehouse; because later steps depend on the warehouse, it should be changed before
        /// lines are added.
        /// </summary>
        public String Magazyn
        {
            [Description("Magazyn kod w którym wykonywany jest dokument.\r\nPodczas tworzenia nowego dokumentu ustawiany na domyślny magazyn firmy.\r\nUWAGA! Ustawić na samym początku.")]
            get
            {
                try {return dokument.Magazyn.Symbol;}
                catch (Exception) {return "";}                
            }
            set
            {
                int magazynid;
                // The symbol is resolved to an ID and the row is fetched again by ID, so a missing
                // symbol and a failed assignment give different messages.
                try{magazynid = mscenova.magazynymodule.Magazyny.WgSymbol[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono magazynu o symbolu: '" + value + "'. " + e.Message);}
                try {dokument.Magazyn = mscenova.magazynymodule.Magazyny[magazynid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić magazynu. " + e.Message);}
            }
        }
        /// <summary>
        /// The same as Magazyn but keyed by ID; the getter returns 0 when there is no document or
        /// no warehouse.
        /// </summary>
        public int MagazynId
        {
            [Description("Magazyn ID w którym wykonywany jest dokument.\r\nPodczas tworzenia nowego dokumentu ustawiany na domyślny magazyn firmy.\r\nUWAGA! Ustawić na początku.")]
            get
            {
                try {return dokument.Magazyn.ID;}
                catch (Exception) {return 0;}                
            }
            set
            {
                int magazynid;
                try{magazynid = mscenova.magazynymodule.Magazyny[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono magazynu o ID: '" + value + "'. " + e.Message);}
                try {dokument.Magazyn = mscenova.magazynymodule.Magazyny[magazynid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić magazynu. " + e.Message);}

            }
        }
        /// <summary>
        /// Target warehouse by symbol; an empty or whitespace value clears it instead of looking
        /// anything up.
        /// </summary>
        public String MagazynDo
        {
            [Description("Magazyn kod docelowy.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.MagazynDo.Symbol;}
                catch (Exception) {return "";}                
            }
            set
            {
                if (value.Trim() == "") {dokument.MagazynDo = null; return;}
                int magazynid;
                try{magazynid = mscenova.magazynymodule.Magazyny.WgSymbol[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono magazynu docelowego o symbolu: '" + value + "'. " + e.Message);}
                try {dokument.MagazynDo = mscenova.magazynymodule.Magazyny[magazynid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić magazynu docelowego. " + e.Message);}
            }
        }
        /// <summary>
        /// Target warehouse by ID; 0 clears it, and the getter returns 0 when it is unset.
        /// </summary>
        public int MagazynDoId
        {
            [Description("Magazyn ID docelowy.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.MagazynDo.ID;}
                catch (Exception) {return 0;}                
            }
            set
            {
                if (value == 0) {dokument.MagazynDo = null; return;}
                int magazynid;
                try{magazynid = mscenova.magazynymodule.Magazyny[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono magazynu docelowego o ID: '" + value + "'. " + e.Message);}
                try {dokument.MagazynDo = mscenova.magazynymodule.Magazyny[magazynid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić magazynu docelowego. " + e.Message);}
            }
        }        
        /// <summary>
        /// Payer by ID; 0 clears it. Whatever the outcome, the finally block resets the document
        /// discount to 0%, even when the assignment throws.
        /// </summary>
        public int KontrahentId
        {
            [Description("Kontrahent (płatnik) ID.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów innych niż Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.Kontrahent.ID;}
                catch (Exception) {return 0;}                
            }
            set
            {
                // Clearing the contractor also runs no lookup, but unlike a failed lookup it
                // leaves the discount untouched because it returns before the try.
                if (value == 0) {dokument.Kontrahent = null; return;}
                int konid;
                try{konid = mscenova.crmmodule.Kontrahenci[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono kontrahenta o ID: '" + value + "'. " + e.Message);}
                try
                {
                    try {dokument.Kontrahent = mscenova.crmmodule.Kontrahenci[konid];}
                    catch (Exception e) {throw new InvalidOperationException("Nie można zmienić kontrahenta. " + e.Message);}                                        
                }
                finally {dokument.Rabat = new Percent(0);}
            }
        }
        /// <summary>
        /// Payer by code; a blank code clears it. Otherwise the code is resolved through WgKodu to
        /// an ID, and the discount is reset to 0% afterwards as in KontrahentId.
        /// </summary>
        public String Kontrahent
        {
            [Description("Kontrahent (płatnik) kod.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów innych niż Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.Kontrahent.Kod;}
                catch (Exception) {return "";}                
            }
            set
            {
                if (value.Trim() == "") {dokument.Kontrahent = null; return;}
                int konid;
                try{konid = mscenova.crmmodule.Kontrahenci.WgKodu[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono kontrahenta o kodzie: '" + value + "'. " + e.Message);}
                try
                {
                    try {dokument.Kontrahent = mscenova.crmmodule.Kontrahenci[konid];}
                    catch (Exception e) {throw new InvalidOperationException("Nie można zmienić kontrahenta. " + e.Message);}                                        
                }
                finally {dokument.Rabat = new Percent(0);}
            }
        }
        /// <summary>
        /// Recipient by ID, with the same clearing on 0 and the same discount reset as the payer
        /// setters.
        /// </summary>
        public int OdbiorcaId
        {
            [Description("Odbiorca ID.\r\nAutomatycznie ustawiane na kontrahent ID po zmianie kontrahenta.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów innych niż Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.Odbiorca.ID;}
                catch (Exception) {return 0;}                
            }
            set
            {
                if (value == 0) {dokument.Odbiorca = null; return;}
                int konid;
                try{konid = mscenova.crmmodule.Kontrahenci[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono odbiorcy o ID: '" + value + "'. " + e.Message);}
                try
                {
                    try {dokument.Odbiorca = mscenova.crmmodule.Kontrahenci[konid];}
                    catch (Exception e) {throw new InvalidOperationException("Nie można zmienić odbiorcy. " + e.Message);}                    
                }
                finally {dokument.Rabat = new Percent(0);}
            }
        }
        /// <summary>
        /// Recipient by code; a blank code clears it, and any other code is resolved through WgKodu
        /// before the discount reset.
        /// </summary>
        public String Odbiorca
        {
            [Description("Odbiorca kod.\r\nAutomatycznie ustawiane na kontrahent kod po zmianie kontrahenta.\r\nUWAGA! Ustawić na początku.\r\nUWAGA! Dotyczy wyłącznie dokumentów innych niż Przesunięcie Magazynowe.")]
            get
            {
                try {return dokument.Odbiorca.Kod;}
                catch (Exception) {return "";}                
            }
            set
            {
                if (value.Trim() == "") {dokument.Odbiorca = null; return;}
                int konid;
                try{konid = mscenova.crmmodule.Kontrahenci.WgKodu[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono odbiorcy o kodzie: '" + value + "'. " + e.Message);}
                try
                {
                    try {dokument.Odbiorca = mscenova.crmmodule.Kontrahenci[konid];}
                    catch (Exception e) {throw new InvalidOperationException("Nie można zmienić odbiorcy. " + e.Message);}
                }
                finally {dokument.Rabat = new Percent(0);}
            }
        }
        /// <summary>
        /// Requested target state before Save; Save may force it to true. After Save it tells
        /// whether the document ended in the buffer.
        /// </summary>
        public bool Bufor
        {
            [Description("Czy dokument ma zostać zapisany do bufora.\r\nPo wykonaniu funckji Save() zwraca informację czy dokument jest w buforze czy zatwierdzony.")]
            get {return bBufor;}
            set {bBufor = value;}            
        }
        /// <summary>
        /// Allows Save to keep in the buffer a document with missing lines or one whose approval
        /// failed, instead of throwing.
        /// </summary>
        public bool ForceSave
        {
            [Description("Czy zapisać do bufora dokument dla którego nie udało się wprowadzić wszystkich pozycji lub zmienić statusu na Zatwierdzony.")]
            get {return bForceSave;}
            set {bForceSave = value;}            
        }
        /// <summary>
        /// Read-only; only Save sets it, and only after the commit.
        /// </summary>
        public bool Ok
        {
            [Description("Czy powiodło się zapisywanie dokumentu.\r\nUstawiane po wykonaniu funkcji Save()")]
            get {return bOk;}
        }
        /// <summary>
        /// Read-only here; it starts true in getInstance and is cleared through the internal field.
        /// </summary>
        public bool All
        {
            [Description("Czy wprowadzono wszystkie pozycje.\r\nUstawiane na false przy pierwszej pozycji której wprowadzenie nie udało się.")]
            get {return bAll;}
        }
        /// <summary>
        /// Only getInstance can set it, so the VAT calculation mode is fixed when the document is
        /// created.
        /// </summary>
        public bool OdBrutto
        {
            [Description("Czy dokument jest liczony od brutto.")]
            get {return (dokument.LiczonaOd == SposobLiczeniaVAT.Brutto);}
            private set {dokument.LiczonaOd = value ? SposobLiczeniaVAT.Brutto : SposobLiczeniaVAT.Netto;}
        }

        /// <summary>
        /// Passes through to the external document number.
        /// </summary>
        public String NumerObcy
        {
            [Description("Numer obcy.")]
            get {return dokument.Obcy.Numer;}
            set {dokument.Obcy.Numer = value;}
        }

        /// <summary>
        /// Save may prepend DOKUMENT NIEPEŁNY or DOKUMENT WADLIWY markers to the text set here,
        /// each followed by a line break.
        /// </summary>
        public String Opis
        {
            [Description("Opis.\r\nUWAGA! Jeżeli nie udało się wprowadzić wszystkich pozycji to na początku wstawiany jest automatycznie tekst DOKUMENT NIEPEŁNY\r\nUWAGA! Jeżeli nie udało się zatwierdzić dokumentu to na początku wstawiany jest automatycznie tekst DOKUMENT WADLIWY")]
            get {return dokument.Opis;}
            set {dokument.Opis = value;}
        }

        /// <summary>
        /// Maps the first payment's method ID to a letter: the letter's index in "GP~CK" plus one
        /// gives the ID, so "P" gives index 1 and ID 2, and ID 4 reads back as "C".
        /// </summary>
        public String SposobZaplaty
        {
            [Description("Sposób zapłaty.\r\nDopuszczalne litery:\r\nG - gotówka,  P - przelew, C - czek, K - kredyt\r\nUWAGA! Ustawić wyłącznie jeśli wartość dokumentu jest większa od 0 (po wprowadzeniu pozycji).\r\nUWAGA! Dotyczy wyłącznie dokumentów Sprzedaż.")]
            get
            {
                String wynik;
                try
                {                                        
                    // The getter returns "G" when there is no document, no payment, or an ID
                    // outside 1 to 5.
                    wynik = "GP~CK"[((Naleznosc)dokument.Platnosci.GetNext()).SposobZaplaty.ID - 1].ToString();
                }
                catch (Exception)  {wynik = "G";}
                return wynik;
            }
            set
            {
                int sposid;                
                try
                {                    
                    // Only the first character counts and case is ignored, so "przelew" selects ID
                    // 2. An unknown letter gives index -1 and looks up ID 0, and an empty or null
                    // value throws; all of these failures are rethrown as
                    // InvalidOperationException.
                    sposid = mscenova.kasamodule.SposobyZaplaty["GP~CK".IndexOf(value[0].ToString(), StringComparison.OrdinalIgnoreCase) + 1].ID;                                                    
                }
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono sposobu zapłaty dla: '" + value + "'. " + e.Message);}
                try {((Naleznosc)dokument.Platnosci.GetNext()).SposobZaplaty = mscenova.kasamodule.SposobyZaplaty[sposid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić sposobu zapłaty. " + e.Message);}                
            }
        }

        /// <summary>
        /// Payment term in days on the first payment; Save treats a term of 0 together with "G" as
        /// cash and adds a receipt.
        /// </summary>
        public int TerminZaplaty
        {
            [Description("Termin zapłaty w dniach.\r\nUWAGA! Ustawić wyłącznie jeśli wartość dokumentu jest większa od 0 (po ustaleniu SposobZaplaty).\r\nUWAGA! Dotyczy wyłącznie dokumentów Sprzedaż.")]
            get
            {
                // Returns 0 when there is no payment, which also happens for documents without a
                // receivable.
                try {return ((Naleznosc)dokument.Platnosci.GetNext()).TerminDni;}
                catch (Exception) {return 0;}
            }
            set
            {                
                try {((Naleznosc)dokument.Platnosci.GetNext()).TerminDni = value;}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić terminu zapłaty. " + e.Message);}                
            }
        }

        /// <summary>
        /// Delivery deadline stored as a date but exposed as a day offset from the document date.
        /// </summary>
        public int TerminDostawy
        {
            [Description("Termin dostawy w dniach.\r\n")]
            get
            {
                if (dokument.Dostawa.Termin == Date.Empty) return 0;
                // For example, Data on the 10th and a delivery date on the 24th give 14. Because
                // the offset is computed at read time, changing Data later changes this value.
                return (dokument.Dostawa.Termin - dokument.Data);
            }
            set
            {
                // Relies on the current Data, so Data should be set first; on the 10th, a value of
                // 14 stores the 24th.
                dokument.Dostawa.Termin = dokument.Data + value;                
            }
        }

        /// <summary>
        /// Cash desk of the first payment by symbol. Save opens the receipt's report on this desk,
        /// so it must be set for cash sales that are approved.
        /// </summary>
        public String Kasa
        {
            [Description("Kasa (ewidencja ŚP) symbol.\r\nUWAGA! Ustawić wyłącznie jeśli wartość dokumentu jest większa od 0 (po ustaleniu SposobZaplaty).\r\nUWAGA! Dotyczy wyłącznie dokumentów Sprzedaż.")]
            get
            {
                try {return ((Naleznosc)dokument.Platnosci.GetNext()).EwidencjaSP.Symbol;}
                catch (Exception) {return "";}
            }
            set
            {
                int kasaid;                
                // The symbol index can hold several rows; the first one returned is used.
                try {kasaid = mscenova.kasamodule.EwidencjeSP.WgSymbolu[value].GetNext().ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono kasy o symbolu: '" + value + "'. " + e.Message);}
                try {((Naleznosc)dokument.Platnosci.GetNext()).EwidencjaSP = mscenova.kasamodule.EwidencjeSP[kasaid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić kasy. " + e.Message);}                
            }
        }
        /// <summary>
        /// The same as Kasa but keyed by ID; the getter returns 0 when no desk or payment exists.
        /// </summary>
        public int KasaId
        {
            [Description("Kasa (ewidencja ŚP) ID.\r\nUWAGA! Ustawić wyłącznie jeśli wartość dokumentu jest większa od 0 (po ustaleniu SposobZaplaty).\r\nUWAGA! Dotyczy wyłącznie dokumentów Sprzedaż.")]
            get
            {
                try {return ((Naleznosc)dokument.Platnosci.GetNext()).EwidencjaSP.ID;}
                catch (Exception) {return 0;}
            }
            set
            {
                int kasaid;                
                try {kasaid = mscenova.kasamodule.EwidencjeSP[value].ID;}
                catch(Exception e) {throw new InvalidOperationException("Nie odnaleziono kasy o ID: '" + value + "'. " + e.Message);}
                try {((Naleznosc)dokument.Platnosci.GetNext()).EwidencjaSP = mscenova.kasamodule.EwidencjeSP[kasaid];}
                catch (Exception e) {throw new InvalidOperationException("Nie można zmienić kasy. " + e.Message);}                
            }
        }

        /// <summary>
        /// Order confirmation as its integer enum value. The cast does no range check, so a value
        /// outside the listed ones is passed to the document as is.
        /// </summary>
        public int Potwierdzenie
        {
            [Description("Potwierdzenie zamówienia.\r\nDopuszczalne wartości:\r\n0 -Niepotwierdzony, 1 - Potwierdzony, 2 - Zaakceptowany\r\nUWAGA! Dotyczy wyłącznie dokumentów Zamówienie Odbiorcy")]
            get
            {
                return (int)dokument.Potwierdzenie;
            }
            set
            {
                dokument.Potwierdzenie = (PotwierdzenieDokumentuHandlowego)value;
            }
        }

        /// <summary>
        /// Passes through to the document's note.
        /// </summary>
        public String Notatki
        {
            [Description("Notatki.")]
            get {return dokument.Note;}
            set {dokument.Note = value;}
        }

        /// <summary>
        /// Document totals converted from the Soneta amount types to double for COM clients; like
        /// the other getters without try, it throws after Save because dokument is null.
        /// </summary>
        public Double Netto
        {
            [Description("Wartość netto dokumentu.")]
            get {return (double)dokument.Suma.Netto;}
        }
        public Double Brutto
        {
            [Description("Wartość brutto dokumentu.")]
            get {return (double)dokument.Suma.Brutto;}
        }
        public Double VAT
        {
            [Description("Kwota VAT dokumentu.")]
            get {return (double)dokument.Suma.VAT;}
        }
        /// <summary>
        /// Counts the lines currently on the document; lines that failed to be added are not
        /// counted.
        /// </summary>
        public int Liczba
        {
            [Description("Liczba pozycji dokumentu.")]
            get {return dokument.Pozycje.Count;}
        }

    }
}
