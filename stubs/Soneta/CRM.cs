// Stand-in of the ERP (see the README): customers of Soneta.CRM.
using System.Linq;
using Soneta.Business;
using Soneta.Kasa;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.CRM {

	public enum TypLimituKredytowego { Brak, Kwotowy }

	public class Adres : Rekord {
		public string KodPocztowyS { get; set; } = "";
		public string Miejscowosc { get; set; } = "";
		public string Ulica { get; set; } = "";
		public string Telefon { get; set; } = "";
	}

	public class Kontakt : Rekord {
		public string TelefonKomorkowy { get; set; } = "";
		public string EMAIL { get; set; } = "";
	}

	public class Kontrahent : Row {
		public string Kod { get; set; } = "";
		public string Nazwa { get; set; } = "";
		public Adres Adres { get; private set; } = new Adres();
		public Kontakt Kontakt { get; private set; } = new Kontakt();
		public string NIP { get; set; } = "";
		public Percent Rabat { get; set; }
		public Percent RabatTowaru { get; set; }
		public Currency LimitKredytu { get; set; }
		public TypLimituKredytowego TypLimituKredytowego { get; set; }
		/// <summary>Forma płatności; jej SposobZaplaty to sposób zapłaty kontrahenta.</summary>
		public FormaPlatnosci SposobZaplaty { get; set; }
		/// <summary>Termin płatności w dniach.</summary>
		public int Termin { get; set; }
		public string Note { get; set; } = "";
		public Kontrahent Platnik { get; set; }
		public DefinicjaCeny CenaTowaru { get; set; }

		internal override string Weryfikuj() {
			if (string.IsNullOrWhiteSpace(Kod)) return "Kontrahent musi mieć kod.";
			if (Wiersze<Kontrahent>().Any(k => k != this && k.Kod == Kod)) return "Kod kontrahenta '" + Kod + "' jest już użyty.";
			return null;
		}
	}
}

namespace Soneta.CRM.CRMModule {

	public class KontrahentTable : Table<Kontrahent> {
		internal KontrahentTable(Session session) : base(session) { }
		public Key<string, Kontrahent> WgKodu => new Key<string, Kontrahent>(kod => Jeden(kod, k => k.Kod == kod));
	}
}
