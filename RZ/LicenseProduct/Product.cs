using RZ.LicenseLib;

namespace RZ.LicenseProduct
{
	public class Product
	{
		public const string PRODUCT_CODE = "ZiKiT2020";
		public const string PRODUCT_COMPONENT_CODE = "HL7Service";
		public const int TRIAL_PERIOD_DAYS = 30; 
		public const int TRIAL_PERIOD_RUNS = -1; /* -1 means unlimited */		
		public const string REGISTRY_PATH_MAIN = @"HKEY_LOCAL_MACHINE\SOFTWARE\Contoso\HL7KitPro\";
		public const string REGISTRY_PATH_OTHER = @"HKEY_LOCAL_MACHINE\SOFTWARE\Contoso\";
		public const string REGISTRY_PREFIX = "MS";
		public const string BOGUS_VALUE = "Ax6583jdo";
		public const string TRIAL_VALUE = "po9023jdY12dd";
		public const string PERM_VALUE = "Pe5h8hhs2q";
		public const string KEY_REGISTRY_SERIAL_NUMBER = "SN";
		public const string KEY_REGISTRY_LICENSE_TYPE = "TYPE";
		public const string KEY_REGISTRY_INSTALL_DATE = "TIME";
		public const string KEY_REGISTRY_TOTAL_RUNS = "RUNS";
		public const string KEY_REGISTRY_TOTAL_RUNS_OTHER = "MSVERIFY";
		public const string KEY_REGISTRY_LICENSE_CSV = "CSV";
		public const string KEY_REGISTRY_LICENSE_ACK = "ACK";
		public const PathToLicense PATH_TO_LICENSE = PathToLicense.EXEFolder;
		public const string PRODUCT_SHORT_NAME = "ZiKiT2020";
        public const string COMPANY_SHORT_NAME = "DALVONEX";

		public Product()
		{

		}
	}
}
