/*
 * Runs one mapping pass, giving RunMapper the path of the running executable.
 */
using System;

namespace DICOMMapper
{
    class Program
    {
        static void Main(string[] args)
        {
            DICOMMapperLib.DICOMMapping mapping = new DICOMMapperLib.DICOMMapping();
            mapping.RunMapper(Environment.GetCommandLineArgs()[0]);
        }
    }
}
