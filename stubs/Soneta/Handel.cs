// Stand-in of the ERP (see the README): trade documents and their positions of Soneta.Handel.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel {

	public enum KategoriaHandlowa {
		Sprzedaz = 1,
		Zakup = 2,
		PrzyjecieMagazynowe = 102,
		WydanieMagazynowe = 104,
		PrzesuniecieMiedzymagazynowe = 106,
		PrzyjecieMiedzymagazynowe = 107,
		ZamowienieOdbiorcy = 302,
		RezerwacjaOdbiorcy = 310,
	}

	public enum StanDokumentuHandlowego { Bufor, Zatwierdzony }

	public enum SposobLiczeniaVAT { Netto, Brutto }

	public enum PotwierdzenieDokumentuHandlowego { Niepotwierdzony, Potwierdzony, Zaakceptowany }

	public class DefDokHandlowego : Row {
		public string Symbol { get; set; } = "";
		public KategoriaHandlowa Kategoria { get; set; }
	}

	public class DokumentObcy : Rekord {
		public string Numer { get; set; } = "";
	}

	public class Dostawa : Rekord {
		public Date Termin { get; set; }
	}

	public record SumaVAT(decimal Netto, decimal VAT, decimal Brutto);

	public class DokumentHandlowy : DokumentBase<DefDokHandlowego> {
		private Kontrahent kontrahent;
		private StanDokumentuHandlowego stan;

		public KategoriaHandlowa Kategoria => Definicja.Kategoria;
		public Date Data { get; set; } = DateTime.Today;
		public Date DataOperacji { get; set; } = DateTime.Today;
		public Magazyn Magazyn { get; set; }
		public Magazyn MagazynDo { get; set; }
		/// <summary>Płatnik; jego zmiana ustawia odbiorcę na tego samego kontrahenta.</summary>
		public Kontrahent Kontrahent {
			get => kontrahent;
			set { kontrahent = value; Odbiorca = value; }
		}
		public Kontrahent Odbiorca { get; set; }
		public Percent Rabat { get; set; }
		public SposobLiczeniaVAT LiczonaOd { get; set; }
		public DokumentObcy Obcy { get; private set; } = new DokumentObcy();
		public Dostawa Dostawa { get; private set; } = new Dostawa();
		public PotwierdzenieDokumentuHandlowego Potwierdzenie { get; set; }
		public string Opis { get; set; } = "";
		public string Note { get; set; } = "";

		public StanDokumentuHandlowego Stan {
			get => stan;
			set {
				if (value == StanDokumentuHandlowego.Zatwierdzony && Pozycje.Count == 0)
					throw new InvalidOperationException("Nie można zatwierdzić dokumentu bez pozycji.");
				stan = value;
			}
		}

		public SubTable<PozycjaDokHandlowego> Pozycje => new SubTable<PozycjaDokHandlowego>(Wiersze<PozycjaDokHandlowego>().Where(p => p.Dokument == this));

		public SubTable<Platnosc> Platnosci => new SubTable<Platnosc>(Wiersze<Platnosc>().Where(p => p.Dokument == this));

		public SumaVAT Suma {
			get {
				var sumy = Pozycje.Select(p => p.Suma).ToList();
				return new SumaVAT(sumy.Sum(s => s.Netto), sumy.Sum(s => s.VAT), sumy.Sum(s => s.Brutto));
			}
		}

		// Sprzedaż o wartości brutto powyżej 0 ma jedną należność, która idzie za wartością
		// dokumentu; termin i sposób zapłaty bierze przy powstaniu od kontrahenta.
		internal override void PoZmianie() {
			if (Kategoria != KategoriaHandlowa.Sprzedaz) return;
			var naleznosc = (Naleznosc)Platnosci.GetNext();
			var brutto = Suma.Brutto;
			if (naleznosc == null) {
				if (brutto <= 0) return;
				naleznosc = new Naleznosc { Dokument = this, TerminDni = Kontrahent?.Termin ?? 0, SposobZaplaty = Kontrahent?.SposobZaplaty?.SposobZaplaty };
				Session.Dodaj(typeof(Platnosc), naleznosc);
			}
			naleznosc.Podmiot = Kontrahent;
			naleznosc.Kwota = new Currency(brutto);
			naleznosc.NumerDokumentu = Definicja.Symbol + "/" + Numer.Numer;
		}
	}

	public class PozycjaDokHandlowego : Row {
		public PozycjaDokHandlowego(DokumentHandlowy dokument) { Dokument = dokument; }

		public DokumentHandlowy Dokument { get; private set; }
		public Towar Towar { get; set; }
		public Quantity Ilosc { get; set; }
		public DoubleCy Cena { get; set; }
		public Percent Rabat { get; set; }
		public string Opis { get; set; } = "";
		public string Note { get; set; } = "";

		/// <summary>Cena x (1 - Rabat); ustawiona wyznacza rabat względem ceny.</summary>
		public DoubleCy CenaPoRabacie {
			get => new DoubleCy((double)CenaPoRabacieKwota);
			set {
				if (Cena.Value == 0) Cena = value;
				Rabat = new Percent(Cena.Value == 0 ? 0 : 1 - (decimal)value.Value / (decimal)Cena.Value);
			}
		}

		private decimal CenaPoRabacieKwota => (decimal)Cena.Value * (1 - (decimal)Rabat);

		/// <summary>Ilość x cena po rabacie, w groszach: netto, albo brutto dla dokumentu liczonego od brutto.</summary>
		public SumaVAT Suma {
			get {
				var wartosc = Grosze((decimal)Ilosc.Value * CenaPoRabacieKwota);
				var stawka = Towar == null ? 0m : (decimal)Towar.StawkaVat;
				if (Dokument.LiczonaOd == SposobLiczeniaVAT.Brutto) {
					var vatBrutto = Grosze(wartosc * stawka / (1 + stawka));
					return new SumaVAT(wartosc - vatBrutto, vatBrutto, wartosc);
				}
				var vat = Grosze(wartosc * stawka);
				return new SumaVAT(wartosc, vat, wartosc + vat);
			}
		}

		private static decimal Grosze(decimal kwota) => Math.Round(kwota, 2, MidpointRounding.AwayFromZero);

		internal override string Weryfikuj() {
			if (Towar == null) return "Pozycja dokumentu nie ma towaru.";
			if (Ilosc.Value <= 0) return "Ilość pozycji musi być większa od 0.";
			return null;
		}
	}
}

namespace Soneta.Handel.HandelModule {

	public class DefDokHandlowegoTable : Table<DefDokHandlowego> {
		internal DefDokHandlowegoTable(Session session) : base(session) { }
		public Key<string, DefDokHandlowego> WgSymbolu => new Key<string, DefDokHandlowego>(symbol => Jeden(symbol, d => d.Symbol == symbol));
	}
}
