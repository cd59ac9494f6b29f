/*
 * Exception that carries a numeric status code and a position with its message; HL7Message.Read
 * raises it with StatusCode values and position 0.
 */
using System;

namespace HL7Library
{
    public class ReadException : System.ApplicationException
    {
        private int _code;
        private int _pos;

        public ReadException(string desc, int code, int pos)
            : base(desc)
        {
            _code = code;
            _pos = pos;
        }

        public int Code
        {
            get
            {
                return _code;
            }
        }

        public int Pos
        {
            get
            {
                return _pos;
            }
        }
    }
}
