/*
 * Gives a field or property a name that the MessagingFunctions IeName and FieldName return in
 * place of the type or member name. It is not inherited.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class CynotorFieldInfoAttribute : Attribute
    {
        public readonly string Name;

        public CynotorFieldInfoAttribute(string name)
        {
            Name = name;
        }
    }
}
