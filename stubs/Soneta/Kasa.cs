// Stand-in of the ERP (see the README): payment methods and forms, cash desks and their reports,
// receivables, payments, cash documents and settlements of Soneta.Kasa.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;

namespace Soneta.Kasa {

	public class SposobZaplaty : Row {
	}

	public class FormaPlatnosci : Row {
		public SposobZaplaty SposobZaplaty { get; set; }
	}

	/// <summary>Ewidencja środków pieniężnych.</summary>
	public abstract class EwidencjaSP : Row {
		public string Symbol { get; set; } = "";

		/// <summary>Raport ewidencji na dany dzień; otwierany, gdy go nie ma.</summary>
		public RaportESP NowyRaport(Session session, Date data) {
			var raport = session.Wiersze(typeof(RaportESP)).Cast<RaportESP>().FirstOrDefault(r => r.Ewidencja == this && r.Data == data);
			if (raport == null) session.Dodaj(typeof(RaportESP), raport = new RaportESP { Ewidencja = this, Data = data });
			return raport;
		}
	}

	public class Kasa : EwidencjaSP {
		public RaportESP NowyRaport(DokumentHandlowy dokument, Date data) => NowyRaport(dokument.Session, data);
	}

	public class RaportESP : Row {
		public EwidencjaSP Ewidencja { get; internal set; }
		public Date Data { get; internal set; }
	}

	public class Platnosc : Row {
		public DokumentHandlowy Dokument { get; internal set; }
		public Kontrahent Podmiot { get; internal set; }
		public Currency Kwota { get; internal set; }
		public int TerminDni { get; set; }
		public SposobZaplaty SposobZaplaty { get; set; }
		public EwidencjaSP EwidencjaSP { get; set; }
		/// <summary>Pełny numer dokumentu, np. FV/1.</summary>
		public string NumerDokumentu { get; internal set; } = "";
		public string Opis { get; set; } = "";
	}

	public class Naleznosc : Platnosc {
	}

	/// <summary>Zapłata w raporcie ewidencji.</summary>
	public class Zaplata : Row {
		public Zaplata(Row dokument, RaportESP raport) { Dokument = dokument; Raport = raport; }
		public Row Dokument { get; private set; }
		public RaportESP Raport { get; private set; }
		public Kontrahent Podmiot { get; set; }
		public SposobZaplaty SposobZaplaty { get; set; }
		public Currency Kwota { get; set; }
		public string Opis { get; set; } = "";
		public string NumeryDokumentow { get; set; } = "";
	}

	public class Wplata : Zaplata {
		public Wplata(Row dokument, RaportESP raport) : base(dokument, raport) { }
	}

	/// <summary>Dokument kasowy w raporcie; jego zapłata dodaje się razem z nim.</summary>
	public abstract class DokKasowyBase : DokumentBase<DefinicjaDokumentu> {
		private bool zatwierdzony;

		protected DokKasowyBase(RaportESP raport) { Raport = raport; Data = raport.Data; }

		public RaportESP Raport { get; private set; }
		public Zaplata Zaplata { get; protected set; }
		public Date Data { get; set; }
		public bool Bufor { get; set; } = true;
		public string Note { get; set; } = "";

		public bool Zatwierdzony {
			get => zatwierdzony;
			set {
				if (value && Zaplata.Kwota.Value == 0) throw new InvalidOperationException("Nie można zatwierdzić dokumentu o zerowej kwocie.");
				zatwierdzony = value;
			}
		}

		internal override void PoDodaniu() {
			base.PoDodaniu();
			Session.Dodaj(typeof(Zaplata), Zaplata);
		}
	}

	public class DokumentWplata : DokKasowyBase {
		public DokumentWplata(RaportESP raport) : base(raport) { Zaplata = new Wplata(this, raport); }
	}

	public class DokumentWyplata : DokKasowyBase {
		public DokumentWyplata(RaportESP raport) : base(raport) { Zaplata = new Zaplata(this, raport); }
	}

	/// <summary>Rozliczenie płatności zapłatą; oba muszą dotyczyć tego samego podmiotu.</summary>
	public class RozliczenieSP : Row {
		public RozliczenieSP(Platnosc platnosc, Zaplata zaplata) {
			if (platnosc.Podmiot != zaplata.Podmiot) throw new InvalidOperationException("Płatność i zapłata dotyczą różnych podmiotów.");
			Platnosc = platnosc;
			Zaplata = zaplata;
		}

		public Platnosc Platnosc { get; private set; }
		public Zaplata Zaplata { get; private set; }
		public Currency KwotaDokumentu { get; set; }

		internal override string Weryfikuj() {
			if (KwotaDokumentu.Value <= 0 || KwotaDokumentu.Value > Platnosc.Kwota.Value)
				return "Kwota rozliczenia " + KwotaDokumentu + " musi być większa od 0 i nie większa od kwoty płatności " + Platnosc.Kwota + ".";
			return null;
		}
	}
}

namespace Soneta.Kasa.KasaModule {

	public class FormaPlatnosciTable : Table<FormaPlatnosci> {
		internal FormaPlatnosciTable(Session session) : base(session) { }
		public Key<SposobZaplaty, SubTable<FormaPlatnosci>> WgSposobZaplaty => new Key<SposobZaplaty, SubTable<FormaPlatnosci>>(sposob => Wiele(f => f.SposobZaplaty == sposob));
	}

	public class EwidencjaSPTable : Table<EwidencjaSP> {
		internal EwidencjaSPTable(Session session) : base(session) { }
		public Key<string, SubTable<EwidencjaSP>> WgSymbolu => new Key<string, SubTable<EwidencjaSP>>(symbol => Wiele(e => e.Symbol == symbol));
	}

	public class PlatnoscTable : Table<Platnosc> {
		internal PlatnoscTable(Session session) : base(session) { }
		public Key<string, SubTable<Platnosc>> WgNumer => new Key<string, SubTable<Platnosc>>(numer => Wiele(p => p.NumerDokumentu == numer));
	}
}
