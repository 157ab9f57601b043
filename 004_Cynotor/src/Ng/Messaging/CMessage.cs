using Hyper.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Base for messages built from information elements. Each public field or property whose type
    /// implements IIE is an element, and is encoded as an 8 byte hash, a 4 byte big-endian length
    /// and then the element bytes.
    /// </summary>
    public class CMessage : IClearable, IToStringable
    {
        /// <summary>
        /// Guarded by a lock in the constructor so each direct subclass registers its type
        /// description provider only once.
        /// </summary>
        private static Dictionary<System.Type, bool> HyperTypeRegisteredDictionary = new Dictionary<System.Type, bool>();
        private FieldInfo[] m_cFieldList;
        private PropertyDescriptor[] m_cPropertyList;
        private Dictionary<long, IIE> m_cDecodeDictionary;
        internal static readonly string IndentStep = "  ";
        /// <summary>
        /// Static and shared, so ToString on two messages at the same time on different threads
        /// will mix their output.
        /// </summary>
        private static System.Text.StringBuilder ToStringBuilder = new System.Text.StringBuilder();
        /// <summary>
        /// Every instance encodes into this one buffer until DisableSharedEncodeBuffer is set, so
        /// EncodedBuffer stays valid only until the next Encode of any message.
        /// </summary>
        private static byte[] s_pbSharedBuffer = new byte[8000];
        private byte[] m_pbBuffer = null;
        private int m_uiEncodedMessageLength = 0;
        /// <summary>
        /// Raw bytes of elements that decode did not handle, hash and length header included, so
        /// they can be written back unchanged on encode.
        /// </summary>
        private List<byte[]> m_lstUnknownIE = new List<byte[]>();

        public CMessage()
        {

            //we need to create a HyperTypeDescriptionProvider for the type of the deriving class
            Type type = GetType();
            // Only types that derive directly from CMessage get a provider; deeper subclasses are
            // not registered here.
            if (type.BaseType == typeof(CMessage))
            {
                lock (HyperTypeRegisteredDictionary)
                {
                    if (!HyperTypeRegisteredDictionary.ContainsKey(type))
                    {
                        HyperTypeRegisteredDictionary.Add(type, true);
                        HyperTypeDescriptionProvider.Add(type);
                    }
                }
            }

            //We do the following at startup in order to speed up further decode/encode operations
            //At startup we create the m_cFieldList with a list of all FieldInfo (sorry for the misnomer) 
            //of the deriving class that has a field of the type IIE
            //At the same time we take the opportunity to create all IEs if they have not been created before
            //Then we do the same for all properties

            int iFieldInfoArrayPosition = 0;

            // Starts at 100 slots and grows by 100 at a time, then is trimmed to the exact count
            // once the scan is done.
            m_cFieldList = new FieldInfo[100];

            // The buffer grows through IncreaseBufferSize by replacing the reference, so after
            // growing the instance holds its own array and no longer the shared one.
            this.m_pbBuffer = s_pbSharedBuffer;

            //Obtain all public fields in the deriving class
            FieldInfo[] cFieldInfoList = GetType().GetFields();
            foreach (FieldInfo cFieldInfo in cFieldInfoList)
            {
                //To conform to 3GPP end 3GPP2 standards in compiled syntax we actually have to use fields
                //We then need to dig out all fields of type IIE and only work with them
                if (typeof(IIE).IsAssignableFrom(cFieldInfo.FieldType))
                {
                    //First lets check if the IE is already created. If not, create it
                    object obj = cFieldInfo.GetValue(this);
                    // Creates any element that is still null, so encode, decode and clear can
                    // assume every listed member is non-null.
                    if (obj == null)
                    {
                        obj = Activator.CreateInstance(cFieldInfo.FieldType);
                        cFieldInfo.SetValue(this, obj);
                    }

                    //Length check
                    if (iFieldInfoArrayPosition >= m_cFieldList.Length)
                    {
                        Array.Resize<FieldInfo>(ref m_cFieldList, m_cFieldList.Length + 100);
                    }

                    m_cFieldList[iFieldInfoArrayPosition++] = cFieldInfo;
                }
            }

            //This time get all properties in the deriving class
            PropertyDescriptorCollection cPropertyInfoList = TypeDescriptor.GetProperties(type);
            m_cPropertyList = new PropertyDescriptor[100];
            int iPropertyInfoArrayPosition = 0;

            foreach (PropertyDescriptor cPropertyInfo in cPropertyInfoList)
            {
                //If the property it is of type IIE is must be one we have a look at
                if (typeof(IIE).IsAssignableFrom(cPropertyInfo.PropertyType))
                {
                    //First lets check if the IE is already created. If not, create it
                    object obj = cPropertyInfo.GetValue(this);
                    if (obj == null)
                    {
                        obj = Activator.CreateInstance(cPropertyInfo.PropertyType);
                        cPropertyInfo.SetValue(this, obj);
                    }

                    if (iPropertyInfoArrayPosition >= m_cPropertyList.Length)
                    {
                        Array.Resize<PropertyDescriptor>(ref m_cPropertyList, m_cPropertyList.Length + 100);
                    }

                    m_cPropertyList[iPropertyInfoArrayPosition++] = cPropertyInfo;
                }
            }

            //Resize the arrays and add capacity to the lookup dictionary
            Array.Resize<FieldInfo>(ref m_cFieldList, iFieldInfoArrayPosition);
            Array.Resize<PropertyDescriptor>(ref m_cPropertyList, iPropertyInfoArrayPosition);
            // Sized for one entry per element. Decode refills it on every call.
            m_cDecodeDictionary = new Dictionary<long, IIE>(iFieldInfoArrayPosition + iPropertyInfoArrayPosition);
        }

        /// <summary>
        /// Copies through the binary form, so only present elements and unknown elements carry
        /// over.
        /// </summary>
        public void Clone(CMessage message)
        {
            message.Encode();
            this.Decode(message.EncodedBuffer, message.EncodedBufferSize);
        }

        /// <summary>
        /// The result is typed as CMessage even though a T is built, so callers must cast it.
        /// </summary>
        public CMessage Clone<T>() where T : CMessage, new()
        {
            this.Encode();

            T cClone = new T();
            cClone.Decode(m_pbBuffer, m_uiEncodedMessageLength);
            return cClone;
        }

        #region IToStringable Members
        public override string ToString()
        {
            ToStringBuilder.Clear();
            ((IToStringable)this).ToString(ref ToStringBuilder);
            return ToStringBuilder.ToString();
        }

       /// <summary>
       /// Fields come first, then properties, then a line for each unknown element, in the same
       /// order used for encoding.
       /// </summary>
       void IToStringable.ToString(ref StringBuilder sb)
        {
            sb.Append(GetType().Name);
            ToStringIndenter1.Push();

            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IToStringable iToStringable = cFieldInfo.GetValue(this) as IToStringable;
                if (iToStringable != null)
                {
                    iToStringable.ToString(ref sb);
                }
            }

            foreach (PropertyDescriptor cPropertyInfo in m_cPropertyList)
            {
                IToStringable iToStringable = cPropertyInfo.GetValue(this) as IToStringable;
                if (iToStringable != null)
                {
                    iToStringable.ToString(ref sb);
                }
            }

            foreach (byte[] cUnknownIE in m_lstUnknownIE)
            {
                sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append("Unknown IE with length " + cUnknownIE.Length);
            }

            ToStringIndenter1.Pop();
        }
        #endregion

        #region IClearable Members
        /// <summary>
        /// Every listed element must implement IClearable, or this throws a null reference
        /// exception.
        /// </summary>
        public void Clear()
        {
            m_lstUnknownIE.Clear();

            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IClearable iClearable = cFieldInfo.GetValue(this) as IClearable;
                iClearable.Clear();
            }

            foreach (PropertyDescriptor cPropertyInfo in m_cPropertyList)
            {
                IClearable iClearable = cPropertyInfo.GetValue(this) as IClearable;
                iClearable.Clear();
            }
        }
        #endregion

        #region Encode
        public void Encode()
        {
            //Lets make sure deriving classes can do what ever 
            //they want before and after encode

            PreEncode();

            PrivateEncode();

            PostEncode();
        }

        public virtual void PreEncode()
        {
        }

        public virtual void PostEncode()
        {
        }

        private void PrivateEncode()
        {
            m_uiEncodedMessageLength = 0;
            int iBufferPosition = 0;
            Encode(ref m_pbBuffer, ref iBufferPosition);
        }

        /// <summary>
        /// Writes at iBufferPos and leaves it just past the last byte. The buffer may be swapped
        /// for a larger one.
        /// </summary>
        internal void Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            int iStartPos = iBufferPos;

            //We first go through all the fields and check if they are of the type IIE and is present and then Encode them
            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IIE iIE = cFieldInfo.GetValue(this) as IIE;

                if (iIE != null)
                {
                    if (iIE.Present)
                    {
                        //8 bytes = hashvalue as 64 bit integer
                        //4 bytes = containing the length of the encoded information element
                        if (aBuffer.Length < (iBufferPos + 8 + 4))
                            IncreaseBufferSize(ref aBuffer);

                        System.Buffer.BlockCopy(iIE.IEHashBytes, 0, aBuffer, iBufferPos, 8);
                        iBufferPos += 8;

                        int iLengthBytePos = iBufferPos;
                        iBufferPos += 4;

                        int iIEStart = iBufferPos;

                        // Encode returns false when the buffer is too small. Writing then restarts
                        // at the element's first byte with a buffer twice the size.
                        while (!iIE.Encode(ref aBuffer, ref iBufferPos))
                        {
                            iBufferPos = iIEStart;
                            IncreaseBufferSize(ref aBuffer);
                        }

                        //calulate the length of the encoded info element
                        int len = iBufferPos - iIEStart;

                        //insert the length on the reserved position
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 0, (byte)(len >> 24));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 1, (byte)((len >> 16) & 0xFF));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 2, (byte)((len >> 8) & 0xFF));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 3, (byte)(len & 0xFF));
                    }
                }
            }

            foreach (PropertyDescriptor cPropertyInfo in m_cPropertyList)
            {
                IIE iIE = cPropertyInfo.GetValue(this) as IIE;

                if (iIE != null)
                {
                    if (iIE.Present)
                    {
                        //8 bytes = hashvalue as 64 bit integer
                        //4 bytes = containing the length of the encoded information element
                        if (aBuffer.Length < (iBufferPos + 8 + 4))
                            IncreaseBufferSize(ref aBuffer);

                        System.Buffer.BlockCopy(iIE.IEHashBytes, 0, aBuffer, iBufferPos, 8);
                        iBufferPos += 8;

                        int iLengthBytePos = iBufferPos;
                        iBufferPos += 4;

                        int iIEStart = iBufferPos;

                        while (!iIE.Encode(ref aBuffer, ref iBufferPos))
                        {
                            iBufferPos = iIEStart;
                            IncreaseBufferSize(ref aBuffer);
                        }

                        //calulate the length of the encoded info element
                        int len = iBufferPos - iIEStart;

                        //insert the length on the reserved position
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 0, (byte)(len >> 24));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 1, (byte)((len >> 16) & 0xFF));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 2, (byte)((len >> 8) & 0xFF));
                        System.Buffer.SetByte(aBuffer, iLengthBytePos + 3, (byte)(len & 0xFF));
                    }
                }
            }

            //Add any unknown information elements
            foreach (byte[] val in m_lstUnknownIE)
            {
                while (aBuffer.Length < (iBufferPos + val.Length))
                    IncreaseBufferSize(ref aBuffer);

                System.Buffer.BlockCopy(val, 0, aBuffer, iBufferPos, val.Length);
                iBufferPos += val.Length;
            }

            //calculate the number of encoded bytes for this message
            m_uiEncodedMessageLength = iBufferPos - iStartPos;
        }
        #endregion

        #region Decode
        public bool Decode(ArraySegment<byte> pBuffer)
        {
            return Decode(pBuffer.Array, (int)pBuffer.Offset, (int)pBuffer.Count);
        }

        public bool Decode(CBinaryField cField)
        {
            if (cField != null)
                return Decode(cField.Value, cField.BufferLength);
            else
                return false;
        }

        public bool Decode(byte[] pbBuffer, int Length)
        {
            return Decode(pbBuffer, 0, Length);
        }
        /// <summary>
        /// PreDecode, decoding and PostDecode run in that order, and a false from any of them makes
        /// the whole call return false.
        /// </summary>
        public bool Decode(byte[] pbBuffer, int offset, int Length)
        {
            if (PreDecode())
            {
                // The third argument is the end position, not the count. Example: offset 10 with
                // length 50 gives an end of 60.
                if (Decode2(ref pbBuffer, ref offset, Length + offset))
                {
                    return PostDecode();
                }
            }
            return false;
        }

        public virtual bool PreDecode()
        {
            return true;
        }

        public virtual bool PostDecode()
        {
            return true;
        }

        /// <summary>
        /// Length here is the end position. An empty input clears the unknown elements and reports
        /// success without clearing the elements themselves.
        /// </summary>
        internal bool Decode2(ref byte[] pbBuffer, ref int offset, int Length)
        {
            if (Length == 0)
            {
                m_lstUnknownIE.Clear();
                m_cDecodeDictionary.Clear();
                return true;
            }



            // Anything shorter than one 12 byte header is rejected.
            if (Length < 12)
                return false;


            m_lstUnknownIE.Clear();
            m_cDecodeDictionary.Clear();
            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IIE _IE = cFieldInfo.GetValue(this) as IIE;
                IClearable cIC = _IE as IClearable;
                if (cIC != null)
                {
                    cIC.Clear();
                }

                // Two members with the same hash make decode fail, because lookups go by hash.
                if (m_cDecodeDictionary.ContainsKey(_IE.IEHashNumber))
                {
                    return false;
                }
                m_cDecodeDictionary.Add(_IE.IEHashNumber, _IE);
            }

            foreach (PropertyDescriptor cPropertyInfo in m_cPropertyList)
            {
                IIE _IE = cPropertyInfo.GetValue(this) as IIE;
                IClearable cIC = _IE as IClearable;
                if (cIC != null)
                {
                    cIC.Clear();
                }

                if (m_cDecodeDictionary.ContainsKey(_IE.IEHashNumber))
                {
                    return false;
                }

                m_cDecodeDictionary.Add(_IE.IEHashNumber, _IE);
            }

            int i = 0;
            // The loop runs only while more than 12 bytes remain, so an element with an empty body
            // in the last 12 bytes is not read.
            while (offset < (Length - 12))
            {
                int iIEStart = offset;

                //read the hash for the upcoming IE
                long lHashValue =
                    ((long)pbBuffer[offset++] << 56) +
                    ((long)pbBuffer[offset++] << 48) +
                    ((long)pbBuffer[offset++] << 40) +
                    ((long)pbBuffer[offset++] << 32) +
                    ((long)pbBuffer[offset++] << 24) +
                    ((long)pbBuffer[offset++] << 16) +
                    ((long)pbBuffer[offset++] << 8) +
                    ((long)pbBuffer[offset++]);

                int length = (pbBuffer[offset] << 24) +
                              (pbBuffer[offset +1 ] << 16) +
                              (pbBuffer[offset + 2] << 8) +
                              (pbBuffer[offset + 3]);
                offset += 4;

                //Safety check to protect from wrongly long lengths (in long, so a length near the int maximum can't wrap)
                if (((long)offset + length) > Length)
                {
                    return false;
                }

                //Safety check to protect from negative length
                if (length < 0)
                {
                    return false;
                }

                bool bHandled = false;

                //We look in the lookup Dictionary to find a match
                // atomatically without necessary recurring to the reflection API
                IIE _IE;
                // Each hash is removed once it has been decoded, so a repeated element ends up
                // with the unknown elements.
                if (m_cDecodeDictionary.TryGetValue(lHashValue, out _IE))
                {
                    CIE varIE = (_IE as CIE);
                    if (varIE != null)
                        varIE.CreateFieldsIfNotYetCreated();

                    if (_IE.Decode(ref pbBuffer, ref offset, length))
                    {
                        bHandled = true;
                    }

                    if (varIE != null)
                    {
                        varIE.Present = true;
                    }

                    m_cDecodeDictionary.Remove(lHashValue);
                }

                //If decode was not hanled we need to store it away
                if (!bHandled)
                {
                    offset = iIEStart + 8 + 4 + length;

                    System.Diagnostics.Debug.WriteLine("Unknown IE with hash {2} on position {1} with length {0} was skipped in decode function.", length, i, lHashValue);
                    byte[] aIEBuffer = new byte[offset - iIEStart];
                    System.Buffer.BlockCopy(pbBuffer, iIEStart, aIEBuffer, 0, aIEBuffer.Length);
                    m_lstUnknownIE.Add(aIEBuffer);
                }

                ++i;
            }
            return true;
        }
        #endregion

        public byte[] EncodedBuffer { get { return m_pbBuffer; } }
        public int EncodedBufferSize { get { return m_uiEncodedMessageLength; } }

        public bool DisableSharedEncodeBuffer
        {
            set
            {
                m_pbBuffer = new byte[8000];
            }
        }

        /// <summary>
        /// Doubles the capacity. Example: 8000 becomes 16000.
        /// </summary>
        protected internal void IncreaseBufferSize(ref byte[] aBuffer)
        {
            int iLength = aBuffer.Length;
            Array.Resize<byte>(ref aBuffer, iLength * 2);
        }
    }
}
