// Stand-in of the ERP (see the README): document definitions of Soneta.Core.
using Soneta.Business;

namespace Soneta.Core {

	public enum TypDokumentu {
		KasaPrzychodowa = 1,
		KasaRozchodowa = 2,
		Handlowy = 3,
		KasowyRP = KasaPrzychodowa,
		KasowyRW = KasaRozchodowa,
	}

	public class DefinicjaDokumentu : Row {
		public string Symbol { get; set; } = "";
		public TypDokumentu Typ { get; set; }
	}
}

namespace Soneta.Core.CoreModule {

	public class DefinicjaDokumentuTable : Table<DefinicjaDokumentu> {
		internal DefinicjaDokumentuTable(Session session) : base(session) { }
		public Key<string, DefinicjaDokumentu> WgSymbolu => new Key<string, DefinicjaDokumentu>(symbol => Jeden(symbol, d => d.Symbol == symbol));
	}
}
