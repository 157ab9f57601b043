/*
 * Reflection helpers for message members. GetValue, SetValue and CreateInstance treat FieldInfo
 * and PropertyInfo alike and throw ArgumentException for any other member kind. The IeName and
 * FieldName overloads, for PropertyDescriptor, FieldInfo and MemberInfo, first return a
 * CynotorFieldInfoAttribute name if one is present. Otherwise IeName falls back to a type name and
 * FieldName falls back to the member name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Cynotor.Ng.Messaging
{
    public static class MessagingFunctions
    {
        /// <summary>
        /// Properties are read with null index arguments, so only non-indexed properties fit.
        /// </summary>
        internal static object GetValue(this MemberInfo memberInfo, object source)
        {
            if (memberInfo is FieldInfo)
            {
                return (memberInfo as FieldInfo).GetValue(source);
            }
            else if (memberInfo is PropertyInfo)
            {
                return (memberInfo as PropertyInfo).GetValue(source, null);
            }
            throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
        }

        internal static void SetValue(this MemberInfo memberInfo, object destination, object value)
        {
            if (memberInfo is FieldInfo)
            {
                (memberInfo as FieldInfo).SetValue(destination, value);
            }
            else if (memberInfo is PropertyInfo)
            {
                (memberInfo as PropertyInfo).SetValue(destination, value, null);
            }
            else
            {
                throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
            }
        }

        /// <summary>
        /// Creates a fresh instance of the member's declared type without assigning it. Activator
        /// needs a parameterless constructor on that type.
        /// </summary>
        internal static object CreateInstance(this MemberInfo memberInfo)
        {
            if (memberInfo is FieldInfo)
            {
                return Activator.CreateInstance((memberInfo as FieldInfo).FieldType);
            }
            else if (memberInfo is PropertyInfo)
            {
                return Activator.CreateInstance((memberInfo as PropertyInfo).PropertyType);
            }
            else
            {
                throw new ArgumentException("MemberInfo must be of type FieldInfo or PropertyInfo", "memberInfo");
            }
        }

        /// <summary>
        /// Example: an unattributed property of type CIEArray&lt;Foo&gt; gives "Foo", while one of
        /// type Bar gives "Bar".
        /// </summary>
        public static string IeName(PropertyDescriptor propertyInfo)
        {
            var attribute = propertyInfo.GetAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            var propertyType = propertyInfo.PropertyType;
            if (propertyType.IsGenericType &&
                propertyType.GetGenericTypeDefinition() == typeof(CIEArray<>) &&
                propertyType.GetGenericArguments().Length > 0)
                return propertyType.GetGenericArguments()[0].Name;

            return propertyType.Name;
        }

        /// <summary>
        /// Unlike IeName, this falls back to the property's own name, not its type.
        /// </summary>
        public static string FieldName(PropertyDescriptor propertyInfo)
        {
            var attribute = propertyInfo.GetAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            return propertyInfo.Name;
        }

        /// <summary>
        /// Returns the first attached attribute that is a T, including subclasses of T, or null if
        /// there is none.
        /// </summary>
        public static T GetAttribute<T>(this PropertyDescriptor property) where T : Attribute
        {
            foreach (var prop in property.Attributes)
            {
                if (prop is T)
                {
                    return (T)prop;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazy: yields every match as the caller enumerates, rather than stopping at the first.
        /// </summary>
        public static IEnumerable<T> GetAttributes<T>(this PropertyDescriptor property) where T : Attribute
        {
            foreach (var prop in property.Attributes)
            {
                if (prop is T)
                {
                    yield return (T)prop;
                }
            }
        }

        /// <summary>
        /// Same rule as the PropertyDescriptor overload, with the attribute read through reflection
        /// on the field.
        /// </summary>
        public static string IeName(FieldInfo memberInfo)
        {
            var attribute = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            var fieldType = memberInfo.FieldType;
            if (fieldType.IsGenericType &&
                fieldType.GetGenericTypeDefinition() == typeof(CIEArray<>) &&
                fieldType.GenericTypeArguments.Length > 0)
                return fieldType.GenericTypeArguments[0].Name;

            return fieldType.Name;
        }

        public static string FieldName(FieldInfo fieldInfo)
        {
            var attribute = fieldInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            return fieldInfo.Name;
        }

        /// <summary>
        /// Fields fall through to the FieldInfo overload. Other members use their own name.
        /// </summary>
        public static string IeName(MemberInfo memberInfo)
        {
            var attribute = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            // Fields get a type-based name, but a property passed in as a MemberInfo gets its
            // member name, unlike the PropertyDescriptor overload.
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                var fieldInfo = memberInfo as FieldInfo;

                // fieldInfo has the static type FieldInfo, so this binds to the FieldInfo overload
                // instead of recursing.
                return IeName(fieldInfo);
            }
            else
            {
                return memberInfo.Name;
            }
        }

        /// <summary>
        /// For fields this gives the same result as the FieldInfo overload, and it applies the same
        /// rule to any other member kind.
        /// </summary>
        public static string FieldName(MemberInfo memberInfo)
        {
            var attribute = memberInfo.GetCustomAttribute<CynotorFieldInfoAttribute>();
            if (attribute != null)
                return attribute.Name;

            return memberInfo.Name;
        }
    }
}
