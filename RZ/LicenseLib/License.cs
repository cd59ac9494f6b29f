using System;
using System.Management;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace RZ.LicenseLib {
    public enum PathToLicense
    {
        ProductReg,
        SystemProfile,
        CommonAppData,
        AssemblyFolder,
        EXEFolder,
        Registry
    }
    /// <summary>
    /// Outcome of an activation: License.Activate gives the first two, Register the others when
    /// the activation service refuses or cannot be reached.
    /// </summary>
    public enum ACTIVATION_ERROR_CODES
    {
        ACTIVATED,
        INVALID_SERIAL,
        REFUSED,
        SERVICE_UNAVAILABLE
    }
	/// <summary>
	/// license representation
	/// </summary>
	public sealed class License {

		#region Constants ===================
		public const string LICENSE_TYPE_ACTIVATED = "ACTIVATED";
		public const string LICENSE_TYPE_TRIAL = "TRIAL";
		public const string LICENSE_TYPE_EXPIRED = "EXPIRED";
		public const string TRIAL_EVALUATE = "EVALUATE";
		public const string TRIAL_ACTIVATE = "ACTIVATE";
		public const string DAYS_REMAINING = "You may continue to evaluate this software without activation. Your evaluation period will continue for {0} days.";
		public const string RUNS_REMAINING = "You may continue to evaluate this software without activation. Your evaluation period will continue for {0} runs.";
		#endregion ==========================

		#region Instance vars

		string _product;
		string _serial;
		string _email;
		string _harddisk;
		string _nic;
		string _processor;
        
        string _csv;
		string _ack;

        
        DateTime _expDate;
		bool _hb;
	    public string _PCHash;
	    public string _LicHash;
        public bool LicenseFileExists;
		#endregion

        public License()
		{
			_product = RZ.LicenseProduct.Product.PRODUCT_CODE;
			_harddisk = RZ.LicenseLib.MachineInfo.GetVolumeSerial("C");
			_nic = "MACAddress";
			_processor = RZ.LicenseLib.MachineInfo.GetCPUId();
            _expDate = DateTime.MinValue;
			_hb = true;
			GetReg();
		}

	
		#region Instance properties
		public string SerialNo {
			get { return _serial; }
		}

		public string EMailAddress {
			get { return _email; }
		}

		public string RegistrationCode {
			get { return _csv; }
		}

		public string ActivationCode {
			get { return _ack; }
		}

		public DateTime ExpirationDate 
		{
			get { return _expDate; }
		}

		#endregion 
        public void SetReg()
        {
            string licPath = "";
            string[] assemName = RZ.LicenseProduct.Product.REGISTRY_PATH_MAIN.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            licPath = AppDomain.CurrentDomain.BaseDirectory;

            licPath = licPath + assemName[assemName.Length - 1] + ".Lic";
            try
            {
                TextWriter tw = new StreamWriter(licPath);
                tw.WriteLine(_csv);
                if (_ack != null)
                    tw.WriteLine(_ack);
                tw.Close();
            }
            catch (Exception) { }
        }

		private void GetReg() 
		{
            string licPath = "";
            string[] assemName = RZ.LicenseProduct.Product.REGISTRY_PATH_MAIN.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            licPath = AppDomain.CurrentDomain.BaseDirectory + assemName[assemName.Length - 1];
            licPath += ".Lic";
            if (!File.Exists(licPath))
            {
                LicenseFileExists = false;
                return;
            }
            try
            {
                LicenseFileExists = true;
                TextReader tr = new StreamReader(licPath);
                _csv = tr.ReadLine();
                if (_csv != null)
                    DecodeCSV(_csv);
                if (tr.Peek() != -1)
                    _ack = tr.ReadLine();
                tr.Close();
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("ContosoHL7Pro", ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
		}

		private bool ValidateHash(string aHash) 
		{
            if (aHash != null)
            {
                char[] seps = { ':' };
                string[] errCode = aHash.Split(seps);
                if (errCode.Length > 1)   // whether errorCode is trunc when on older version
                    _expDate = DateTime.FromBinary(long.Parse(errCode[1]));
                if (errCode.Length > 2)
                    _hb = false;
                _LicHash = errCode[0];
                string t;
                HashSN(out t);
                string[] ss = t.Split(seps);
                _PCHash = ss[0];
                return (t == aHash);
            }
            else
                return false;
		}

		private void HashSN(out string aRetHash)
		{
			string strTarget;
            string strRet = "";
            strTarget = _product +
                _serial +
                _email +
                (_hb ? _harddisk + _nic + _processor : "") +
                (_expDate > DateTime.MinValue ? _expDate.ToBinary().ToString("+{0:X}") : "");
            byte[] buffer;
			string strHash, strRetHash;
			buffer = System.Text.Encoding.ASCII.GetBytes( strTarget);
			SHA1Managed crypto = new SHA1Managed();
			byte[] hash = crypto.ComputeHash(buffer);
			for(int x=0; x< hash.Length; x++)
				strRet += string.Format("{0:x2}",hash[x]);
			strHash = strRet.Substring(0,12);
            aRetHash = _hb ? strHash.ToUpper() + (_expDate > DateTime.MinValue ? ":" + _expDate.ToBinary().ToString() : "") :
                strHash.ToUpper() + ":" + _expDate.ToBinary().ToString() + ":A";
		}

		private void DecodeCSV(string strCSVin)
		{
			string strEncoded;
			string strKey;
			byte[] acBuf;
			string strDecoded;
			string req; 
			req = "SN=";
			_serial = strCSVin.Substring(strCSVin.IndexOf(req)+req.Length, strCSVin.IndexOf(",", strCSVin.IndexOf(req))- strCSVin.IndexOf(req) - req.Length);
			req = "EMAIL=";
			_email = strCSVin.Substring(strCSVin.IndexOf(req)+req.Length, strCSVin.IndexOf(",", strCSVin.IndexOf(req))- strCSVin.IndexOf(req)-req.Length);
			req = "REGCODE=";
			strEncoded = strCSVin.Substring(strCSVin.IndexOf(req)+req.Length); //RegCode= value
			acBuf = new byte[strEncoded.Length/2];
			for(int i=0; i < strEncoded.Length - 1; i +=2)
				acBuf[i/2] = byte.Parse(strEncoded.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			strDecoded = new String(Encoding.ASCII.GetChars(acBuf));
			req = "PRODUCT=";
			strKey = strDecoded.Substring(strDecoded.IndexOf(req)+req.Length, strDecoded.IndexOf(",", strDecoded.IndexOf(req))- strDecoded.IndexOf(req)-req.Length);
			req = "HDSN=";
			strKey = strDecoded.Substring(strDecoded.IndexOf(req)+req.Length, strDecoded.IndexOf(",", strDecoded.IndexOf(req))- strDecoded.IndexOf(req)-req.Length);
			req = "NIC=";
			strKey = strDecoded.Substring(strDecoded.IndexOf(req)+req.Length, strDecoded.IndexOf(",", strDecoded.IndexOf(req))- strDecoded.IndexOf(req)-req.Length);
			_nic = strKey;
			req = "CPUID=";
			strKey = strDecoded.Substring(strDecoded.IndexOf(req)+req.Length, strDecoded.IndexOf(",", strDecoded.IndexOf(req))- strDecoded.IndexOf(req)-req.Length);
            DateTime expDate = DateTime.Now;
            req = "EXP=";
            if (strDecoded.IndexOf(req) >= 0)
            {
                strKey = strDecoded.Substring(strDecoded.IndexOf(req) + req.Length, strDecoded.IndexOf(",", strDecoded.IndexOf(req)) - strDecoded.IndexOf(req) - req.Length);
                bool validDate = false;
                if (strKey.Length > 0)
                    validDate = DateTime.TryParse(strKey, out expDate);
                if (validDate)
                    _expDate = expDate;
            }
            req = "MSVERIFY=";
            strKey = strDecoded.Substring(strDecoded.IndexOf(req) + req.Length);
		}

		private string EncodeCSV()
		{
			string strRet;
			byte[] acBuf;
            strRet = string.Format("PRODUCT={0},HDSN={1},NIC={2},CPUID={3},MSVERIFY={4}",
                _product,
                _harddisk,
                _nic,
                _processor,
                "Contoso");

			acBuf = System.Text.ASCIIEncoding.ASCII.GetBytes(strRet);
			strRet = string.Empty ;
			for(int i = 0; i < acBuf.Length; i++)
				strRet += string.Format("{0:x2}",acBuf[i]); 
			return strRet.ToUpper();
		}

		public string EncodeCSV(string serialNo, string eMailAddr)
		{
			_serial = serialNo;
			_email = eMailAddr;
            _csv = string.Format("SN={0},EMAIL={1},REGCODE={2}", serialNo, eMailAddr, EncodeCSV());
			SetReg();
			return _csv;
		}

		public ACTIVATION_ERROR_CODES Activate(string phActvnCode) 
		{
			if ( ValidateHash( phActvnCode.ToUpper()) )
			{
				_ack = phActvnCode;
				SetReg();
				return ACTIVATION_ERROR_CODES.ACTIVATED;
			}
			else 
				return ACTIVATION_ERROR_CODES.INVALID_SERIAL;
		}

		public bool Check()
		{
			return ValidateHash(_ack) && (_expDate == DateTime.MinValue || _expDate > DateTime.Now);
		}

		//Create the key pre text
		private static string CreateKeyPrefix(int product, string name, int features, long tm, string pass="")
		{
			string str = product.ToString() + name + (pass.Length == 5? pass : "Android");
			if (features > 0)
				str += features;

			//Time checksum check - error check for timestamps
			if (tm > 0)
			{
				long curTicks = System.Convert.ToInt64((System.DateTime.Now - new DateTime(1970,1,1,0,0,0,0)).TotalSeconds);	
				str += tm > curTicks ? "X" : "Y";	//two char of header, simple way to check
				str += "        ";
				//make hex and remove the first (0)s
				string t1 = tm.ToString("x16").Substring(8,8);
				str += Regex.Replace(t1,@"\b0+", m => "".PadLeft(m.Value.Length, ' '));
			}
			return str;
		}

        //Create the md5 for the key body, enter this date into the keygen and get the key out
		private static string HashKey(string text)
		{	//Transform key text into md5 hash
			using (MD5 hash = MD5.Create())
			{
				hash.Initialize();
				byte[] data = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text.Replace("\r\n", "").Replace("\n", "")));
				System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
				for (int i = 0; i < data.Length; i++)
					sBuilder.Append(data[i].ToString("x2"));

				return sBuilder.ToString();
			}
		}

	}
}
