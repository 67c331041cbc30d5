/*
 * Sets up dependency injection for the plugin: Init builds a Castle Windsor container and
 * registers the configuration, data importers, repositories, CAD services and one
 * view-and-presenter pair per feature. It then passes the finished container to IoC.Initialize.
 * Every component uses Windsor's scoped lifestyle, so one instance of each is shared inside a
 * container scope and a new scope gets fresh instances. Views are registered under their
 * interfaces, and services and presenters as their own concrete types. Init has to run before
 * anything relies on the container it hands over.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Belretec.Dalretro.AutoCADPlugin.ManageData;
using Belretec.Dalretro.AutoCADPlugin.BuildSurfaces;
using Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay;
using Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles;
using Belretec.Dalretro.AutoCADPlugin.StickLogs2D;
using Belretec.Dalretro.AutoCADPlugin.Boreholes3D;
using Belretec.Dalretro.AutoCADPlugin.Export3D;
using Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;
using Belretec.Dalretro.AutoCADPlugin.Tests;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.CADServices.Borehole3D;
using Belretec.Dalretro.CADServices.StickLog;
using Belretec.Dalretro.CADServices.StyleImporter;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Belretec.Dalretro.DomainPersistence.Importers;


namespace Belretec.Dalretro.AutoCADPlugin
{
	/// <summary>
	/// Static and stateless; it keeps no reference to the container after Init returns.
	/// </summary>
	public static class IoCMappings
	{
		public static void Init()
		{
			// Init has no guard, so each call builds a separate container with its own
			// registrations and its own scoped instances.
			IWindsorContainer container = new WindsorContainer();
			// All components go in one Register call. Windsor fills constructor parameters from
			// these registrations, so a component whose constructor needs a type that is not
			// listed here cannot be resolved. Registering the same type twice makes Windsor throw.
			container.Register(
				Component
					.For<IApplicationConfig>()
					.ImplementedBy<ApplicationConfig>()
					.LifeStyle.Scoped(),

				Component
				.For<AGMBoringRepository>()
				.LifeStyle.Scoped(),

				Component
					.For<AGSDataImporter>()
					.LifeStyle.Scoped(),

				Component
					.For<CustomCSVDataImporter>()
					.LifeStyle.Scoped(),

				Component
					.For<GINTCSVDataImporter>()
					.LifeStyle.Scoped(),

				Component.For<LandServices>().LifeStyle.Scoped(),


				Component.For<MapServices>().LifeStyle.Scoped(),

				Component.For<BoreholeManager>().LifeStyle.Scoped(),

				Component.For<ProfileService>().LifeStyle.Scoped(),

				Component.For<DiagramingService>().LifeStyle.Scoped(),

				Component.For<StickLogFactory>().LifeStyle.Scoped(),

				Component.For<StickLogDiagramFactory>().LifeStyle.Scoped(),

				Component.For<StratumVisibilityService>().LifeStyle.Scoped(),

				Component.For<StratumService>().LifeStyle.Scoped(),

				Component.For<HatchAreaFactory>().LifeStyle.Scoped(),

				Component.For<StyleImporter>().LifeStyle.Scoped(),

				Component.For<AcadDocumentService>().LifeStyle.Scoped(),
				Component.For<Borehole3DService>().LifeStyle.Scoped(),

				Component.For<Export3DService>().LifeStyle.Scoped(),

				Component.For<StickLog2DService>().LifeStyle.Scoped(),

				Component.For<DebugLogger>().LifeStyle.Scoped(),

				Component.For<ApplicationSettingsRepository>().LifeStyle.Scoped(),

				Component
					.For<IManageDataView>()
					.ImplementedBy<ManageDataView>()
					.LifeStyle.Scoped(),

				Component
					.For<ManageDataPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IBuildSurfacesView>()
					.ImplementedBy<BuildSurfacesView>()
					.LifeStyle.Scoped(),

				Component
					.For<BuildSurfacesPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IStratumSurfaceDisplayView>()
					.ImplementedBy<StratumSurfaceDisplayView>()
					.LifeStyle.Scoped(),

				Component
					.For<StratumSurfaceDisplayPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<ISubsurfaceProfilesView>()
					.ImplementedBy<SubsurfaceProfilesView>()
					.LifeStyle.Scoped(),

				Component
					.For<SubsurfaceProfilesPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IStickLogs2DView>()
					.ImplementedBy<StickLogs2DView>()
					.LifeStyle.Scoped(),

				Component
					.For<StickLogs2DPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IBoreholes3DView>()
					.ImplementedBy<Boreholes3DView>()
					.LifeStyle.Scoped(),

				Component
					.For<Boreholes3DPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IExport3DView>()
					.ImplementedBy<Export3DView>()
					.LifeStyle.Scoped(),

				Component
					.For<Export3DPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<IGeologyHatchStyleEditorView>()
					.ImplementedBy<GeologyHatchStyleEditorView>()
					.LifeStyle.Scoped(),

				Component
					.For<GeologyHatchStyleEditorPresenter>()
					.LifeStyle.Scoped(),

				Component
					.For<SticklogProfileTests>()
					.LifeStyle.Scoped()
				);

			// Called only after every registration above, so the container passed on already holds
			// the full set of components.
			IoC.Initialize(container);
		}
	}
}
