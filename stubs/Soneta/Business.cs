// Stand-in of the ERP (see the README): rows, tables, sessions and transactions of Soneta.Business,
// kept in memory in a Soneta.Business.Db.Database. A session works on its own copies of the rows;
// Save writes them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Soneta.Business.Db;

namespace Soneta.Business {

	internal static class Slownik {
		/// <summary>Wartość dla klucza, tworzona przy pierwszym użyciu.</summary>
		internal static V Daj<V>(this Dictionary<Type, V> slownik, Type klucz) where V : new() {
			if (!slownik.TryGetValue(klucz, out var wartosc)) slownik[klucz] = wartosc = new V();
			return wartosc;
		}
	}

	/// <summary>Część wiersza kopiowana razem z nim (adres, numer, ...).</summary>
	public abstract class Rekord {
		internal Rekord Kopia() => (Rekord)MemberwiseClone();
	}

	public abstract class Row {
		internal Type Tabela;
		public int ID { get; internal set; }
		public Session Session { get; internal set; }
		public Dictionary<string, object> Features { get; private set; } = new Dictionary<string, object>();

		public void Delete() { Session?.Usun(this); }

		internal virtual void PoDodaniu() { }
		internal virtual void PoZmianie() { }
		internal virtual string Weryfikuj() => null;

		protected IEnumerable<T> Wiersze<T>() where T : Row =>
			Session == null ? Enumerable.Empty<T>() : Session.Wiersze(typeof(T)).Cast<T>();

		// Kopia dla sesji wskazuje na wiersze tej sesji; kopia dla bazy (sesja null) pamięta
		// odwołania tylko przez tabelę i ID.
		internal Row Kopia(Session sesja) {
			var kopia = (Row)MemberwiseClone();
			kopia.Session = sesja;
			if (sesja != null) sesja.Mapa(Tabela)[ID] = kopia;
			Przepisz(kopia, sesja);
			return kopia;
		}

		private static void Przepisz(object obiekt, Session sesja) {
			for (var typ = obiekt.GetType(); typ != typeof(object); typ = typ.BaseType)
				foreach (var pole in typ.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var wartosc = pole.GetValue(obiekt);
					if (wartosc is Row wiersz && sesja != null)
						pole.SetValue(obiekt, wiersz.Tabela == null ? null : sesja.Wiersz(wiersz.Tabela, wiersz.ID));
					else if (wartosc is Rekord rekord) {
						var kopia = rekord.Kopia();
						Przepisz(kopia, sesja);
						pole.SetValue(obiekt, kopia);
					} else if (wartosc is Dictionary<string, object> cechy)
						pole.SetValue(obiekt, new Dictionary<string, object>(cechy));
				}
		}
	}

	/// <summary>Numer dokumentu w obrębie jego definicji.</summary>
	public class NumerDokumentu : Rekord {
		public int Numer { get; set; }
	}

	/// <summary>Dokument numerowany kolejno w obrębie swojej definicji.</summary>
	public abstract class DokumentBase<TDefinicja> : Row where TDefinicja : Row {
		private TDefinicja definicja;
		public TDefinicja Definicja {
			get => definicja;
			set { definicja = value; NadajNumer(); }
		}
		public NumerDokumentu Numer { get; private set; } = new NumerDokumentu();
		public string Seria { get; set; } = "";

		internal override void PoDodaniu() => NadajNumer();

		private void NadajNumer() {
			if (Session == null || definicja == null) return;
			Numer.Numer = Session.Wiersze(Tabela).OfType<DokumentBase<TDefinicja>>().Where(d => d != this && d.definicja == definicja)
				.Select(d => d.Numer.Numer).DefaultIfEmpty().Max() + 1;
		}
	}

	public interface ITransaction : IDisposable {
		void Commit();
	}

	/// <summary>Transakcja edycyjna: wiersze dodane, gdy jest najbardziej wewnętrzną otwartą, należą do niej.</summary>
	internal sealed class Transakcja : ITransaction {
		private readonly Session sesja;
		internal readonly List<Row> Dodane = new List<Row>();
		internal bool Otwarta;

		internal Transakcja(Session sesja, bool otwarta) { this.sesja = sesja; Otwarta = otwarta; }

		public void Commit() {
			if (!Otwarta) throw new InvalidOperationException("Transakcja jest już zamknięta.");
			sesja.Zamknij(this);
		}

		/// <summary>
		/// Disposing an uncommitted transaction in this stub only deletes the rows added under it,
		/// newest first, and leaves changed fields and deletions in the session, whereas in enova
		/// an uncommitted transaction rolls back all of its changes.
		/// </summary>
		public void Dispose() {
			if (!Otwarta) return;
			sesja.Zamknij(this);
			for (int i = Dodane.Count - 1; i >= 0; i--) Dodane[i].Delete();
		}
	}

	public sealed class SessionEvents {
		private readonly Session sesja;
		internal SessionEvents(Session sesja) { this.sesja = sesja; }
		public void Invoke() {
			foreach (var wiersz in sesja.Wczytane()) wiersz.PoZmianie();
		}
	}

	public sealed class SessionVerifiers {
		private readonly Session sesja;
		internal SessionVerifiers(Session sesja) { this.sesja = sesja; }
		public void VerifyAllErrors() {
			var bledy = sesja.Wczytane().Select(w => w.Weryfikuj()).Where(b => b != null).Distinct().ToList();
			if (bledy.Count > 0) throw new InvalidOperationException(string.Join(" ", bledy));
		}
	}

	public class Session : IDisposable {
		private readonly Database database;
		private readonly Dictionary<Type, SortedDictionary<int, Row>> mapa = new Dictionary<Type, SortedDictionary<int, Row>>();
		private readonly Dictionary<Type, HashSet<int>> usuniete = new Dictionary<Type, HashSet<int>>();
		private readonly List<Transakcja> otwarte = new List<Transakcja>();
		private bool zamknieta;

		internal Session(Database database) {
			this.database = database;
			Events = new SessionEvents(this);
			Verifiers = new SessionVerifiers(this);
		}

		public SessionEvents Events { get; }
		public SessionVerifiers Verifiers { get; }

		/// <summary>Najbardziej wewnętrzna otwarta transakcja; bez otwartej - zamknięta, której Dispose nic nie robi.</summary>
		public ITransaction CurrentTransaction => otwarte.Count > 0 ? otwarte[^1] : new Transakcja(this, false);

		/// <summary>Otwiera transakcję edycyjną.</summary>
		public ITransaction Logout(bool editMode) {
			Sprawdz();
			var transakcja = new Transakcja(this, true);
			otwarte.Add(transakcja);
			return transakcja;
		}

		/// <summary>Zapisuje wiersze sesji i usunięcia do bazy.</summary>
		public void Save() {
			Sprawdz();
			foreach (var (tabela, wiersze) in mapa)
				foreach (var wiersz in wiersze.Values) database.Tabela(tabela)[wiersz.ID] = wiersz.Kopia(null);
			foreach (var (tabela, numery) in usuniete)
				foreach (var id in numery) database.Tabela(tabela).Remove(id);
		}

		public void Dispose() {
			zamknieta = true;
			foreach (var transakcja in otwarte) transakcja.Otwarta = false;
			otwarte.Clear();
			mapa.Clear();
		}

		private void Sprawdz() {
			if (zamknieta) throw new ObjectDisposedException(nameof(Session));
		}

		internal SortedDictionary<int, Row> Mapa(Type tabela) {
			Sprawdz();
			return mapa.Daj(tabela);
		}

		private HashSet<int> Usuniete(Type tabela) => usuniete.Daj(tabela);

		internal void Zamknij(Transakcja transakcja) {
			transakcja.Otwarta = false;
			otwarte.Remove(transakcja);
		}

		internal List<Row> Wczytane() => mapa.Values.SelectMany(w => w.Values).ToList();

		internal Row Wiersz(Type tabela, int id) {
			if (Mapa(tabela).TryGetValue(id, out var wiersz)) return wiersz;
			if (Usuniete(tabela).Contains(id) || !database.Tabela(tabela).TryGetValue(id, out var zapisany)) return null;
			return zapisany.Kopia(this);
		}

		internal List<Row> Wiersze(Type tabela) {
			var numery = database.Tabela(tabela).Keys.Union(Mapa(tabela).Keys).Except(Usuniete(tabela)).OrderBy(id => id).ToList();
			return numery.Select(id => Wiersz(tabela, id)).ToList();
		}

		internal void Dodaj(Type tabela, Row wiersz) {
			if (wiersz.Session != null) throw new InvalidOperationException("Wiersz jest już dodany.");
			wiersz.ID = database.Tabela(tabela).Keys.Concat(Mapa(tabela).Keys).DefaultIfEmpty().Max() + 1;
			wiersz.Session = this;
			wiersz.Tabela = tabela;
			Mapa(tabela)[wiersz.ID] = wiersz;
			if (otwarte.Count > 0) otwarte[^1].Dodane.Add(wiersz);
			wiersz.PoDodaniu();
		}

		internal void Usun(Row wiersz) {
			Mapa(wiersz.Tabela).Remove(wiersz.ID);
			if (database.Tabela(wiersz.Tabela).ContainsKey(wiersz.ID)) Usuniete(wiersz.Tabela).Add(wiersz.ID);
			wiersz.Session = null;
		}
	}

	/// <summary>Tabela sesji: wiersze bazy i sesji.</summary>
	public class Table<T> : IEnumerable<T> where T : Row {
		protected readonly Session Session;
		internal Table(Session session) { Session = session; }

		public T this[int id] => (T)Session.Wiersz(typeof(T), id) ?? throw Brak(id);

		public void AddRow(T row) => Session.Dodaj(typeof(T), row);

		public IEnumerator<T> GetEnumerator() => Session.Wiersze(typeof(T)).Cast<T>().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		protected T Jeden(object klucz, Func<T, bool> warunek) => this.FirstOrDefault(warunek) ?? throw Brak(klucz);
		protected SubTable<T> Wiele(Func<T, bool> warunek) => new SubTable<T>(this.Where(warunek));

		private static Exception Brak(object klucz) =>
			new InvalidOperationException("Nie odnaleziono wiersza '" + klucz + "' w tabeli " + typeof(T).Name + ".");
	}

	/// <summary>Wybrane wiersze tabeli.</summary>
	public class SubTable<T> : IEnumerable<T> where T : Row {
		private readonly List<T> wiersze;
		internal SubTable(IEnumerable<T> wiersze) { this.wiersze = wiersze.ToList(); }
		public int Count => wiersze.Count;
		/// <summary>Pierwszy wiersz albo null.</summary>
		public T GetNext() => wiersze.FirstOrDefault();
		public IEnumerator<T> GetEnumerator() => wiersze.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Indeks tabeli według klucza.</summary>
	public sealed class Key<TKey, TResult> {
		private readonly Func<TKey, TResult> szukaj;
		internal Key(Func<TKey, TResult> szukaj) { this.szukaj = szukaj; }
		public TResult this[TKey key] => szukaj(key);
	}
}
