using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Helpers {
    /// <summary>
    /// A JSON array for dynamic code: items are wrapped like DynamicJsonObject's values. Not a
    /// DynamicObject, so that the serializer writes it as an array and not through
    /// DynamicJavaScriptConverter.
    /// </summary>
    public class DynamicJsonArray : IEnumerable<object> {
        private readonly object[] _arrayValues;

        public DynamicJsonArray(object[] arrayValues) {
            _arrayValues = arrayValues.Select(Json.WrapObject).ToArray();
        }

        public int Length {
            get { return _arrayValues.Length; }
        }

        public dynamic this[int index] {
            get { return _arrayValues[index]; }
        }

        public static implicit operator object[](DynamicJsonArray obj) {
            return obj._arrayValues;
        }

        public IEnumerator<object> GetEnumerator() {
            return ((IEnumerable<object>)_arrayValues).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return _arrayValues.GetEnumerator();
        }
    }
}
