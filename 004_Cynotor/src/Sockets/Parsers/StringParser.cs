/*
 * Turns a byte stream into strings split on a terminator. Bytes are decoded as ASCII or as UTF-16
 * little-endian, then joined with text left over from earlier calls. Each complete piece is raised
 * through StringReceived, and a trailing piece without a terminator stays in _builder for the next
 * Parse.
 */
using System;
using System.Text;

namespace Cynotor.Sockets.Parsers
{
    public class StringResult : EventArgs
    {
        private string decodedString = null;

        public string sResult
        {
            set { decodedString = value; }
            get { return decodedString; }
        }
    }    

    public class StringParser
    {
        public event EventHandler<StringResult> StringReceived = null;

        
        private StringBuilder _builder = new StringBuilder();
        private string _sTermination;
        private bool _bRemoveTermination;
        private bool _bUnicode;
        /// <summary>
        /// A Decoder keeps incomplete byte sequences between calls, so an odd byte at the end of
        /// one chunk pairs with the next chunk; the ASCII path has no such carry-over.
        /// </summary>
        private Decoder _unicodeDecoder = Encoding.Unicode.GetDecoder();

        /// <summary>
        /// Defaults to CRLF lines, with the terminator stripped and ASCII decoding.
        /// </summary>
        public StringParser()
        {
            _sTermination = "\r\n";
            _bRemoveTermination = true;
            _bUnicode = false;
        }

        public StringParser(string sTerminationString, bool bRemoveTermination, bool bIsUnicode)
        {
            _sTermination = sTerminationString;
            _bRemoveTermination = bRemoveTermination;
            _bUnicode = bIsUnicode;
        }

        /// <summary>
        /// Reads the first iSize bytes of buf. For example, with CRLF, "ab\r\ncd" raises "ab" and
        /// keeps "cd", and a following "e\r\n" then raises "cde".
        /// </summary>
        public void Parse(byte[] buf, int iSize)
        {          
            string data;

            if (_bUnicode == true)
            {
                char[] chars = new char[_unicodeDecoder.GetCharCount(buf, 0, iSize)];
                int charCount = _unicodeDecoder.GetChars(buf, 0, iSize, chars, 0);
                data = new string(chars, 0, charCount);
            }
            else
            {
                data = Encoding.ASCII.GetString(buf, 0, iSize);
            }
          
            // The leftover text moves into data and the builder is emptied, so _builder holds only
            // unfinished text between calls.
            data = _builder.ToString() + data;
            _builder.Length = 0;

            int bufIndex = data.IndexOf(_sTermination);

            if (bufIndex == -1)
            {
                _builder.Append(data);
            }
            else
            {
                // One StringResult instance serves every string raised in this call, so handlers
                // should read sResult rather than keep the args.
                StringResult args = new StringResult();
                int oldBufIndex = 0;
                do
                {
                    if (bufIndex == -1)
                    {
                        // No packets, just add it
                        if (oldBufIndex == data.Length)
                        {
                            // Clean buffer
                            _builder.Length = 0;
                        }
                        else
                        {
                            _builder.Append(data.Substring(oldBufIndex, data.Length - oldBufIndex));
                        }
                        break;
                    }
                    else
                    {
                        if (_bRemoveTermination == true)
                        {                            
                            _builder.Append(data.Substring(oldBufIndex, bufIndex - oldBufIndex));
                        }
                        else
                        {                            
                            // When the terminator is kept, each string ends with it, for example
                            // "ab\r\n".
                            _builder.Append(data.Substring(oldBufIndex, bufIndex + _sTermination.Length - oldBufIndex));
                        }

                        // The next search starts after the terminator. When the text ends exactly
                        // on a terminator, oldBufIndex equals data.Length and the loop ends with
                        // nothing carried over.
                        oldBufIndex = bufIndex + _sTermination.Length;
                        
                        args.sResult = _builder.ToString();

                        _builder.Length = 0;                        

                        if (StringReceived != null)
                        {
                            StringReceived(this, args);
                        }
                    }

                    bufIndex = data.IndexOf(_sTermination, oldBufIndex);
                }
                while (oldBufIndex < data.Length);
            }
        }
    }
}
