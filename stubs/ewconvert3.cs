// Stand-in for the outside conversion component, which cannot be had: the namespace and an empty class.
namespace ewconvert3
{
	/// <summary>
	/// The conversion component; nothing calls a member.
	/// </summary>
	public class ewConvert
	{
	}
}
