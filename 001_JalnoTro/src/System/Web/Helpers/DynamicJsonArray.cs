using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace System.Web.Helpers {
    /// <summary>
    /// A JSON array as a dynamic object: items are wrapped like DynamicJsonObject's values.
    /// </summary>
    public class DynamicJsonArray : DynamicObject, IEnumerable<object> {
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

        public override bool TryConvert(ConvertBinder binder, out object result) {
            if (binder.Type.IsAssignableFrom(_arrayValues.GetType())) {
                result = _arrayValues;
                return true;
            }
            return base.TryConvert(binder, out result);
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
