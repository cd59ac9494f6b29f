// Stand-in for the rzdcxLib DICOM toolkit (a Windows COM library): its application object, whose
// logging the stand-in has nothing to write to (StartLogging does nothing), and its UID maker.
using System;
using System.Linq;
using System.Numerics;

namespace rzdcxLib
{
    public class DCXAPP
    {
        public void StartLogging(string fileName)
        {
        }
    }

    public class DCXUID
    {
        /// <summary>A new globally unique UID under the 2.25 root (a UUID as a decimal number).</summary>
        public string CreateUID(UID_TYPE type)
        {
            return "2.25." + new BigInteger(Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
