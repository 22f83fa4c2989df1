namespace EW
{
	/// <summary>
	/// The project's custom scripts (AGPVars.m_CustomScripts); the generator reads none of them.
	/// </summary>
	internal class AGPCustomScripts
	{
	}
}
