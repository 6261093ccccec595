/*
 * Checks the lookup helpers of FenlevelEnova against the master data that a fresh database from
 * Baza.Utworz already holds. It then checks what Save and Delete do to pending work and what a
 * failed login leaves behind. Results are read through the same helpers or through a second
 * session from Odczyt.
 */
using System;
using System.Linq;
using Soneta.Business;
using Xunit;
using ZenneTix.Example;

namespace ZenneTix.Tests {

	public class EnovaTests : Wspolne {

		[Fact]
		public void IsChecksFindMasterDataThatExistsAndNotWhatDoesNot() {
			// Lookups work by code and by ID; item ID 2 exists but ID 3 does not.
			Assert.True(enova.IsTowar("DLUGOPIS"));
			Assert.False(enova.IsTowar("OLOWEK"));
			Assert.True(enova.IsTowarId(2));
			Assert.False(enova.IsTowarId(3));
			Assert.True(enova.IsMagazyn("MAG2"));
			Assert.False(enova.IsMagazyn("MAG3"));
			Assert.True(enova.IsMagazynId(1));
			Assert.True(enova.IsKasa("KASA"));
			Assert.False(enova.IsKasa("BANK"));
			Assert.True(enova.IsKasaId(1));
			Assert.False(enova.IsKasaId(2));
			// A fresh database holds no customers.
			Assert.False(enova.IsKontrahent("ABC"));
			Assert.False(enova.IsKontrahentId(1));

			Assert.True(enova.IsTypHa("FV"));
			Assert.True(enova.IsTypHa("MM"));
			Assert.False(enova.IsTypHa("FZ"));
			Assert.False(enova.IsTypHa("KP"));

			// Cash types give 1 for the receipt KP, -1 for the payout KW, and 0 for anything else,
			// whether a trade type or unknown.
			Assert.Equal(1, enova.IsTypKa("KP"));
			Assert.Equal(-1, enova.IsTypKa("KW"));
			Assert.Equal(0, enova.IsTypKa("FV"));
			Assert.Equal(0, enova.IsTypKa("XX"));

			// Letters map to payment methods 1 to 5 by their place in "GP~CK"; "~" has a method but
			// no payment form.
			Assert.True(enova.IsSposobZaplaty("g"));
			Assert.True(enova.IsSposobZaplaty("~"));
			// X and the empty string match no payment letter.
			Assert.False(enova.IsSposobZaplaty("X"));
			Assert.False(enova.IsSposobZaplaty(""));
			Assert.True(enova.IsDefinicjaPlatnosci("K"));
			Assert.False(enova.IsDefinicjaPlatnosci("~"));
			Assert.False(enova.IsDefinicjaPlatnosci("X"));
		}

		[Fact]
		public void SaveIsSeenByTheNextSessionAndDeleteDropsTheWork() {
			Kontrahent("ABC");
			// The Kontrahent helper saves the customer only into the pending work, which Delete
			// discards.
			enova.Delete();
			Assert.False(enova.IsKontrahent("ABC"));

			Kontrahent("ABC");
			// A customer still being edited when the session is saved is dropped with its transaction.
			enova.Kontrahent().Kod = "NIEZAPISANY";
			// The session save commits ABC, so later lookups and sessions see it.
			enova.Save();
			Assert.True(enova.IsKontrahent("ABC"));
			Assert.False(enova.IsKontrahent("NIEZAPISANY"));
			using (var sesja = Odczyt())
				Assert.Equal(new[] { "ABC" }, CRMModule.GetInstance(sesja).Kontrahenci.Select(k => k.Kod));

			// An unsaved customer followed by Delete leaves the database holding just ABC.
			enova.Kontrahent().Kod = "XYZ";
			enova.Delete();
			using (var sesja = Odczyt())
				Assert.Single(CRMModule.GetInstance(sesja).Kontrahenci);
		}

		[Fact]
		public void FailedLoginThrowsAndLeavesTheObjectLoggedOut() {
			Assert.True(enova.IsTowar("DLUGOPIS"));
			// A wrong password throws and logs the object out, so lookups find nothing.
			Assert.Throws<UnauthorizedAccessException>(() => enova.Login(baza.Name, false, Baza.Operator, "zle"));
			Assert.False(enova.IsTowar("DLUGOPIS"));

			enova.Login(baza.Name, false, Baza.Operator, Baza.Haslo);
			// An unknown database name also throws and leaves the object logged out.
			Assert.Throws<ArgumentException>(() => enova.Login("BrakTakiejBazy", false, Baza.Operator, Baza.Haslo));
			Assert.False(enova.IsTowar("DLUGOPIS"));
			// Save on a logged-out object must not throw, or the test fails.
			enova.Save();
		}
	}
}
