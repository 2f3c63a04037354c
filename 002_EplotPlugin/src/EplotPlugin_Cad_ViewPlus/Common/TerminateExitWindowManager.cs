using System.Collections.Generic;
using System.Windows;

namespace EplotPlugin_Cad_ViewPlus.Common
{
    public class TerminateExitWindowManager
    {
        private readonly List<Window> windows = new List<Window>();

        public void Register(Window window)
        {
            windows.Add(window);
            window.Closed += (s, e) => windows.Remove(window);
        }

        public void DissposeAll()
        {
            foreach (Window window in windows.ToArray())
                window.Close();
            windows.Clear();
        }
    }
}
