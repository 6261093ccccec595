/*
 * A COM-visible facade over the Soneta business libraries that lets a COM client log in to a named
 * database and then query or create records. FenlevelEnova owns one database connection, one login
 * and one session, plus module handles that are all taken from that session. The expected call
 * order is Initialize, Login, then lookups and factory methods, then Save or Delete, and finally
 * Logout. FenlevelKontrahent edits a new contractor inside a transaction opened on the parent's
 * current session. Its Save checks and commits only that transaction, so the change reaches the
 * database only when FenlevelEnova.Save runs afterwards.
 */
using System;
using System.Runtime.InteropServices;

using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Business.App;
using Soneta.Types;
using Soneta.Start;

using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;


namespace ZenneTix {

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[System.ComponentModel.Description("Klasa główna interfejsu eNova.")]
	public class FenlevelEnova {

		private bool disposed = false;
		private Database database = null;
		private Login login = null;

		/// <summary>
		/// These are internal so the sibling wrapper classes can read them. They stay null until
		/// Login succeeds, and every recreation of the session replaces them.
		/// </summary>
		internal Session session = null;
		internal CRMModule crmmodule = null;
		internal HandelModule handelmodule = null;
		internal KasaModule kasamodule = null;
		internal TowaryModule towarymodule = null;
		internal MagazynyModule magazynymodule = null;
		internal CoreModule coremodule = null;

		~FenlevelEnova() {
			if (!disposed) Dispose();
		}

		private void Dispose() {
			Logout();
			disposed = true;
		}

		public FenlevelEnova() {
			return;
		}

		[System.ComponentModel.Description("Załadowanie bibliotek eNova.\r\nUWAGA! Wywołać zaraz po wykreowaniu!")]
		public void Initialize(bool WithExtensions = false, bool WithUI = false) {
			// The flags must be set before Load, because Load reads them.
			Soneta.Start.Loader loader = new Loader();
			loader.WithExtensions = WithExtensions;
			loader.WithUI = WithUI;
			loader.Load();
		}

		[System.ComponentModel.Description("Połączenie z bazą danych, zalogowanie operatora, utworzenie sesji.\r\nBaseName - nazwa bazy danych (firmy)\r\nWinAuth - czy autentykacja Windows\r\nuser - użytkownik eNova\r\npassword - hasło użytkownika eNova")]
		public void Login(string BaseName, bool winAuth, string user, string password) {
			// Any earlier connection is released first, so calling Login twice does not leave the
			// first session, login or database open.
			Logout();
			try {
				// The database is looked up by name on the application object; the login then
				// opens a session on it.
				database = BusApplication.Instance[BaseName];
				login = database.Login(winAuth, user, password);
				CreateSession();
			} catch (Exception ex) {
				// A partly completed login is torn down before the exception reaches the COM
				// caller, so no half-initialized fields are left behind.
				Logout();
				throw ex;
			}
		}

		[System.ComponentModel.Description("Usunięcie sesji bez zatwierdzenia zmian, wylogowanie operatora, odłączenie od bazy danych.")]
		public void Logout() {
			// Teardown runs in reverse order of creation: session, then login, then database. Each
			// Dispose failure is swallowed and the field is cleared in finally, so Logout can be
			// repeated and never throws.
			DeleteSession();
			try {
				if (login != null) login.Dispose();
			} catch (Exception) {
			} finally {
				login = null;
			}
			try {
				if (database != null) database.Dispose();
			} catch (Exception) {
			} finally {
				database = null;
			}
		}

		private void CreateSession() {
			// An existing session is disposed before a new one is opened, so at most one session
			// is live at a time.
			DeleteSession();
			try {
				// Every module handle is bound to this particular session object, which is why
				// they are all rebuilt together here.
				session = login.CreateSession(false, false);
				crmmodule = CRMModule.GetInstance(session);
				handelmodule = HandelModule.GetInstance(session);
				kasamodule = KasaModule.GetInstance(session);
				towarymodule = TowaryModule.GetInstance(session);
				magazynymodule = MagazynyModule.GetInstance(session);
				coremodule = CoreModule.GetInstance(session);
			} catch (Exception ex) {
				DeleteSession();
				throw ex;
			}
		}

		private void DeleteSession() {
			// The module handles are cleared before the session is disposed, so no handle outlives
			// the session it came from.
			coremodule = null;
			magazynymodule = null;
			towarymodule = null;
			kasamodule = null;
			handelmodule = null;
			crmmodule = null;
			try {
				if (session != null) session.Dispose();
			} catch (Exception) {
			} finally {
				session = null;
			}
		}

		[System.ComponentModel.Description("Zatwierdzenie zmian wykonanych w sesji i zapisanie ich do bazy, usunięcie sesji i ponowne jej utworzenie.\r\nPonieważ session.Save() można wykonać tylko raz na obiekcie sesji, więc po tej operacji konieczne jest utworzenie nowego obiektu.")]
		public void Save() {
			// Without an active session (before Login or after Logout) the call does nothing.
			if (session == null) return;
			// The session's current transaction is disposed before session.Save runs. A fresh
			// session is then created, which also rebinds every module handle.
			session.CurrentTransaction.Dispose();
			session.Save();
			CreateSession();
		}

		[System.ComponentModel.Description("Usunięcie sesji i ponowne jej utworzenie bez zatwierdzania zmian.")]
		public void Delete() {
			// Recreating the session disposes the old one without calling session.Save, which
			// discards its pending changes.
			CreateSession();
		}

		[System.ComponentModel.Description("Czy istnieje kontrahent o podanym kodzie.")]
		public bool IsKontrahent(string value) {
			// Each Is* lookup treats any exception as absence, so these methods return false
			// rather than throw. That includes calls made before Login, when the module fields are
			// still null.
			try {
				var _id = crmmodule.Kontrahenci.WgKodu[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje kontrahent o podanym ID.")]
		public bool IsKontrahentId(Int32 value) {
			try {
				var _id = crmmodule.Kontrahenci[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje definicja dokumentu handlowego o podanym symbolu.\r\nMusi należeć do jednej z niżej podanych kategorii:\r\nSprzedaż, Przyjęcie magazynowe, Wydanie magazynowe, Przesunięcie międzymagazynowe, Zamówienie odbiorcy")]
		public bool IsTypHa(string value) {
			try {
				var _id = handelmodule.DefDokHandlowych.WgSymbolu[value].ID;
				// The definition must exist and belong to one of seven trade categories; any other
				// category returns false.
				switch (handelmodule.DefDokHandlowych.WgSymbolu[value].Kategoria) {
					case KategoriaHandlowa.Sprzedaz:
					case KategoriaHandlowa.PrzyjecieMagazynowe:
					case KategoriaHandlowa.WydanieMagazynowe:
					case KategoriaHandlowa.PrzesuniecieMiedzymagazynowe:
					case KategoriaHandlowa.PrzyjecieMiedzymagazynowe:
					case KategoriaHandlowa.ZamowienieOdbiorcy:
					case KategoriaHandlowa.RezerwacjaOdbiorcy:
						return true;
				}
				return false;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje definicja dokumentu kasowego (ŚP) o podanym symbolu.\r\nMusi należeć do jednej z niżej podanych kategorii:\r\nWpłata, Wypłata")]
		public Int32 IsTypKa(string value) {
			try {
				var _id = coremodule.DefDokumentow.WgSymbolu[value].ID;
				// Returns 1 for a cash-receipt type and -1 for a cash-payment type. Any other
				// type, or a missing symbol, returns 0.
				switch (coremodule.DefDokumentow.WgSymbolu[value].Typ) {
					case TypDokumentu.KasaPrzychodowa:
						return 1;
					case TypDokumentu.KasaRozchodowa:
						return -1;
				}
				return 0;
			} catch (Exception) { return 0; }
		}

		[System.ComponentModel.Description("Czy istnieje definicja płatności dla podanej litery.\r\nDopuszczalne litery:\r\nG - gotówka,  P - przelew, C - czek, K - kredyt")]
		public bool IsDefinicjaPlatnosci(string value) {
			try {
				// The first letter maps to a payment-method ID through its position plus one. For
				// example, "P" is at index 1 and gives ID 2, and "c" matches case-insensitively at
				// index 3 and gives ID 4. An empty or null value throws on value[0], which the
				// catch turns into false.
				var _id = kasamodule.FormyPlatnosci.WgSposobZaplaty[kasamodule.SposobyZaplaty["GP~CK".IndexOf(value[0].ToString(), StringComparison.OrdinalIgnoreCase) + 1]].GetNext().ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje sposób zapłaty dla podanej litery.\r\nDopuszczalne litery:\r\nG - gotówka,  P - przelew, C - czek, K - kredyt")]
		public bool IsSposobZaplaty(string value) {
			try {
				// This uses the same letter-to-ID mapping as IsDefinicjaPlatnosci, but only checks
				// that the payment method itself exists.
				var _id = kasamodule.SposobyZaplaty["GP~CK".IndexOf(value[0].ToString(), StringComparison.OrdinalIgnoreCase) + 1].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje kasa (ewidencja ŚP) o podanym symbolu.")]
		public bool IsKasa(string value) {
			try {
				// Looking up by symbol yields a set of entries, and GetNext takes one of them. A
				// failure at any step reads as "no such register".
				var _id = kasamodule.EwidencjeSP.WgSymbolu[value].GetNext().ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje kasa (ewidencja ŚP) o podanym ID.")]
		public bool IsKasaId(Int32 value) {
			try {
				var _id = kasamodule.EwidencjeSP[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje magazyn o podanym symbolu.")]
		public bool IsMagazyn(string value) {
			try {
				var _id = magazynymodule.Magazyny.WgSymbol[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje magazyn o podanym ID.")]
		public bool IsMagazynId(Int32 value) {
			try {
				var _id = magazynymodule.Magazyny[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje towar o podanym kodzie.")]
		public bool IsTowar(string value) {
			try {
				var _id = towarymodule.Towary.WgKodu[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Czy istnieje towar o podanym ID.")]
		public bool IsTowarId(Int32 value) {
			try {
				var _id = towarymodule.Towary[value].ID;
				return true;
			} catch (Exception) { return false; }
		}

		[System.ComponentModel.Description("Utworzenie obiektu kontrahenta.")]
		public FenlevelKontrahent Kontrahent() {
			// The returned object is shared across calls, so asking for a new contractor resets
			// any previously returned one.
			return FenlevelKontrahent.getInstance(this);
		}

		[System.ComponentModel.Description("Utworzenie obiektu dokumentu handlowego.\r\nTyp - typ dokumentu (np. FV, MM, ZO)\r\nOdBrutto - czy dokument bedzie liczony od brutto")]
		public FenlevelDokumentHa DokumentHa(string Typ, bool OdBrutto) {
			return FenlevelDokumentHa.getInstance(this, Typ, OdBrutto);
		}

		[System.ComponentModel.Description("Utworzenie obiektu dokumentu kasowego.\r\nTyp - typ dokumentu (np. KP, KW)\r\nKasa - symbol kasy (ewidenci ŚP) której dotyczy dokument\r\nData - data dokumentu (nieodzowna dla automatycznego utworzenie raportu na podany dzień)")]
		public FenlevelDokumentKa DokumentKa(string Typ, string Kasa, DateTime Data) {
			return FenlevelDokumentKa.getInstance(this, Typ, Kasa, Data);
		}
	}

	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[System.ComponentModel.Description("Klasa kontrahenta.")]
	public class FenlevelKontrahent {

		/// <summary>
		/// Set again on every getInstance call. The session it holds is read anew at each use, so a
		/// session recreated by FenlevelEnova.Save or Delete is picked up.
		/// </summary>
		private FenlevelEnova mscenova = null;
		private ITransaction transaction = null;
		private Kontrahent kontrahent = null;
		/// <summary>
		/// This single shared instance is what getInstance hands out every time.
		/// </summary>
		private static FenlevelKontrahent instance = null;

		private bool bOk = false;

		[ComVisible(false)]
		public static FenlevelKontrahent getInstance(FenlevelEnova parent) {
			if (instance == null) instance = new FenlevelKontrahent();
			instance.mscenova = parent;
			// Any unfinished edit is dropped before a new transaction is opened on the parent's
			// current session.
			instance.Delete();
			instance.transaction = instance.mscenova.session.Logout(true);
			try {
				instance.kontrahent = new Kontrahent();
				// The new contractor row is added inside the freshly opened transaction. If that
				// fails, the transaction is released before the exception is rethrown.
				instance.mscenova.crmmodule.Kontrahenci.AddRow(instance.kontrahent);
				instance.bOk = false;
			} catch (Exception ex) {
				instance.Delete();
				throw ex;
			}
			return instance;
		}

		[System.ComponentModel.Description("Zapisanie w pamięci obiektu kontrahenta.\r\nZapis do bazy nastąpi po wywołaniu session.Save()")]
		public void Save() {
			if (instance == null) return;
			if (transaction == null) return;
			try {
				// Pending events are run before the verifiers, and any verifier error stops the
				// commit. In every case finally calls Delete. So when Save throws, bOk stays false
				// and the instance holds no contractor.
				mscenova.session.Events.Invoke();
				mscenova.session.Verifiers.VerifyAllErrors();
				transaction.Commit();
				bOk = true;
			} finally {
				Delete();
			}
		}

		[System.ComponentModel.Description("Usunięcie z pamięci obiektu kontrahenta bez zapisywania.")]
		public void Delete() {
			if (instance == null) return;
			// The transaction is disposed without a commit. After this call, property access
			// throws until getInstance is called again, because kontrahent is null.
			if (transaction != null) transaction.Dispose();
			transaction = null;
			kontrahent = null;
		}

		[System.ComponentModel.Description("Ustawienie wartości cechy.\r\nnazwa - nazwa cechy\r\nwartosc - wartość dowolnego typu ustawiana dla cechy")]
		public void Cecha(string nazwa, object wartosc) {
			kontrahent.Features[nazwa] = wartosc;
		}

		public string Kod {
			[System.ComponentModel.Description("Kod.")]
			get { return kontrahent.Kod; }
			set { kontrahent.Kod = value; }
		}

		public string Nazwa {
			[System.ComponentModel.Description("Nazwa.")]
			get { return kontrahent.Nazwa; }
			set { kontrahent.Nazwa = value; }
		}

		public string KodPocztowy {
			[System.ComponentModel.Description("Kod pocztowy (ze znakiem -).")]
			get { return kontrahent.Adres.KodPocztowyS; }
			set { kontrahent.Adres.KodPocztowyS = value; }
		}

		public string Miejscowosc {
			[System.ComponentModel.Description("Miejscowość.")]
			get { return kontrahent.Adres.Miejscowosc; }
			set { kontrahent.Adres.Miejscowosc = value; }
		}

		public string Adres {
			[System.ComponentModel.Description("Ulica.")]
			get { return kontrahent.Adres.Ulica; }
			set { kontrahent.Adres.Ulica = value; }
		}

		public string NIP {
			[System.ComponentModel.Description("NIP / EU VAT.")]
			get { return kontrahent.NIP; }
			set { kontrahent.NIP = value; }
		}

		public double Rabat {
			[System.ComponentModel.Description("Rabat %.")]
			get { return (double)(kontrahent.Rabat) * 100; }
			// The value is a percentage, while the library stores a fraction: 15 becomes
			// Percent(0.15), and the getter turns it back into 15.
			set { kontrahent.Rabat = new Percent((decimal)(value) / 100); }
		}

		public double RabatTowaru {
			[System.ComponentModel.Description("Rabat towaru %.")]
			get { return (double)(kontrahent.RabatTowaru) * 100; }
			set { kontrahent.RabatTowaru = new Percent((decimal)(value) / 100); }
		}

		public double LimitKredytu {
			[System.ComponentModel.Description("Limit kredytu.")]
			get { return (double)(kontrahent.LimitKredytu.Value); }
			set {
				// A positive amount sets the limit and switches the limit type to an amount-based
				// limit. Zero or a negative amount stores 0 and sets the type to none.
				if (value > 0) {
					kontrahent.LimitKredytu = new Currency(value);
					kontrahent.TypLimituKredytowego = Soneta.CRM.TypLimituKredytowego.Kwotowy;
				} else {
					kontrahent.LimitKredytu = new Currency((double)(0));
					kontrahent.TypLimituKredytowego = Soneta.CRM.TypLimituKredytowego.Brak;
				}
			}
		}

		public string DefinicjaPlatnosci {
			[System.ComponentModel.Description("Definicja płatności dla kontrahenta.\r\nDopuszczalne litery:\r\nG - gotówka,  P - przelew, C - czek, K - kredyt")]
			get {
				string result;
				try {
					// This reverses the letter mapping: payment-method ID 2 gives "P". An ID
					// outside 1 to 5, or a missing payment method, makes the catch return "".
					result = "GP~CK"[kontrahent.SposobZaplaty.SposobZaplaty.ID - 1].ToString();
				} catch (Exception) {
					result = "";
				}
				return result;
			}
			set {
				Int32 id;
				try {
					// The letter is resolved to an ID first, so a bad letter produces its own
					// message, separate from a failure while assigning.
					id = mscenova.kasamodule.FormyPlatnosci.WgSposobZaplaty[mscenova.kasamodule.SposobyZaplaty["GP~CK".IndexOf(value[0].ToString(), StringComparison.OrdinalIgnoreCase) + 1]].GetNext().ID;
				} catch (Exception ex) {
					throw new InvalidOperationException("Nie odnaleziono definicja płatności dla: '" + value + "'. " + ex.Message);
				}
				try {
					kontrahent.SposobZaplaty = mscenova.kasamodule.FormyPlatnosci[id];
				} catch (Exception ex) {
					throw new InvalidOperationException("Nie można zmienić definicji płatności. " + ex.Message);
				}
			}
		}

		public Int32 TerminPlatnosci {
			[System.ComponentModel.Description("Termin płatności w dniach.")]
			get { return kontrahent.Termin; }
			set { kontrahent.Termin = value; }
		}

		public string Notatki {
			[System.ComponentModel.Description("Notatki.")]
			get { return kontrahent.Note; }
			set { kontrahent.Note = value; }
		}

		public string Telefon {
			[System.ComponentModel.Description("Telefon komórkowy.")]
			get { return kontrahent.Kontakt.TelefonKomorkowy; }
			set { kontrahent.Kontakt.TelefonKomorkowy = value; }
		}

		public string TelefonNr {
			[System.ComponentModel.Description("Nr. telefonu.")]
			get { return kontrahent.Adres.Telefon; }
			set { kontrahent.Adres.Telefon = value; }
		}

		public string Email {
			[System.ComponentModel.Description("Email.")]
			get { return kontrahent.Kontakt.EMAIL; }
			set { kontrahent.Kontakt.EMAIL = value; }
		}

		public Int32 PlatnikId {
			[System.ComponentModel.Description("Płatnik ID.")]
			get {
				try {
					return kontrahent.Platnik.ID;
				} catch (Exception) {
					return 0;
				}
			}
			set { }
		}

		public string Platnik {
			[System.ComponentModel.Description("Płatnik kod.")]
			get {
				try {
					return kontrahent.Platnik.Kod;
				} catch (Exception) {
					return "";
				}
			}
			set { }
		}

		public Int32 DefinicjaCenyId {
			[System.ComponentModel.Description("ID definicji cennika dla kontrahenta.")]
			get {
				try {
					return kontrahent.CenaTowaru.ID;
				} catch (Exception) {
					return 0;
				}
			}
			set {
				// Zero clears the price definition instead of looking it up.
				if (value == 0) {
					kontrahent.CenaTowaru = null;
					return;
				}
				Int32 id;
				try {
					// The ID is checked first so a missing definition gets a clear message before
					// the assignment is tried.
					id = mscenova.towarymodule.DefinicjeCen[value].ID;
				} catch (Exception ex) {
					throw new InvalidOperationException("Nie odnaleziono definicji ceny o ID: '" + value + "'. " + ex.Message);
				}
				try {
					kontrahent.CenaTowaru = mscenova.towarymodule.DefinicjeCen[id];
				} catch (Exception ex) {
					throw new InvalidOperationException("Nie można zmienić definicji ceny. " + ex.Message);
				}
			}
		}

		public bool Ok {
			[System.ComponentModel.Description("Czy udało się zapisanie w pamięci obiektu kontrahenta.\r\nUstawiane po wykonaniu funkcji Save()\r\nKasowane po utworzeniu nowego obiektu kontrahenta.")]
			get {
				// Set only by a successful Save, and reset to false when getInstance adds a new
				// contractor.
				return bOk;
			}
		}

	}

}
