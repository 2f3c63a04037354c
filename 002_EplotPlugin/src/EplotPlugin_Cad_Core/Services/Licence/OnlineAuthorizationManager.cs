/*
 * Account-based authorisation: actions run only when AccountSession holds a token, and
 * feature-gated actions also need the feature name in the session's feature set. Refusals go to
 * the refuse callback.
 */
using System;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_Core.Common
{
    // Runs an action only for the user the account service signed in (AccountSession); signIn shows the sign-in window.
    public class OnlineAuthorizationManager : IAuthorizationManager
    {
        private readonly Action signIn;
        private readonly Action<string> refuse;

        public OnlineAuthorizationManager(Action signIn, Action<string> refuse)
        {
            this.signIn = signIn;
            this.refuse = refuse;
        }

        public void ExecuteOnlyUser(Action action, Enum_Type_FeatureKey featureKey)
        {
            if (!SignedIn())
            {
                return;
            }

            if (!AccountSession.Features.Contains(featureKey.ToString()))
            {
                refuse("当前账号未开通此功能。");
                return;
            }

            action();
        }

        public void ExecuteAuthenticatedUser(Action action)
        {
            if (SignedIn())
            {
                action();
            }
        }

        /// <summary>
        /// When no token is present, signIn runs and the session is checked again; a sign-in that
        /// returns without setting UserToken leaves the action unrun.
        /// </summary>
        private bool SignedIn()
        {
            if (!AccountSession.IsSignedIn)
            {
                signIn();
            }

            return AccountSession.IsSignedIn;
        }
    }
}
