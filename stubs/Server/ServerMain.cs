// Stand-in for the app's server (written by the server work).
public static class ServerMain
{
	public static int Run (string[] args)
	{
		return 1;
	}
}
