using Soneta.Business;
using Soneta.Business.Db;
using Xunit;
using ZenneTix.Example;

// The library keeps single instances of its document objects, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneTix.Tests {

	/// <summary>A database of the example's master data per test, logged on as a caller would.</summary>
	public abstract class Wspolne {
		private static int licznik;
		protected readonly Database baza;
		protected readonly FenlevelEnova enova = new FenlevelEnova();

		protected Wspolne() {
			var nazwa = "Test" + ++licznik;
			baza = Baza.Utworz(nazwa);
			enova.Initialize();
			enova.Login(nazwa, false, Baza.Operator, Baza.Haslo);
		}

		/// <summary>A new session on the database, to see what was saved.</summary>
		protected Session Odczyt() => baza.Login(false, Baza.Operator, Baza.Haslo).CreateSession(true, false);

		protected void Kontrahent(string kod, string platnosc = "P", int termin = 14) {
			var kontrahent = enova.Kontrahent();
			kontrahent.Kod = kod;
			kontrahent.DefinicjaPlatnosci = platnosc;
			kontrahent.TerminPlatnosci = termin;
			kontrahent.Save();
		}

		protected FenlevelPozycjaHa Pozycja(FenlevelDokumentHa dokument, string towar, double ilosc, double cena, double rabat = 0) {
			var pozycja = dokument.Pozycja();
			pozycja.Towar = towar;
			pozycja.Ilosc = ilosc;
			pozycja.Cena = cena;
			pozycja.Rabat = rabat;
			return pozycja;
		}

		/// <summary>An FV of 2 x 10.00 and 1 x 50.00 at 10% discount, 79.95 gross, saved approved.</summary>
		protected string Faktura(string kontrahent) {
			var fv = enova.DokumentHa("FV", false);
			fv.Kontrahent = kontrahent;
			Pozycja(fv, "DLUGOPIS", 2, 10).Save();
			Pozycja(fv, "ZESZYT", 1, 50, 10).Save();
			fv.Bufor = false;
			var numer = "FV/" + fv.Numer;
			fv.Save();
			return numer;
		}
	}
}
