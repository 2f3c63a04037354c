// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System.Collections;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum DxfCode
    {
        Operator = -4,
        Start = 0,
        LayerName = 8
    }

    public enum LispDataType
    {
        Text = 5005
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        /// <summary>
        /// Values come only from this constructor; the host's ResultBuffer also has an Add method.
        /// </summary>
        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public TypedValue[] AsArray() => values.ToArray();

        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }
}
