/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Forms;
using ewconvert3;

namespace EW
{
	/// <summary>
	/// AGPConvert
	/// </summary>
	internal class AGPConvert
	{
		public AGPConvert()
		{
		}
	}
}
