using System;
using EplotPlugin_Cad_Core.Interface;
using EplotPlugin_Cad_ViewPlus.UI.Other;

namespace EplotPlugin_Cad_ViewPlus.Common
{
    public class ViewInvokeUiThreadFactory : IInvokeUiThreadAction
    {
        private readonly VoidWindow window;

        public ViewInvokeUiThreadFactory(VoidWindow window)
        {
            this.window = window;
        }

        public void InvokeOnUIThread(Action action)
        {
            if (window.Dispatcher.CheckAccess())
                action();
            else
                window.Dispatcher.Invoke(action);
        }
    }
}
