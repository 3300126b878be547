// Stand-in for the app's server and the bundle packer: filled in by the server work.
public static class Program
{
	public static int Main (string[] args)
	{
		return 0;
	}
}
