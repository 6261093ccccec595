// Stand-in of the ERP (see the README): the database, logging on, the application's list of
// databases and the loader. A database lives in memory; the caller's side creates and registers it.
using System;
using System.Collections.Generic;
using Soneta.Business.Db;

namespace Soneta.Business.Db {

	/// <summary>Baza danych firmy: operatorzy i zapisane wiersze tabel.</summary>
	public class Database : IDisposable {
		private readonly Dictionary<string, string> operatorzy = new Dictionary<string, string>();
		private readonly Dictionary<Type, SortedDictionary<int, Row>> tabele = new Dictionary<Type, SortedDictionary<int, Row>>();

		public Database(string name) { Name = name; }

		public string Name { get; }

		public void AddOperator(string name, string password) { operatorzy[name] = password; }

		public Login Login(bool winAuth, string user, string password) {
			if (winAuth) throw new NotSupportedException("Autentykacja Windows nie jest dostępna.");
			if (user == null || !operatorzy.TryGetValue(user, out var haslo) || haslo != password)
				throw new UnauthorizedAccessException("Nieprawidłowy operator lub hasło.");
			return new Login(this);
		}

		/// <summary>Baza pozostaje zarejestrowana z danymi; nie ma połączenia do zwolnienia.</summary>
		public void Dispose() { }

		internal SortedDictionary<int, Row> Tabela(Type tabela) => tabele.Daj(tabela);
	}

	/// <summary>Zalogowany operator.</summary>
	public class Login : IDisposable {
		private Database database;

		internal Login(Database database) { this.database = database; }

		public Session CreateSession(bool readOnly, bool config) {
			if (database == null) throw new ObjectDisposedException(nameof(Login));
			return new Session(database);
		}

		public void Dispose() { database = null; }
	}
}

namespace Soneta.Business.App {

	/// <summary>Aplikacja z listą baz danych.</summary>
	public class BusApplication {
		private readonly Dictionary<string, Database> bazy = new Dictionary<string, Database>();

		public static BusApplication Instance { get; } = new BusApplication();

		public void Add(Database database) { bazy[database.Name] = database; }

		public Database this[string name] {
			get {
				if (!Start.Loader.Loaded) throw new InvalidOperationException("Biblioteki nie zostały załadowane.");
				if (!bazy.TryGetValue(name, out var baza)) throw new ArgumentException("Nie odnaleziono bazy danych '" + name + "'.");
				return baza;
			}
		}
	}
}

namespace Soneta.Start {

	/// <summary>Ładuje biblioteki; bez tego baz danych nie można otwierać.</summary>
	public class Loader {
		internal static bool Loaded;
		public bool WithExtensions { get; set; }
		public bool WithUI { get; set; }
		public void Load() { Loaded = true; }
	}
}
