/*
 * Binds a CAD editor and a WPF window to the calling thread so later code can start a user
 * interaction on that editor. UseContext must run on the same thread before BeginInteraction, and
 * disposing its returned scope clears the binding.
 */
using System;
using System.Threading;
using System.Windows;
using EplotPlugin_Cad_Core.Interface;
using ZwSoft.ZwCAD.EditorInput;

namespace EplotPlugin.Commands
{
    public class UiInteractionService : IUiInteractionService
    {
        public UiInteractionService()
        {
        }

        public IDisposable UseContext(object editorObject, object windowObject)
        {
            // The as casts yield null for objects of the wrong type, so the failure shows up
            // later, in BeginInteraction, not here.
            var editor = editorObject as Editor;
            var window = windowObject as Window;
            _context.Value = new Tuple<Editor, Window>(editor, window);
            return new ContextScope();
        }

        public IUiInteractionToken BeginInteraction()
        {
            var context = _context.Value;
            if (context == null || context.Item1 == null || context.Item2 == null)
            {
                throw new InvalidOperationException("业务调用失败：未检测到当前调用源窗体的 UI 交互上下文。");
            }

            return new UiInteractionToken(context.Item1.StartUserInteraction(context.Item2));
        }

        /// <summary>
        /// Static but per thread, so each thread sees only its own pair; a nested UseContext
        /// overwrites the earlier pair.
        /// </summary>
        private static readonly ThreadLocal<Tuple<Editor, Window>> _context = new ThreadLocal<Tuple<Editor, Window>>();
        
        private class ContextScope : IDisposable
        {
            public void Dispose()
            {
                // This sets the slot to null instead of restoring any earlier pair.
                _context.Value = null;
            }
        }
    }
}
