/*
 * Reflection helpers for types. The first says whether a type is a built-in numeric type by
 * checking its TypeCode. The second collects the instance fields declared along a type's
 * inheritance chain, and can also collect the fields of class-typed fields one level deep. Field
 * collection recurses through BaseType until it reaches null or the stop type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets {
    public static class TypeExtensions {

		public static bool IsNumericType(this Type o, bool includeEnums = false)
		{
			// Enums report the TypeCode of their underlying integer type, so without this check
			// every enum would count as numeric.
			if (!includeEnums && o.IsEnum) {
				return false;
			}
			switch (Type.GetTypeCode(o))
			{
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Decimal:
			case TypeCode.Double:
			case TypeCode.Single:
				return true;
			default:
				return false;
			}
		}

		public static IEnumerable<FieldInfo> GetAllFields(this Type t, Type typeToStop = null, bool getFirstLevelNestedClassesFields = true)
		{
			if (t == null || t == typeToStop)
				return Enumerable.Empty<FieldInfo>();

			var flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			var fields = t.GetFields(flags);
			var nestedFields = Enumerable.Empty<FieldInfo>();
			
			if (getFirstLevelNestedClassesFields){
				foreach (var field in fields)
				{
					if (field.FieldType.IsClass){
						// Passing false stops the nesting after one level, but the nested call
						// still walks up the field type's own base classes.
						nestedFields = nestedFields.Concat(GetAllFields(field.FieldType, typeToStop, false));
					}
				}
			}
			return fields.Concat(nestedFields).Concat(GetAllFields(t.BaseType, typeToStop, getFirstLevelNestedClassesFields));
		}
	}
}
