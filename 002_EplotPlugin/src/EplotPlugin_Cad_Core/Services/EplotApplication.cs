/*
 * Base class for a CAD host's plugin start-up. Initialize runs the abstract steps in a fixed
 * order, from loading the configuration through to the update and unread-message checks.
 * Subclasses supply each step and may override Initialize itself. Terminate and
 * RegisterAuthorizationManagerEvents are not called from Initialize.
 */
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_Core
{
    public abstract class EplotApplication
    {
        public virtual void Initialize()
        {
            LoadConfig();
            GetPlotterPackPath();
            InitService();
            LoadTheme();
            CheckSetUpPlotterSupport();
            InstallFonts();
            LoadRibbonPanel();
            LoadMenu();
            SetSystemValue();
            CheckUpdate();
            CheckUnReadUserMessage();
        }

        public abstract void Terminate();

        public abstract void LoadConfig();

        public abstract void GetPlotterPackPath();

        public abstract void InitService();

        public abstract IAuthorizationManager RegisterAuthorizationManagerEvents();

        public abstract void LoadTheme();

        public abstract void CheckSetUpPlotterSupport();

        public abstract void InstallFonts();

        public abstract void LoadRibbonPanel();

        public abstract void LoadMenu();

        public abstract void SetSystemValue();

        public abstract void CheckUpdate();

        public abstract void CheckUnReadUserMessage();
    }
}
