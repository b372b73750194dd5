namespace RollBackLib.src.sys
{
	/// <summary>
	/// System helpers of the explorer panes; they use none yet.
	/// </summary>
	public class Sysutils
	{
	}
}
