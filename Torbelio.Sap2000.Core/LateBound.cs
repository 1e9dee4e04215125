using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Late-bound, reflection-based access to an object's members through
    /// <c>dynamic</c>.
    ///
    /// <para>COM objects are left as they are, since the runtime binder
    /// already dispatches them; every other object is wrapped, and its
    /// properties and methods are resolved here by reflection, with argument
    /// coercion, optional-parameter defaults and in/out write-back.</para>
    /// </summary>
    public sealed class LateBound : DynamicObject
    {
        private readonly object _target;

        private const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance;
        private const BindingFlags AnyCase = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        private LateBound(object target)
        {
            _target = target;
        }

        /// <summary>Wrap a non-COM object; COM objects are returned unchanged.</summary>
        public static object For(object target)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (!target.GetType().IsCOMObject)
                return new LateBound(target);
            return target;
        }

        /// <summary>The wrapped object.</summary>
        public object Target { get { return _target; } }

        public override string ToString()
        {
            return _target.ToString();
        }

        /// <summary>
        /// Types to search, in precedence order: the actual type when it is
        /// visible, then its interfaces, then the actual type when it is not
        /// visible.
        /// </summary>
        private IEnumerable<Type> Surfaces()
        {
            var actual = _target.GetType();

            if (actual.IsVisible)
                yield return actual;

            var interfaces = actual.GetInterfaces();

            // Interfaces are tried in descending ordinal order of their full
            // names, so the choice does not depend on load order or culture.
            Array.Sort(interfaces, delegate(Type a, Type b)
                             { return string.CompareOrdinal(b.FullName, a.FullName); });

            foreach (var iface in interfaces)
                yield return iface;

            if (!actual.IsVisible)
                yield return actual;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            foreach (var surface in Surfaces())
            {
                // The binder's own spelling is tried before a case-blind match.
                PropertyInfo property = surface.GetProperty(binder.Name, Public)
                      ?? surface.GetProperty(binder.Name, AnyCase);

                if (property == null || !property.CanRead)
                    continue;

                result = Wrap(property.GetValue(_target, null));
                return true;
            }

            // Throwing here, rather than returning false, replaces the binder's generic error with
            // one that names the member and the target type.
            throw Missing("property", binder.Name, -1);
        }

        /// <summary>
        /// Dispatch a method call by name, first with an exact match and then
        /// with a case-insensitive one.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // A null argument array is treated as no arguments.
            args = args ?? new object[0];

            // The exact spelling is tried first so that a case-blind match
            // cannot bind to an unrelated member of similar name.
            if (Invoke(binder.Name, args, StringComparison.Ordinal, out result))
                return true;
            if (Invoke(binder.Name, args, StringComparison.OrdinalIgnoreCase, out result))
                return true;

            throw Missing("method", binder.Name, args.Length);
        }

        private bool Invoke(string name, object[] args, StringComparison how, out object result)
        {
            foreach (var surface in Surfaces())
            {
                // Only public instance methods are searched, so static methods are never matched.
                foreach (var method in surface.GetMethods(Public))
                {
                    if (!string.Equals(method.Name, name, how))
                        continue;

                    var parameters = method.GetParameters();

                    // Optional arguments may be omitted. Arguments that are
                    // supplied but not accepted are a genuine mismatch and are
                    // not allowed to fall back to an overload that drops them.
                    if (parameters.Length < args.Length)
                        continue;

                    object[] invoke = Fit(parameters, args);
                    if (invoke == null)
                        continue;

                    // Invoke writes by-ref results into the invoke array. Only the caller's slots
                    // are copied back below, so anything written to a defaulted optional parameter
                    // is dropped.
                    result = Wrap(method.Invoke(_target, invoke));

                    // Copy back rather than replace: the caller holds this same
                    // array and must observe in/out values in it.
                    Array.Copy(invoke, args, args.Length);
                    return true;
                }
            }

            result = null;
            return false;
        }

        private MissingMemberException Missing(string kind, string name, int count)
        {
            // A count of -1 leaves the argument phrase out. A count of 2 gives " taking 2
            // argument(s)".
            var counted = count < 0 ? "" : " taking " + count + " argument(s)";
            return new MissingMemberException(
                "SAP2000 has no " + kind + " '" + name + "'" + counted +
                " on " + _target.GetType().FullName +
                ". This usually means the SAP2000 version in use does not offer it.");
        }

        /// <summary>
        /// Bind a caller's arguments to a candidate's parameter list, or return
        /// <c>null</c> if they cannot coexist.
        ///
        /// <para>Supplied arguments are each coerced to the parameter type,
        /// and one that still does not fit it is a mismatch;
        /// omitted trailing arguments must be optional and receive their
        /// declared default.</para>
        /// </summary>
        private static object[] Fit(ParameterInfo[] parameters, object[] args)
        {
            var result = new object[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                if (i < args.Length)
                {
                    result[i] = Coerce(args[i], parameters[i].ParameterType);
                    // A null argument passes for any parameter type. For a value type, reflection
                    // then passes that type's zero value.
                    if (result[i] != null && !Unwrap(parameters[i].ParameterType).IsInstanceOfType(result[i]))
                        return null;
                    continue;
                }

                if (!parameters[i].IsOptional)
                    return null;

                result[i] = Default(parameters[i]);
            }

            return result;
        }

        private static object Default(ParameterInfo parameter)
        {
            var type = Unwrap(parameter.ParameterType);

            object defined;
            // Reading DefaultValue can throw for some parameters, and any failure is treated as no
            // default.
            try { defined = parameter.DefaultValue; }
            catch { defined = null; }

            // DBNull and Missing both mean no usable default was recorded. A value type then gets
            // its zero value, e.g. 0 for int or false for bool.
            if (defined == null || defined is DBNull || defined is Missing)
                return type.IsValueType ? Activator.CreateInstance(type) : null;

            return Coerce(defined, type);
        }

        /// <summary>
        /// By-ref parameters arrive as <c>T&amp;</c>; the coercion target is <c>T</c>.
        /// </summary>
        private static Type Unwrap(Type type)
        {
            return type.IsByRef ? type.GetElementType() : type;
        }

        /// <summary>
        /// Convert a value to the declared parameter type where possible;
        /// values that already fit, or cannot be converted, pass through
        /// unchanged.
        /// </summary>
        private static object Coerce(object value, Type wanted)
        {
            wanted = Unwrap(wanted);

            if (value == null)
                return null;
            if (wanted.IsEnum)
            {
                // Convert.ToInt64 rounds, so 2.6 becomes the member with value 3. A number the
                // enum does not name is still produced rather than rejected.
                if (value.GetType() == wanted)
                    return value;
                // Any value convertible to an integer is accepted and cast to
                // the wanted enum type.
                try { return Enum.ToObject(wanted, Convert.ToInt64(value)); }
                catch { return value; }
            }
            if (wanted.IsInstanceOfType(value))
                return value;
            if (value is IConvertible && wanted.IsValueType)
            {
                // Conversion uses the current culture, so a string such as "1.5" can read
                // differently on another machine. A failed conversion leaves the value unchanged,
                // and Fit then rejects it.
                try { return Convert.ChangeType(value, wanted); }
                catch { return value; }
            }
            return value;
        }

        /// <summary>
        /// Return null, primitives, enums, arrays, strings, decimals, dates and
        /// COM objects unchanged; wrap anything else.
        /// </summary>
        private static object Wrap(object value)
        {
            if (value == null)
                return null;

            var type = value.GetType();

            // Arrays are returned as they are, so their elements are never wrapped.
            if (type.IsPrimitive || type.IsEnum || type.IsArray)
                return value;
            if (value is string || value is decimal || value is DateTime)
                return value;

            // Other objects are wrapped so that chained member access keeps going through this
            // binder.
            return type.IsCOMObject ? value : new LateBound(value);
        }
    }
}
