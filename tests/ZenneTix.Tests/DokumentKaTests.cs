/*
 * Exercises cash documents: DokumentKa opens a receipt or payout by definition symbol on a desk
 * and date, and Rozliczenie adds settlements that point at a receivable by invoice number or by
 * ID. The settlements are saved, then the document, then the session. The tests read the stored
 * cash document, its payment and its settlements back through a second session from Odczyt.
 * Invoices to settle come from Wspolne.Faktura, which saves an approved FV worth 79.95 and returns
 * its number.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Kasa;
using Xunit;

namespace ZenneTix.Tests {

	public class DokumentKaTests : Wspolne {

		/// <summary>
		/// Every document built here is on desk KASA and dated 10 Dec 2026.
		/// </summary>
		private FenlevelDokumentKa Dokument(string typ, string kontrahent, double kwota) {
			var dokument = enova.DokumentKa(typ, "KASA", new DateTime(2026, 12, 10));
			dokument.Kontrahent = kontrahent;
			dokument.Kwota = kwota;
			return dokument;
		}

		private FenlevelRozliczenieKa Rozliczenie(FenlevelDokumentKa dokument, string platnosc, double kwota) {
			var rozliczenie = dokument.Rozliczenie();
			rozliczenie.Platnosc = platnosc;
			rozliczenie.Kwota = kwota;
			return rozliczenie;
		}

		[Fact]
		public void ReceiptSettlesTheInvoiceByItsNumber() {
			Kontrahent("ABC");
			var fv = Faktura("ABC");
			enova.Save();

			var kp = Dokument("KP", "ABC", 79.95);
			kp.Notatki = "notatka";
			kp.Cecha("Projekt", "P1");
			var rozliczenie = Rozliczenie(kp, fv, 79.95);
			// The invoice's receivable is the first payment row in the test database, so its
			// number resolves to ID 1.
			Assert.Equal(1, rozliczenie.PlatnoscId);
			rozliczenie.Save();
			Assert.True(rozliczenie.Ok);
			// The paid-for text lists the settled number followed by " , "; the document is KP
			// number 1.
			Assert.Equal(("FV/1 , ", 1, "KP"), (kp.ZaplataZa, kp.Numer, kp.Typ));
			kp.Bufor = false;
			kp.Save();
			Assert.True(kp.Ok && kp.All && !kp.Bufor);
			enova.Save();

			using var sesja = Odczyt();
			var kasa = KasaModule.GetInstance(sesja);
			var dokument = (DokumentWplata)kasa.DokumentyKasowe.Single();
			// Approval leaves the document approved and out of the buffer, with the date from the
			// helper.
			Assert.Equal((true, false, 1, new DateTime(2026, 12, 10)), (dokument.Zatwierdzony, dokument.Bufor, dokument.Numer.Numer, (DateTime)dokument.Data));
			Assert.Equal(("ABC", 79.95m, "FV/1 , ", "."), (dokument.Zaplata.Podmiot.Kod, dokument.Zaplata.Kwota.Value, dokument.Zaplata.NumeryDokumentow, dokument.Zaplata.Opis));
			Assert.Equal(("notatka", "P1"), (dokument.Note, dokument.Features["Projekt"]));
			var zapisane = kasa.RozliczeniaSP.Single();
			Assert.Equal(("FV/1", 79.95m), (zapisane.Platnosc.NumerDokumentu, zapisane.KwotaDokumentu.Value));
			// The stored settlement and the document point at the same payment object.
			Assert.Same(dokument.Zaplata, zapisane.Zaplata);
		}

		[Fact]
		public void PayoutDefinitionGivesAPayoutDocument() {
			// KW with no customer gives a payout rather than a receipt, in line with IsTypKa
			// returning -1 for KW.
			var kw = Dokument("KW", "", 20);
			kw.Bufor = false;
			kw.Save();
			enova.Save();
			using var sesja = Odczyt();
			Assert.IsType<DokumentWyplata>(KasaModule.GetInstance(sesja).DokumentyKasowe.Single());
		}

		[Fact]
		public void AnotherCustomersReceivableCannotBeSettled() {
			Kontrahent("ABC");
			Kontrahent("XYZ");
			var fv = Faktura("XYZ");
			var kp = Dokument("KP", "ABC", 79.95);
			// The receivable belongs to XYZ but the receipt is for ABC, so setting the settlement
			// is refused.
			var ex = Assert.Throws<InvalidOperationException>(() => Rozliczenie(kp, fv, 79.95));
			Assert.StartsWith("Nie można ustawić rozliczenia.", ex.Message);
			// No receivable numbered FV/9 exists.
			Assert.Throws<InvalidOperationException>(() => kp.Rozliczenie().Platnosc = "FV/9");
		}

		[Fact]
		public void FailedSettlementIsRefusedUnlessForceSave() {
			Kontrahent("ABC");
			var fv = Faktura("ABC");
			foreach (var forceSave in new[] { false, true }) {
				var kp = Dokument("KP", "ABC", 100);
				var rozliczenie = Rozliczenie(kp, fv, 100);
				// A settlement of 100 against the 79.95 invoice fails to save.
				Assert.Throws<InvalidOperationException>(rozliczenie.Save);
				Assert.False(kp.All);
				kp.Bufor = false;
				kp.ForceSave = forceSave;
				if (!forceSave) {
					// Without ForceSave, approval of a document with a failed settlement is
					// refused.
					Assert.Throws<InvalidOperationException>(kp.Save);
					continue;
				}
				kp.Save();
				// With ForceSave the document is kept, in the buffer.
				Assert.True(kp.Ok && kp.Bufor);
			}
			enova.Save();

			using var sesja = Odczyt();
			var kasa = KasaModule.GetInstance(sesja);
			// Single shows that only the forced document was stored; its payment carries the
			// incomplete marker, and no settlement was stored.
			Assert.StartsWith("[DOKUMENT NIEPEŁNY", kasa.DokumentyKasowe.Single().Zaplata.Opis);
			Assert.Empty(kasa.RozliczeniaSP);
		}

		[Fact]
		public void SettlementLeftFromAnEarlierDocumentOrClearedDoesNotMarkTheDocumentIncomplete() {
			Kontrahent("ABC");
			var fv = Faktura("ABC");
			var kp = Dokument("KP", "ABC", 10);
			Rozliczenie(kp, fv, 10);
			kp.Save();
			// A settlement cleared by ID 0 or by a blank number, or one opened and left untouched,
			// must not make the document incomplete.
			foreach (var wyczysc in new Action<FenlevelRozliczenieKa>[] { r => r.PlatnoscId = 0, r => r.Platnosc = " " }) {
				kp = Dokument("KP", "ABC", 10);
				wyczysc(Rozliczenie(kp, fv, 10));
				kp.Rozliczenie();
				Assert.True(kp.All);
				kp.Save();
			}
		}

		[Fact]
		public void UnknownDeskOrDefinitionOfAnotherTypeThrows() {
			// BANK is no desk, FV is a trade definition rather than a cash one, and XX does not
			// exist.
			Assert.Throws<InvalidOperationException>(() => enova.DokumentKa("KP", "BANK", DateTime.Today));
			Assert.Throws<InvalidOperationException>(() => enova.DokumentKa("FV", "KASA", DateTime.Today));
			Assert.Throws<InvalidOperationException>(() => enova.DokumentKa("XX", "KASA", DateTime.Today));
		}

		[Fact]
		public void FailedApprovalWithForceSaveFallsBackToTheBuffer() {
			// With no customer and a zero amount, approval fails.
			var kp = Dokument("KP", "", 0);
			kp.Bufor = false;
			Assert.Throws<InvalidOperationException>(kp.Save);
			kp = Dokument("KP", "", 0);
			kp.Bufor = false;
			kp.ForceSave = true;
			// ForceSave keeps the document in the buffer.
			kp.Save();
			Assert.True(kp.Ok && kp.Bufor);
			enova.Save();

			using var sesja = Odczyt();
			var dokument = KasaModule.GetInstance(sesja).DokumentyKasowe.Single();
			// Here the faulty marker has no error text after it, and the document is not approved.
			Assert.Equal(("[DOKUMENT WADLIWY.] .", false), (dokument.Zaplata.Opis, dokument.Zatwierdzony));
		}
	}
}
