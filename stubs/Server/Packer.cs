// The content bundle packer (written by the data-layer work).
public static class Packer
{
	public static int Run (string[] args)
	{
		return 1;
	}
}
