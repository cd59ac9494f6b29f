/*
 * Holds a fixed set of options for handling received messages: whether and where to save them, in
 * HL7, XML or second XML form, whether to run an external program with HL7 or XML parameters, and
 * an optional alternative response. Every value is set once in the constructor and exposed only
 * through read-only properties. The constructor also builds an HL7MSG.XMessage from the version
 * folder, version, segment separator and encoding flag, so any exception from it escapes
 * construction.
 */
namespace HL7Receiver
{
	public class ProcessConfiguration
	{

		private string		_FilesFolder;
		private bool		_saveMess;
		private bool		_saveAsHL7;
		private bool		_saveAsXml;
		private bool		_saveAsXmlV2;
		private string		_ExePath;
		private bool		_runEXE;
		private bool		_HL7Param;
		private bool        _XmlParam;
		private bool		_XmlParamV2;
		private bool		_AltRespMess;
		private byte[]		_AltRespMessBuffer;
		private bool		_IsUTF8;
		private HL7MSG.XMessage _xMess;


		public string FilesFolder{ get{return _FilesFolder; }}
		public bool SaveMess{ get{ return _saveMess; }}
		public bool SaveAsHL7{ get{ return _saveAsHL7; }}
		public bool SaveAsXml{ get{ return _saveAsXml; }}
		public bool SaveAsXmlV2{ get{ return _saveAsXmlV2; }}
		public string ExePath{ get{ return _ExePath; }}
		public bool RunEXE{ get{ return _runEXE; }}
		public bool HL7Param{ get{ return _HL7Param; }}
		public bool XmlParam{ get{ return _XmlParam; }}
		public bool XmlParamV2{ get{ return _XmlParamV2; }}
		public bool SendAlternativeResponseMessage{ get{ return _AltRespMess; }}
		/// <summary>
		/// Returns the same array passed to the constructor, not a copy, so changes by a caller are
		/// seen by every other holder.
		/// </summary>
		public byte[] AlternativeResponseMessageBuffer{ get{ return _AltRespMessBuffer; }}
		public bool IsUTF8{ get{ return _IsUTF8; }}
		public HL7MSG.XMessage XMess{ get{ return _xMess; }}

		public ProcessConfiguration(bool SaveMess, 
									string FilesFolder,
									bool saveAsHL7,
									bool saveAsXml,
									bool RunExe,
									string ExePath, 
									bool HL7Param,
									bool XmlParam,
									bool AltRespMess,
									byte [] AltRespMessBuff,
									bool saveAsXmlV2,
									bool XmlParamV2,
									string PathToVers,
									string MessVers,
									string SegmentSeparator,
									bool isUTF8)
		{
			this._saveMess = SaveMess;
			this._FilesFolder = FilesFolder;
			this._saveAsHL7 = saveAsHL7;
			this._saveAsXml = saveAsXml;
			this._saveAsXmlV2 = saveAsXmlV2;
			this._runEXE = RunExe;
			this._ExePath = ExePath;
			this._HL7Param = HL7Param;
			this._XmlParam = XmlParam;
			this._XmlParamV2 = XmlParamV2;
			this._AltRespMess = AltRespMess;
			this._AltRespMessBuffer = AltRespMessBuff;
			this._IsUTF8 = isUTF8;
			// The type definitions path is the version folder joined with hl7types.xml, so a
			// folder of /opt/hl7 gives /opt/hl7/hl7types.xml.
			this._xMess = new HL7MSG.XMessage (PathToVers, MessVers, System.IO.Path.Combine (PathToVers, "hl7types.xml"), SegmentSeparator, isUTF8);
		}
	}
}
