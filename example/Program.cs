/*
 * Runs the demo from end to end: it creates and registers the Demo database, logs on through
 * FenlevelEnova and prints checks of the master data. It then writes customers, two sales invoices
 * and a cash receipt, and prints the results as it goes. The customer steps save ABC, call
 * enova.Delete before any enova.Save and check ABC again; they then save ABC and XYZ, call
 * enova.Save and try a duplicate ABC. A separate read-only session on the database reads back the
 * cash payment; it sees only rows that an earlier enova.Save wrote.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Kasa;
using ZenneTix;
using ZenneTix.Example;

// The ERP's part: a registered company database with its operator and master data.
var baza = Baza.Utworz("Demo");

// The caller's part: the library as another program drives it.
var enova = new FenlevelEnova();
// Initialize runs before Login. BusApplication's indexer, which finds a database by name, throws
// while Loader.Loaded is false.
enova.Initialize();
// The name and credentials must match Baza: an unknown name makes the indexer throw
// ArgumentException, and a wrong operator or password makes Database.Login throw.
enova.Login("Demo", false, Baza.Operator, Baza.Haslo);

Console.WriteLine("Dane podstawowe:");
// MAG was added first, so it has ID 1, and both checks refer to the same warehouse.
Console.WriteLine($"  IsMagazyn(MAG): {enova.IsMagazyn("MAG")}, IsMagazynId(1): {enova.IsMagazynId(1)}");
Console.WriteLine($"  IsTowar(DLUGOPIS): {enova.IsTowar("DLUGOPIS")}, IsTowar(OLOWEK): {enova.IsTowar("OLOWEK")}");
Console.WriteLine($"  IsTypHa(FV): {enova.IsTypHa("FV")}, IsTypHa(FZ): {enova.IsTypHa("FZ")}");
Console.WriteLine($"  IsTypKa(KP): {enova.IsTypKa("KP")}, IsTypKa(KW): {enova.IsTypKa("KW")}");
// SposobZaplaty rows carry no symbol. Baza.Utworz created them in the order of GP~CK, so G is ID 1
// and P is ID 2.
Console.WriteLine($"  IsKasa(KASA): {enova.IsKasa("KASA")}, IsSposobZaplaty(G): {enova.IsSposobZaplaty("G")}, IsDefinicjaPlatnosci(P): {enova.IsDefinicjaPlatnosci("P")}");

// Returns the customer unsaved, so each caller decides when to call Save.
FenlevelKontrahent Kontrahent(string kod, string platnosc, int termin) {
	var kontrahent = enova.Kontrahent();
	kontrahent.Kod = kod;
	kontrahent.Nazwa = kod + " Sp. z o.o.";
	kontrahent.Miejscowosc = "Kraków";
	kontrahent.Rabat = 5;
	kontrahent.DefinicjaPlatnosci = platnosc;
	kontrahent.TerminPlatnosci = termin;
	kontrahent.Cecha("Branża", "handel");
	return kontrahent;
}

var abc = Kontrahent("ABC", "G", 0);
abc.Save();
enova.Delete();
Console.WriteLine($"Kontrahent ABC zapisany w sesji (Ok {abc.Ok}), sesja porzucona: IsKontrahent(ABC) {enova.IsKontrahent("ABC")}");
abc = Kontrahent("ABC", "G", 0);
Console.WriteLine($"  odczyt: {abc.Kod}, {abc.Nazwa}, {abc.Miejscowosc}, rabat {abc.Rabat:0.##}%, płatność {abc.DefinicjaPlatnosci}");
abc.Save();
Kontrahent("XYZ", "P", 14).Save();
enova.Save();
Console.WriteLine($"  sesja zapisana: IsKontrahent(ABC) {enova.IsKontrahent("ABC")}, IsKontrahent(XYZ) {enova.IsKontrahent("XYZ")}");
var duplikat = Kontrahent("ABC", "G", 0);
// Only InvalidOperationException is caught, the type that SessionVerifiers.VerifyAllErrors throws
// for Kontrahent.Weryfikuj's duplicate-code message; any other type ends the program.
try { duplikat.Save(); } catch (InvalidOperationException ex) { Console.WriteLine($"  drugi ABC: Ok {duplikat.Ok} ({ex.Message})"); }

// Each invoice has the same two positions. DLUGOPIS gives 2 × 10.00 = 20.00 net and ZESZYT gives
// 50.00 less 10% = 45.00 net, so 65.00 in all. VAT at 23% is 4.60 + 10.35 = 14.95, and the gross
// is 79.95, the amount the KP below settles.
string Faktura(string kontrahent, Action<FenlevelDokumentHa> platnosc) {
	var fv = enova.DokumentHa("FV", false);
	fv.Kontrahent = kontrahent;
	foreach (var (towar, ilosc, cena, rabat) in new[] { ("DLUGOPIS", 2.0, 10.0, 0.0), ("ZESZYT", 1.0, 50.0, 10.0) }) {
		var pozycja = fv.Pozycja();
		pozycja.Towar = towar;
		pozycja.Ilosc = ilosc;
		pozycja.Cena = cena;
		pozycja.Rabat = rabat;
		pozycja.Save();
	}
	// The callback runs after the positions are saved and before Bufor is cleared, so the payment
	// settings are set before the invoice leaves the buffer.
	platnosc(fv);
	fv.Bufor = false;
	// DokumentBase numbers each document within its definition as the highest number plus one. In
	// a fresh database ABC's invoice is therefore FV/1 and XYZ's is FV/2.
	var numer = "FV/" + fv.Numer;
	Console.WriteLine($"{numer} dla {kontrahent}: netto {fv.Netto:0.00}, VAT {fv.VAT:0.00}, brutto {fv.Brutto:0.00}, pozycji {fv.Liczba}, płatność {fv.SposobZaplaty} {fv.TerminZaplaty} dni");
	fv.Save();
	Console.WriteLine($"  Ok {fv.Ok}, w buforze {fv.Bufor}");
	return numer;
}

Faktura("ABC", fv => { fv.SposobZaplaty = "G"; fv.TerminZaplaty = 0; fv.Kasa = "KASA"; });
// The empty callback leaves payment and term at whatever the invoice took from XYZ. The returned
// number is kept for the settlement below.
var fvXyz = Faktura("XYZ", fv => { });
enova.Save();

// Each Session loads rows that are saved in the database and keeps its own copies, so this session
// sees only what enova.Save wrote.
using (var login = baza.Login(false, Baza.Operator, Baza.Haslo))
using (var sesja = login.CreateSession(true, false)) {
	// Single throws unless exactly one Wplata refers to a DokumentHandlowy.
	var wplata = KasaModule.GetInstance(sesja).Zaplaty.OfType<Wplata>().Single(w => w.Dokument is DokumentHandlowy);
	Console.WriteLine($"  wpłata za gotówkową FV w raporcie {wplata.Raport.Ewidencja.Symbol} z {wplata.Raport.Data}: {wplata.Kwota}");
}

var kp = enova.DokumentKa("KP", "KASA", DateTime.Today);
// The customer has to be the invoice's customer, because RozliczenieSP's constructor throws when
// the payment and the cash payment have different Podmiot.
kp.Kontrahent = "XYZ";
kp.Kwota = 79.95;
var rozliczenie = kp.Rozliczenie();
// PlatnoscTable.WgNumer matches NumerDokumentu exactly; DokumentHandlowy sets that field as
// symbol, slash, number, for example FV/2.
rozliczenie.Platnosc = fvXyz;
rozliczenie.Kwota = 79.95;
rozliczenie.Save();
kp.Bufor = false;
Console.WriteLine($"KP/{kp.Numer}: kwota {kp.Kwota:0.00}, zapłata za '{kp.ZaplataZa}', rozliczenie Ok {rozliczenie.Ok}");
kp.Save();
Console.WriteLine($"  Ok {kp.Ok}, w buforze {kp.Bufor}");
enova.Save();
enova.Logout();
