/*
 * Creates customers through FenlevelEnova.Kontrahent, setting each field, and reads them back from
 * the customer table in a second session to see how each value is stored. It also checks that a
 * blank or taken code blocks the save, and that unknown payment letters and price definitions
 * throw on assignment.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Xunit;

namespace ZenneTix.Tests {

	public class KontrahentTests : Wspolne {

		[Fact]
		public void CustomerIsCreatedWithItsFields() {
			var k = enova.Kontrahent();
			k.Kod = "ABC";
			k.Nazwa = "ABC Sp. z o.o.";
			k.KodPocztowy = "30-001";
			k.Miejscowosc = "Kraków";
			k.Adres = "Długa 1";
			k.NIP = "6761234567";
			// Discounts are given in percent and stored as fractions: 15 becomes 0.15 and 2.5
			// becomes 0.025.
			k.Rabat = 15;
			k.RabatTowaru = 2.5;
			k.LimitKredytu = 1000;
			Assert.Equal(1000, k.LimitKredytu);
			// A zero limit is stored as 0 with limit type Brak.
			k.LimitKredytu = 0;
			// P is payment method 2 by its place in GP~CK.
			k.DefinicjaPlatnosci = "P";
			k.TerminPlatnosci = 14;
			k.Notatki = "stały klient";
			k.Telefon = "600100200";
			// TelefonNr is stored as the address phone, while Telefon becomes the contact's
			// mobile.
			k.TelefonNr = "12 4000000";
			k.Email = "biuro@abc.pl";
			k.DefinicjaCenyId = 1;
			k.Cecha("Branża", "handel");
			Assert.Equal(15, k.Rabat, 9);
			Assert.Equal("P", k.DefinicjaPlatnosci);
			// With no payer set, the payer ID reads 0.
			Assert.Equal(0, k.PlatnikId);
			k.Save();
			Assert.True(k.Ok);
			enova.Save();

			Assert.True(enova.IsKontrahent("ABC"));
			// The first customer in a fresh database gets ID 1.
			Assert.True(enova.IsKontrahentId(1));
			using var sesja = Odczyt();
			var zapisany = CRMModule.GetInstance(sesja).Kontrahenci.WgKodu["ABC"];
			Assert.Equal(("ABC Sp. z o.o.", "30-001", "Kraków", "Długa 1", "12 4000000"),
				(zapisany.Nazwa, zapisany.Adres.KodPocztowyS, zapisany.Adres.Miejscowosc, zapisany.Adres.Ulica, zapisany.Adres.Telefon));
			Assert.Equal(("6761234567", 0.15m, 0.025m), (zapisany.NIP, (decimal)zapisany.Rabat, (decimal)zapisany.RabatTowaru));
			Assert.Equal((0m, TypLimituKredytowego.Brak), (zapisany.LimitKredytu.Value, zapisany.TypLimituKredytowego));
			Assert.Equal((2, 14, 1), (zapisany.SposobZaplaty.SposobZaplaty.ID, zapisany.Termin, zapisany.CenaTowaru.ID));
			Assert.Equal(("stały klient", "600100200", "biuro@abc.pl"), (zapisany.Note, zapisany.Kontakt.TelefonKomorkowy, zapisany.Kontakt.EMAIL));
			Assert.Equal("handel", zapisany.Features["Branża"]);
		}

		[Fact]
		public void CustomerWithAnEmptyOrTakenCodeIsNotSaved() {
			Kontrahent("ABC");
			// A code already taken and a blank code both refuse the save.
			foreach (var kod in new[] { "ABC", " " }) {
				var k = enova.Kontrahent();
				k.Kod = kod;
				Assert.Throws<InvalidOperationException>(k.Save);
				Assert.False(k.Ok);
			}
			enova.Save();
			using var sesja = Odczyt();
			// Only the first ABC is stored.
			Assert.Equal(new[] { "ABC" }, CRMModule.GetInstance(sesja).Kontrahenci.Select(k => k.Kod));
		}

		[Fact]
		public void UnknownPaymentLetterOrPriceDefinitionThrows() {
			var k = enova.Kontrahent();
			var ex = Assert.Throws<InvalidOperationException>(() => k.DefinicjaPlatnosci = "X");
			Assert.StartsWith("Nie odnaleziono definicja płatności dla: 'X'.", ex.Message);
			// ~ is a payment method but has no payment form, so it is refused; the failed
			// assignments leave the letter empty.
			Assert.Throws<InvalidOperationException>(() => k.DefinicjaPlatnosci = "~");
			Assert.Equal("", k.DefinicjaPlatnosci);
			// Price definition 99 does not exist, 1 does, and 0 clears the setting.
			ex = Assert.Throws<InvalidOperationException>(() => k.DefinicjaCenyId = 99);
			Assert.StartsWith("Nie odnaleziono definicji ceny o ID: '99'.", ex.Message);
			k.DefinicjaCenyId = 1;
			k.DefinicjaCenyId = 0;
			Assert.Equal(0, k.DefinicjaCenyId);
		}
	}
}
