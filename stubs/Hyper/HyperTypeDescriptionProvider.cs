// Stand-in for the outside HyperDescriptor library, which no package registry serves. The real
// provider only makes TypeDescriptor faster for a type; this one leaves TypeDescriptor on its
// default provider, so Add does nothing.
using System;

namespace Hyper.ComponentModel
{
    public sealed class HyperTypeDescriptionProvider
    {
        public static void Add(Type type)
        {
        }
    }
}
