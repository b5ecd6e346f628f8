/// <summary>
/// Anti-tamper check: the splash screen quits when a debugger is attached.
/// </summary>
public static class CheckDebugger
{
	public static bool IsDebuggerOn()
	{
		return System.Diagnostics.Debugger.IsAttached;
	}
}
