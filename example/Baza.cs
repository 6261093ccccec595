/*
 * Builds a company database in memory with one operator and the master data the example relies on.
 * All rows go in through one session inside one edit transaction, which is committed before the
 * session is saved. Only after the save is the database added to BusApplication.Instance.
 */
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace ZenneTix.Example {

	/// <summary>
	/// The ERP's part: a company database with its operator and master data, registered so that
	/// FenlevelEnova.Login finds it by name.
	/// </summary>
	public static class Baza {

		/// <summary>
		/// These are the only credentials the database accepts; Database.Login throws
		/// UnauthorizedAccessException for any other operator or password.
		/// </summary>
		public const string Operator = "Administrator";
		public const string Haslo = "tajne";

		public static Database Utworz(string nazwa) {
			var baza = new Database(nazwa);
			baza.AddOperator(Operator, Haslo);
			using (var login = baza.Login(false, Operator, Haslo))
			using (var sesja = login.CreateSession(false, false)) {
				// Logout(true) opens the edit transaction. Leaving this block without Commit would
				// delete again every row added inside it.
				using (var transakcja = sesja.Logout(true)) {
					var magazyny = MagazynyModule.GetInstance(sesja).Magazyny;
					// Session.Dodaj gives each row the table's largest ID plus one, starting from
					// 1, so MAG is ID 1 and MAG2 is ID 2.
					magazyny.AddRow(new Magazyn { Symbol = "MAG" });
					magazyny.AddRow(new Magazyn { Symbol = "MAG2" });

					var towary = TowaryModule.GetInstance(sesja);
					towary.Towary.AddRow(new Towar { Kod = "DLUGOPIS", Jednostka = new Jednostka { Kod = "szt" }, StawkaVat = new Percent(0.23m) });
					towary.Towary.AddRow(new Towar { Kod = "ZESZYT", Jednostka = new Jednostka { Kod = "szt" }, StawkaVat = new Percent(0.23m) });
					towary.DefinicjeCen.AddRow(new DefinicjaCeny());

					var handel = HandelModule.GetInstance(sesja);
					// FV is the only Sprzedaz definition, and only sales documents create a
					// receivable in DokumentHandlowy.PoZmianie.
					foreach (var (symbol, kategoria) in new[] {
						("FV", KategoriaHandlowa.Sprzedaz), ("PZ", KategoriaHandlowa.PrzyjecieMagazynowe),
						("WZ", KategoriaHandlowa.WydanieMagazynowe), ("MM", KategoriaHandlowa.PrzesuniecieMiedzymagazynowe),
						("ZO", KategoriaHandlowa.ZamowienieOdbiorcy), ("FZ", KategoriaHandlowa.Zakup) })
						handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = symbol, Kategoria = kategoria });

					var core = CoreModule.GetInstance(sesja);
					core.DefDokumentow.AddRow(new DefinicjaDokumentu { Symbol = "KP", Typ = TypDokumentu.KasaPrzychodowa });
					core.DefDokumentow.AddRow(new DefinicjaDokumentu { Symbol = "KW", Typ = TypDokumentu.KasaRozchodowa });
					core.DefDokumentow.AddRow(new DefinicjaDokumentu { Symbol = "FV", Typ = TypDokumentu.Handlowy });

					// Payment methods get IDs 1 to 5 in the order of "GP~CK"; every one but "~" has a
					// payment form.
					var kasa = KasaModule.GetInstance(sesja);
					kasa.EwidencjeSP.AddRow(new Kasa { Symbol = "KASA" });
					foreach (var litera in "GP~CK") {
						var sposob = new SposobZaplaty();
						kasa.SposobyZaplaty.AddRow(sposob);
						// G, P, C and K get forms with IDs 1 to 4, which point at the methods with
						// IDs 1, 2, 4 and 5.
						if (litera != '~') kasa.FormyPlatnosci.AddRow(new FormaPlatnosci { SposobZaplaty = sposob });
					}
					// Commit only closes the transaction and keeps the rows in the session;
					// nothing reaches the database before sesja.Save.
					transakcja.Commit();
				}
				sesja.Save();
			}
			// BusApplication keys databases by Name, so a later database with the same name
			// replaces this one.
			BusApplication.Instance.Add(baza);
			return baza;
		}
	}
}
