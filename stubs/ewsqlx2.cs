// Stand-in for the outside SQL component, which cannot be had: the namespace and an empty class.
namespace ewsqlx2
{
	/// <summary>
	/// The SQL component (AGPVars.EWSQL); nothing calls a member.
	/// </summary>
	public class ewSQL
	{
	}
}
