// Stand-in for the rzdcxLib DICOM toolkit (a Windows COM library): its application object, whose
// logging the stand-in has nothing to write to (it only keeps the name it is given), and its UID
// maker.
using System;
using System.Linq;
using System.Numerics;

namespace rzdcxLib
{
    public class DCXAPP
    {
        private static string logFile;

        public void StartLogging(string fileName)
        {
            logFile = fileName;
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
