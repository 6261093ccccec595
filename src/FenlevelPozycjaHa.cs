using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Handel.HandelModule;
using Soneta.Towary.TowaryModule;

namespace ZenneTix
{
	/// <summary>
	/// Klasa pozycji dokumentu handlowego.
    /// UWAGA! Kolejność:
    /// Towar, ...
	/// </summary>
	[ComVisible(true)]
	[Description("Klasa pozycji dokumentu handlowego.\r\nUWAGA! Kolejność:\r\nTowar, ...")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FenlevelPozycjaHa
	{
		#region Zmienne elementu FenlevelPozycjaHa

        /// <summary>
        /// The parent document wrapper. Its session, modules and bAll flag are reached through it,
        /// so it must be set before any property is used.
        /// </summary>
        internal FenlevelDokumentHa mscdokumentha;
        internal PozycjaDokHandlowego pozycja;

        /// <summary>
        /// One shared instance per process. Each getInstance call discards the line still held by
        /// the previous caller and reuses this object.
        /// </summary>
        private static FenlevelPozycjaHa instance = null;
        private bool bOk = false;

		#endregion

		#region Metoda : FenlevelPozycjaHa getInstance()

		/// <summary>
		/// Utworzenie obiektu pozycji dokumentu handlowego.
		/// </summary>
        [ComVisible(false)]
        public static FenlevelPozycjaHa getInstance(FenlevelDokumentHa parent)
        {
			if (instance == null) 
			{
				instance = new FenlevelPozycjaHa();
			}

			// A line still pending is dropped against the parent it was made for, before the new
			// parent is assigned.
			instance.Delete();
			instance.mscdokumentha = parent;
  			
			try
 			{
				// The line is built against the parent's underlying document, so the parent must
				// already have a live dokument.
				instance.pozycja = new PozycjaDokHandlowego(instance.mscdokumentha.dokument);

                // Until AddRow runs, the line is not part of the session tables. If AddRow throws,
                // the catch below deletes the half-built line.
                instance.mscdokumentha.mscenova.handelmodule.PozycjeDokHan.AddRow(instance.pozycja);

				// Ok is reset on every new line, so it reflects only the last Save.
				instance.bOk = false;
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
		/// Zapisanie w pamięci obiektu pozycji dokumentu handlowego.
		/// Zapis do bazy nastąpi po wywołaniu session.Save()
		/// </summary>
		[Description("Zapisanie w pamięci obiektu pozycji dokumentu handlowego.\r\nZapis do bazy nastąpi po wywołaniu session.Save()")]
		public void Save()
		{
			// Save and Delete return quietly when getInstance was never called.
			if (instance == null) return;
			
			try 
			{
                // Events run before verification, so values derived by session handlers are in
                // place when VerifyAllErrors checks them.
                this.mscdokumentha.mscenova.session.Events.Invoke();
                this.mscdokumentha.mscenova.session.Verifiers.VerifyAllErrors();
                  
				// Clearing pozycja before the finally block makes Delete skip removal, so the line
				// stays in the document and bAll is left untouched. If verification throws,
				// pozycja is still set, Delete removes the line and the parent's bAll becomes
				// false.
				pozycja = null;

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
		/// Usunięcie z pamięci obiektu pozycji dokumentu handlowego bez zapisywania.
		/// </summary>
		[Description("Usunięcie z pamięci obiektu pozycji dokumentu handlowego bez zapisywania.")]
		public void Delete()
        {
			if (instance == null) return;
  			
			// The parent's bAll is changed only when an unsaved line is dropped. Calling Delete
			// with nothing pending leaves it as it was.
			if (pozycja != null) 
			{
				try 
				{
					// Errors from removing the row are ignored so that cleanup always finishes and
					// pozycja is still cleared.
					pozycja.Delete();
				} 
				catch (Exception)
				{
				}

                // A dropped line marks the parent incomplete while the parent still holds the line's
                // document; a line left from a document that is gone leaves the one now built alone.
                if (pozycja.Dokument == mscdokumentha.dokument) mscdokumentha.bAll = false;

				pozycja = null;
			}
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
			// pozycja must be set, otherwise this throws a NullReferenceException.
			pozycja.Features[nazwa] = wartosc;
		}

		#endregion

		#region Metoda : int get_TowarId() , set_TowarId()

		/// <summary>
		/// Towar ID.
		/// UWAGA! Ustawić na początku.
		/// </summary>
		[Description("Towar ID.\r\nUWAGA! Ustawić na początku.")]
		public int TowarId
		{
			get
			{
				try 
				{
					// Returns 0 when there is no line or no item. The catch swallows the null
					// dereference.
					return pozycja.Towar.ID;
				}
				catch (Exception) 
				{
					return 0;
				}
			}
			set
            {
				// 0 clears the item instead of looking one up.
				if (value == 0) 
				{
					pozycja.Towar = null;
					return;
				}

				int id;

				try 
				{
					// The lookup runs first only so that a missing ID produces a readable message.
					// The item is fetched again below by the confirmed ID.
					id = mscdokumentha.mscenova.towarymodule.Towary[value].ID;
				}
				catch (Exception ex)
				{
                    throw new InvalidOperationException("Nie odnaleziono towaru o ID: '" + value + "'. " + ex.Message);
				}
  				
                pozycja.Towar = mscdokumentha.mscenova.towarymodule.Towary[id];
			}
		}

		#endregion

		#region Metoda : string get_Towar() , set_Towar()

		/// <summary>
		/// Towar kod.
		/// UWAGA! Ustawić na początku.
		/// </summary>
		[Description("Towar kod.\r\nUWAGA! Ustawić na początku.")]
		public string Towar
		{
			get
			{
				try 
				{
                    return pozycja.Towar.Kod;
				}
				catch (Exception) 
				{
					// Returns an empty string when there is no line or no item.
					return "";
				}
			}
			set
            {
				// A code of only whitespace clears the item. A null value throws here, because
				// Trim is called on it.
				if (value.Trim() == "") 
				{
					pozycja.Towar = null;
					return;
				}

				int id;

				try 
				{
                    // The lookup uses the exact code passed in. Only the emptiness check above
                    // trims it.
                    id = mscdokumentha.mscenova.towarymodule.Towary.WgKodu[value].ID;
				}
				catch (Exception ex)
				{
                    throw new InvalidOperationException("Nie odnaleziono towaru o kodzie: '" + value + "'. " + ex.Message);
				}
  				
                pozycja.Towar = mscdokumentha.mscenova.towarymodule.Towary[id];
			}
		}

		#endregion

		#region Metoda : double get_Ilosc() , set_Ilosc()

		/// <summary>
		/// Ilość.
		/// </summary>
		[Description("Ilość.")]
		public double Ilosc
		{
			get
			{
				return pozycja.Ilosc.Value;
			}
			set
			{
				// The unit comes from the item, so Towar or TowarId must be set before Ilosc, or
				// pozycja.Towar is null. For example, Ilosc = 3 on an item whose unit code is
				// "szt" gives Quantity(3, "szt").
				pozycja.Ilosc = new Quantity(value, pozycja.Towar.Jednostka.Kod);
			}
		}

		#endregion

		#region Metoda : double get_Cena() , set_Cena()

		/// <summary>
		/// Cena netto lub brutto przed rabatem, zależnie od ustawienia OdBrutto dla dokumentu.
		/// </summary>
		[Description("Cena netto lub brutto przed rabatem, zależnie od ustawienia OdBrutto dla dokumentu.")]
		public double Cena
		{
			get
			{
				return pozycja.Cena.Value;
			}
			set
			{
				pozycja.Cena = new DoubleCy(value);
			}
		}

		#endregion

		#region Metoda : double get_CenaPoRabacie() , set_CenaPoRabacie()

		/// <summary>
		/// Cena netto lub brutto po rabacie, zależnie od ustawienia OdBrutto dla dokumentu.
		/// </summary>
		[Description("Cena netto lub brutto po rabacie, zależnie od ustawienia OdBrutto dla dokumentu.")]
		public double CenaPoRabacie
		{
			get
			{
				return pozycja.CenaPoRabacie.Value;
			}
			set
			{
				pozycja.CenaPoRabacie = new DoubleCy(value);
			}
		}

		#endregion

		#region Metoda : double get_Rabat() , set_Rabat()

		/// <summary>
		/// Rabat %.
		/// </summary>
		[Description("Rabat %.")]
		public double Rabat
		{
			get
			{
				// The stored value is a fraction and is exposed in percent. For example, 0.15 is
				// read as 15.
				return (double)pozycja.Rabat * 100;
			}
			set
			{
				// Percent input is scaled down, so 15 is stored as 0.15. The double is converted
				// to decimal before dividing.
				pozycja.Rabat = new Percent(Convert.ToDecimal(value) / 100);
			}
		}

		#endregion

		#region Metoda : string get_Opis() , set_Opis()

		/// <summary>
		/// Opis.
		/// </summary>
		[Description("Opis.")]
		public string Opis
		{
			get
			{
                // The line's own Opis; the item record is left as it is.
                return pozycja.Opis;
			}
			set
			{
                pozycja.Opis = value;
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
                // Like Opis, this is the line's own Note, not the item's.
                return pozycja.Note;
            }
            set
            {
                pozycja.Note = value;
            }
        }

        #endregion

		#region Metoda : bool get_Ok()

		/// <summary>
		/// Czy powiodło się zapisywanie pozycji dokumentu.
		/// Ustawiane po wykonaniu funkcji Save()
		/// </summary>
		[Description("Czy powiodło się zapisywanie pozycji dokumentu.\r\nUstawiane po wykonaniu funkcji Save()")]
		public bool Ok 
		{
			get 
			{
				return bOk;
			}
		}

		#endregion

		#region Metoda : double get_Netto()

		/// <summary>
		/// Wartość netto pozycji.
		/// </summary>
		[Description("Wartość netto pozycji.")]
		public double Netto 
		{
			get 
			{
                // Sums come from the line as it stands now. They can change after Ilosc, Cena or
                // Rabat are set and session events run.
                return (double)pozycja.Suma.Netto;
			}
		}

		#endregion

		#region Metoda : double get_Brutto()

		/// <summary>
		/// Wartość brutto pozycji.
		/// </summary>
		[Description("Wartość brutto pozycji.")]
		public double Brutto 
		{
			get 
			{
                return (double)pozycja.Suma.Brutto;
			}
		}

		#endregion

		#region Metoda : double get_VAT()

		/// <summary>
		/// Kwota VAT pozycji.
		/// </summary>
		[Description("Kwota VAT pozycji.")]
		public double VAT 
		{
			get 
			{
                return (double)pozycja.Suma.VAT;
			}
		}

		#endregion
	}
}
