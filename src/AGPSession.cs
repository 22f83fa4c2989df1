using System.Xml;

namespace EW
{
	/// <summary>
	/// One session of a control: a part of the control's module, read from a &lt;session&gt;
	/// element of control.xml
	/// </summary>
	public class AGPSession
	{
		/// <summary>
		/// Session type (e.g. "include")
		/// </summary>
		public string SessType = string.Empty;

		/// <summary>
		/// Session value (e.g. "header"); sessions of a control are found by it
		/// </summary>
		public string SessValue = string.Empty;

		/// <summary>
		/// Template file of the session
		/// </summary>
		public string SessIFile = string.Empty;

		/// <summary>
		/// Condition (a JavaScript expression) guarding the session's part
		/// </summary>
		public string SessCond = string.Empty;

		/// <summary>
		/// Extension the session comes from ("" for the template itself)
		/// </summary>
		public string SessExt = string.Empty;

		/// <summary>
		/// Action of an extension's session on the template's control ("add", "change", "delete")
		/// </summary>
		public string SessAction = string.Empty;

		// LOAD
		internal void Load(XmlNode node)
		{
			SessType = common.GetNodeAtt(node, "type");
			SessValue = common.GetNodeAtt(node, "value");
			SessIFile = common.GetNodeAtt(node, "ifile");
			SessCond = common.GetNodeAtt(node, "cond");
			SessExt = common.GetNodeAtt(node, "extension");
			SessAction = common.GetNodeAtt(node, "action");
		}
	}
}
