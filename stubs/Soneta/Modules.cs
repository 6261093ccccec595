// Stand-in of the ERP (see the README): the modules of Soneta.Business, each giving its tables for
// a session.
using Soneta.CRM;
using Soneta.CRM.CRMModule;
using Soneta.Core.CoreModule;
using Soneta.Handel;
using Soneta.Handel.HandelModule;
using Soneta.Kasa;
using Soneta.Kasa.KasaModule;
using Soneta.Magazyny.MagazynyModule;
using Soneta.Towary;
using Soneta.Towary.TowaryModule;

namespace Soneta.Business {

	public abstract class Module {
		internal Session Session { get; set; }
	}

	public class CRMModule : Module {
		public static CRMModule GetInstance(Session session) => new CRMModule { Session = session };
		public KontrahentTable Kontrahenci => new KontrahentTable(Session);
	}

	public class HandelModule : Module {
		public static HandelModule GetInstance(Session session) => new HandelModule { Session = session };
		public DefDokHandlowegoTable DefDokHandlowych => new DefDokHandlowegoTable(Session);
		public Table<DokumentHandlowy> DokHandlowe => new Table<DokumentHandlowy>(Session);
		public Table<PozycjaDokHandlowego> PozycjeDokHan => new Table<PozycjaDokHandlowego>(Session);
	}

	public class KasaModule : Module {
		public static KasaModule GetInstance(Session session) => new KasaModule { Session = session };
		public Table<SposobZaplaty> SposobyZaplaty => new Table<SposobZaplaty>(Session);
		public FormaPlatnosciTable FormyPlatnosci => new FormaPlatnosciTable(Session);
		public EwidencjaSPTable EwidencjeSP => new EwidencjaSPTable(Session);
		public PlatnoscTable Platnosci => new PlatnoscTable(Session);
		public Table<Zaplata> Zaplaty => new Table<Zaplata>(Session);
		public Table<DokKasowyBase> DokumentyKasowe => new Table<DokKasowyBase>(Session);
		public Table<RozliczenieSP> RozliczeniaSP => new Table<RozliczenieSP>(Session);
	}

	public class TowaryModule : Module {
		public static TowaryModule GetInstance(Session session) => new TowaryModule { Session = session };
		public TowarTable Towary => new TowarTable(Session);
		public Table<DefinicjaCeny> DefinicjeCen => new Table<DefinicjaCeny>(Session);
	}

	public class MagazynyModule : Module {
		public static MagazynyModule GetInstance(Session session) => new MagazynyModule { Session = session };
		public MagazynTable Magazyny => new MagazynTable(Session);
	}

	public class CoreModule : Module {
		public static CoreModule GetInstance(Session session) => new CoreModule { Session = session };
		public DefinicjaDokumentuTable DefDokumentow => new DefinicjaDokumentuTable(Session);
	}
}
