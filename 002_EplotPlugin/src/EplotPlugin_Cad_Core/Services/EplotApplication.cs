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

        public virtual void Terminate()
        {
        }

        public virtual void LoadConfig()
        {
        }

        public virtual void GetPlotterPackPath()
        {
        }

        public virtual void InitService()
        {
        }

        public virtual IAuthorizationManager RegisterAuthorizationManagerEvents()
        {
            return null;
        }

        public virtual void LoadTheme()
        {
        }

        public virtual void CheckSetUpPlotterSupport()
        {
        }

        public virtual void InstallFonts()
        {
        }

        public virtual void LoadRibbonPanel()
        {
        }

        public virtual void LoadMenu()
        {
        }

        public virtual void SetSystemValue()
        {
        }

        public virtual void CheckUpdate()
        {
        }

        public virtual void CheckUnReadUserMessage()
        {
        }
    }
}
