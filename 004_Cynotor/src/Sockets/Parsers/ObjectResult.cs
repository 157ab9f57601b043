/*
 * Holds the outcome of decoding one object: the object itself in oResult, or the exception raised
 * while decoding in DecodeException. Both start as null.
 */
using System;

namespace Cynotor.Sockets.Parsers
{
    public class ObjectResult : EventArgs
    {              
        public object oResult
        {
            set { decodedObject = value; }
            get { return decodedObject; }
        }

        public Exception DecodeException
        {
            set { exception = value; }
            get { return exception; }
        }

        public ObjectResult()
        {
            decodedObject = null;
            exception = null;
        }

        private object decodedObject = null;                
        private Exception exception = null;        
    }    
}
