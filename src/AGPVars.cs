using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace EW
{
    /// <summary>
    /// Menu API
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    public class AGPMenus
    {
        /// <summary>
        /// Add a Menu
        /// </summary>
        /// <param name="MenuId">Menu ID (-1 for auto serial ID)</param>
        /// <param name="MenuText">Menu text</param>
        /// <param name="MenuParentId">Parent menu ID (-1 for as root menu item, -2 for invisible menu)</param>
        /// <param name="MenuGroup">Menu group / URL menu</param>
        /// <param name="MenuSource">Source table (e.g. "Table1", "Table2", for URL menu only)</param>
        /// <param name="MenuExtUrl">URL (required if it is a URL Menu, url is in encrypted form)</param>
        /// <param name="MenuAnonymous">Allow anonymous users (0, 1, 2 or 3)</param>
        /// <param name="MenuSecurity">Allowed user roles separated by ";" (e.g.1;2;3;-2) (-2: anonymous, -1: logged in user</param>
        /// <param name="MenuUrl">Custom menu URL like "login.php"</param>
        /// <param name="MenuType">Menu Type ("LI", "LE","TABLE", "URL", "HTML", "DASHBOARD")</param>
        /// <param name="MenuCustomUrl">Use default menu URL?</param>
        /// <param name="MenuLevel">Menu indent level (0 for root, max=9)</param>
        /// <param name="MenuShow">Show this menu?</param>
        /// <param name="MenuDisplayOrder">After which display order (-1 if insert as top)</param>
        public bool AddMenu(int MenuId = -1, string MenuText = "", int MenuParentId = -1, bool MenuGroup = false, string MenuSource = "", string MenuExtUrl = "", int MenuAnonymous = 0, string MenuSecurity = "", string MenuUrl = "", string MenuType = "", bool MenuCustomUrl = false, int MenuLevel = 0, bool MenuShow = true, int MenuDisplayOrder = -1)
        {
            // Every menu call forwards to AGPVars.PROJ, so a project must be loaded first. The
            // defaults make a root item (-1 parent) with an automatic ID, placed at the top (-1
            // display order).
            return AGPVars.PROJ.AddMenu(MenuId, MenuText, MenuParentId, MenuGroup, MenuSource, MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuType, MenuCustomUrl, MenuLevel, MenuShow, MenuDisplayOrder);
        }

        /// <summary>
        /// Change a Menu
        /// </summary>
        /// <param name="MenuId">Menu ID</param>
        /// <param name="MenuText">Menu text</param>
        /// <param name="MenuParentId">Parent menu ID (-1 for no parent)</param>
        /// <param name="MenuGroup">Menu group / URL menu</param>
        /// <param name="MenuSource">Source table (e.g. "Table1", "Table2", for URL menu only)</param>
        /// <param name="MenuExtUrl">URL (required if it is a URL Menu, url is in encrypted form)</param>
        /// <param name="MenuAnonymous">Allow anonymous users (0, 1, 2 or 3)</param>
        /// <param name="MenuSecurity">Allowed user roles separated by ";" (e.g.1;2;3;-2) (-2: anonymous, -1: logged in user</param>
        /// <param name="MenuUrl">Custom menu URL like "login.php"</param>
        /// <param name="MenuType">Menu Type ("LI", "LE","TABLE", "URL", "HTML", "DASHBOARD")</param>
        /// <param name="MenuCustomUrl">Use default menu URL?</param>
        /// <param name="MenuLevel">Menu indent level (0 for root, max=9)</param>
        /// <param name="MenuShow">Show this menu?</param>
        /// <param name="MenuDisplayOrder">After which display order</param>
        public bool ChangeMenu(int MenuId, string MenuText, int MenuParentId, bool MenuGroup, string MenuSource, string MenuExtUrl, int MenuAnonymous, string MenuSecurity, string MenuUrl, string MenuType, bool MenuCustomUrl, int MenuLevel, bool MenuShow, int MenuDisplayOrder)
        {
            // Unlike AddMenu, every argument is required here, so a caller must resupply current
            // values for fields it does not mean to change.
            return AGPVars.PROJ.ChangeMenu(MenuId, MenuText, MenuParentId, MenuGroup, MenuSource, MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuType, MenuCustomUrl, MenuLevel, MenuShow, MenuDisplayOrder);
        }

        /// <summary>
        /// Delete a Menu
        /// </summary>
        /// <param name="Id">Menu ID (use negative value to delete child items as well)</param>
        public bool DeleteMenu(int Id)
        {
            // A negative Id also removes the child items, per the parameter note.
            return AGPVars.PROJ.DeleteMenu(Id);
        }

        /// <summary>
        /// Sort Menu by DisplayOrder
        /// </summary>
        public void Sort()
        {
            AGPVars.PROJ.SortMenu();
        }
        /// <summary>
        /// Get number of Menus
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return AGPVars.PROJ.MenuCount;
        }

        /// <summary>
        /// Check if a Menu With ID Exists
        /// </summary>
        /// <param name="Id">Menu ID</param>
        /// <returns></returns>
        public bool MenuHasID(int Id)
        {
            return AGPVars.PROJ.MenuHasId(Id);
        }
        /// <summary>
        /// Get Menu Object By ID
        /// </summary>
        /// <param name="Id">Menu ID</param>
        /// <returns></returns>
        public AGPMenu GetItemByID(int Id)
        {
            return AGPVars.PROJ.GetMenuItemById(Id);
        }

        /// <summary>
        /// Check if a Menu With Table Name / Source Table Exists
        /// </summary>
        /// <param name="MenuType">Menu type ("TABLE", "URL")</param>
        /// <param name="Name">For TABLE menu, use Table.Name. For URL menu, use source table (Menu.Source)</param>
        /// <returns></returns>
        public bool MenuHasTable(string MenuType, string Name)
        {
            return AGPVars.PROJ.MenuHasTable(MenuType, Name);
        }

        /// <summary>
        /// Get Menu Object By Table Name / Source Table
        /// </summary>
        /// <param name="MenuType">Menu type ("TABLE", "URL")</param>
        /// <param name="Name">For TABLE menu, use Table.Name. For URL menu, use source table (Menu.Source)</param>
        /// <returns></returns>
        public AGPMenu GetItemByTableName(string MenuType, string Name)
        {
            return AGPVars.PROJ.GetMenuItemByTableName(MenuType, Name);
        }
        /// <summary>
        /// Get Menu Object By Seq (1-based)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public AGPMenu Item(int Id)
        {
            // Despite the parameter name, this is a 1-based position, not a menu ID. Use
            // GetItemByID to look up by ID.
            return AGPVars.PROJ.MenuItem(Id);
        }
    }

    /// <summary>
    /// Process-wide shared state for the generator. All members are static, so the values persist
    /// across projects until they are reset explicitly.
    /// </summary>
    internal static class AGPVars
    {
        /// <summary>
        /// Status message
        /// </summary>
        internal static AGPStatus STATUS
        {
            get
            {
                // Created on first read. Assigning null makes the next read build a fresh
                // instance.
                if (_STATUS == null)
                {
                    _STATUS = new AGPStatus();
                }
                return _STATUS;
            }
            set { _STATUS = value; }
        }

        /// <summary>
        /// Generation options
        /// </summary>
        internal static bool GenAllFiles = false; // Generate all files in the project (for web server)

        /// <summary>    
        /// Project instance
        /// </summary>
        internal static AGPProject PROJ = null;

        ///<summary>
        /// File is modified
        /// </summary>
        internal static bool IsDirty = false;

        internal static bool LoadExtensionException = false;

        /// <summary>
        /// Null until properties have been loaded.
        /// </summary>
        internal static List<AGPProject.AGProperty> Properties_Loaded = null; // Initialize properties collection

        // Extension
        internal static AGPExtensions m_Extensions
        {
            get
            {
                // Created on first read. Assigning null makes the next read build a fresh
                // instance.
                if (_m_Extensions == null)
                {
                    _m_Extensions = new AGPExtensions();
                }
                return _m_Extensions;
            }
            set { _m_Extensions = value; }
        }

        // Menu
        internal static AGPMenus m_MenuList
        {
            get
            {
                // Created on first read. Assigning null makes the next read build a fresh
                // instance.
                if (_m_MenuList == null)
                {
                    _m_MenuList = new AGPMenus();
                }
                return _m_MenuList;
            }
            set { _m_MenuList = value; }
        }

        // Custom scripts
        internal static AGPCustomScripts m_CustomScripts
        {
            get
            {
                // Created on first read. Assigning null makes the next read build a fresh
                // instance.
                if (_m_CustomScripts == null)
                {
                    _m_CustomScripts = new AGPCustomScripts();
                }
                return _m_CustomScripts;
            }
            set { _m_CustomScripts = value; }
        }

        /// <summary>
        /// Product version (deprecated, for backward compatibility only)
        /// </summary>
        public static string ProductVersion
        {
            // The version strings are assembled from the static parts below. Those parts start
            // empty, so an unset part yields dots only, for example "." or "..".
            get { return ProductMajorVersion + "." + ProductMinorVersion; }
        }

        /// <summary>
        /// Product version with revision number (for bootstrap project compatibility)
        /// </summary>
        public static string ProductFullVersion
        {
            get { return ProductMajorVersion + "." + ProductMinorVersion + "." + ProductRevisionVersion; }
        }

        /// <summary>
        /// Product metadata version with revision number
        /// </summary>
        public static string ProductFullMetaVersion
        {
            // Uses the meta version in place of the major version. The minor and revision parts
            // are shared with ProductFullVersion.
            get { return ProductMetaVersion + "." + ProductMinorVersion + "." + ProductRevisionVersion; }
        }

        /// <summary>
        /// Encode for JS
        /// </summary>
        internal static string JsEncode(string val)
        {
            // Backslashes must be escaped first. Otherwise the backslashes added by the later
            // escapes would be doubled again.
            val = val.Replace("\\", "\\\\");
            val = val.Replace("'", "\\'");
            // Dropping \r before turning \n into the two-character escape \r\n means CRLF, LF and
            // lone-CR input all leave at most one \r\n. For example, a'b CRLF c becomes a\'b\r\nc.
            // Other control characters pass through unchanged.
            val = val.Replace("\r", "");
            val = val.Replace("\n", "\\r\\n");
            val = val.Replace("\t", "\\t");
            return val;
        }

        /// <summary>
        /// Encode for JS (use double quote)
        /// </summary>
        internal static string JsEncode2(string val)
        {
            // Same steps as JsEncode but escapes double quotes, for double-quoted JS strings.
            // Single quotes are left as they are.
            val = val.Replace("\\", "\\\\");
            val = val.Replace("\"", "\\\"");
            val = val.Replace("\r", "");
            val = val.Replace("\n", "\\r\\n");
            val = val.Replace("\t", "\\t");
            return val;
        }

        /// <summary>
        /// Get field type group from ADO data type
        /// </summary>
        internal static int GetFieldType(int ftype)
        {
            // Collapses ADO/OLE DB type codes into groups: 1 integer, 2 date/time, 3 string, 4
            // boolean, 5 GUID, 6 binary, 7 float, 0 anything else. Decimal is not listed, so it
            // falls into group 0.
            switch (ftype)
            {
                case (int)OleDbType.SmallInt:
                case (int)OleDbType.Integer:
                case (int)OleDbType.TinyInt:
                case (int)OleDbType.UnsignedTinyInt:
                case (int)OleDbType.UnsignedSmallInt:
                case (int)OleDbType.UnsignedInt:
                case (int)OleDbType.BigInt:
                case (int)OleDbType.UnsignedBigInt:
                    return 1; // Integer
                case (int)OleDbType.Single:
                case (int)OleDbType.Double:
                case (int)OleDbType.Currency:
                case (int)OleDbType.Numeric:
                case (int)OleDbType.VarNumeric:
                    return 7; // Float
                case (int)OleDbType.Date:
                case (int)OleDbType.DBDate:
                case (int)OleDbType.DBTime:
                case (int)OleDbType.DBTimeStamp:
                // These ADO codes have no OleDbType member, so they appear as raw numbers with the
                // names noted alongside.
                case 145: // DBTIME2
                case 146: // DBTIMESTAMPOFFSET
                    return 2; // Date/time
                case (int)OleDbType.Char:
                case (int)OleDbType.WChar:
                case 141: // XML
                case (int)OleDbType.VarChar:
                case (int)OleDbType.LongVarChar:
                case (int)OleDbType.VarWChar:
                case (int)OleDbType.LongVarWChar:
                    return 3; // String
                case (int)OleDbType.Boolean:
                    return 4; // Boolean
                case (int)OleDbType.Guid:
                    return 5; // GUID
                case (int)OleDbType.Binary:
                case (int)OleDbType.VarBinary:
                case (int)OleDbType.LongVarBinary:
                    return 6; // Binary
            }
            return 0; // default to other group
        }

        /// <summary>
        /// Quote name
        /// </summary>
        internal static string QuotedName(string Name, string QuoteS, string QuoteE) {
            // The end quote inside the name is doubled so it cannot close the identifier early.
            // For example, a]b with [ and ] gives [a]]b]. An empty QuoteE makes Replace throw.
            return QuoteS + Name.Replace(QuoteE, QuoteE + QuoteE) + QuoteE;
        }

        /// <summary>
        /// Convert string to safe PHP variable characters
        /// </summary>
        internal static string strfieldName(string str, string pfx) // Parameter Prefix
        {
            // Builds a PHP-safe identifier. Letters, digits and underscore are kept, dot and space
            // become "_", and any other character becomes its hex code with no separator. For
            // example, "my-field" becomes my2Dfield and "1st" becomes _1st.
            string result = string.Empty;
            string startChars = string.Empty;
            string validChars = string.Empty;
            string name = str;
            // An empty name is returned as is, without the prefix.
            if (str.Length == 0)
                return str;
            string underscore = "_";
            // Reserved words are prefixed with "_" repeatedly until the result is no longer a
            // keyword. This needs PROJ and its keyword list to be loaded.
            while (PROJ.Keyword.IsKeyword(name))
                name = underscore + name;
            startChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            validChars = startChars + "0123456789 _";
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                if (ch == '.' || ch == ' ')
                    result += "_";
                else if (validChars.IndexOf(ch) >= 0)
                    result += ch;
                else
                    result += ((int)ch).ToString("X");
            }
            startChars += underscore;
            // The identifier must start with a letter or "_". Adding "_" to startChars lets an
            // existing leading underscore pass. A leading digit or hex code gets one "_" prepended.
            if (startChars.IndexOf(result.Substring(0,1)) < 0)
                result = underscore + result;
            return pfx + result;
        }

        internal static string ewZeroPad(string m, int t)
        {
            // Pads m with leading zeros to width t. For example, ("7", 3) gives "007". An m longer
            // than t makes the count negative, and the string constructor throws.
            return new string('0', t - m.Length) + m;
        }

        internal static string strfieldNameV(string v)
        {
            return "$" + v;
        }

        internal static string doublequote(string str, int cnt)
        {
            // Null becomes empty. The input is trimmed before the quotes are examined.
            string val = string.IsNullOrEmpty(str) ? string.Empty : str.Trim();
            bool bContinue = false;
            // Strips matching outer quote pairs repeatedly, trimming each time. For example, ' "x"
            // ' becomes x. Mismatched pairs such as "x' are left alone.
            while (!bContinue)
            {
                bContinue = true;
                if (val.Length > 1 &&
                    ((val.StartsWith("\"") && val.EndsWith("\"")) ||
                    (val.StartsWith("'") && val.EndsWith("'"))))
                {
                    val = val.Substring(1, val.Length - 2);
                    val = val.Trim();
                    bContinue = false;
                }
            }
            // With cnt > 0 the text is wrapped in cnt double quotes, and inner quotes are doubled.
            // For example, a"b with cnt 1 gives "a""b".
            if (cnt > 0)
            {
                string sQuote = new string('"', cnt);
                return sQuote + val.Replace("\"", "\"\"") + sQuote;
            }
            else
            {
                // With cnt <= 0, doubled quotes are collapsed back to single ones, which undoes
                // the cnt > 0 escaping.
                return val.Replace("\"\"", "\"");
            }
        }

        /// <summary>
        /// Turns multi-line text into a concatenated string-literal expression, with an explicit
        /// "\r\n" joining the lines and an optional indent expression after each break. For
        /// example, "a\nb" with indent X gives "a"+"\r\n"+X+"b".
        /// </summary>
        internal static string ContentString(string sSrc, string sIndent)
        {
            // Line endings are normalized first so that CRLF does not leave a stray \r inside a
            // literal. A lone CR is not a line break here.
            sSrc = sSrc.Replace("\r\n", "\n");
            string[] lines = sSrc.Split(new string[] { "\n" }, StringSplitOptions.None);
            string sResult = string.Empty;
            int line = 0;
            foreach (String s in lines)
            {
                line++;
                // Backslashes are escaped before double quotes, so the quote escapes are not
                // doubled.
                string t = s.Replace("\\", "\\\\");
                t = t.Replace("\"", "\\\"");
                if (!string.IsNullOrEmpty(sResult))
                    sResult += "+";
                sResult += "\"" + t + "\"";
                // No break is appended after the last line, so a trailing newline in the source
                // yields a final "" literal.
                if (line < lines.Length)
                {
                    sResult += "+\"\\r\\n\"";
                    if (!string.IsNullOrEmpty(sIndent))
                        sResult += "+" + sIndent;
                }
            }
            return sResult;
        }

        /// <summary>
        /// Get current DB type from DB name (i.e. DBType of a connection string)
        /// </summary>
        internal static int DBMSType(string DBMSName)
        {
            // The order of the checks matters, because later tests are loose substrings. A
            // Microsoft SQL name must be caught before the "SQL"-containing checks below, and
            // "ORA" matches any name containing those letters in any case. The Access check is
            // exact and case-sensitive.
            if (DBMSName == "ACCESS" || DBMSName == "MS Jet")
            {
                return 1; // Access
            }
            else if (DBMSName.IndexOf("SQL", StringComparison.CurrentCultureIgnoreCase) >= 0 && DBMSName.IndexOf("Microsoft", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return 2; // SQL Server
            }
            else if (DBMSName.IndexOf("MySQL", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return 3; // MySQL
            }
            else if (DBMSName.IndexOf("ORA", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return 4; // Oracle
            }
            else if (DBMSName.IndexOf("PostgreSql", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return 5; // PostgreSQL
            }
            else if (DBMSName.IndexOf("SQLITE", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return 6; // SQLite
            }
            else
            {
                return 99; // Other
            }
        }

        /// <summary>
        /// Get quote char using dbtype and method
        /// </summary>
        internal static string QuoteChr(
            string sDbType,
            string sMethod)
        {
            // An empty database type is treated as MySQL and an empty method as DIRECT.
            string dbType = string.IsNullOrEmpty(sDbType) ? "MYSQL" : sDbType;
            string method = string.IsNullOrEmpty(sMethod) ? "DIRECT" : sMethod;
            string QuoteChr = string.Empty;
            if (method == "JDBC")
            {
                // JDBC connections get the marker "NA" instead of a quote character, and the
                // SQLQuote setting is ignored.
                QuoteChr = "NA";
            }
            else
            {
                // "*" is an internal placeholder for automatic quoting, and it is resolved per
                // database below. It is never returned.
                QuoteChr = "*"; // Auto quote
                // The project setting is matched case-insensitively. Any unrecognized value keeps
                // automatic quoting.
                switch ((PROJ.SQLQuote ?? string.Empty).ToLowerInvariant())
                {
                    case "backquote":
                        QuoteChr = "`";
                        break;
                    case "double quote":
                        QuoteChr = "\"";
                        break;
                    case "none":
                        QuoteChr = "";
                        break;
                }

                if (dbType.IndexOf("MySQL", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    if (QuoteChr == "*")
                        QuoteChr = "`";
                }
                else if (dbType.IndexOf("PostgreSql", StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    // PostgreSQL and Oracle override both automatic quoting and backquote with a
                    // double quote, so an explicit "none" is still respected.
                    if (QuoteChr == "*" || QuoteChr == "`")
                        QuoteChr = "\"";
                } else if (dbType.IndexOf("Oracle", StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    if (QuoteChr == "*" || QuoteChr == "`")
                        QuoteChr = "\"";
                } else {
                    // Other databases get no quoting when set to automatic. Explicit choices are
                    // kept.
                    if (QuoteChr == "*")
                        QuoteChr = string.Empty;
                }
            }
            return QuoteChr;
        }

        /// <summary>
        /// Get Host and Port from connection string
        /// </summary>
        internal static string[] GetHostPortFromConnstr(string sConnstr)
        {
            // Always returns two entries, host then port. Empty strings mean the value was not
            // found.
            string[] ar = { string.Empty, string.Empty };
            if (!string.IsNullOrEmpty(sConnstr))
            {
                System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
                // The builder parses key=value pairs and throws on a malformed connection string.
                builder.ConnectionString = sConnstr;
                object v = null;
                if (builder.TryGetValue("Data Source", out v))
                {
                    // A "host,port" Data Source is split at the commas. For example, "srv, 1433"
                    // gives ["srv","1433"], and any parts after the second are ignored.
                    if (Convert.ToString(v).Contains(","))
                    {
                        string[] part = Convert.ToString(v).Split(new String[] { "," }, StringSplitOptions.None);
                        if (part.Length >= 1)
                            ar[0] = part[0].Trim();
                        if (part.Length >= 2)
                            ar[1] = part[1].Trim();
                    }
                    else
                    {
                        ar[0] = Convert.ToString(v).Trim();
                    }
                }
            }
            return ar;
        }

        /// <summary>
        /// EWSQL Instance
        /// </summary>
        internal static ewsqlx2.ewSQL EWSQL = null; // For calling generated SQL

        /// <summary>
        /// Exception list of LinkDb Copy
        /// </summary>
        internal static string[] LinkDbCopyExceptionList = 
                    {
                        "DBSeq",
                        "DBID",
                        "DBName",
                        "DBVar",
                        "Key"
                    };

        /// <summary>
        /// Exception list of TableSync Copy
        /// </summary>
        internal static string[] TableSyncExceptionList = 
                    {
                        "TblSync",
                        "TblSyncMessage",
                        "TblSeq",
                        "TblSchema",
                        "TblName",
                        "TblType",
                        "TblKey",
                        "TblGen",
                        "TblGenList",
                        "TblIsMaster",
                        "TblIsDetail",
                        "TblVar",
                        "TblUpdatable",
                        "TblSQL",
                        "TblError",
                        "TblFilter",
                        "TblSysGenUnits",
                        "TblSysGenOption",
                        "TblUserGenOption",
                        "TblCustomSQL",
                        "TblCustomError",
                        "FldQuoteE",
                        "FldOrderBy",
                        "FldOrder",
                        "Key"
                    };

        /// <summary>
        /// Exception list of ChartSync Copy
        /// </summary>
        internal static string[] ChartSyncExceptionList = 
                    {
                        "ChartSeq",
                        "ChartName",
                        "ChartVar"
                    };

        /// <summary>
        /// Exception list of FieldSync Copy
        /// </summary>
        internal static string[] FieldSyncExceptionList = 
                    {
                        "FldSync",
                        "FldSyncMessage",
                        "FldSeq",
                        "FldName",
                        "FldAlias",
                        "FldSourceName",
                        "FldSourceTable",
                        "FldSourceField",
                        "FldType",
                        "FldTypeName",
                        "NativeDataType",
                        "FldSupport",
                        "FldSize",
                        "FldUniqueIdx",
                        "FldZeroLen",
                        "FldReq",
                        "FldIsPrimaryKey",
                        "FldAutoIncrement",
                        "FldAttribute",
                        "FldVar",
                        "FldQuoteS",
                        "FldQuoteE",
                        "FldOrderBy",
                        "FldOrder",
                        "Key"
                    };

        /// <summary>
        /// System Object Name (see below for use)
        /// SystemObjectName = "{object name}" means all system parameters use the specified object instead
        /// Note: If UseSession, then $Session will also be overridden
        /// </summary>
        public static string SystemObjectName = "";

        /// <summary>
        /// StringBuilder Name (see below for use)
        /// StringBuilderName = "{object name}" means all Build/return String uses the specified StringBuilder
        /// </summary>
        public static string StringBuilderName = "";

        /// <summary>
        /// Current DB (prevent botched error when deleting a database)
        /// </summary>
        public static AGPDatabase p_CurrentDb = null;

        private static AGPStatus _STATUS = null;

        /// <summary>
        /// PHP code page
        /// </summary>
        internal static int CodePage = 0;

        /// <summary>
        /// PHP charset
        /// </summary>
        internal static string CharSet = string.Empty;

        private static AGPExtensions _m_Extensions = null;
        private static AGPMenus _m_MenuList = null;
        private static AGPCustomScripts _m_CustomScripts = null;

        /// <summary>
        /// Destination
        /// </summary>
        public static string p_Destination = "";

        /// <summary>
        /// User keep
        /// </summary>
        public static bool p_UserKeep = false;

        /// <summary>
        /// Sync type
        /// </summary>
        public static string SyncType = "";

        /// <summary>
        /// Generate profiler message?
        /// </summary>
        public static bool p_ProfilerLog = false;

        /// <summary>
        /// Profiler message output file
        /// </summary>
        public static string p_ProfilerLogFile = "";

        /// <summary>
        /// Profiler message
        /// </summary>
        public static string p_ProfilerText = "";

        /// <summary>
        /// Personal folder
        /// </summary>
        public static string PersonalFolder = ""; // Personal folder

        /// <summary>
        /// Root folder
        /// </summary>
        public static string RootFolder = ""; // Root path (fixed)

        /// <summary>
        /// Template folder
        /// </summary>
        public static string TemplateRootFolder = ""; // Template path (modifiable)

        /// <summary>
        /// No. of columns for repeat table cells
        /// </summary>
        public static int p_RepeatColumns = 0; // No. of columns for repeat table cells

        /// <summary>
        /// Template folder
        /// </summary>
        public static string TemplateFolder = "";

        /// <summary>
        /// Extension folder
        /// </summary>
        public static string ExtensionRootFolder = "";

        /// <summary>
        /// Current work folder
        /// </summary>
        public static string CurrentFolder = "";

        /// <summary>
        /// System code file
        /// </summary>
        public static string SyscodeFile = "";

        /// <summary>
        /// System code file name (without path)
        /// </summary>
        public static string SyscodeFileName = "";

        /// <summary>
        /// Bootstrap version folder
        /// </summary>
        public static string p_BootstrapFolder = "";

        /// <summary>
        /// Current menu ID
        /// </summary>
        public static int p_MenuId = 0;

        /// <summary>
        /// Backup folder
        /// </summary>
        public static string BackupFolder = string.Empty;

        /// <summary>
        /// Language folder
        /// </summary>
        public static string LanguageFolder = string.Empty;

        /// <summary>
        /// Report folder
        /// </summary>
        public static string ReportFolder = string.Empty; // Report folder

        /// <summary>
        /// Current extension name
        /// </summary>
        public static string ExtensionName = "";

        /// <summary>
        /// Global overwrite flag
        /// </summary>
        public static bool p_bOverwrite = false;

        /// <summary>
        /// Global no overwriteall flag
        /// </summary>
        public static string p_sOverwriteAll = "";

        /// <summary>
        /// Preset output folder name
        /// </summary>
        public static string p_sFolderName = "";

        /// <summary>
        /// Preset output file name
        /// </summary>
        public static string p_sFileName = "";

        /// <summary>
        /// Gobal keep
        /// </summary>
        public static bool p_bKeep = false;

        /// <summary>
        /// Schema list
        /// </summary>
        public static string[] arrSchemaList = null;

        /// <summary>
        /// Schema
        /// </summary>
        public static string p_Schema = "";

        /// <summary>
        /// Current file
        /// </summary>
        public static string sCurFile = "";

        /// <summary>
        /// Key
        /// </summary>
        public static string sId = "";

        /// <summary>
        /// File extension
        /// </summary>
        public static string sTagExt = "";

        /// <summary>
        /// Number of files to be generated
        /// </summary>
        public static int gen_count_all = 0;

        /// <summary>
        /// Number of files generated
        /// </summary>
        public static int gen_count = 0;

        // ADO connection string for Oracle BLOB
        public static string sDBConnstr_Ora_Blob = "";

        public static string p_selectType = "";
        public static string p_tableName = "";
        public static string p_newName = "";
        public static string p_oldNames = "";
        public static string p_selectedName = "";
        public static object p_dbvar = null;

        public static string ProjectType = string.Empty;
        public static string ProductMetaVersion = string.Empty;
        public static string ProductMajorVersion = string.Empty;
        public static string ProductMinorVersion = string.Empty;
        public static string ProductRevisionVersion = string.Empty;
        public static string ProductName = string.Empty;
        public static string ProductDispName = string.Empty;
        public static string ProjectFileName = string.Empty;
        public static string ProjectExt = string.Empty;
        public static string ProjectFileVersion = string.Empty;
        public static string TemplateVersion = string.Empty;
        public static string ProductCode = string.Empty;

        public static object p_DbName = null;
        public static object p_Host = null;
        public static object p_Port = null;
        public static object p_Pwd = null;
        public static object p_UID = null;
        public static int p_projerrcode = 0; // project error code
        public static string p_projver_ext = ""; // project extension version
        public static string p_projtrace = ""; // project trace log
        public static int p_RecPerPage = 0; // Record per page
        public static string p_RecPerPageList = ""; // Record per page options
        public static bool p_ExportHtml = false; // Enable ExportHtml
        public static bool p_ExportWord = false; // Enable ExportWord
        public static bool p_ExportExcel = false; // Enable ExportExcel
        public static bool p_ExportXml = false; // Enable ExportXml
        public static bool p_ExportCsv = false; // Enable ExportCsv
        public static int p_RecPerRow = 0; // Repeat N columns/rows
        public static bool p_MultiDelete = false; // Multiple deletes
        public static int p_SortType = 0; // Sort headings by clicking or dropdown option
        public static int p_PagerStyle = 0; // Table bottom pager style
        public static bool p_TopPageLink = false; // Page links in table top
        public static bool p_BottomPageLink = false; // Page links in table bottom
        public static bool p_LinkOnLeft = false; // Links position
        public static string p_msg = ""; // Generator Flash upload result message
        public static string p_UploadPath = null; // Image upload path

        /// <summary>
        /// Current DBMS Type
        /// </summary>
        internal static int CurrentDBMSType = 0;
    }
}
