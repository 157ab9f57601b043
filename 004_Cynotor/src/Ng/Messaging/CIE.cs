/*
 * Defines a reflection-driven base for IEs that encode themselves into a big-endian byte buffer
 * and decode back out of one, plus a list type for repeated IEs and a shared indent counter for
 * text dumps. The CIE constructor scans a subclass's public fields or its properties (never both)
 * whose types are IField, IIE or a direct CIE subclass. It records which of them carry
 * BackwardsCompatibleAttribute and derives an 8-byte identifier from an MD5 of the type name.
 * Setting Present to true, or decoding, instantiates any null members; Encode and Decode then walk
 * the same member collections in the same order, writing a version byte, each field, and for
 * nested IEs a presence byte plus a 4-byte size. CIEArray prefixes a count and a per-element size,
 * and both ToString forms nest their output through ToStringIndenter1's level.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Hyper.ComponentModel;
using Cynotor.Ng.Encryption.Md5.Private;
using System.Text;
using System.Collections.Generic;
using static Cynotor.Ng.Messaging.MessagingFunctions;
using System.Security.Policy;
using System.Security.Cryptography;

namespace Cynotor.Ng.Messaging;

/// <summary>
/// Subclasses declare members as public fields or as properties; every instance redoes the
/// reflection scan in its constructor, and the name, hash and member collections are fixed once
/// construction ends.
/// </summary>
public abstract class CIE : IIE, IClearable, IToStringable
{
    /// <summary>
    /// Written first by Encode: 1 normally, 0 as soon as any member carries
    /// BackwardsCompatibleAttribute, which tells Decode that a 4-byte trailer closes the IE.
    /// </summary>
    private byte _Version;
    /// <summary>
    /// 64-bit hash of the type name exposed as IIE.IEHashNumber; m_HashBytes holds the same value
    /// most-significant byte first.
    /// </summary>
    private long m_HashNumber;
    /// <summary>
    /// Maps each serialized field to its BackwardsCompatible flag; true selects the
    /// IBackwardsCompatibleField encode and decode path in the main block.
    /// </summary>
    private Dictionary<FieldInfo, bool> m_cFieldList;
    private Dictionary<PropertyDescriptor, bool> m_cPropertyList;
    /// <summary>
    /// The fields flagged true above, kept separately so Encode and Decode can handle them a second
    /// time after the version-0 block.
    /// </summary>
    private List<FieldInfo> m_cBackwardsCompatibleFieldList;
    private List<PropertyDescriptor> m_cBackwardsCompatiblePropertyList;


    /// <summary>
    /// Set once to the runtime type's simple name and used for ToString, IIE.Name and as the MD5
    /// input.
    /// </summary>
    private string _Name {
        get;
        set;
    }

    private byte[]           m_HashBytes                  = new byte[8];
    private bool             _Present                     = false;
    /// <summary>
    /// Length of the longest serialized member name, so ToString pads every name to one column.
    /// Example: members "Id" and "Status" give 6.
    /// </summary>
    internal  int            _MaxFieldNameLength          = 0;
    /// <summary>
    /// Ensures CreateFieldsIfNotYetCreated fills null members at most once per instance.
    /// </summary>
    private   bool           _FieldsHaveBeenCreated       = false;
    

    //------------------------------------------------------------------------------------------------------
    public CIE()
    {
        // read the IE type and setup the fields etc.

        _Version   = 1;
        // GetType returns the concrete subclass, so the scans below see the derived members rather
        // than CIE's own.
        Type type  = GetType();

        // Only types deriving directly from CIE are registered; the static dictionary, checked
        // under its lock, limits registration to one per type for all instances.
        if (type.BaseType == typeof(CIE))
        {
            lock (HyperTypeRegisteredDictionary)
            {
                if (!HyperTypeRegisteredDictionary.ContainsKey(type))
                {
                    HyperTypeRegisteredDictionary.Add(type, true);

                    // Registration happens before the TypeDescriptor property scan below runs for
                    // this type.
                    Hyper.ComponentModel.HyperTypeDescriptionProvider.Add(type);
                }
            }
        }

        m_cFieldList                        = new Dictionary<FieldInfo, bool>();
        m_cPropertyList                     = new Dictionary<PropertyDescriptor, bool>();
        m_cBackwardsCompatibleFieldList     = new List<FieldInfo>();
        m_cBackwardsCompatiblePropertyList  = new List<PropertyDescriptor>();


        // Parameterless GetFields returns only public fields, so non-public members are never
        // serialized.
        FieldInfo[] pInfo = type.GetFields();

        foreach (FieldInfo pi in pInfo)
        {
            // A member qualifies when its type implements IField or IIE or derives directly from
            // CIE; anything else is ignored by encoding, decoding, clearing and ToString.
            if (typeof(IField).IsAssignableFrom(pi.FieldType) || pi.FieldType.BaseType == typeof(CIE) || typeof(IIE).IsAssignableFrom(pi.FieldType))
            {
                if (pi.Name.Length > _MaxFieldNameLength)
                    _MaxFieldNameLength = pi.Name.Length;

                // One attributed member is enough to switch the whole IE to version 0.
                BackwardsCompatibleAttribute a = pi.GetCustomAttribute<BackwardsCompatibleAttribute>();
                if (a != null)
                {
                    _Version = 0;
                    
                    m_cFieldList.Add(pi, true);
                    m_cBackwardsCompatibleFieldList.Add(pi);
                }
                else 
                    m_cFieldList.Add(pi, false);
            }
        }

        // Properties come from TypeDescriptor rather than plain reflection, so the scan sees the
        // descriptors exposed for the registered type.
        PropertyDescriptorCollection pDesc = TypeDescriptor.GetProperties(type);
        foreach (PropertyDescriptor p in pDesc)
        {
            if (typeof(IField).IsAssignableFrom(p.PropertyType) || p.PropertyType.BaseType == typeof(CIE) || typeof(IIE).IsAssignableFrom(p.PropertyType))
            {
                if (p.Name.Length > _MaxFieldNameLength)
                    _MaxFieldNameLength = p.Name.Length;

                BackwardsCompatibleAttribute a = p.GetAttribute<BackwardsCompatibleAttribute>();
                if (a != null)
                {
                    _Version = 0;

                    m_cPropertyList.Add(p, true);
                    m_cBackwardsCompatiblePropertyList.Add(p);
                }
                else
                    m_cPropertyList.Add(p, false);
            }
        }

        // Because the backwards-compatible lists are subsets of these two, this check also means
        // at most one of them is ever non-empty.
        if (m_cFieldList.Count > 0 && m_cPropertyList.Count > 0)
        {
            throw new Exception("All fields in an IE must all either be fields or properties. Combinations are not possible.");
        }

        _Name = GetType().Name;
        // Types with the same simple name in different namespaces get the same hash, since only
        // Name is hashed.
        ulong uHash = Md5Implementation.Instance.Get(_Name).UHash1;
        m_HashNumber = (long)uHash;
        // Stores the hash big-endian; a hash of 0x0102030405060708 yields the bytes 01 02 03 04 05
        // 06 07 08.
        m_HashBytes[0] = (byte)(uHash >> (8 * 7));
        m_HashBytes[1] = (byte)(uHash >> (8 * 6));
        m_HashBytes[2] = (byte)(uHash >> (8 * 5));
        m_HashBytes[3] = (byte)(uHash >> (8 * 4));
        m_HashBytes[4] = (byte)(uHash >> (8 * 3));
        m_HashBytes[5] = (byte)(uHash >> (8 * 2));
        m_HashBytes[6] = (byte)(uHash >> (8 * 1));
        m_HashBytes[7] = (byte)((uHash) & 0xFF);
        // Setting false does not create members, so a fresh IE keeps its member references as the
        // subclass left them until Present becomes true or Decode runs.
        Present        = false;
    }

    /// <summary>
    /// Marking an IE present lazily instantiates its members; setting false only drops the flag and
    /// leaves member objects in place.
    /// </summary>
    public bool Present 
    { 
        get => _Present;        
        set
        {
            if (value)
                CreateFieldsIfNotYetCreated();

            _Present = value;
        }
    }

    internal void CreateFieldsIfNotYetCreated()
    {
        // The flag is set before the loops, so a second call returns at once even if a constructor
        // below throws.
        if (_FieldsHaveBeenCreated) return;
            
        _FieldsHaveBeenCreated = true;

        foreach (FieldInfo pi in m_cFieldList.Keys)
        {
            // Non-null values are kept, so members the subclass initialized itself are never
            // replaced.
            object o = pi.GetValue(this);
            if (o == null)
            {
                o = Activator.CreateInstance(pi.FieldType);

                // CDateTimeField is built with the kind from DateTimeKindAttribute on the field,
                // or Unspecified when the attribute is absent; every other member type needs a
                // public parameterless constructor.
                if (pi.FieldType == typeof(CDateTimeField))
                {
                    var a = pi.GetCustomAttribute<DateTimeKindAttribute>();
                    o     = Activator.CreateInstance(pi.FieldType, new object[] {a?.DateTimeKind ?? DateTimeKind.Unspecified});
                }
                else
                    o = Activator.CreateInstance(pi.FieldType);

                pi.SetValue(this, o);
            }
        }
        // Properties get no DateTimeKindAttribute handling; each null value is built with the
        // parameterless constructor and written back through the descriptor.
        foreach (PropertyDescriptor pi in m_cPropertyList.Keys)
        {
            object o = pi.GetValue(this);
            if (o == null)
            {
                o = Activator.CreateInstance(pi.PropertyType);                
                pi.SetValue(this, o);
            }
        }
    }

    /// <summary>
    /// Both return what the constructor computed; the byte array is handed out as the same instance
    /// this object holds.
    /// </summary>
    byte[] IIE.IEHashBytes => m_HashBytes;
    long IIE.IEHashNumber => m_HashNumber;

    //------------------------------------------------------------------------------------------------------
    // This is typically used when an IE is used as a dictionary index.
    public override string ToString() => _Name;

    //------------------------------------------------------------------------------------------------------
    public void ToString(ref StringBuilder sb, int? index = null)
    {
        // An absent IE prints nothing at all, not even its header line.
        if (!Present) return;

        // Header line: indent, type name and, when an array passes one, the element index, e.g.
        // "MyIe[2]".
        sb.Append("\r\n").Append(ToStringIndenter1.Indent);
        sb.Append(_Name);
        if(index != null)
            sb.Append("[").Append(index.Value).Append("]");

        // Member lines sit two spaces deeper than the header; the matching Pop after both loops
        // restores the shared level.
        ToStringIndenter1.Push();
        foreach (var p in m_cFieldList.Keys)
        {
            // Null members are skipped; members implementing IToStringable, such as nested IEs and
            // arrays, write their own header at the deeper level instead of a name = value line.
            object o = p.GetValue(this);
            if (o == null)
            {
            }
            else if (o is IToStringable)
                (o as IToStringable).ToString(ref sb);
            else
            {
                sb.Append("\r\n").Append(ToStringIndenter1.Indent);
                // Only an exact CStringField is split on line breaks. With a 6-character column,
                // "Note" holding "a\nb" prints "Note  = a" and then a line of six spaces followed
                // by "b", two columns left of the value.
                if (o.GetType() == typeof(CStringField))
                {
                    string[] a = System.Text.RegularExpressions.Regex.Split(o.ToString(), "\r\n|\r|\n");
                    sb.Append(p.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(a[0]);
                    for (int i = 1; i < a.Length; i++)
                    {
                        sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append(string.Empty.PadLeft(_MaxFieldNameLength)).Append(a[i]);
                    }
                }
                else
                    sb.Append(p.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(o);
            }
        }
        // Same formatting for properties; only one of the two loops has entries, since fields and
        // properties cannot be mixed.
        foreach (var p in m_cPropertyList.Keys)
        {
            object o = p.GetValue(this);
            if (o == null)
            {
            }
            else if (o is IToStringable)
                (o as IToStringable).ToString(ref sb);
            else
            {
                sb.Append("\r\n").Append(ToStringIndenter1.Indent);
                if (o.GetType() == typeof(CStringField))
                {
                    string[] a = System.Text.RegularExpressions.Regex.Split(o.ToString(), "\r\n|\r|\n");
                    sb.Append(p.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(a[0]);
                    for (int i = 1; i < a.Length; i++)
                    {
                        sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append(string.Empty.PadLeft(_MaxFieldNameLength)).Append(a[i]);
                    }
                }
                else
                    sb.Append(p.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(o);
            }
        }
        ToStringIndenter1.Pop();
    }

    /// <summary>
    /// The interface form never passes an index.
    /// </summary>
    void IToStringable.ToString(ref StringBuilder sb) => ToString(ref sb);

    //------------------------------------------------------------------------------------------------------
    public void Clear()
    {
        // If it isn't present the chances are most all the fields will be null (at least in fields of particular signifigance).
        // Clearing the IE won't clear the fields, because there is more IE space created than would probably be saying
        // how much 'a lot' of blank space is.
        if (Present)
        {
            // Members are cleared in place rather than set to null, so the objects survive and are
            // reused by the next decode or Present = true.
            foreach (FieldInfo p in m_cFieldList.Keys)
            {
                IClearable o = p.GetValue(this) as IClearable;
                if (o != null)
                    o.Clear();
            }
            foreach (PropertyDescriptor p in m_cPropertyList.Keys)
            {
                IClearable o = p.GetValue(this) as IClearable;
                if (o != null)
                    o.Clear();
            }

            // Present drops only after clearing; an IE that is already absent is left untouched,
            // members and values included.
            Present = false;
        }
    }
    
    //------------------------------------------------------------------------------------------------------
    /// <summary>
    /// This method packs all the fields that are currently instantiated, into the specified block of 
    /// pre-allocated memory
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="iBufferPos"></param>        
    bool IIE.Encode(ref byte[] aBuffer, ref int iBufferPos)
    {
        // At least one byte is needed for the version; every later shortage returns false with
        // iBufferPos already advanced past whatever was written.
        if (aBuffer.Length < iBufferPos + 1)
            return false;

        // The start includes the version byte, so the version-0 block length recorded later counts
        // it.
        int iStartPos = iBufferPos;

        aBuffer[iBufferPos++] = _Version;

        // Members are written in m_cFieldList's enumeration order, the same collection Decode
        // walks; null members write nothing.
        foreach (var pair in m_cFieldList)
        {
            FieldInfo pi = pair.Key;

            object o = pi.GetValue(this);
            if (o != null)
            {
                IField f = o as IField;
                IIE i    = o as IIE;

                // An object implementing both IField and IIE passes through both branches below.
                if (f != null)
                {
                    // Backwards-compatible members are written here in their old form, so the
                    // version-0 block stays readable in that form; their current form is appended
                    // after the block.
                    if (pair.Value)
                    {   
                        if (!((IBackwardsCompatibleField)f).EncodeBackwardsCompatible(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                    else
                    {   
                        if (!f.Encode(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                }
                if (i != null)
                {
                    if (aBuffer.Length < iBufferPos + 1)
                        return false;

                    // One presence byte per nested IE or array, 1 or 0; for an array it is 1 only
                    // when it holds elements.
                    aBuffer[iBufferPos] = (byte)(i.Present ? 1 : 0);
                    iBufferPos++;

                    if (i.Present)
                    {
                        if (aBuffer.Length < iBufferPos + 4)
                            return false;

                        // Reserves four bytes for the nested size, which is known only after the
                        // child has encoded.
                        int iBookMarkPos = iBufferPos;
                        iBufferPos += 4;

                        int iTempBufferPosStart = iBufferPos;

                        if (!i.Encode(ref aBuffer, ref iBufferPos))
                            return false;

                        // The size counts only the child's bytes, not its 4-byte prefix. Example:
                        // a child writing a version byte and 9 field bytes stores 10 as 00 00 00
                        // 0A.
                        int iIESize = iBufferPos - iTempBufferPosStart;

                        System.Buffer.SetByte(aBuffer, iBookMarkPos, (byte)(iIESize >> 24));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 1, (byte)(iIESize >> 16));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 2, (byte)(iIESize >> 8));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 3, (byte)(iIESize & 0xFF));
                    }
                }
            }
        }

        // Property members follow exactly the same rules as the field loop above.
        foreach (var pair in m_cPropertyList)
        {
            PropertyDescriptor pi = pair.Key;

            object o = pi.GetValue(this);
            if (o != null)
            {
                IField f = o as IField;
                IIE i = o as IIE;

                if (f != null)
                {
                    if (pair.Value)
                    {
                        if (!((IBackwardsCompatibleField)f).EncodeBackwardsCompatible(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                    else
                    {
                        if (!f.Encode(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                }
                if (i != null)
                {
                    if (aBuffer.Length < iBufferPos + 1)
                        return false;

                    aBuffer[iBufferPos] = (byte)(i.Present ? 1 : 0);
                    iBufferPos++;

                    if (i.Present)
                    {
                        if (aBuffer.Length < iBufferPos + 4)
                            return false;

                        int iBookMarkPos = iBufferPos;
                        iBufferPos += 4;

                        int iTempBufferPosStart = iBufferPos;

                        if (!i.Encode(ref aBuffer, ref iBufferPos))
                            return false;

                        int iIESize = iBufferPos - iTempBufferPosStart;

                        System.Buffer.SetByte(aBuffer, iBookMarkPos, (byte)(iIESize >> 24));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 1, (byte)(iIESize >> 16));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 2, (byte)(iIESize >> 8));
                        System.Buffer.SetByte(aBuffer, iBookMarkPos + 3, (byte)(iIESize & 0xFF));
                    }
                }
            }
        }

        // Resulting layout: [version 0][all members, compatible ones in old form][compatible
        // fields again in current form][4-byte big-endian length of the version-0 block].
        if (m_cBackwardsCompatibleFieldList.Count > 0)
        {
            // Example: starting at offset 100 and now at 130, the version-0 block is 30 bytes,
            // version byte included.
            int iLengthOfVersion0Block = iBufferPos - iStartPos;

            foreach (FieldInfo pi in m_cBackwardsCompatibleFieldList)
            {
                object o = pi.GetValue(this);
                if (o != null)
                {
                    IField f = o as IField;
                    if (f != null)
                    {
                        // Plain IField.Encode writes the current form of the same fields already
                        // written in old form above.
                        if (!f.Encode(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                }
            }

            // The trailer goes last so Decode can find it by counting back from the end of the
            // IE's size window.
            if (aBuffer.Length < iBufferPos + 4)
            {
                return false;
            }
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 24);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 16);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 8);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block);
        }

        // Only reached for property-based IEs, since the field-based block above and this one
        // never both apply.
        if (m_cBackwardsCompatiblePropertyList.Count > 0)
        {
            int iLengthOfVersion0Block = iBufferPos - iStartPos;

            foreach (PropertyDescriptor pi in m_cBackwardsCompatiblePropertyList)
            {
                object o = pi.GetValue(this);
                if (o != null)
                {
                    IField f = o as IField;
                    if (f != null)
                    {
                        if (!f.Encode(ref aBuffer, ref iBufferPos))
                            return false;
                    }
                }
            }

            if (aBuffer.Length < iBufferPos + 4)
            {
                return false;
            }
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 24);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 16);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block >> 8);
            aBuffer[iBufferPos++] = (byte)(iLengthOfVersion0Block);
        }

        return true;
    }

    //------------------------------------------------------------------------------------------------------
    /// <summary>
    /// This method unpacks all the fields that are present in the block of packed data, into the currently instantiated fields.
    /// All 'Not Present' packed fields, will have their corresponding 'Instance' field set to null.
    /// </summary>
    /// <param name="pbBuffer"></param>
    /// <param name="iBufferPos"></param>
    /// <param name="iSize"></param>    
    bool IIE.Decode(ref byte[] pbBuffer, ref int iBufferPos, int iSize)
    {
        // Members are instantiated first so every IField and nested IE has an object to decode
        // into or to clear.
        CreateFieldsIfNotYetCreated();

        int iStartPos = iBufferPos;
        // iSize spans the whole IE, version byte and any trailer included, as set by the parent's
        // size prefix or the caller.
        int iEndPos = iBufferPos + iSize;
        int iLengthOfVersion0Block = 0;

        // The sender's version may differ from this instance's own _Version when the two sides
        // were built from different member sets.
        byte iVersion = pbBuffer[iBufferPos++];

        bool bBackwardsCompatibilityPresent = m_cBackwardsCompatibleFieldList.Count > 0 || m_cBackwardsCompatiblePropertyList.Count > 0;

        // iBufferPos is already start + 1, so offsets iSize - 5 to iSize - 2 from it land on the
        // last four bytes of the window, where Encode put the trailer.
        if (iVersion == 0 && bBackwardsCompatibilityPresent)
        {
            iLengthOfVersion0Block += pbBuffer[iBufferPos + iSize - 5] << 24;
            iLengthOfVersion0Block += pbBuffer[iBufferPos + iSize - 4] << 16;
            iLengthOfVersion0Block += pbBuffer[iBufferPos + iSize - 3] << 8;
            iLengthOfVersion0Block += pbBuffer[iBufferPos + iSize - 2];

            // A top byte of 0x80 or more makes the shifted sum negative, and such a length is
            // rejected.
            if (iLengthOfVersion0Block < 0)
                return false;
            // Restricts the main loops to the version-0 block. Example: iSize 40 with a trailer of
            // 30 stops them at start + 30.
            iEndPos = iStartPos + iLengthOfVersion0Block;
        }

        foreach (var pair in m_cFieldList)
        {
            FieldInfo pi = pair.Key;

            object @object = pi.GetValue(this);

            // Hitting the window end means the sender wrote fewer members than this type has, so
            // the member is cleared instead of read.
            if (iBufferPos >= iEndPos)
            {
                // We can only get this far under two possible circumstances:
                // 1 - m_bBackwardsCompatibilityPresent is true and this is an old packet
                //     that does not contain all the properties - this IE is backwards compatible
                //     so we simply clear this IE if present.
                // 2 - This is a message part of an attachment
                IClearable b = @object as IClearable;
                b.Clear();

                System.Diagnostics.Debug.WriteLine(string.Format("Old version of IE {0} version: Field {1} not in IE", _Name, pi.Name));
            }
            else
            {
                IField f = @object as IField;
                IIE i = @object as IIE;

                if (f != null)
                {
                    // Same flag as in Encode: true reads the old form that the main block carries.
                    if (pair.Value)
                    {
                        if (!((IBackwardsCompatibleField)f).DecodeBackwardsCompatible(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                    else
                    {
                        if (!f.Decode(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                }
                if (i != null)
                {
                    // The presence byte comes before any size; for a CIE member it also sets
                    // Present, which creates the nested IE's members when 1, while an array's
                    // Present is computed from Count.
                    bool bWantToRead = (pbBuffer[iBufferPos] == 1);


                    // If i is a CIE set the Present flag (don't do this for ciearrays because this property is fixed)
                    if (i is CIE)
                    {
                        ((CIE)i).Present = bWantToRead;
                    }

                    iBufferPos++;

                    if (bWantToRead)
                    {
                        // Big-endian 4-byte size; a negative value or one that runs past iEndPos
                        // fails the whole decode.
                        int iIESize = (pbBuffer[iBufferPos] << 24) + (pbBuffer[iBufferPos + 1] << 16) + (pbBuffer[iBufferPos + 2] << 8) + (pbBuffer[iBufferPos + 3]);
                        iBufferPos += 4;

                        if (iIESize < 0)
                            return false;

                        if (iBufferPos + iIESize > iEndPos)
                            return false;

                        // The child gets exactly iIESize bytes and advances iBufferPos itself; a
                        // CIE child skips any unread tail of its own window.
                        if (!i.Decode(ref pbBuffer, ref iBufferPos, iIESize))
                            return false;
                    }
                }
            }
        }

        // Property members decode with the same rules as the field loop above.
        foreach (var pair in m_cPropertyList)
        {
            PropertyDescriptor pi = pair.Key;

            object @object = pi.GetValue(this);

            if (iBufferPos >= iEndPos)
            {
                // We can only get this far under two possible circumstances:
                // 1 - m_bBackwardsCompatibilityPresent is true and this is an old packet
                //     that does not contain all the properties - this IE is backwards compatible
                //     so we simply clear this IE if present.
                // 2 - This is a message part of an attachment
                IClearable b = @object as IClearable;
                b.Clear();

                System.Diagnostics.Debug.WriteLine(string.Format("Old version of IE {0} version: Field {1} not in IE", _Name, pi.Name));
            }
            else
            {
                IField f = @object as IField;
                IIE i = @object as IIE;

                if (f != null)
                {
                    if (pair.Value)
                    {
                        if (!((IBackwardsCompatibleField)f).DecodeBackwardsCompatible(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                    else
                    {
                        if (!f.Decode(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                }
                if (i != null)
                {
                    bool bWantToRead = (pbBuffer[iBufferPos] == 1);


                    // If i is a CIE set the Present flag (don't do this for ciearrays because this property is fixed)
                    if (i is CIE)
                    {
                        ((CIE)i).Present = bWantToRead;
                    }

                    iBufferPos++;

                    if (bWantToRead)
                    {
                        int iIESize = (pbBuffer[iBufferPos] << 24) + (pbBuffer[iBufferPos + 1] << 16) + (pbBuffer[iBufferPos + 2] << 8) + (pbBuffer[iBufferPos + 3]);
                        iBufferPos += 4;

                        if (iIESize < 0)
                            return false;

                        if (iBufferPos + iIESize > iEndPos)
                            return false;

                        if (!i.Decode(ref pbBuffer, ref iBufferPos, iIESize))
                            return false;
                    }
                }
            }
        }


        // Second phase of a version-0 IE: the current form of the compatible fields follows the
        // version-0 block.
        if (iVersion == 0 && bBackwardsCompatibilityPresent)
        {

            // We are decoding a 'new' packet and only expecting another window of data
            // in this IE, but we are decoding the Version 0 block, and will need to move
            // the Pos to the start of the next part of the packet.
            if (iBufferPos != (iStartPos + iLengthOfVersion0Block))
            {
                // Jumps to the block end when the main loops stopped short of it, for example when
                // the sender's block held members this type does not know.
                System.Diagnostics.Debug.WriteLine("New version of IE {0}: {1} bytes of data in IE ignored", _Name, iEndPos - iBufferPos);
                iBufferPos = iStartPos + iLengthOfVersion0Block;
            }

            // The window widens back to the full size; the trailer's four bytes lie inside it.
            iEndPos = iStartPos + iSize;

            // These fields were read in old form above and are now decoded again, into the same
            // objects, with plain IField.Decode.
            foreach (FieldInfo pi in m_cBackwardsCompatibleFieldList)
            {
                object o = pi.GetValue(this);

                if (iBufferPos >= iEndPos)
                {
                    // We can only get this far under two possible circumstances:
                    // 1 - m_bBackwardsCompatibilityPresent is true and this is an old packet
                    //     that does not contain all the properties - this IE is backwards compatible
                    //     so we simply clear this IE if present.
                    // 2 - This is a message part of an attachment
                    IClearable b = o as IClearable;
                    b.Clear();

                    System.Diagnostics.Debug.WriteLine(string.Format("Old version of IE {0} version: Field {1} not in IE", _Name, pi.Name));
                }
                else
                {
                    IField f = o as IField;
                    if (f != null)
                    {

                        if (!f.Decode(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                }
            }

            foreach (PropertyDescriptor pi in m_cBackwardsCompatiblePropertyList)
            {
                object o = pi.GetValue(this);

                if (iBufferPos >= iEndPos)
                {
                    // We can only get this far under two possible circumstances:
                    // 1 - m_bBackwardsCompatibilityPresent is true and this is an old packet
                    //     that does not contain all the properties - this IE is backwards compatible
                    //     so we simply clear this IE if present.
                    // 2 - This is a message part of an attachment
                    IClearable b = o as IClearable;
                    b.Clear();

                    System.Diagnostics.Debug.WriteLine(string.Format("Old version of IE {0} version: Field {1} not in IE", _Name, pi.Name));
                }
                else
                {
                    IField f = o as IField;
                    if (f != null)
                    {

                        if (!f.Decode(ref pbBuffer, ref iBufferPos))
                            return false;
                    }
                }
            }


            // Steps over the 4-byte trailer Encode appended last.
            iBufferPos += 4;
        }

        // Leftover bytes, such as members a newer sender added, are skipped so the parent resumes
        // at its next item.
        if (iBufferPos < iEndPos)
        {
            System.Diagnostics.Debug.WriteLine("New version of IE {0}: {1} bytes of data in IE ignored", _Name, iEndPos - iBufferPos);
            iBufferPos = iEndPos;
        }

        return true;
    }

    //------------------------------------------------------------------------------------------------------
    string IIE.Name    => _Name;
    //------------------------------------------------------------------------------------------------------

    private static Dictionary<Type, bool> HyperTypeRegisteredDictionary = new Dictionary<Type, bool>();
}


/// <summary>
/// A list of IEs of one type that serializes as a 4-byte count followed by a size-prefixed encoding
/// per element; being IIE, a parent handles it like a nested IE.
/// </summary>
public class CIEArray<T> : List<T>, IIE, IToStringable, IClearable where T : CIE, new()
{
	public          string  Name 
    { 
        get;
        private set;
    }

    /// <summary>
    /// Pool of element objects that Decode fills and reuses across calls; it is separate from the
    /// visible list and Clear does not empty it.
    /// </summary>
    private List<T> InnerList = new List<T>();

    byte[] m_HashBytes = new byte[8];
    long m_HashNumber;

    public CIEArray()
    {
		// Name is for display only; the hash below comes from the element type's name instead.
		Name = $"CIEArray<{typeof(T).Name}>";

        Type innerType = typeof(T);

        ulong uHash = (ulong)0;

        // The array therefore has the same IEHashNumber as a T instance whose runtime type is
        // exactly T.
        uHash = Md5Implementation.Instance.Get(innerType.Name).UHash1;

        m_HashNumber   = (long)uHash;
        m_HashBytes[0] = (byte)(uHash >> (8 * 7));
        m_HashBytes[1] = (byte)(uHash >> (8 * 6));
        m_HashBytes[2] = (byte)(uHash >> (8 * 5));
        m_HashBytes[3] = (byte)(uHash >> (8 * 4));
        m_HashBytes[4] = (byte)(uHash >> (8 * 3));
        m_HashBytes[5] = (byte)(uHash >> (8 * 2));
        m_HashBytes[6] = (byte)(uHash >> (8 * 1));
        m_HashBytes[7] = (byte)((uHash) & 0xFF);

        // Resolves to this class's Clear, which empties the freshly created list.
        Clear();
    }

    /// <summary>
    /// Read-only: the array counts as present exactly when it holds elements, which is what a
    /// parent's presence byte records.
    /// </summary>
    public bool Present => Count > 0;

    public byte[] IEHashBytes  => m_HashBytes;
    public long IEHashNumber   => m_HashNumber;
                               

    /// <summary>
    /// Hides List&lt;T&gt;'s indexer: reading or writing past the end first appends new T() until
    /// the index exists. Example: Count 2 and index 4 adds three elements. This only applies
    /// through a CIEArray-typed reference.
    /// </summary>
    public T this[int index] 
    {
        get
        {
            if (index >= Count)
            {
                while (index >= Count)
                    Add(new T());
            }
            return base[index];
        }

        set
        {
            if (index >= Count)
            {
                while (index >= Count)
                    Add(new T());
            }
            base[index] = value;
        }
    }
                   

    //------------------------------------------------------------------------------------------------------
    /// <summary>
    /// This method packs all the fields that are currently instantiated, into the specified block of 
    /// pre-allocated memory
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="iBufferPos"></param>
    public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
    {
        // IE Element Numbers
        if (aBuffer.Length < iBufferPos + 4)
        {
            // Fails before writing anything when the four count bytes don't fit.
            return false;
        }
        int iCount = Count;
        // The array's bytes start with its element count, big-endian.
        Buffer.SetByte(aBuffer, iBufferPos, (byte)(iCount >> 24));
        Buffer.SetByte(aBuffer, iBufferPos + 1, (byte)(iCount >> 16));
        Buffer.SetByte(aBuffer, iBufferPos + 2, (byte)(iCount >> 8));
        Buffer.SetByte(aBuffer, iBufferPos + 3, (byte)(iCount & 0xFF));
        iBufferPos += 4;

        foreach (CIE i in this)
        {
            // Each element gets its members first, since CIE.Encode skips null members.
            i.CreateFieldsIfNotYetCreated();

            // Room for the 4-byte size prefix plus the element's version byte.
            if (aBuffer.Length < (iBufferPos + 4 + 1))
            {
                return false;
            }

            int iStart = iBufferPos;
            iBufferPos += 4;
            int iTempBufferPosStart = iBufferPos;

            // Encoding marks every element present, whatever its earlier flag.
            i.Present = true;

            if (!((IIE)i).Encode(ref aBuffer, ref iBufferPos))
                return false;

            // Same back-filled size as nested IEs in CIE.Encode; the prefix excludes itself.
            int iIESize = iBufferPos - iTempBufferPosStart;

            Buffer.SetByte(aBuffer, iStart, (byte)(iIESize >> 24));
            Buffer.SetByte(aBuffer, iStart + 1, (byte)(iIESize >> 16));
            Buffer.SetByte(aBuffer, iStart + 2, (byte)(iIESize >> 8));
            Buffer.SetByte(aBuffer, iStart + 3, (byte)(iIESize & 0xFF));
        }
        return true;
    }

    //------------------------------------------------------------------------------------------------------
    /// <summary>
    /// This method unpacks all the fields that are present in the block of packed data, into the currently instantiated fields.
    /// All 'Not Present' packed fields, will have their corresponding 'Instance' field set to null.
    /// </summary>
    /// <param name="pbBuffer"></param>
    /// <param name="iBufferPos"></param>
    /// <param name="iSize"></param>
    public bool Decode(ref byte[] pbBuffer, ref int iBufferPos, int iSize)
    {
        // Rejects a window too small for the count or outside the buffer; every later read is
        // checked against iEndPos, which therefore stays within pbBuffer.
        if (iSize < 4 || iBufferPos < 0 || iBufferPos > pbBuffer.Length || iSize > pbBuffer.Length - iBufferPos)
            return false;

        int iEndPos = iBufferPos + iSize;

        // IE Element Number
        int iCount = (pbBuffer[iBufferPos] << 24) + (pbBuffer[iBufferPos + 1] << 16) + (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
        iBufferPos += 4;

        // A top count byte of 0x80 or more makes the sum negative.
        if (iCount < 0)
            return false;

        // Every element carries at least its 4 byte size.
        if (iCount > (iEndPos - iBufferPos) / 4)
            return false;

        // Trims the pool to the larger of iCount and 100, so up to 100 decoded objects are kept
        // for reuse. Example: 150 pooled and iCount 10 leave 100.
        while(InnerList.Count > iCount && InnerList.Count > 100)
        {
            InnerList[InnerList.Count - 1].Clear();
            InnerList.RemoveAt(InnerList.Count - 1);
        }

        // Each element is a 4-byte big-endian size followed by that many bytes of CIE encoding.
        for (int i = 0; i < iCount; i++)
        {
            if (iEndPos - iBufferPos < 4)
                return false;

            int iIESize = (pbBuffer[iBufferPos] << 24) + (pbBuffer[iBufferPos + 1] << 16) + (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
            iBufferPos += 4;

            if (iIESize < 0)
                return false;

            // Keeps each element inside what remains of the array's window.
            if (iIESize > iEndPos - iBufferPos)
                return false;

            // Reuses the pooled object at this position when one exists, otherwise creates and
            // pools a new one.
            if (InnerList.Count <= i)
            {
                InnerList.Add(new T());
            }

                IIE j = InnerList[i];
            if (!j.Decode(ref pbBuffer, ref iBufferPos, iIESize))
                return false;

            // I don't think this is the correct location but we have no IE size for the entire IE
            if (InnerList[i] != null)
                InnerList[i].Present = true;
                
            // Decoded elements are appended after whatever the visible list already held, and are
            // the same objects as in InnerList.
            base.Add(InnerList[i]);
        }
        return true;
    }

    //------------------------------------------------------------------------------------------------------
    public void ToString(ref StringBuilder sb)
    {
        // An empty array prints nothing.
        if (!Present) return;

        sb.Append("\r\n" + ToStringIndenter1.Indent);
        sb.Append(Name);

        // Elements print one level deeper than the array name, each labelled with its position in
        // the list.
        ToStringIndenter1.Push();

        int i = 0;
        foreach (T @object in this)
        {
            IToStringable s = (IToStringable)@object;
            // Printing forces each element's Present to true, because CIE.ToString prints nothing
            // for an absent IE.
            if (@object != null)
            {
                ((CIE)@object).Present = true;
                ((CIE)@object).ToString(ref sb, i);
            }

            i++;
        }

        ToStringIndenter1.Pop();
    }

    //------------------------------------------------------------------------------------------------------
    public void Clear()
    {
        // Each element is cleared before removal, so objects also held in InnerList come back
        // blank.
        foreach (T e in this)
            e.Clear();

        // Must clear the underlying List as well, because in the case of CIEArrays, the presence of an element in this list
        // means the IE is there, even if the IE says it isn't.
        base.Clear();
    }
}


/// <summary>
/// One static indent level shared by every ToString call in the process; each Push must be matched
/// by a Pop of the same amount.
/// </summary>
internal static class ToStringIndenter1
{
    private static int _Level;

    public static void Push()
    {
        Push(2);
    }

    /// <summary>
    /// Push() adds 2; from level 0 an array name prints at 0, its element header at 2 and that
    /// element's members at 4.
    /// </summary>
    public static void Push(int Count) => _Level += Count;

    public static void Pop()
    {
        Pop(2);
    }

    /// <summary>
    /// Popping below zero makes Indent throw, because new string rejects a negative count.
    /// </summary>
    public static void Pop(int Count) => _Level -= Count;

    /// <summary>
    /// A new string of _Level spaces is built on every call.
    /// </summary>
    public static string Indent => new string(' ', _Level);

    public static int Level => _Level;
}
