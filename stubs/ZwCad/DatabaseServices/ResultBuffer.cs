// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System.Collections;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum DxfCode
    {
        Operator = -4,
        Start = 0,
        Text = 1,
        BlockName = 2,
        LayerName = 8
    }

    public enum LispDataType
    {
        None = 5000,
        Double = 5001,
        Int16 = 5003,
        Text = 5005,
        Point3d = 5009,
        Int32 = 5010,
        ListBegin = 5016,
        ListEnd = 5017,
        Nil = 5019,
        T_atom = 5021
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

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value) => values.Add(value);

        public TypedValue[] AsArray() => values.ToArray();

        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }
}
