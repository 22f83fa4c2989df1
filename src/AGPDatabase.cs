using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EW
{
	/// <summary>
	/// The project's database: its tables, with their fields and charts. Tables are added by
	/// _Tables.Add. Names are matched exactly; sequence numbers are 1-based.
	/// </summary>
	[Serializable]
	public class AGPDatabase : AGPDatabase_base
	{
		/// <summary>
		/// Tables
		/// </summary>
		public List<AGPTable> _Tables { get; set; } = new List<AGPTable>();

		/// <summary>
		/// The table the last SetTableItem/SetTableSeq made current (null if none)
		/// </summary>
		[JsonIgnore]
		public AGPTable CurrentTableItem { get; private set; }

		/// <summary>
		/// Number of tables
		/// </summary>
		[JsonIgnore]
		public int TableCount
		{
			get { return _Tables.Count; }
		}

		/// <summary>
		/// Get a table by 1-based sequence number (null if out of range)
		/// </summary>
		public AGPTable TableSeq(int Index)
		{
			if (Index >= 1 && Index <= _Tables.Count)
				return _Tables[Index - 1];
			return null;
		}

		/// <summary>
		/// Get a table by name (null if none)
		/// </summary>
		public AGPTable TableItem(string Name)
		{
			foreach (AGPTable t in _Tables)
			{
				if (t.TblName == Name)
					return t;
			}
			return null;
		}

		/// <summary>
		/// Check if a table exists
		/// </summary>
		public bool TableExist(string Name)
		{
			return TableItem(Name) != null;
		}

		/// <summary>
		/// Make a table current by name; false (and the current table unchanged) if none
		/// </summary>
		public bool SetTableItem(string Name)
		{
			AGPTable t = TableItem(Name);
			if (t == null)
				return false;
			CurrentTableItem = t;
			return true;
		}

		/// <summary>
		/// Make a table current by 1-based sequence number; false (and the current table
		/// unchanged) if out of range
		/// </summary>
		public bool SetTableSeq(int Index)
		{
			AGPTable t = TableSeq(Index);
			if (t == null)
				return false;
			CurrentTableItem = t;
			return true;
		}
	}

	/// <summary>
	/// A table (or view, custom view, linked table, report) of the database
	/// </summary>
	[Serializable]
	public class AGPTable
	{
		private string _TblName = string.Empty;

		/// <summary>
		/// Table name; setting it also sets TblVar from it
		/// </summary>
		public string TblName
		{
			get { return _TblName; }
			set
			{
				_TblName = value ?? string.Empty;
				TblVar = AGPVars.strfieldName(_TblName, "");
			}
		}

		/// <summary>
		/// Variable name of the table (safe for code)
		/// </summary>
		public string TblVar { get; set; } = string.Empty;

		/// <summary>
		/// Table type ("TABLE", "VIEW", "CUSTOMVIEW", "LINKTABLE", "REPORT")
		/// </summary>
		public string TblType { get; set; } = "TABLE";

		/// <summary>
		/// Report type (e.g. "dashboard", "custom"; "" for a table)
		/// </summary>
		public string TblReportType { get; set; } = string.Empty;

		/// <summary>
		/// Generate the table?
		/// </summary>
		public bool TblGen { get; set; } = true;

		/// <summary>
		/// Saved generation list of the table's pages ("id=flag" pairs joined by commas)
		/// </summary>
		public string TblGenList { get; set; } = string.Empty;

		/// <summary>
		/// Is the table loaded?
		/// </summary>
		public bool TblLoaded { get; set; } = true;

		/// <summary>
		/// Page ids generated even when TblGen is off (comma list)
		/// </summary>
		public string TblSysGenUnits { get; set; } = string.Empty;

		/// <summary>
		/// Error of the table's custom SQL
		/// </summary>
		public string TblCustomError { get; set; } = string.Empty;

		/// <summary>
		/// Custom SQL
		/// </summary>
		public string TblCustomSQL { get; set; } = string.Empty;

		/// <summary>
		/// Output folder of the table's custom page
		/// </summary>
		public string OutputFolder { get; set; } = string.Empty;

		/// <summary>
		/// Include header and footer files in the table's custom page?
		/// </summary>
		public bool IncludeFiles { get; set; }

		/// <summary>
		/// Sequence number (sort order of the tables)
		/// </summary>
		[JsonIgnore]
		public int TblSeq { get; set; }

		/// <summary>
		/// Generation list of the table's pages
		/// </summary>
		[JsonIgnore]
		[field: NonSerialized]
		public AGControlItems ControlList { get; } = new AGControlItems();

		/// <summary>
		/// Fields
		/// </summary>
		public List<AGPField> _Fields { get; set; } = new List<AGPField>();

		/// <summary>
		/// Number of fields
		/// </summary>
		[JsonIgnore]
		public int FieldCount
		{
			get { return _Fields.Count; }
		}

		/// <summary>
		/// The field the last SetFieldSeq made current (null if none)
		/// </summary>
		[JsonIgnore]
		public AGPField CurrentFieldItem { get; private set; }

		/// <summary>
		/// Get a field by 1-based sequence number (null if out of range)
		/// </summary>
		public AGPField FieldSeq(int Index)
		{
			if (Index >= 1 && Index <= _Fields.Count)
				return _Fields[Index - 1];
			return null;
		}

		/// <summary>
		/// Make a field current by 1-based sequence number; false (and the current field
		/// unchanged) if out of range
		/// </summary>
		public bool SetFieldSeq(int Index)
		{
			AGPField f = FieldSeq(Index);
			if (f == null)
				return false;
			CurrentFieldItem = f;
			return true;
		}

		/// <summary>
		/// Charts
		/// </summary>
		public List<AGPChart> _Charts { get; set; } = new List<AGPChart>();

		/// <summary>
		/// Number of charts
		/// </summary>
		[JsonIgnore]
		public int ChartCount
		{
			get { return _Charts.Count; }
		}

		/// <summary>
		/// The chart the last SetChartItem made current (null if none)
		/// </summary>
		[JsonIgnore]
		public AGPChart CurrentChartItem { get; private set; }

		/// <summary>
		/// Get a chart by 1-based sequence number (null if out of range)
		/// </summary>
		public AGPChart ChartSeq(int Index)
		{
			if (Index >= 1 && Index <= _Charts.Count)
				return _Charts[Index - 1];
			return null;
		}

		/// <summary>
		/// Get a chart by name (null if none)
		/// </summary>
		public AGPChart ChartItem(string Name)
		{
			foreach (AGPChart c in _Charts)
			{
				if (c.ChartName == Name)
					return c;
			}
			return null;
		}

		/// <summary>
		/// Check if a chart exists
		/// </summary>
		public bool ChartExist(string Name)
		{
			return ChartItem(Name) != null;
		}

		/// <summary>
		/// Make a chart current by name; false (and the current chart unchanged) if none
		/// </summary>
		public bool SetChartItem(string Name)
		{
			AGPChart c = ChartItem(Name);
			if (c == null)
				return false;
			CurrentChartItem = c;
			return true;
		}
	}

	/// <summary>
	/// A field of a table
	/// </summary>
	[Serializable]
	public class AGPField
	{
		private string _FldName = string.Empty;

		/// <summary>
		/// Field name; setting it also sets FldVar to "x_" + the safe name
		/// </summary>
		public string FldName
		{
			get { return _FldName; }
			set
			{
				_FldName = value ?? string.Empty;
				FldVar = "x_" + AGPVars.strfieldName(_FldName, "");
			}
		}

		/// <summary>
		/// Variable name of the field ("x_" + FldParm)
		/// </summary>
		public string FldVar { get; set; } = string.Empty;

		/// <summary>
		/// Parameter name of the field: FldVar less its leading "x_" (set FldVar to change it)
		/// </summary>
		public string FldParm
		{
			get { return FldVar.StartsWith("x_") ? FldVar.Substring(2) : FldVar; }
		}

		/// <summary>
		/// Generate the field's pages?
		/// </summary>
		public bool FldGenerate { get; set; }

		/// <summary>
		/// View template of the field (JSON with an "id": the view template extension's name)
		/// </summary>
		public string FldViewTemplate { get; set; } = string.Empty;

		/// <summary>
		/// Sequence number (sort order of the fields)
		/// </summary>
		[JsonIgnore]
		public int FldSeq { get; set; }
	}

	/// <summary>
	/// A chart of a table, with its trendlines. Trendline sequence numbers are 1-based and kept
	/// 1..n.
	/// </summary>
	[Serializable]
	public class AGPChart
	{
		private string _ChartName = string.Empty;

		/// <summary>
		/// Chart name; setting it also sets ChartVar from it
		/// </summary>
		public string ChartName
		{
			get { return _ChartName; }
			set
			{
				_ChartName = value ?? string.Empty;
				ChartVar = AGPVars.strfieldName(_ChartName, "");
			}
		}

		/// <summary>
		/// Variable name of the chart (safe for code)
		/// </summary>
		public string ChartVar { get; set; } = string.Empty;

		/// <summary>
		/// Show the chart?
		/// </summary>
		public bool ShowChart { get; set; } = true;

		/// <summary>
		/// Source table of a dashboard's chart
		/// </summary>
		public string ChartSourceTable { get; set; } = string.Empty;

		/// <summary>
		/// Source chart (in ChartSourceTable) of a dashboard's chart
		/// </summary>
		public string ChartSourceChart { get; set; } = string.Empty;

		/// <summary>
		/// Saved generation list of the chart's pages ("id=flag" pairs joined by commas)
		/// </summary>
		public string ChartGenList { get; set; } = string.Empty;

		/// <summary>
		/// Sequence number (sort order of the charts)
		/// </summary>
		[JsonIgnore]
		public int ChartSeq { get; set; }

		/// <summary>
		/// Generation list of the chart's pages
		/// </summary>
		[JsonIgnore]
		[field: NonSerialized]
		public AGControlItems ControlList { get; } = new AGControlItems();

		/// <summary>
		/// Trendlines
		/// </summary>
		public List<AGPTrendline> _Trendlines { get; } = new List<AGPTrendline>();

		// The trendline last added, changed or got; null if none
		private AGPTrendline _CurrentTrendline = null;

		/// <summary>
		/// Name of the trendline last added, changed or got ("" if none)
		/// </summary>
		[JsonIgnore]
		public string CurrentTrendlineName
		{
			get { return (_CurrentTrendline == null) ? string.Empty : _CurrentTrendline.TrendName; }
		}

		/// <summary>
		/// 1-based sequence number of the trendline last added, changed or got (0 if none)
		/// </summary>
		[JsonIgnore]
		public int CurrentTrendlineSequence
		{
			get { return (_CurrentTrendline == null) ? 0 : _CurrentTrendline.TrendSeq; }
		}

		/// <summary>
		/// Number of trendlines
		/// </summary>
		[JsonIgnore]
		public int TrendlineCount
		{
			get { return _Trendlines.Count; }
		}

		/// <summary>
		/// Add a trendline (with the registry's default settings); false if the name is empty or
		/// taken
		/// </summary>
		public bool AddTrendline(string Name)
		{
			if (string.IsNullOrEmpty(Name) || TrendlineExist(Name))
				return false;
			AGPTrendline t = new AGPTrendline();
			t.TrendName = Name;
			t.TrendSeq = _Trendlines.Count + 1;
			_Trendlines.Add(t);
			_CurrentTrendline = t;
			return true;
		}

		/// <summary>
		/// Rename a trendline; false if the old name is missing or the new one is empty or taken
		/// </summary>
		public bool ChangeTrendline(string OldName, string NewName)
		{
			AGPTrendline t = TrendlineItem(OldName);
			if (t == null || string.IsNullOrEmpty(NewName))
				return false;
			if (NewName != OldName && TrendlineExist(NewName))
				return false;
			t.TrendName = NewName;
			_CurrentTrendline = t;
			return true;
		}

		/// <summary>
		/// Delete a trendline by name or 1-based sequence number; false if there is none
		/// </summary>
		public bool DeleteTrendline(object Index)
		{
			AGPTrendline t = FindTrendline(Index);
			if (t == null)
				return false;
			_Trendlines.Remove(t);
			if (_CurrentTrendline == t)
				_CurrentTrendline = null;
			// Renumber 1..n
			for (int i = 0; i < _Trendlines.Count; i++)
				_Trendlines[i].TrendSeq = i + 1;
			return true;
		}

		/// <summary>
		/// Check if a trendline (name or 1-based sequence number) exists
		/// </summary>
		public bool TrendlineExist(object Index)
		{
			return FindTrendline(Index) != null;
		}

		/// <summary>
		/// Get a trendline by name or 1-based sequence number (null if none); it becomes current
		/// </summary>
		public AGPTrendline TrendlineItem(object Index)
		{
			AGPTrendline t = FindTrendline(Index);
			if (t != null)
				_CurrentTrendline = t;
			return t;
		}

		/// <summary>
		/// Get a trendline by 1-based sequence number (null if out of range); it becomes current
		/// </summary>
		public AGPTrendline TrendlineSeq(int Index)
		{
			return TrendlineItem(Index);
		}

		// Find a trendline by name (string) or 1-based sequence number (short or int)
		private AGPTrendline FindTrendline(object Index)
		{
			if (Index is string)
			{
				foreach (AGPTrendline t in _Trendlines)
				{
					if (t.TrendName == (string)Index)
						return t;
				}
			}
			else if (Index is short || Index is int)
			{
				int i = Convert.ToInt32(Index);
				if (i >= 1 && i <= _Trendlines.Count)
					return _Trendlines[i - 1];
			}
			return null;
		}
	}
}
