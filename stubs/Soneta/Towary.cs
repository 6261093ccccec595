// Stand-in of the ERP (see the README): items and price definitions of Soneta.Towary, warehouses of
// Soneta.Magazyny.
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Towary {

	public class Jednostka : Rekord {
		public string Kod { get; set; } = "";
	}

	public class Towar : Row {
		public string Kod { get; set; } = "";
		public Jednostka Jednostka { get; set; } = new Jednostka();
		/// <summary>Stawka VAT jako ułamek.</summary>
		public Percent StawkaVat { get; set; }
		public string Opis { get; set; } = "";
		public string Note { get; set; } = "";
	}

	public class DefinicjaCeny : Row {
	}
}

namespace Soneta.Towary.TowaryModule {

	public class TowarTable : Table<Towar> {
		internal TowarTable(Session session) : base(session) { }
		public Key<string, Towar> WgKodu => new Key<string, Towar>(kod => Jeden(kod, t => t.Kod == kod));
	}
}

namespace Soneta.Magazyny {

	public class Magazyn : Row {
		public string Symbol { get; set; } = "";
	}
}

namespace Soneta.Magazyny.MagazynyModule {

	public class MagazynTable : Table<Magazyn> {
		internal MagazynTable(Session session) : base(session) { }
		public Key<string, Magazyn> WgSymbol => new Key<string, Magazyn>(symbol => Jeden(symbol, m => m.Symbol == symbol));
		/// <summary>Domyślny magazyn firmy: pierwszy.</summary>
		public Magazyn Firma => this.FirstOrDefault();
	}
}
