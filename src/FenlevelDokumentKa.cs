using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Kasa.KasaModule;
using Soneta.CRM.CRMModule;
using Soneta.Core.CoreModule;

namespace ZenneTix
{
	/// <summary>
	/// Klasa dokumentu kasowego.
    /// UWAGA! Kolejność:
    /// Kontrahent, Kwota, Platnosc, ...
	/// </summary>
	[Description("Klasa dokumentu kasowego.\r\nUWAGA! Kolejność:\r\nKontrahent, Kwota, Platnosc, ...")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FenlevelDokumentKa
	{
		#region Zmienne elementu FenlevelDokumentKa

		/// <summary>
		/// The session wrapper. Its session, modules, IsTypKa and IsKasa are used throughout this
		/// class.
		/// </summary>
		internal FenlevelEnova mscenova;
		
        /// <summary>
        /// This transaction is opened in getInstance and is committed only by Save. Delete disposes
        /// it, so the document is committed only when Save gets as far as Commit.
        /// </summary>
        private ITransaction transaction;

		internal DokKasowyBase zaplata;

		/// <summary>
		/// One shared instance. A new getInstance call disposes the previous caller's uncommitted
		/// transaction.
		/// </summary>
		private static FenlevelDokumentKa instance = null;

        private bool bBufor = true;
        private int iTyp;
        private bool bForceSave;
        /// <summary>
        /// Starts true and is set to false by a child FenlevelRozliczenieKa or FenlevelPozycjaHa
        /// that drops an unsaved row. Save checks it before committing.
        /// </summary>
        internal bool bAll = true;
		private bool bOk = false;

		#endregion

		#region Metoda : FenlevelDokumentKa getInstance()

		/// <summary>
		/// Utworzenie obiektu dokumentu kasowego.
		/// </summary>
        [ComVisible(false)]
        public static FenlevelDokumentKa getInstance(FenlevelEnova parent, string Typ, string Kasa, DateTime Data)
		{
			if (instance == null) 
			{
				instance = new FenlevelDokumentKa();
			}

			instance.mscenova = parent;
			// Disposes any earlier transaction before a new one is opened, so only one is ever
			// held.
			instance.Delete();
  			
			// The transaction is opened before the try block. If creation below fails, the catch's
			// Delete disposes it.
			instance.transaction = instance.mscenova.session.Logout(true);
  			
			try
 			{
                // IsTypKa gives 0 for an unknown symbol. The value 1 selects a payment-in document
                // and any other non-zero value a payment-out document.
                instance.iTyp = instance.mscenova.IsTypKa(Typ);
                if (instance.iTyp == 0)
                {
                    throw new InvalidOperationException("Nie odnaleziono definicja dokumentu o symbolu: '" + Typ + "'. ");
                }

                if (!instance.mscenova.IsKasa(Kasa))
                { 
                    throw new InvalidOperationException("Nie odnaleziono kasy o symbolu: '" + Kasa + "'. ");
                }

                if (instance.iTyp == 1)
                {
                    // The report comes from the first cash register with this symbol, for the
                    // given date. It must exist before the document can be constructed.
                    instance.zaplata = new DokumentWplata(instance.mscenova.kasamodule.EwidencjeSP.WgSymbolu[Kasa].GetNext().NowyRaport(instance.mscenova.session, Data));
                }
                else
                {
                    instance.zaplata = new DokumentWyplata(instance.mscenova.kasamodule.EwidencjeSP.WgSymbolu[Kasa].GetNext().NowyRaport(instance.mscenova.session, Data));
                }

                instance.mscenova.kasamodule.DokumentyKasowe.AddRow(instance.zaplata);

                // Typ and Data are set only after AddRow, because their setters write to the
                // document already registered in the session.
                instance.Typ = Typ;
                instance.Data = Data;

                // Every new document starts in the buffer, without forced saving, and with all
                // settlements assumed done. These flags hold no state from the previous document.
                instance.bBufor = true;
                instance.bForceSave = false;
                instance.bOk = false;
                instance.bAll = true;

                // The description starts as "." so it is never empty. Save uses the same value
                // when the description is blank.
                instance.Opis = ".";
                instance.ZaplataZa = "";
			} 
			catch (Exception ex)
            {
                instance.Delete();
                throw ex;
  			}
  			
			return instance;
		}

		#endregion

		#region Metoda : void Save()

		/// <summary>
		/// Zapisanie w pamięci obiektu dokumentu kasowego.
		/// Zapis do bazy nastąpi po wywołaniu session.Save()
		/// </summary>
		[Description("Zapisanie w pamięci obiektu dokumentu kasowego.\r\nZapis do bazy nastąpi po wywołaniu session.Save()")]
		public void Save()
		{
            if (instance == null) return;

            // After Save or Delete the transaction is gone, so a second Save does nothing and Ok
            // keeps its value.
            if (transaction == null) return;
   			
            try 
			{
                // Incomplete settlement aborts the save unless ForceSave is set. In that case the
                // document is forced into the buffer and its description gets a prefix.
                if (!bAll)
                {
                    if (bForceSave)
                    {
                        bBufor = true;
                        zaplata.Zaplata.Opis = ("[DOKUMENT NIEPEŁNY: Nie udało się rozliczyć wszystkich rozrachunków.] " + zaplata.Zaplata.Opis).Trim();
                    }
                    else
                    {
                        throw new InvalidOperationException("Nie udało się rozliczyć wszystkich rozrachunków.");
                    }
                }

                // A description of only whitespace is replaced with "." before verification.
                if (zaplata.Zaplata.Opis.Trim() == "")
                {
                    zaplata.Zaplata.Opis = ".";
                }

                this.mscenova.session.Events.Invoke();
                this.mscenova.session.Verifiers.VerifyAllErrors();

                try
                {
                    // Bufor and Zatwierdzony are always set as opposites. Bufor = false requests a
                    // confirmed document.
                    zaplata.Bufor = bBufor;
                    zaplata.Zatwierdzony = !bBufor;
                }
                catch (Exception ex)
                {
                    // Only a confirmation attempt with ForceSave set falls back to the buffer and
                    // marks the description. Any other failure here is rethrown and the
                    // transaction is disposed in finally.
                    if (!(bBufor || !bForceSave))
                    {
                        bBufor = true;
                        zaplata.Bufor = bBufor;
                        zaplata.Zatwierdzony = !bBufor;
                        zaplata.Zaplata.Opis = ("[DOKUMENT WADLIWY.] " + zaplata.Zaplata.Opis).Trim();
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // The commit is the last step, so any throw above leaves nothing committed. Delete
                // in finally then disposes the transaction either way.
                transaction.Commit();

				bOk = true;
			}
			finally 
			{
				Delete();
			}
		}

		#endregion

		#region Metoda : void Delete()

		/// <summary>
		/// Usunięcie z pamięci obiektu dokumentu kasowego bez zapisywania.
		/// </summary>
		[Description("Usunięcie z pamięci obiektu dokumentu kasowego bez zapisywania.")]
		public void Delete()
		{
            if (instance == null) return;

            // Delete only disposes the transaction and drops the reference. It does not change
            // bAll, Bufor or Ok.
            if (transaction != null) transaction.Dispose();
            transaction = null;

		    zaplata = null;
		}

		#endregion

		#region Metoda : void Cecha()

		/// <summary>
		/// Ustawienie wartości cechy.
		/// nazwa - nazwa cechy
		/// wartosc - wartość dowolnego typu ustawiana dla cechy
		/// </summary>
		[Description("Ustawienie wartości cechy.\r\nnazwa - nazwa cechy\r\nwartosc - wartość dowolnego typu ustawiana dla cechy")]
        public void Cecha(string nazwa, Object wartosc)
		{
			zaplata.Features[nazwa] = wartosc;
		}

		#endregion

        #region Metoda : FenlevelRozliczenieKa Rozliczenie()

        /// <summary>
        /// Utworzenie obiektu rozliczenia dokumentu kasowego.
        /// UWAGA! Ustawić po ustaleniu kontrahenta.
        /// </summary>
        [Description("Utworzenie obiektu rozliczenia dokumentu kasowego.\r\nUWAGA! Ustawić po ustaleniu kontrahenta.")]
        public FenlevelRozliczenieKa Rozliczenie()
        {
            // Returns the shared settlement object bound to this document. A settlement still
            // pending from an earlier call on this document is dropped, which sets bAll to false.
            return FenlevelRozliczenieKa.getInstance(this);
        }

        #endregion

        #region Metoda : string get_Typ() , set_Typ()

        /// <summary>
        /// Typ dokumentu.
        /// </summary>
        [Description("Typ dokumentu.")]
        public string Typ
        {
            get
            {
                try
                {
                    return zaplata.Definicja.Symbol;
                }
                catch (Exception)
                {
                    return "";
                }
            }
            // The setter is private and is called only from getInstance, after the document
            // exists.
            private set
            {
                TypDokumentu typDokumentu;
                int id;

                try 
                {
                    // The definition is looked up by symbol. Only definitions of the cash types RP
                    // and RW are accepted, and anything else throws.
                    id = mscenova.coremodule.DefDokumentow.WgSymbolu[value].ID;
                    typDokumentu = mscenova.coremodule.DefDokumentow.WgSymbolu[value].Typ;
                }
                catch (Exception ex) 
                {
                    throw new InvalidOperationException("Nie odnaleziono definicja dokumentu o symbolu: '" + value + "'. " + ex.Message);
                }

                switch(typDokumentu)
                {
                    case Soneta.Core.TypDokumentu.KasowyRP:
                    case Soneta.Core.TypDokumentu.KasowyRW:
                        try { zaplata.Definicja = mscenova.coremodule.DefDokumentow[id]; }
                        catch (Exception ex) { throw new InvalidOperationException("Nie można zeminić definicji dokumentu. " + ex.Message); }
                        break;
                    default:
                        throw new InvalidOperationException("Bladny typ definicji dokumentu o symbolu: '" + value + "'");
                }
            }
        }

        #endregion

        #region Metoda : int get_Numer() , set_Numer()

        /// <summary>
        /// Numer.
        /// </summary>
        [Description("Numer.")]
        public int Numer
        {
            get
            {
                return zaplata.Numer.Numer;
            }
            set
            {
                zaplata.Numer.Numer = value;
            }
        }

        #endregion

        #region Metoda : string get_Seria() , set_Seria()

        /// <summary>
        /// Seria.
        /// </summary>
        [Description("Seria.")]
        public string Seria
        {
            get
            {
                return zaplata.Seria;
            }
            set
            {
                zaplata.Seria = value;
            }
        }

        #endregion

        #region Metoda : DateTime get_Data() , set_Data()

        /// <summary>
        /// Data.
        /// </summary>
        [Description("Data.")]
        public DateTime Data
        {
            get
            {
                return zaplata.Data;
            }
            private set
            {
                zaplata.Data = value;
            }
        }

        #endregion

        #region Metoda : string get_ZaplataZa() , set_ZaplataZa()

        /// <summary>
        /// Zapłata za.
        /// Po ustawieniu rozliczenia automatycznie zostaje dodany numer rozliczanego dokumentu.
        /// Również ustawienie ZaplataZa obiektu Rozliczenie dodaje ustawiany opis.
        /// </summary>
        [Description("Zapłata za.\r\nPo ustawieniu rozliczenia automatycznie zostaje dodany numer rozliczanego dokumentu.\r\nRównież ustawienie ZaplataZa obiektu Rozliczenie dodaje ustawiany opis.")]
        public string ZaplataZa
        {
            get
            {
                return zaplata.Zaplata.NumeryDokumentow;
            }
            set
            {
                // Assigning NumeryDokumentow can change Opis, so the description is saved first
                // and put back afterwards.
                string opis = zaplata.Zaplata.Opis;
                zaplata.Zaplata.NumeryDokumentow = value;
                zaplata.Zaplata.Opis = opis;
            }
        }

        #endregion

        #region Metoda : string get_Opis() , set_Opis()

        /// <summary>
        /// Opis.
        /// UWAGA! Jeżeli nie udało się rozliczyć wszystkich rozrachunków to na początku wstawiany jest
        /// automatycznie tekst DOKUMENT NIEPEŁNY
        /// UWAGA! Jeżeli nie udało się zatwierdzić dokumentu to na początku wstawiany jest
        /// automatycznie tekst DOKUMENT WADLIWY
        /// </summary>
        [Description("Opis.\r\nUWAGA! Jeżeli nie udało się rozliczyć wszystkich rozrachunków to na początku wstawiany jest automatycznie tekst DOKUMENT NIEPEŁNY\r\nUWAGA! Jeżeli nie udało się zatwierdzić dokumentu to na początku wstawiany jest automatycznie tekst DOKUMENT WADLIWY")]
        public string Opis
        {
            get
            {
                return zaplata.Zaplata.Opis;
            }
            set
            {
                zaplata.Zaplata.Opis = value;
            }
        }

        #endregion

        #region Metoda : int get_KontrahentId() , set_KontrahentId()

        /// <summary>
        /// Kontrahent ID.
        /// Przed ustawieniem platnosci musi być zgodny z kontrahentem rozliczanej platnosci.
        /// Po ustawieniu płatności zmiana kontrahenta jest możliwa i nie prowadzi do błędu.
        /// Skutkuje to możliwością rozliczenia rozrachunku danego kontrahenta przez dokument kasowy związany z innym kontrahentem.
        /// UWAGA! Ustawić na początku.
        /// </summary>
        [Description("Kontrahent ID.\r\nPrzed ustawieniem platnosci musi być zgodny z kontrahentem rozliczanej platnosci.\r\nPo ustawieniu płatności zmiana kontrahenta jest możliwa i nie prowadzi do błędu.\r\nSkutkuje to możliwością rozliczenia rozrachunku danego kontrahenta przez dokument kasowy związany z innym kontrahentem.\r\nUWAGA! Ustawić na początku.")]
        public int KontrahentId
        {
            get
            {
                try
                {
                    return zaplata.Zaplata.Podmiot.ID;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            set
            {
                // 0 clears the counterparty.
                if (value == 0)
                {
                    zaplata.Zaplata.Podmiot = null;
                    return;
                }

                int id;

                try
                {
                    // This lookup exists only for a readable error. The entity is fetched again by
                    // the confirmed ID.
                    id = mscenova.crmmodule.Kontrahenci[value].ID;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Nie odnaleziono kontrahenta o ID: '" + value + "'. " + ex.Message);
                }

                try { zaplata.Zaplata.Podmiot = mscenova.crmmodule.Kontrahenci[id]; }
                catch (Exception ex) { throw new InvalidOperationException("Nie można zmienić kontrahenta. " + ex.Message); }
            }
        }

        #endregion

        #region Metoda : string get_Kontrahent() , set_Kontrahent()

        /// <summary>
        /// Kontrahent kod.
        /// Przed ustawieniem platnosci musi być zgodny z kontrahentem rozliczanej platnosci.
        /// Po ustawieniu płatności zmiana kontrahenta jest możliwa i nie prowadzi do błędu.
        /// Skutkuje to możliwością rozliczenia rozrachunku danego kontrahenta przez dokument kasowy związany z innym kontrahentem.
        /// UWAGA! Ustawić na początku.
        /// </summary>
        [Description("Kontrahent kod.\r\nPrzed ustawieniem platnosci musi być zgodny z kontrahentem rozliczanej platnosci.\r\nPo ustawieniu płatności zmiana kontrahenta jest możliwa i nie prowadzi do błędu.\r\nSkutkuje to możliwością rozliczenia rozrachunku danego kontrahenta przez dokument kasowy związany z innym kontrahentem.\r\nUWAGA! Ustawić na początku.")]
        public string Kontrahent
        {
            get
            {
                try
                {
                    return zaplata.Zaplata.Podmiot.Kod;
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                // A value of only whitespace clears the counterparty, and null throws on Trim.
                // This follows the same pattern as KontrahentId.
                if (value.Trim() == "")
                {
                    zaplata.Zaplata.Podmiot = null;
                    return;
                }

                int id;

                try
                {
                    id = mscenova.crmmodule.Kontrahenci.WgKodu[value].ID;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Nie odnaleziono kontrahenta o kodzie: '" + value + "'. " + ex.Message);
                }

                try { zaplata.Zaplata.Podmiot = mscenova.crmmodule.Kontrahenci[id]; }
                catch (Exception ex) { throw new InvalidOperationException("Nie można zmienić kontrahenta. " + ex.Message); }
            }
        }

        #endregion

        #region Metoda : double get_Kwota() , set_Kwota()

        /// <summary>
		/// Kwota wpłacana/wypłacana.
		/// </summary>
		[Description("Kwota wpłacana/wypłacana.")]
		public double Kwota
		{
			get
			{
				return (double)zaplata.Zaplata.Kwota.Value;
			}
			set
			{
				// The double is wrapped as Currency without a currency code.
				zaplata.Zaplata.Kwota = new Currency(value);
			}
		}

		#endregion

        #region Metoda : bool get_Bufor() , set_Bufor()

        /// <summary>
        /// Czy dokument ma zostać zapisany do bufora.
        /// Po wykonaniu funckji Save() zwraca informację czy dokument jest w buforze czy zatwierdzony.
        /// </summary>
        [Description("Czy dokument ma zostać zapisany do bufora.\r\nPo wykonaniu funckji Save() zwraca informację czy dokument jest w buforze czy zatwierdzony.")]
        public bool Bufor
        {
            get
            {
                return bBufor;
            }
            set
            {
                // This is only a request until Save. Save may force it back to true, so after Save
                // it reports the final state.
                bBufor = value;
            }
        }

        #endregion

        #region Metoda : bool get_ForceSave() , set_ForceSave()

        /// <summary>
		/// Czy zapsać do bufora dokument dla którego
		/// nie udało się rozliczyć wszystkich rozrachunków
		/// lub zmienić statusu na Zatwierdzony
		/// </summary>
		[Description("Czy zapsać do bufora dokument dla którego nie udało się rozliczyć wszystkich rozrachunków lub zmienić statusu na Zatwierdzony")]
		public bool ForceSave
		{
			get 
			{
				return bForceSave;
			}
			set 
			{
				bForceSave = value;
			}
		}

		#endregion

		#region Metoda : bool get_Ok()

		/// <summary>
		/// Czy powiodło się zapisywanie dokumentu.
		/// Ustawiane po wykonaniu funkcji Save()
		/// </summary>
		[Description("Czy powiodło się zapisywanie dokumentu.\r\nUstawiane po wykonaniu funkcji Save()")]
		public bool Ok 
		{
			get 
			{
				return bOk;
			}
		}

		#endregion

		#region Metoda : bool get_All()

		/// <summary>
		/// Czy rozliczono wszystkie rozrachunki.
		/// Ustawiane na false przy pierwwszym rozrachunku którego nie udało się rozliczyć
		/// </summary>
		[Description("Czy rozliczono wszystkie rozrachunki.\r\nUstawiane na false przy pierwwszym rozrachunku którego nie udało się rozliczyć")]
		public bool All 
		{
			get 
			{
				return bAll;
			}
		}

		#endregion

        #region Metoda : string get_Notatki() , set_Notatki()

        /// <summary>
        /// Notatki.
        /// </summary>
        [Description("Notatki.")]
        public string Notatki
        {
            get
            {
                return zaplata.Note;
            }
            set
            {
                zaplata.Note = value;
            }
        }

        #endregion
	}
}
