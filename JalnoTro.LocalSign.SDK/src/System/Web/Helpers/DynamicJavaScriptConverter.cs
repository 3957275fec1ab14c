using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Linq;
using Microsoft.Internal.Web.Utils;

namespace System.Web.Helpers {
    /// <summary>
    /// Serialize-only converter for dynamic objects, registered on the shared serializer in Json.
    /// </summary>
    internal class DynamicJavaScriptConverter : JavaScriptConverter {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer) {
            // Decoding never comes through here. Json.Decode wraps results with WrapObject
            // instead.
            throw new NotSupportedException();
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer) {
            // it can already be a dynamic JSON object since by default they are immediately wrapped
            DynamicJsonObject jsonObject = obj as DynamicJsonObject;
            if (jsonObject != null) {
                return jsonObject.ToDictionary();
            }

            // if not, we can try to handle the incoming as a dynamic object and serialize its properties
            var newJsonObject = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            
            // SupportedTypes limits obj to IDynamicMetaObjectProvider, which GetMemberNames
            // requires.
            foreach (string memberName in DynamicHelper.GetMemberNames(obj)) {
                newJsonObject[memberName] = DynamicHelper.GetMemberValue(obj, memberName);
            }
            return newJsonObject;
        }

        public override IEnumerable<Type> SupportedTypes {
            get {
                yield return typeof(System.Dynamic.IDynamicMetaObjectProvider);
                yield return typeof(System.Dynamic.DynamicObject);
            }
        }
    }
}
