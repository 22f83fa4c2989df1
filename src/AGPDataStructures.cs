/*
 * Describes a database connection as a serializable set of properties, and AGPLinkDatabase
 * inherits all of them unchanged. Most setters turn null into an empty string and set the global
 * AGPVars.IsDirty flag, so any assignment marks the project as changed, including one
 * XmlSerializer makes while loading. Persisted values are written as XML attributes, and
 * DBLoadSchema and DBSeq are kept out of both XML and JSON. Key and DBUseServerMapPath_Serialized
 * are alternative views of other properties, and setting DBName also recomputes DBVar.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace EW
{
	/// <summary>
	/// AGPDatabase_base
	/// </summary>
	[Serializable]
	public class AGPDatabase_base
	{
		private bool _DBLoadSchema = false;
		/// <summary>
		/// This is a runtime flag only: it is excluded from JSON, XML and COM, and its setter
		/// leaves IsDirty untouched.
		/// </summary>
		[ComVisibleAttribute(false), JsonIgnore, XmlIgnore ]
		public bool DBLoadSchema { 
			get {
				return _DBLoadSchema;
			}
			set {
				_DBLoadSchema = value;
			}
		}

		/// <summary>
		/// The sequence number is not persisted, and changing it does not mark the project dirty.
		/// </summary>
		[JsonIgnore, XmlIgnore]
		public int DBSeq { get; set; }

		private string _DBID = string.Empty;
		[XmlAttribute("DBID")]
		public string DBID { 
			get {
				return _DBID;
			}
			set {
				// The dirty flag is set even when the new value equals the old one, a pattern
				// every string setter below repeats.
				AGPVars.IsDirty = true;
				_DBID = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		private string _DBName = string.Empty;
		[XmlAttribute("DBName")]
		public string DBName { 
			get {
				return _DBName;
			}
			set {
				AGPVars.IsDirty = true;
				_DBName = string.IsNullOrEmpty(value) ? string.Empty : value;
				// DBVar is built from the name minus its last extension and passed through
				// AGPVars.strfieldName. For example, "sales.mdb" gives "sales" and "a.b.c" gives
				// "a.b"; a name without a dot is used whole.
				string fn = _DBName;
				if (fn.LastIndexOf(".") >= 0) // xxx.xxx
					fn = fn.Substring(0, fn.LastIndexOf("."));
				DBVar = AGPVars.strfieldName(fn, "");
			}
		}

		/// <summary>
		/// Key is an alias for DBID and is kept out of serialization; assigning it goes through
		/// DBID's setter, so it also marks the project dirty.
		/// </summary>
		[JsonIgnore, XmlIgnore]
		public string Key { 
			get {
				return this.DBID;
			} 
			set {
				this.DBID = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		/// <summary>
		/// DBVar is not written to XML, and deserializing DBName regenerates it through that
		/// setter.
		/// </summary>
		[XmlIgnore]
		public string DBVar { get; set; }

		private string _DBType = string.Empty;
		[XmlAttribute("DBType")]
		public string DBType { 
			get {
				return _DBType;
			}
			set {
				AGPVars.IsDirty = true;
				_DBType = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBPath = string.Empty;
		[XmlAttribute("DBPath")]
		public string DBPath { 
			get {
				return _DBPath;
			}
			set {
				AGPVars.IsDirty = true;
				_DBPath = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		private bool _DBUseServerMapPath = false;
		/// <summary>
		/// The bool itself is hidden from XML and is stored through DBUseServerMapPath_Serialized
		/// instead, while JSON stores the bool directly.
		/// </summary>
		[XmlIgnore]
		public bool DBUseServerMapPath { 
			get {
				return _DBUseServerMapPath;
			}
			set {
				AGPVars.IsDirty = true;
				_DBUseServerMapPath = value;
			}
		}
		[JsonIgnore, XmlAttribute("DBUseServerMapPath")]
		public string DBUseServerMapPath_Serialized {
			// The value is written as "1" or "0". On read, only "1" means true, so any other text,
			// including "true", gives false.
			get { return this.DBUseServerMapPath ? "1" : "0"; }
			set { this.DBUseServerMapPath = value == "1"; }
		}

		private string _DBPhyPath = string.Empty;
		[XmlAttribute("DBPhyPath")]
		public string DBPhyPath { 
			get {
				return _DBPhyPath;
			}
			set {
				AGPVars.IsDirty = true;
				_DBPhyPath = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBSID = string.Empty;
		[XmlAttribute("DBSID")]
		public string DBSID { 
			get {
				return _DBSID;
			}
			set {
				AGPVars.IsDirty = true;
				_DBSID = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBConnectionMethod = string.Empty;
		[XmlAttribute("DBConnectionMethod")]
		public string DBConnectionMethod { 
			get {
				return _DBConnectionMethod;
			}
			set {
				AGPVars.IsDirty = true;
				_DBConnectionMethod = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBURL = string.Empty;
		[XmlAttribute("DBURL")]
		public string DBURL { 
			get {
				return _DBURL;
			}
			set {
				AGPVars.IsDirty = true;
				_DBURL = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBHost = string.Empty;
		[XmlAttribute("DBHost")]
		public string DBHost { 
			get {
				return _DBHost;
			}
			set {
				AGPVars.IsDirty = true;
				_DBHost = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBPort = string.Empty;
		[XmlAttribute("DBPort")]
		public string DBPort { 
			get {
				return _DBPort;
			}
			set {
				AGPVars.IsDirty = true;
				_DBPort = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBEncoding = string.Empty;
		[XmlAttribute("DBEncoding")]
		public string DBEncoding { 
			get {
				return _DBEncoding;
			}
			set {
				AGPVars.IsDirty = true;
				_DBEncoding = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBUID = string.Empty;
		[XmlAttribute("DBUID")]
		public string DBUID { 
			get {
				return _DBUID;
			}
			set {
				AGPVars.IsDirty = true;
				_DBUID = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBPwd = string.Empty;
		[XmlAttribute("DBPwd")]
		public string DBPwd { 
			get {
				return _DBPwd;
			}
			set {
				AGPVars.IsDirty = true;
				_DBPwd = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBQuoteS = string.Empty;
		[XmlAttribute("DBQuoteS")]
		public string DBQuoteS { 
			get {
				return _DBQuoteS;
			}
			set {
				AGPVars.IsDirty = true;
				_DBQuoteS = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBQuoteE = string.Empty;
		[XmlAttribute("DBQuoteE")]
		public string DBQuoteE { 
			get {
				return _DBQuoteE;
			}
			set {
				AGPVars.IsDirty = true;
				_DBQuoteE = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBConnstr = string.Empty;
		[XmlAttribute("DBConnstr")]
		public string DBConnstr { 
			get {
				return _DBConnstr;
			}
			set {
				AGPVars.IsDirty = true;
				_DBConnstr = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBADOVer = string.Empty;
		[XmlAttribute("DBADOVer")]
		public string DBADOVer { 
			get {
				return _DBADOVer;
			}
			set {
				AGPVars.IsDirty = true;
				_DBADOVer = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBDBMSName = string.Empty;
		[XmlAttribute("DBDBMSName")]
		public string DBDBMSName { 
			get {
				return _DBDBMSName;
			}
			set {
				AGPVars.IsDirty = true;
				_DBDBMSName = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBDBMSVer = string.Empty;
		[XmlAttribute("DBDBMSVer")]
		public string DBDBMSVer { 
			get {
				return _DBDBMSVer;
			}
			set {
				AGPVars.IsDirty = true;
				_DBDBMSVer = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBOLEDBVer = string.Empty;
		[XmlAttribute("DBOLEDBVer")]
		public string DBOLEDBVer { 
			get {
				return _DBOLEDBVer;
			}
			set {
				AGPVars.IsDirty = true;
				_DBOLEDBVer = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBProviderName = string.Empty;
		[XmlAttribute("DBProviderName")]
		public string DBProviderName { 
			get {
				return _DBProviderName;
			}
			set {
				AGPVars.IsDirty = true;
				_DBProviderName = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBProviderVer = string.Empty;
		[XmlAttribute("DBProviderVer")]
		public string DBProviderVer { 
			get {
				return _DBProviderVer;
			}
			set {
				AGPVars.IsDirty = true;
				_DBProviderVer = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DBSchema = string.Empty;
		[XmlAttribute("DBSchema")]
		public string DBSchema { 
			get {
				return _DBSchema;
			}
			set {
				AGPVars.IsDirty = true;
				_DBSchema = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
	}

	/// <summary>
	/// AGPLinkDatabase
	/// </summary>
	[Serializable]
	public class AGPLinkDatabase : AGPDatabase_base
	{
	}
}
