/*
 * Named integer status codes shared by the library, grouped into hex ranges whose names cover
 * structure walking, segment access, memory and loading, segment and message parsing, and field
 * content checks.
 */
namespace HL7Library
{
    public static class StatusCode
    {
        /// <summary>
        /// OK is zero, so a zero code means no error; every other constant here has its own nonzero
        /// value.
        /// </summary>
        public const int OK = 0;

        /// <summary>
        /// The 0x100 range names problems met while walking the expected message structure.
        /// </summary>
        public const int SEG_MISMATCH = 0x101;  /* segment mismatch in msgStruct */
        public const int END_OF_STRUCT = 0x102;
        public const int EMPTY_STRUCT = 0x103;
        public const int EMPTY_SEG_PTR = 0x104;
        public const int ZZZ = 0x105;

        public const int NO_CURRENT_SEG = 0x205;
        public const int BAD_FLDNUM = 0x206;
        public const int MSG_INCOMPLETE = 0x207;
        public const int WIRE_OVERFLOW = 0x208;
        public const int NULL_ARG = 0x209;

        /* 0x1000-0x1017 : memory grab+load errors */

        public const int NO_MEMORY = 0x1001;
        public const int EMPTY_SEG_DEF = 0x1002;
        public const int BAD_DIRECTION = 0x1003;

        /// <summary>
        /// HL7Message.Read throws BAD_MSG_TYPE when the rules define no structure for the event
        /// type.
        /// </summary>
        public const int BAD_SEG_NAME = 0x2001; /* invalid chars used for name */
        public const int SEG_NAME_UNDEFINED = 0x2002; /* not in msgRules file */
        public const int SEG_TOO_LONG = 0x2102;
        public const int SEG_TOO_SHORT = 0x2103;
        public const int BAD_MSG_TYPE = 0x2104;
        public const int BAD_FLD_SEP = 0x2106; /* first 3 cols. of MSH wrong */
        public const int PARSE_NESTING = 0x2107;
        public const int SEG_OUTOF_ORDER = 0x2108;
        /// <summary>
        /// Read reports SEG_MISSING when the rules record an error for the event type, whether or
        /// not a structure was found.
        /// </summary>
        public const int SEG_MISSING = 0x2109;
        public const int TOO_MANY_FIELDS = 0x210A;

        public const int STR_TOO_SHORT = 0x2201;
        public const int STR_TOO_LONG = 0x2202;
        public const int BAD_STR = 0x2203;
        /// <summary>
        /// Codes from 0x3101 up are named for field-level and data-type checks.
        /// </summary>
        public const int FLD_TOO_LONG = 0x3101;
        public const int FLD_TOO_SHORT = 0x3102;
        public const int FLD_MISSING = 0x3103;
        public const int BAD_NUM = 0x3105;
        public const int BAD_STRING = 0x3107;
        public const int BAD_TEXT = 0x3109;
        public const int BAD_DATE = 0x3111;
        public const int BAD_TIME = 0x3113;
        public const int BAD_TSTAMP = 0x3115;
        public const int BAD_PNAME = 0x3117;
        public const int BAD_TELEPH = 0x3119;
        public const int BAD_ID = 0x3121;
        public const int BAD_SI = 0x3123; /* sequence id */
        public const int BAD_CM = 0x3125;

        public const int BAD_TAG = 0x3200;
    }
}
