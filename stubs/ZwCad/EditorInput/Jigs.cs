// Stand-in of the CAD host's API (ZwSoft.ZwCAD.EditorInput), written from the plug-in's calls.
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.EditorInput
{
    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus Sample(JigPrompts prompts)
        {
            return Sampler(prompts);
        }

        internal abstract void Refresh();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; }

        protected abstract bool Update();

        internal override void Refresh()
        {
            Update();
        }
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);

        internal override void Refresh()
        {
            WorldDraw(new GraphicsInterface.WorldDraw());
        }
    }

    public class JigPrompts
    {
        private readonly Editor editor;

        internal JigPrompts(Editor editor)
        {
            this.editor = editor;
        }

        internal PromptStatus LastStatus { get; private set; } = PromptStatus.None;

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult result = editor.GetPoint(options);
            LastStatus = result.Status;
            return result;
        }
    }
}
