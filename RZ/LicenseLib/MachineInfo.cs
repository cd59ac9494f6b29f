using System;
using System.Management;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace RZ.LicenseLib {
	public class MachineInfo {
		static public string GetVolumeSerial(string strDriveLetter) {
			if ( strDriveLetter == "" || strDriveLetter == null )
				strDriveLetter = "C";
			ManagementObject disk = new ManagementObject(
				"win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"" );
			disk.Get();
			return disk["VolumeSerialNumber"].ToString();
		}

		static public string GetMACAddress()
		{
			//Create an object of the desired class and get the wmi
			//collection for this particular class
			ManagementClass objMC   = new
				ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection objMOC = objMC.GetInstances();
			string MACAddress=String.Empty;
			//Iterate through the collection using enumerators
			foreach(ManagementObject objMO in objMOC)
			{
                //As there can be multiple installed adapters
                //it is ness check if the IPEnabled is set
                //we need enabled adapters
                if (MACAddress == string.Empty)
                    if((bool)objMO["IPEnabled"])
                    MACAddress=objMO["MacAddress"].ToString();
                objMO.Dispose();
			}
			MACAddress = MACAddress.Replace(":", "");
			return MACAddress;
		}
		
		static public string GetCPUId()
		{
            try
            {
                string CPUInfo = string.Empty;
                string temp = string.Empty;
                ManagementClass oMgmt = new ManagementClass("Win32_Processor");
                foreach (ManagementObject objMO in oMgmt.GetInstances())
                {
                    if (CPUInfo == string.Empty)
                    {
                        //Get only the first CPU's ID
                        CPUInfo = objMO.Properties["ProcessorId"].Value.ToString();
                    }
                }
                return CPUInfo;
            }catch (Exception)
            {
                return "12345";
            }
		}
	}
}
