using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;

namespace EW
{
    /// <summary>
    /// Chart Trendline Object
    /// </summary>
    [System.Serializable]
    public class AGPTrendline
    {
        /// <summary>
        /// Get/Set trend sequence number
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlIgnore] // Do not serialize
        public int TrendSeq { get; set; }

        /// <summary>
        /// Get/Set trend name
        /// </summary>
        [XmlAttribute("TrendName")]
        public string TrendName
        {
            // Each setter marks the project dirty, even when the new value equals the old one, so
            // any assignment (including loading defaults in the constructor) flags unsaved
            // changes.
            get { return _TrendName; }
            set
            {
                AGPVars.IsDirty = true;
                // Null is stored as an empty string, so the getter never returns null.
                _TrendName = string.IsNullOrEmpty(value)? string.Empty : value;
            }
        }

        /// <summary>
        /// Show/Hide trend
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendShow
        {
            get { return _TrendShow; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendShow = value;
            }
        }
        /// <summary>
        /// Serialized TrendShow
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendShow")]
        public string TrendShow_Serialized
        {
            // XML stores booleans as "1" or "0". Any other text, including "true", null or an
            // empty attribute, reads back as false.
            get { return TrendShow ? "1" : "0"; }
            set { TrendShow = value == "1"; }
        }

        /// <summary>
        /// Get/Set start value
        /// </summary>
        [XmlIgnore] // Do not use
        public double TrendStartValue
        {
            get { return _TrendStartValue; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendStartValue = value;
            }
        }
        /// <summary>
        /// Serialized TrendStartValue
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendStartValue")]
        public string TrendStartValue_Serialized
        {
            get { return TrendStartValue.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // A missing or empty attribute becomes 0. Non-numeric text throws a
                // FormatException.
                TrendStartValue = Convert.ToDouble(string.IsNullOrEmpty(value) ? "0" : value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        ///  Get/Set end value
        /// </summary>
        [XmlIgnore] // Do not use
        public double TrendEndValue
        {
            get { return _TrendEndValue; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendEndValue = value;
            }
        }
        /// <summary>
        /// Serialized TrendEndValue
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendEndValue")]
        public string TrendEndValue_Serialized
        {
            // Same culture-invariant round trip as TrendStartValue_Serialized.
            get { return TrendEndValue.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // Empty becomes 0, as for the start value.
                TrendEndValue = Convert.ToDouble(string.IsNullOrEmpty(value) ? "0" : value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Get/Set display color
        /// </summary>
        [XmlAttribute("TrendColor")]
        public string TrendColor
        {
            get { return _TrendColor; }
            set
            {
                AGPVars.IsDirty = true;
                // Null is stored as an empty string.
                _TrendColor = string.IsNullOrEmpty(value)? string.Empty : value;
            }
        }

        /// <summary>
        /// Get/Set display value
        /// </summary>
        [XmlAttribute("TrendDisplayValue")]
        public string TrendDisplayValue
        {
            get { return _TrendDisplayValue; }
            set
            {
                AGPVars.IsDirty = true;
                // Null is stored as an empty string.
                _TrendDisplayValue = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// Get/Set trend line thickness
        /// </summary>
        [XmlIgnore] // Do not use
        public int TrendThickness
        {
            get { return _TrendThickness; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendThickness = value;
            }
        }
        /// <summary>
        /// Serialized TrendThickness
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendThickness")]
        public string TrendThickness_Serialized
        {
            get { return TrendThickness.ToString(); }
            set
            {
                // Empty becomes 0. A fractional or out-of-range value throws, because
                // Convert.ToInt32 on a string needs a whole Int32.
                TrendThickness = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
            }
        }

        /// <summary>
        /// Show trend as a zone
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendIsTrendZone
        {
            get { return _TrendIsTrendZone; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendIsTrendZone = value;
            }
        }
        /// <summary>
        /// Serialized TrendIsTrendZone
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendIsTrendZone")]
        public string TrendIsTrendZone_Serialized
        {
            get { return TrendIsTrendZone ? "1" : "0"; }
            // Only "1" sets the zone flag.
            set { TrendIsTrendZone = value == "1"; }
        }

        /// <summary>
        /// Display trend on top of the plot line
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendShowOnTop
        {
            get { return _TrendShowOnTop; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendShowOnTop = value;
            }
        }
        /// <summary>
        /// Serialized TrendShowOnTop
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendShowOnTop")]
        public string TrendShowOnTop_Serialized
        {
            get { return TrendShowOnTop ? "1" : "0"; }
            // Only "1" sets the flag.
            set { TrendShowOnTop = value == "1"; }
        }

        /// <summary>
        /// Get/Set trend bg alpha, 0 to 100 percent
        /// </summary>
        [XmlIgnore] // Do not use
        public int TrendAlpha
        {
            // The summary's 0 to 100 range is not enforced here. Any int is stored and serialized.
            get { return _TrendAlpha; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendAlpha = value;
            }
        }
        /// <summary>
        /// Serialized TrendAlpha
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendAlpha")]
        public string TrendAlpha_Serialized
        {
            get { return TrendAlpha.ToString(); }
            set
            {
                // Empty becomes 0. Non-integer text throws.
                TrendAlpha = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
            }
        }

        /// <summary>
        /// Trendline chart property, HTML Tooltip Text
        /// </summary>
        [XmlAttribute("TrendToolText")]
        public string TrendToolText
        {
            get { return _TrendToolText; }
            set
            {
                AGPVars.IsDirty = true;
                // Null is stored as an empty string.
                _TrendToolText = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// Show value on right
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendValueOnRight
        {
            get { return _TrendValueOnRight; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendValueOnRight = value;
            }
        }
        /// <summary>
        /// Serialized TrendValueOnRight
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendValueOnRight")]
        public string TrendValueOnRight_Serialized
        {
            get { return TrendValueOnRight ? "1" : "0"; }
            // Only "1" sets the flag.
            set { TrendValueOnRight = value == "1"; }
        }

        /// <summary>
        /// Get/Set trend is dashed
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendDashed
        {
            get { return _TrendDashed; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendDashed = value;
            }
        }
        /// <summary>
        /// Serialized TrendDashed
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendDashed")]
        public string TrendDashed_Serialized
        {
            get { return TrendDashed ? "1" : "0"; }
            // Only "1" sets the flag.
            set { TrendDashed = value == "1"; }
        }

        /// <summary>
        /// Get/Set trend dash length
        /// </summary>
        [XmlIgnore] // Do not use
        public int TrendDashLen
        {
            get { return _TrendDashLen; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendDashLen = value;
            }
        }
        /// <summary>
        /// Serialized TrendDashLen
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendDashLen")]
        public string TrendDashLen_Serialized
        {
            get { return TrendDashLen.ToString(); }
            set
            {
                // Empty becomes 0. Non-integer text throws.
                TrendDashLen = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
            }
        }

        /// <summary>
        /// Get/Set trend gap length
        /// </summary>
        [XmlIgnore] // Do not use
        public int TrendDashGap
        {
            get { return _TrendDashGap; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendDashGap = value;
            }
        }
        /// <summary>
        /// Serialized TrendDashGap
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendDashGap")]
        public string TrendDashGap_Serialized
        {
            get { return TrendDashGap.ToString(); }
            set
            {
                // Empty becomes 0. Non-integer text throws.
                TrendDashGap = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
            }
        }

        // Private fields
        private string _TrendName = string.Empty;
        /// <summary>
        /// These initial values apply whenever the registry holds no default for a property. A
        /// trendline starts shown, with every other flag off and all numbers 0.
        /// </summary>
        private bool _TrendShow = true;
        private double _TrendStartValue = 0;
        private double _TrendEndValue = 0;
        private string _TrendColor = string.Empty;
        private string _TrendDisplayValue = string.Empty;
        private int _TrendThickness = 0;
        private bool _TrendIsTrendZone = false;
        private bool _TrendShowOnTop = false;
        private int _TrendAlpha = 0;
        private string _TrendToolText = string.Empty;
        private bool _TrendValueOnRight = false;
        private bool _TrendDashed = false;
        private int _TrendDashLen = 0;
        private int _TrendDashGap = 0;

        /// <summary>
        /// Show trend on the secondary y-axis
        /// </summary>
        [XmlIgnore] // Do not use
        public bool TrendSecondaryYAxis
        {
            get { return _TrendSecondaryYAxis; }
            set
            {
                AGPVars.IsDirty = true;
                _TrendSecondaryYAxis = value;
            }
        }
        /// <summary>
        /// Serialized TrendSecondaryYAxis
        /// </summary>
        [JsonIgnore] // Do not serialize
        [XmlAttribute("TrendSecondaryYAxis")]
        public string TrendSecondaryYAxis_Serialized
        {
            get { return TrendSecondaryYAxis ? "1" : "0"; }
            // Only "1" sets the flag.
            set { TrendSecondaryYAxis = value == "1"; }
        }

        private bool _TrendSecondaryYAxis = false;

        /// <summary>
        /// Constructor
        /// </summary>
        internal AGPTrendline()
        {
            // Per-user registry defaults override the field initializers. Because they go through
            // the property setters, constructing a trendline with stored defaults sets
            // AGPVars.IsDirty.
            LoadDefault();
        }

        /// <summary>
        /// Load default trendline settings from registry
        /// </summary>
        private void LoadDefault()
        {
            RegistryKey reg = Registry.CurrentUser;
            // Defaults are read from a "Trendline" subkey under the shared settings section of
            // HKEY_CURRENT_USER.
            string reg_settings = common.reg_Section_Settings + "\\Trendline";
            RegistryKey rk = reg.OpenSubKey(reg_settings);
            // A missing subkey leaves the field initializers in place.
            if (rk != null)
            {
                foreach (string name in rk.GetValueNames())
                {
                    object val = rk.GetValue(name);
                    RegistryValueKind valKind = rk.GetValueKind(name);
                    // Registry value names must match a public property name exactly, case
                    // included. Names with no matching property are skipped silently.
                    PropertyInfo pi = this.GetType().GetProperty(name);
                    if (pi != null)
                    {
                        try
                        {
                            // Registry DWORDs arrive as int, so bool and int properties are
                            // converted explicitly. For example, a DWORD of 1 becomes true.
                            if (pi.PropertyType == typeof(bool))
                                pi.SetValue(this, Convert.ToBoolean(val), null);
                            else if (pi.PropertyType == typeof(int))
                                pi.SetValue(this, Convert.ToInt32(val), null);
                            else if (pi.PropertyType == typeof(Int64))
                                pi.SetValue(this, Convert.ToInt64(val), null);
                            else
                                pi.SetValue(this, val, null);
                        }
                        catch (Exception ex)
                        {
                            // A conversion or assignment failure is not swallowed. It propagates
                            // out of the constructor, and no trendline is created.
                            throw ex;
                        }
                    }
                }
                rk.Close();
            }
        }
    }

    /// <summary>
    /// Trendlines Object
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    public class AGPTrendlines
    {
        /// <summary>
        /// Get current trendline name
        /// </summary>
        public string curName
        {
            // Every member reads the chart through the project's current table at the moment of
            // the call, so the same AGPTrendlines instance follows whichever table and chart are
            // current. It needs AGPVars.PROJ and those current items to be set.
            get { return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.CurrentTrendlineName; }
        }
        /// <summary>
        /// Get current trendline sequence number (1-based)
        /// </summary>
        public int curSeq
        {
            // Sequence numbers are 1-based.
            get { return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.CurrentTrendlineSequence; }
        }
        /// <summary>
        /// Add a new trendline
        /// </summary>
        public bool Add(string Name)
        {
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.AddTrendline(Name);
        }
        /// <summary>
        /// Change a trendline name
        /// </summary>
        public bool Change(string OldName, string NewName)
        {
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.ChangeTrendline(OldName, NewName);
        }
        /// <summary>
        /// Get number of trendlines
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.TrendlineCount;
        }
        /// <summary>
        /// Delete the trendline
        /// </summary>
        /// <param name="Index">Name or 1-based sequence number</param>
        public bool Delete(object Index)
        {
            // Index is passed through untouched, so both a name and a 1-based sequence number are
            // accepted by the chart item.
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.DeleteTrendline(Index);
        }
        /// <summary>
        /// Check if the trendline (name of sequence number) exists
        /// </summary>
        /// <param name="Index">Name or 1-based sequence number</param>
        /// <returns></returns>
        public bool TrendExist(object Index)
        {
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.TrendlineExist(Index);
        }
        /// <summary>
        /// Get a trendline object
        /// </summary>
        /// <param name="Index">Name or 1-based sequence number</param>
        /// <returns></returns>
        public AGPTrendline Item(object Index)
        {
            // Accepts either a name or a 1-based sequence number, as Delete does.
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.TrendlineItem(Index);
        }
        /// <summary>
        /// Get a trendline object by 1-based sequence number
        /// </summary>
        public AGPTrendline Seq(int Index)
        {
            return AGPVars.PROJ.DB.CurrentTableItem.CurrentChartItem.TrendlineSeq(Index);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal AGPTrendlines()
        {
        }
    }
}
