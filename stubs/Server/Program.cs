// Stand-in for the app's server (see ServerMain.cs) and the content bundle packer (see Packer.cs).
// dotnet run --project stubs/Server -- pack      packs the sample content into src/Assets/app_plist2.dat
// dotnet run --project stubs/Server [-- PORT]    serves on 127.0.0.1 (port 8377 unless given)
public static class Program
{
	public static int Main (string[] args)
	{
		if (args.Length > 0 && args [0] == "pack")
			return Packer.Run (args);
		return ServerMain.Run (args);
	}
}
