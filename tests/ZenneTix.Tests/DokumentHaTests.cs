/*
 * Exercises trade documents end to end: each test opens a document with DokumentHa by definition
 * symbol and net or gross reckoning, adds positions through the shared Pozycja helper, saves the
 * positions, then the document, then the session. A second session from Odczyt then reads the stub
 * tables to check what reached the database. xUnit makes a new test class instance per test and
 * Wspolne builds a new database in its constructor, so numbers and IDs start fresh in each test.
 * Where an earlier invoice is needed, Faktura puts an approved FV in place first.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Kasa;
using Xunit;

namespace ZenneTix.Tests {

	public class DokumentHaTests : Wspolne {

		/// <summary>
		/// Uses Single, so each caller also proves that exactly one document of that symbol was
		/// stored, for instance that a refused document never reached the database.
		/// </summary>
		private DokumentHandlowy Zapisany(Session sesja, string symbol) =>
			HandelModule.GetInstance(sesja).DokHandlowe.Single(d => d.Definicja.Symbol == symbol);

		[Fact]
		public void InvoiceWithTwoPositionsIsSavedApproved() {
			// ABC is created first and ODB second, so ODB gets ID 2, which OdbiorcaId uses below.
			Kontrahent("ABC");
			Kontrahent("ODB");
			// Faktura takes number 1 for FV, so the invoice built next is number 2, as checked
			// after the positions and again when reading it back.
			Assert.Equal("FV/1", Faktura("ABC"));

			var fv = enova.DokumentHa("FV", false);
			fv.Kontrahent = "ABC";
			// Setting only the buyer fills the recipient with the same code; the recipient is then
			// overridden by ID.
			Assert.Equal("ABC", fv.Odbiorca);
			fv.OdbiorcaId = 2;
			fv.Data = new DateTime(2026, 12, 1);
			fv.NumerObcy = "Z/7";
			fv.Opis = "opis";
			fv.Notatki = "notatka";
			fv.TerminDostawy = 7;
			fv.Cecha("Projekt", "P1");
			var pierwsza = Pozycja(fv, "DLUGOPIS", 2, 10);
			// 2 x 10.00 gives 20.00 net; 4.60 VAT is 23% of that, giving 24.60 gross.
			Assert.Equal((20, 4.6, 24.6), (pierwsza.Netto, pierwsza.VAT, pierwsza.Brutto));
			pierwsza.Save();
			var druga = Pozycja(fv, "ZESZYT", 1, 50, 10);
			// A 10% discount on 50.00 gives 45.00.
			Assert.Equal(45, druga.CenaPoRabacie);
			druga.Opis = "zeszyt A5";
			druga.Notatki = "linia";
			druga.Save();
			Assert.True(druga.Ok);
			// Totals: 20 + 45 = 65 net, 4.60 + 10.35 = 14.95 VAT, 79.95 gross, over two positions.
			Assert.Equal((65, 14.95, 79.95, 2), (fv.Netto, fv.VAT, fv.Brutto, fv.Liczba));
			// Payment letter P and the 14-day term come from the buyer, set by the defaults of the
			// Kontrahent helper; the delivery term is the 7 days set above.
			Assert.Equal(("P", 14, 7), (fv.SposobZaplaty, fv.TerminZaplaty, fv.TerminDostawy));
			Assert.Equal(2, fv.Numer);
			fv.Bufor = false;
			fv.Save();
			// Approval succeeded: the document is saved, every position is saved, and it is out of
			// the buffer.
			Assert.True(fv.Ok && fv.All && !fv.Bufor);
			enova.Save();

			using var sesja = Odczyt();
			var dokument = HandelModule.GetInstance(sesja).DokHandlowe[2];
			Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, 2, "ABC", "ODB"), (dokument.Stan, dokument.Numer.Numer, dokument.Kontrahent.Kod, dokument.Odbiorca.Kod));
			Assert.Equal((65m, 14.95m, 79.95m), (dokument.Suma.Netto, dokument.Suma.VAT, dokument.Suma.Brutto));
			Assert.Equal(new[] { "DLUGOPIS", "ZESZYT" }, dokument.Pozycje.Select(p => p.Towar.Kod));
			Assert.Equal(("Z/7", "opis", "notatka", "P1"), (dokument.Obcy.Numer, dokument.Opis, dokument.Note, dokument.Features["Projekt"]));
			// The delivery date is the operation date plus the 7-day term: 1 Dec + 7 = 8 Dec.
			Assert.Equal((new DateTime(2026, 12, 1), new DateTime(2026, 12, 8)), ((DateTime)dokument.DataOperacji, (DateTime)dokument.Dostawa.Termin));
			var zeszyt = TowaryModule.GetInstance(sesja).Towary.WgKodu["ZESZYT"];
			// The position's description and notes are stored on the position, not on the item
			// card, whose own fields stay empty.
			Assert.Equal(("zeszyt A5", "linia", "", ""), (dokument.Pozycje.Last().Opis, dokument.Pozycje.Last().Note, zeszyt.Opis, zeszyt.Note));
			var naleznosc = (Naleznosc)dokument.Platnosci.Single();
			// The approved invoice carries one receivable with the document number, the 79.95
			// gross, the 14-day term and payment method 2, which is P by its place in GP~CK.
			Assert.Equal(("FV/2", 79.95m, 14, 2), (naleznosc.NumerDokumentu, naleznosc.Kwota.Value, naleznosc.TerminDni, naleznosc.SposobZaplaty.ID));
		}

		[Fact]
		public void WarehouseTransferAndCustomerOrder() {
			Kontrahent("ABC");
			var mm = enova.DokumentHa("MM", false);
			// A new MM starts on warehouse MAG without any setting.
			Assert.Equal("MAG", mm.Magazyn);
			mm.MagazynDo = "MAG2";
			Pozycja(mm, "ZESZYT", 5, 3).Save();
			mm.Save();
			var zo = enova.DokumentHa("ZO", false);
			// ID 1 is ABC, the only customer.
			zo.KontrahentId = 1;
			// Warehouse ID 2 is MAG2, as read back below.
			zo.MagazynId = 2;
			// The value 1 is read back as PotwierdzenieDokumentuHandlowego.Potwierdzony.
			zo.Potwierdzenie = 1;
			Pozycja(zo, "ZESZYT", 1, 3).Save();
			zo.Save();
			Assert.True(zo.Ok);
			enova.Save();

			using var sesja = Odczyt();
			var przesuniecie = Zapisany(sesja, "MM");
			// Bufor was never set to false, so the transfer stays in the buffer.
			Assert.Equal(("MAG", "MAG2", StanDokumentuHandlowego.Bufor), (przesuniecie.Magazyn.Symbol, przesuniecie.MagazynDo.Symbol, przesuniecie.Stan));
			var zamowienie = Zapisany(sesja, "ZO");
			Assert.Equal(("MAG2", PotwierdzenieDokumentuHandlowego.Potwierdzony), (zamowienie.Magazyn.Symbol, zamowienie.Potwierdzenie));
			// Neither document created a payment row.
			Assert.Empty(KasaModule.GetInstance(sesja).Platnosci);
		}

		[Fact]
		public void CashSaleBooksItsReceiptInTheDesksReportForTheDocumentDate() {
			// Customer paying by letter G, payment method 1, with no payment term.
			Kontrahent("ABC", "G", 0);
			// Only the approved sale books a receipt; the one left in the buffer does not.
			foreach (var bufor in new[] { true, false }) {
				var fv = enova.DokumentHa("FV", false);
				fv.Kontrahent = "ABC";
				fv.Data = new DateTime(2026, 12, 3);
				Pozycja(fv, "DLUGOPIS", 2, 10).Save();
				Pozycja(fv, "ZESZYT", 1, 50, 10).Save();
				fv.SposobZaplaty = "G";
				fv.TerminZaplaty = 0;
				fv.Kasa = "KASA";
				// The desk KASA resolves to ID 1.
				Assert.Equal(1, fv.KasaId);
				fv.Bufor = bufor;
				fv.Save();
			}
			enova.Save();

			using var sesja = Odczyt();
			// Single proves the buffered sale booked nothing; the amount is the same 79.95 gross
			// as the invoice built by Faktura.
			var wplata = KasaModule.GetInstance(sesja).Zaplaty.OfType<Wplata>().Single();
			Assert.Equal((79.95m, "ABC", 1), (wplata.Kwota.Value, wplata.Podmiot.Kod, wplata.SposobZaplaty.ID));
			// The receipt sits in the KASA report dated on the document date, 3 Dec.
			Assert.Equal(("KASA", new DateTime(2026, 12, 3)), (wplata.Raport.Ewidencja.Symbol, (DateTime)wplata.Raport.Data));
		}

		[Fact]
		public void DocumentWithAFailedPositionIsRefusedUnlessForceSave() {
			Kontrahent("ABC");
			foreach (var forceSave in new[] { false, true }) {
				var fv = enova.DokumentHa("FV", false);
				fv.Kontrahent = "ABC";
				Pozycja(fv, "DLUGOPIS", 1, 10).Save();
				// A position with no item cannot be saved and stays not Ok.
				var bezTowaru = fv.Pozycja();
				Assert.Throws<InvalidOperationException>(bezTowaru.Save);
				Assert.False(bezTowaru.Ok);
				// A zero quantity is refused too.
				Assert.Throws<InvalidOperationException>(() => Pozycja(fv, "ZESZYT", 0, 10).Save());
				// Any failed position leaves the document not All.
				Assert.False(fv.All);
				fv.Opis = "opis";
				fv.Bufor = false;
				fv.ForceSave = forceSave;
				// Without ForceSave, approval is refused and the document is not Ok, so only the
				// forced pass stores an FV.
				if (!forceSave) {
					Assert.Throws<InvalidOperationException>(fv.Save);
					Assert.False(fv.Ok);
					continue;
				}
				fv.Save();
				// With ForceSave the save goes through, but the document stays in the buffer
				// despite Bufor being set to false.
				Assert.True(fv.Ok && fv.Bufor);
			}
			enova.Save();

			using var sesja = Odczyt();
			var dokument = Zapisany(sesja, "FV");
			// Only the DLUGOPIS position reached the database, and the description starts with the
			// incomplete-document marker.
			Assert.Equal((StanDokumentuHandlowego.Bufor, 1), (dokument.Stan, dokument.Pozycje.Count));
			Assert.StartsWith("[DOKUMENT NIEPEŁNY", dokument.Opis);
		}

		[Fact]
		public void LineLeftFromAnEarlierDocumentDoesNotMarkTheNextIncomplete() {
			// This position is never saved and its document is abandoned; the next document must
			// not count it as a failed line.
			Pozycja(enova.DokumentHa("FV", false), "DLUGOPIS", 1, 10);
			var fv = enova.DokumentHa("FV", false);
			Pozycja(fv, "ZESZYT", 1, 10).Save();
			fv.Save();
			Assert.True(fv.Ok && fv.All);
		}

		[Fact]
		public void FailedApprovalWithForceSaveFallsBackToTheBufferWithoutTheReceipt() {
			var bezPozycji = enova.DokumentHa("FV", false);
			bezPozycji.Bufor = false;
			// An FV with no positions cannot be approved.
			Assert.Throws<InvalidOperationException>(bezPozycji.Save);

			var fv = enova.DokumentHa("FV", false);
			Pozycja(fv, "DLUGOPIS", 1, 10).Save();
			fv.SposobZaplaty = "G";
			fv.Kasa = "KASA";
			// The position goes after the receivable exists, so approval fails with the receipt booked.
			fv.dokument.Pozycje.Single().Delete();
			fv.Bufor = false;
			fv.ForceSave = true;
			fv.Save();
			// ForceSave keeps the document, back in the buffer.
			Assert.True(fv.Ok && fv.Bufor);
			enova.Save();

			using var sesja = Odczyt();
			// The description carries the faulty-document marker with the approval error, and the
			// receipt booked for G at KASA is not stored.
			Assert.StartsWith("[DOKUMENT WADLIWY: Nie można zatwierdzić dokumentu bez pozycji.]", Zapisany(sesja, "FV").Opis);
			Assert.Empty(KasaModule.GetInstance(sesja).Zaplaty);
		}

		[Fact]
		public void GrossReckonedDocumentTakesVatOutOfTheGrossPrice() {
			var fv = enova.DokumentHa("FV", true);
			// Passing true opens the document as reckoned from gross prices.
			Assert.True(fv.OdBrutto);
			var pozycja = Pozycja(fv, "DLUGOPIS", 2, 150);
			pozycja.CenaPoRabacie = 123;
			// Lowering 150 to 123 is an 18% discount: 150 x 0.82 = 123.
			Assert.Equal(18, pozycja.Rabat, 9);
			pozycja.Save();
			// Gross 2 x 123 = 246; net 246 / 1.23 = 200; VAT 46.
			Assert.Equal((200, 46, 246), (fv.Netto, fv.VAT, fv.Brutto));
		}

		[Fact]
		public void WrongSymbolOrPaymentLetterThrows() {
			// Neither XX nor FZ is accepted as a trade definition.
			Assert.Throws<InvalidOperationException>(() => enova.DokumentHa("XX", false));
			Assert.Throws<InvalidOperationException>(() => enova.DokumentHa("FZ", false));
			var fv = enova.DokumentHa("FV", false);
			Pozycja(fv, "DLUGOPIS", 1, 10).Save();
			var ex = Assert.Throws<InvalidOperationException>(() => fv.SposobZaplaty = "X");
			// X is not among the payment letters G, P, ~, C and K.
			Assert.StartsWith("Nie odnaleziono sposobu zapłaty dla: 'X'.", ex.Message);
			// BANK is not a known desk.
			Assert.Throws<InvalidOperationException>(() => fv.Kasa = "BANK");
		}
	}
}
