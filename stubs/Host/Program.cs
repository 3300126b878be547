// The phone: filled in by the Android stand-in work (stubs/Android's device controls).
public static class Program
{
	public static int Main (string[] args)
	{
		return 0;
	}
}
