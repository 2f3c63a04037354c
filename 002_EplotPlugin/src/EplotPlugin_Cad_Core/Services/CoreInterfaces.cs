/*
 * Contracts the CAD side implements: running an action only for a licensed or signed-in user,
 * scoping UI interaction to an editor and window through disposable tokens, and showing or closing
 * a splash.
 */
using System;
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core.Interface
{
    public interface IAuthorizationManager
    {
        void ExecuteOnlyUser(Action action, Enum_Type_FeatureKey featureKey);

        void ExecuteAuthenticatedUser(Action action);
    }

    public interface IUiInteractionService
    {
        IDisposable UseContext(object editor, object window);

        IUiInteractionToken BeginInteraction();
    }

    public interface IUiInteractionToken : IDisposable
    {
    }

    public interface ICustomSplashManager
    {
        void ShowSplash(string message);

        void CloseSplash();
    }
}
