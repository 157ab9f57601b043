/*
 * Three attributes for message fields and properties: two plain markers and one that carries a
 * DateTimeKind. Each may appear at most once per member, and each is inherited.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BackwardsCompatibleAttribute : Attribute
    {
        public BackwardsCompatibleAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class EnumValueAsStringAttribute : Attribute
    {
        public EnumValueAsStringAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DateTimeKindAttribute : Attribute
    {
        /// <summary>
        /// The setter is private, so the kind is fixed by the constructor argument.
        /// </summary>
        public DateTimeKind DateTimeKind { get; private set; }

        public DateTimeKindAttribute(DateTimeKind dateTimeKind)
        {
            DateTimeKind = dateTimeKind;
        }
    }
}
