/*
 * Reads members of any object by name at run time through the C# dynamic binder; the JSON
 * converter uses it to turn dynamic objects into dictionaries. Each read builds a call site from a
 * GetMember binder and invokes its Target on the object. The Try variants turn failures into a
 * false return with a null result. GetMemberNames asks the object's dynamic meta-object for the
 * names it reports.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace Microsoft.Internal.Web.Utils {
    internal static class DynamicHelper {
        public static bool TryGetMemberValue(object obj, string memberName, out object result) {
            try {
                result = GetMemberValue(obj, memberName);
                // Invoke the dynamic method and return its result
                return true;
            }
            catch (RuntimeBinderException) {
                // RuntimeBinderException occurs if no member exists with the specified name
            }
            catch (RuntimeBinderInternalCompilerException) {
                // RuntimeBinderInternalCompilerException when re-throwing a BindingFailure
                // expections produced from user callsites bound by System.Dynamic.Runtime.
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Unlike the string overload, this one catches every exception, so an error thrown by the
        /// member's getter also gives false.
        /// </summary>
        public static bool TryGetMemberValue(object obj, GetMemberBinder binder, out object result) {
            try {
                result = GetMemberValue(obj, binder);
                return true;
            }
            catch {
                result = null;
                return false;
            }
        }

        public static object GetMemberValue(object obj, string memberName) {
            CallSite<Func<CallSite, object, object>> getMemberCallSite = GetMemberAccessCallSite(memberName);
            return getMemberCallSite.Target(getMemberCallSite, obj);
        }

        public static object GetMemberValue(object obj, GetMemberBinder binder) {
            CallSite<Func<CallSite, object, object>> getMemberCallSite = GetMemberAccessCallSite(binder);
            return getMemberCallSite.Target(getMemberCallSite, obj);
        }

        public static CallSite<Func<CallSite, object, object>> GetMemberAccessCallSite(string memberName) {
            // Using this class as the context type means member accessibility is judged from here;
            // the single argument info describes the target object.
            return GetMemberAccessCallSite(Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(DynamicHelper), new[] {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
        }

        public static CallSite<Func<CallSite, object, object>> GetMemberAccessCallSite(CallSiteBinder binder) {
            // A new call site is made for each read, so its binding cache is not shared between
            // calls.
            return CallSite<Func<CallSite, object, object>>.Create(binder);
        }

        // Returns member names using dynamic meta-object of obj
        public static IEnumerable<string> GetMemberNames(object obj) {
            IDynamicMetaObjectProvider dynamicObject = obj as IDynamicMetaObjectProvider;
            // The parameter expression is only used to obtain the meta-object; it is never
            // compiled or run here.
            Expression e = Expression.Parameter(typeof(object));
            return dynamicObject.GetMetaObject(e).GetDynamicMemberNames();
        }
    }
}
