using System;

namespace DICOMMapper
{
    class Program
    {
        static void Main(string[] args)
        {
            DICOMMapperLib.DICOMMapping d = new DICOMMapperLib.DICOMMapping();
            // Passes the path of the running executable; RunMapper reads its configuration file
            // from the same folder.
            d.RunMapper(Environment.GetCommandLineArgs()[0]);
        }
    }
}
