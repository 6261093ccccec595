using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Soneta.Types;
using Soneta.Kasa;
using Soneta.Kasa.KasaModule;

namespace ZenneTix
{
    /// <summary>
    /// Klasa rozliczenia dokumentu kasowego.
    /// UWAGA! Kolejność:
    /// Platnosc, Kwota, ...
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Description("Klasa rozliczenia dokumentu kasowego.\r\nUWAGA! Kolejność:\r\nPlatnosc, Kwota, ...")]
    [ComVisible(true)]
    public class FenlevelRozliczenieKa
    {
        #region Zmienne elementu FenlevelRozliczenieKa

        /// <summary>
        /// The owning cash document. Save writes its ZaplataZa and reaches its session through it,
        /// and Delete sets its bAll.
        /// </summary>
        internal FenlevelDokumentKa mscdokumentka;

        internal Platnosc platnosc;

        internal RozliczenieSP rozliczenie;

        /// <summary>
        /// One shared instance. Each Rozliczenie() call drops the previous caller's pending
        /// settlement.
        /// </summary>
        private static FenlevelRozliczenieKa instance = null;

        /// <summary>
        /// Held locally and applied to the settlement only in Save, so Kwota may be set in any
        /// order before Save.
        /// </summary>
        private double dKwota;
        private bool bOk = false;

        #endregion

        #region Metoda : FenlevelRozliczenieKa getInstance()

        /// <summary>
        /// Utworzenie obiektu rozliczenia dokumentu kasowego.
        /// </summary>
        [ComVisible(false)]
        public static FenlevelRozliczenieKa getInstance(FenlevelDokumentKa parent)
        {
            if (instance == null)
            {
                instance = new FenlevelRozliczenieKa();
            }

            // A settlement still pending is dropped against the parent it was made for, before
            // the new parent is assigned.
            instance.Delete();
            instance.mscdokumentka = parent;

            try
            {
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
        /// Zapisanie w pamięci obiektu rozliczenia dokumentu kasowego.
        /// Prawidłowe wykonania powoduje automatyczną dołączenie do pola ZapolataZa numeru rozliczanego dokumentu.
        /// Zapis do bazy nastąpi po wywołaniu session.Save()
        /// </summary>
        [Description("Zapisanie w pamięci obiektu rozliczenia dokumentu kasowego.\r\nPrawidłowe wykonania powoduje automatyczną dołączenie do pola ZapolataZa numeru rozliczanego dokumentu.\r\nZapis do bazy nastąpi po wywołaniu session.Save()")]
        public void Save()
        {
            if (instance == null) return;

            try
            {
                if (rozliczenie != null )
                {
                    // The settlement is added to the session table here, not when it is created in
                    // the payment setters.
                    mscdokumentka.mscenova.kasamodule.RozliczeniaSP.AddRow(rozliczenie);
                }

                // The stored Kwota is applied after AddRow. The default is 0 when Kwota was never
                // set.
                rozliczenie.KwotaDokumentu = new Currency(dKwota);

                this.mscdokumentka.mscenova.session.Events.Invoke();
                this.mscdokumentka.mscenova.session.Verifiers.VerifyAllErrors();

                // The payment's document number and a " , " separator are appended only once the
                // settlement is verified. For example, "" with FV/1 gives "FV/1 , ".
                mscdokumentka.ZaplataZa = mscdokumentka.ZaplataZa + platnosc.NumerDokumentu + " , ";

                // Clearing rozliczenie before the finally block keeps the saved settlement and
                // leaves the parent's bAll alone. On failure, Delete removes it and sets bAll to
                // false.
                rozliczenie = null;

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
        /// Usunięcie z pamięci obiektu rozliczenia dokumentu kasowego bez zapisywania.
        /// </summary>
        [Description("Usunięcie z pamięci obiektu rozliczenia dokumentu kasowego bez zapisywania.")]
        public void Delete()
        {
            if (instance == null) return;

            // The payment is always cleared, even when no settlement is pending.
            platnosc = null;

            if (rozliczenie != null)
            {
                try
                {
                    rozliczenie.Delete();
                }
                catch (Exception)
                {
                }

                // An unsaved settlement that is dropped marks the parent document as incomplete
                // when it was made for that document. Save on the parent then throws unless
                // ForceSave is set.
                if (rozliczenie.Zaplata.Dokument == mscdokumentka.zaplata) mscdokumentka.bAll = false;

                rozliczenie = null;
                platnosc = null;
            }
        }

        #endregion

        #region Metoda : bool get_Ok()

        /// <summary>
        /// Czy powiodło się zapisywanie rozliczenia dokumentu.
        /// Ustawiane po wykonaniu funkcji Save()
        /// </summary>
        [Description("Czy powiodło się zapisywanie rozliczenia dokumentu.\r\nUstawiane po wykonaniu funkcji Save()")]
        public bool Ok 
		{
			get 
			{
				return bOk;
			}
		}

		#endregion

        #region Metoda : double get_Kwota() , set_Kwota()

        /// <summary>
        /// Kwota rozliczana.
        /// UWAGA! Ustawić po ustaleniu płatności.
        /// </summary>
        [Description("Kwota rozliczana.\r\nUWAGA! Ustawić po ustaleniu płatności.")]
        public double Kwota
        {
            get
            {
                return dKwota;
            }
            set
            {
                dKwota = value;
            }
        }

        #endregion

        #region Metoda : string set_ZaplataZa()

        /// <summary>
        /// Zapłata za.
        /// Dodaje podany opis do pola ZaplataZa dokuemtu kasowego.
        /// </summary>
        [Description("Zapłata za.\r\nDodaje podany opis do pola ZaplataZa dokuemtu kasowego.")]
        public string ZaplataZa
        {
            set
            {
                // Appends text the same way a saved settlement does. For example, "FV/1 , " with
                // "zaliczka" gives "FV/1 , zaliczka , ".
                mscdokumentka.ZaplataZa = mscdokumentka.ZaplataZa + value + " , ";
            }
        }

        #endregion

        #region Metoda : int get_PlatnoscId() , set_PlatnoscId()

        /// <summary>
        /// Płatność ID.
        /// </summary>
        [Description("Płatność ID.")]
        public int PlatnoscId
        {
            get
            {
                try
                {
                    return platnosc.ID;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            set
            {
                // 0 removes any pending settlement and clears the payment. Unlike Delete, this
                // does not change the parent's bAll, and a later Delete has nothing left to drop.
                if (value == 0)
                {
                    if (rozliczenie != null)
                    {
                        try
                        {
                            rozliczenie.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    rozliczenie = null;
                    platnosc = null;
                    return;
                }

                try
                {
                    // This lookup exists only for a readable error message. The payment is fetched
                    // again below.
                    int id = mscdokumentka.mscenova.kasamodule.Platnosci[value].ID;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Nie odnzleziono płatności o ID: '" + value + "'. " + ex.Message);
                }

                try { platnosc = mscdokumentka.mscenova.kasamodule.Platnosci[value]; }
                catch (Exception ex) { throw new InvalidOperationException("Nie można ustawić płatności. " + ex.Message); }

                // The settlement links the payment to the parent's payment record. The parent's
                // counterparty must already be set, as the class remarks require.
                try { rozliczenie = new RozliczenieSP(platnosc, mscdokumentka.zaplata.Zaplata); }
                catch (Exception ex) { throw new InvalidOperationException("Nie można ustawić rozliczenia. " + ex.Message); }
            }
        }

        #endregion

        #region Metoda : string get_Platnosc() , set_Platnosc()

        /// <summary>
        /// Płatność numer rozliczanego dokumentu.
        /// </summary>
        [Description("Płatność numer rozliczanego dokumentu.")]
        public string Platnosc
        {
            get
            {
                try
                {
                    return platnosc.NumerDokumentu;
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                // A value of only whitespace clears the payment in the same way as PlatnoscId = 0.
                // Null throws on Trim.
                if (value.Trim() == "")
                {
                    if (rozliczenie != null)
                    {
                        try
                        {
                            rozliczenie.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    rozliczenie = null;
                    platnosc = null;
                    return;
                }

                try
                {
                    // The payment number is looked up, and the first payment found under it is
                    // taken.
                    int id = mscdokumentka.mscenova.kasamodule.Platnosci.WgNumer[value].GetNext().ID;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Nie odnzleziono płatności o numerze: '" + value + "'. " + ex.Message);
                }

                try { platnosc = mscdokumentka.mscenova.kasamodule.Platnosci.WgNumer[value].GetNext(); }
                catch (Exception ex) { throw new InvalidOperationException("Nie można ustawić płatności. " + ex.Message); }

                try { rozliczenie = new RozliczenieSP(platnosc, mscdokumentka.zaplata.Zaplata); }
                catch (Exception ex) { throw new InvalidOperationException("Nie można ustawić rozliczenia. " + ex.Message); }
            }
        }

        #endregion
    }
}
