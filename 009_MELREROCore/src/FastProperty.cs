/*
 * Compiles a getter for one public readable property of a given type into a DynamicMethod once,
 * then reads that property from any instance through the resulting delegate without reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using MELRERO.Core.Properties;

namespace MELRERO.Core
{
    public sealed class FastProperty
    {
        private readonly Func<object, object> _getProperty;

        public FastProperty(Type type, string propertyName)
        {
            Argument.NotNull(type, nameof(type));
            Argument.NotNullOrEmpty(propertyName, nameof(propertyName));

            // Only public properties are found; a missing or write-only property gives
            // ArgumentException.
            PropertyInfo property = type.GetProperty(propertyName);
            if ((property == null) || !property.CanRead)
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.CurrentCulture, 
                        Resources.FastPropertyNoreadableProperty_2,
                        propertyName,
                        type));

            }

            MethodInfo getMethod = property.GetGetMethod();
            DynamicMethod dynamicGetter = new DynamicMethod(
                "FastGetProperty",
                typeof (object),
                new[] {typeof (object)},
                typeof (FastProperty));
            var ilGenerator = dynamicGetter.GetILGenerator();

            ilGenerator.DeclareLocal(type);
            if (!getMethod.IsStatic)
            {
                ilGenerator.Emit(OpCodes.Ldarg_0);
            }
            // A value-type instance arrives boxed, so it is unboxed into the local and its address
            // is loaded, because the getter expects a reference to the value as its this argument.
            if (!getMethod.IsStatic && type.IsValueType)
            {
                ilGenerator.Emit(OpCodes.Unbox_Any, type);
                ilGenerator.Emit(OpCodes.Stloc_0);
                ilGenerator.Emit(OpCodes.Ldloca_S, 0);
            }

            // A direct call is used when no override can exist; otherwise callvirt dispatches to
            // the instance's override.
            ilGenerator.Emit(type.IsSealed || getMethod.IsFinal || getMethod.IsStatic ? OpCodes.Call : OpCodes.Callvirt, getMethod);
            if (getMethod.ReturnType.IsValueType)
            {
                // Value-type results are boxed to match the object return type.
                ilGenerator.Emit(OpCodes.Box, getMethod.ReturnType);
            }
            ilGenerator.Emit(OpCodes.Ret);

            _getProperty = (Func<object, object>) dynamicGetter.CreateDelegate(typeof (Func<object, object>), null);
        }

        public object GetValue(object target)
        {
            Argument.NotNull(target, nameof(target));

            return _getProperty(target);
        }
    }
}
