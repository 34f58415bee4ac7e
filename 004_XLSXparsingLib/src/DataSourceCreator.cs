using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace XLSXparsingLib
{
    /// <summary>
    /// Turns rows held as dictionaries into objects that a DataGrid can bind to by property name.
    /// </summary>
    public static class DataSourceCreator
    {
        #region Class attributes

        internal const String DynamicAssemblyName = "XLSXparsingLib.DataSource";
        internal const String RowTypeName = "DataSourceRow";

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives one object per row, all of one generated type whose public properties are the
        /// rows' keys in the order first seen; a key missing from a row leaves its property null.
        /// </summary>
        public static IEnumerable ToDataSource(this IEnumerable<IDictionary> list)
        {
            List<IDictionary> rows = new List<IDictionary>(list);

            // gathering the keys of every row, in the order first seen:
            List<String> keys = new List<String>();
            foreach (IDictionary row in rows)
            {
                foreach (DictionaryEntry entry in row)
                {
                    if (!keys.Contains(entry.Key.ToString())) keys.Add(entry.Key.ToString());
                }
            }

            Type rowType = CreateRowType(keys);

            // A list of the generated type, so the grid knows the columns' type even with no rows:
            IList result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(rowType));
            foreach (IDictionary row in rows)
            {
                object item = Activator.CreateInstance(rowType);
                foreach (DictionaryEntry entry in row)
                {
                    rowType.GetProperty(entry.Key.ToString()).SetValue(item, entry.Value, null);
                }
                result.Add(item);
            }
            return result;
        }

        #endregion

        #region Type generation

        /// <summary>
        /// Emits a class with one public object property, backed by a private field, per key.
        /// </summary>
        private static Type CreateRowType(List<String> keys)
        {
            AssemblyName assemblyName = new AssemblyName(DynamicAssemblyName);
#if SILVERLIGHT
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
#else
            AssemblyBuilder assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
#endif
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(DynamicAssemblyName);
            TypeBuilder typeBuilder = moduleBuilder.DefineType(RowTypeName, TypeAttributes.Public | TypeAttributes.Class);

            MethodAttributes accessorAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            foreach (String key in keys)
            {
                FieldBuilder field = typeBuilder.DefineField("_" + key, typeof(object), FieldAttributes.Private);
                PropertyBuilder property = typeBuilder.DefineProperty(key, PropertyAttributes.None, typeof(object), null);

                MethodBuilder getter = typeBuilder.DefineMethod("get_" + key, accessorAttributes, typeof(object), Type.EmptyTypes);
                ILGenerator getterIL = getter.GetILGenerator();
                getterIL.Emit(OpCodes.Ldarg_0);
                getterIL.Emit(OpCodes.Ldfld, field);
                getterIL.Emit(OpCodes.Ret);
                property.SetGetMethod(getter);

                MethodBuilder setter = typeBuilder.DefineMethod("set_" + key, accessorAttributes, null, new Type[] { typeof(object) });
                ILGenerator setterIL = setter.GetILGenerator();
                setterIL.Emit(OpCodes.Ldarg_0);
                setterIL.Emit(OpCodes.Ldarg_1);
                setterIL.Emit(OpCodes.Stfld, field);
                setterIL.Emit(OpCodes.Ret);
                property.SetSetMethod(setter);
            }

            return typeBuilder.CreateType();
        }

        #endregion
    }
}
