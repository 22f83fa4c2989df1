namespace EW
{
	/// <summary>
	/// One line of the database sync log: what was done (ItemAction "A", "C" or "D") to which table
	/// or field (ItemType "table" or "field").
	/// </summary>
	public class AGSyncItem
	{
		public string ItemAction = string.Empty;
		public string ItemType = string.Empty;
		public string ItemTableName = string.Empty;
		public string ItemFieldName = string.Empty;
		public string ItemMessage = string.Empty;
	}
}
