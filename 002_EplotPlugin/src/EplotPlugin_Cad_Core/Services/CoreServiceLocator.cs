/*
 * Static registry through which core code reaches CAD-specific implementations. Each property
 * stays null until its Register method runs, except ExcelTableWriter, which is created when the
 * type loads. A later Register call replaces the earlier value, and null is accepted. Nothing here
 * synchronises access, so a consumer only sees what was registered before it reads.
 */
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common.CadToExcel;
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_Core
{
    public static class CoreServiceLocator
    {
        public static AbstractFactory Factory { get; private set; }
        public static AbstractCadTableToXlsxDetector CadTableOperation { get; private set; }
        public static AbstractCadTableBuilder TableBuilder { get; private set; }
        public static ICustomSplashManager CustomSplashManager { get; private set; }
        public static IDrawingDirectoryGenerator DrawingDirectoryGenerator { get; private set; }
        public static IEntityPropertyPick EntityPropertyPick { get; private set; }
        /// <summary>
        /// OfflineAuthorizationManager and OnlineAuthorizationManager both implement this
        /// interface, so either one can be registered here.
        /// </summary>
        public static IAuthorizationManager AuthorizationManager { get; private set; }
        public static CommandFactory CommandFactory { get; private set; }
        public static IUiInteractionService UiInteractionService { get; private set; }
        /// <summary>
        /// This is the only property with a default, so Excel export works without a registration.
        /// </summary>
        public static ExcelTableWriter ExcelTableWriter { get; private set; } = new ExcelTableWriter();

        public static void RegisterFactory(AbstractFactory factory) => Factory = factory;

        public static void RegisterCadTableOperation(AbstractCadTableToXlsxDetector operation) => CadTableOperation = operation;

        public static void RegisterTableBuilder(AbstractCadTableBuilder builder) => TableBuilder = builder;

        public static void RegisterCustomSplashManager(ICustomSplashManager manager) => CustomSplashManager = manager;

        public static void RegisterDrawingDirectoryGenerator(IDrawingDirectoryGenerator generator) => DrawingDirectoryGenerator = generator;

        public static void RegisterEntityPropertyPick(IEntityPropertyPick pick) => EntityPropertyPick = pick;

        public static void RegisterAuthorizationManager(IAuthorizationManager manager) => AuthorizationManager = manager;

        public static void RegisterCommandFactory(CommandFactory factory) => CommandFactory = factory;

        public static void RegisterUiInteractionService(IUiInteractionService service) => UiInteractionService = service;
    }
}
