/*
 * Dynamic wrapper over a case-insensitive dictionary of JSON values, so decoded objects can be
 * read and written as obj.name or obj["name"]. Every stored value, whether set at construction, by
 * member or by index, passes through Json.WrapObject, so nested dictionaries and arrays become
 * dynamic wrappers too. Missing names read as null. Conversion succeeds only to a type the
 * dictionary is assignable to. ToDictionary returns the live dictionary.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Script.Serialization;

namespace System.Web.Helpers {
    public class DynamicJsonObject : DynamicObject {
        private readonly IDictionary<string, object> _values;

        public DynamicJsonObject(IDictionary<string, object> values) {
            // Keys go into a new OrdinalIgnoreCase dictionary, so "Name" and "name" are one entry;
            // input keys that differ only by case make ToDictionary throw.
            _values = values.ToDictionary(p => p.Key, p => Json.WrapObject(p.Value), StringComparer.OrdinalIgnoreCase);
        }

        public DynamicJsonObject() {
            _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public override bool TryConvert(ConvertBinder binder, out object result) {
            result = null;
            // Converting to IDictionary<string, object> returns the underlying dictionary;
            // converting to string throws instead of returning false.
            if (binder.Type.IsAssignableFrom(_values.GetType())) {
                result = _values;
            }
            else {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Unable to convert type: {0}", binder.Type));
            }
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            result = GetValue(binder.Name);
            // Always reports success, so an unknown member gives null rather than a binder error.
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value) {
            _values[binder.Name] = Json.WrapObject(value);
            return true;
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value) {
            string propertyName = GetKey(indexes);
            // An index with zero or several parts, or an empty key, is ignored, yet the call still
            // reports success.
            if (!String.IsNullOrEmpty(propertyName)) {
                _values[propertyName] = Json.WrapObject(value);
            }
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result) {
            string propertyName = GetKey(indexes);
            result = null;
            if (!String.IsNullOrEmpty(propertyName)) {
                result = GetValue(propertyName);
            }
            return true;
        }

        private static string GetKey(object[] indexes) {
            // A single index must be a string; any other type makes this cast throw
            // InvalidCastException.
            if (indexes.Length == 1) {
                return (string)indexes[0];
            }
            else {
                return null;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames() {
            return _values.Keys;
        }

        private object GetValue(string name) {
            object result;
            if (_values.TryGetValue(name, out result)) {
                return result;
            }
            return null;
        }

        public IDictionary<string, object> ToDictionary() {
            return _values;
        }
    }
}
