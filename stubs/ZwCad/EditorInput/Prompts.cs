// Stand-in of the CAD host's API (ZwSoft.ZwCAD.EditorInput), written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    /// <summary>
    /// This enum lacks members of the host's PromptStatus, such as Keyword and Other, so no result
    /// built from it can carry them.
    /// </summary>
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Error = -5001,
        Cancel = -5002
    }

    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel
    }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 8,
        NoZeroResponseAccepted = 16,
        NoNegativeResponseAccepted = 32,
        Accept3dCoordinates = 128
    }

    public class PromptOptions
    {
        public PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message)
        {
            BasePoint = basePoint;
            UseBasePoint = true;
        }
    }

    public class JigPromptPointOptions : PromptPointOptions
    {
        public JigPromptPointOptions(string message) : base(message)
        {
        }

        public UserInputControls UserInputControls { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        private readonly List<KeyValuePair<Type, bool>> allowed = new List<KeyValuePair<Type, bool>>();

        public PromptEntityOptions(string message) : base(message)
        {
        }

        internal string RejectMessage { get; private set; } = "Entity is not of an allowed type.";

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }

        public void AddAllowedClass(Type type, bool exactMatch)
        {
            allowed.Add(new KeyValuePair<Type, bool>(type, exactMatch));
        }

        internal bool Allows(Entity entity)
        {
            return allowed.Count == 0 || allowed.Exists(a => a.Value ? entity.GetType() == a.Key : a.Key.IsInstanceOfType(entity));
        }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status)
        {
            Value = value;
        }

        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(IEnumerable<ObjectId> objectIds)
        {
            ids = new List<ObjectId>(objectIds).ToArray();
        }

        public ObjectId[] GetObjectIds()
        {
            return (ObjectId[])ids.Clone();
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ObjectId id in ids)
            {
                yield return new SelectedObject(id);
            }
        }
    }

    // Entity names (DxfCode.Start) and layer names (DxfCode.LayerName) as comma lists with
    // wildcards, grouped by "<or"/"or>" and "<and"/"and>" operators; other codes are not tested.
    public class SelectionFilter
    {
        private readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value)
        {
            values = value;
        }

        internal bool Matches(Entity entity)
        {
            int index = 0;
            return Group(entity, ref index, false);
        }

        private bool Group(Entity entity, ref int index, bool any)
        {
            bool result = !any;
            while (index < values.Length)
            {
                TypedValue value = values[index++];
                bool match;
                if (value.TypeCode == (int)DxfCode.Operator)
                {
                    string op = Convert.ToString(value.Value).Trim().ToLowerInvariant();
                    if (op.EndsWith(">"))
                    {
                        return result;
                    }
                    // A group opened by any operator other than "<or", such as "<not" or "<xor"
                    // (both of which the host's filters accept), is matched here as an and-group,
                    // with no negation or exclusive test.
                    match = Group(entity, ref index, op == "<or");
                }
                else if (value.TypeCode == (int)DxfCode.Start)
                {
                    match = Like(entity.DxfName, value.Value);
                }
                else if (value.TypeCode == (int)DxfCode.LayerName)
                {
                    match = Like(entity.Layer, value.Value);
                }
                else
                {
                    match = true;
                }
                result = any ? result || match : result && match;
            }
            return result;
        }

        /// <summary>
        /// Only * and ? act as wildcards here; characters such as #, @, ., ~, brackets and the
        /// backquote, which have wildcard meanings in the host's patterns, are matched as plain
        /// characters.
        /// </summary>
        private static bool Like(string name, object patterns)
        {
            foreach (string pattern in Convert.ToString(patterns).Split(','))
            {
                string regex = "^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                if (Regex.IsMatch(name ?? "", regex, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public sealed class EditorUserInteraction : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
