// The data layer: the shipped bundle read through DatResource -> Plist -> XmlNode, and the
// node rules the page models rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using shared_base;
using Xunit;

public class DataTests
{
	/// <summary>
	/// The bundle copied next to the test binaries; the first two tests read it as shipped.
	/// </summary>
	static string shippedBundle = Path.Combine (AppContext.BaseDirectory, "Assets", "app_plist2.dat");

	[Fact]
	public void ShippedBundleOpensThroughPlistToNodes ()
	{
		using (DatResource dat = new DatResource (new MyStreamRead (shippedBundle))) {
			Assert.Equal ("bad_sollevan", dat.DefaultAppID);
			// getPlist by app id yields a plist whose root node is the app element, with the
			// server settings as its attributes.
			XmlNode root = dat.getPlist ("bad_sollevan").getRoot ();
			Assert.Equal ("app", root.getTagName ());
			Assert.Equal ("bad_sollevan", root.getAttribute ("id"));
			Assert.Equal ("127.0.0.1", root.getAttribute ("server_host"));
			Assert.Equal ("8377", root.getAttribute ("server_port"));
			XmlNode home = root.getChild (0);
			Assert.Equal ("bad_sollevan_HOME", home.getAttribute ("id"));
			Assert.Equal ("Menu", home.getChild (0).getTagName ());
			Assert.Equal ("Kurpark", home.getChild (1).getText ());
			Assert.Empty (home.getChild (1).getChildren ());
			// Asking for the child one past the last index returns null rather than throwing.
			Assert.Null (home.getChild (home.getChildren ().Length));
		}
	}

	[Fact]
	public void MissingFileGivesPlaceholderAndIgnoredPlistIsGone ()
	{
		using (DatResource dat = new DatResource (new MyStreamRead (shippedBundle))) {
			// A missing file yields the shared placeholder object itself, checked by reference;
			// ignoring a plist removes both the plist and its entry in the md5 map.
			Assert.Same (Setup.IMAGE_NOT_FOUND, dat.getFile ("no_such_image.i"));
			Assert.True (dat.hasPlist ("bad_sollevan"));
			dat.ignorePlist ("bad_sollevan");
			Assert.False (dat.hasPlist ("bad_sollevan"));
			Assert.False (dat.getMd5Map ().ContainsKey ("bad_sollevan_app_plist.xml"));
		}
	}

	[Fact]
	public void NodeAttributesColoursAndCopies ()
	{
		FakeXmlNode node = new FakeXmlNode ("content", "text", new[] { "empty", "", "rgb", "#4C566C", "argb", "#804C566C" });
		Assert.Equal ("", node.getAttribute ("empty"));
		Assert.Null (node.getNonEmptyAttribute ("empty"));
		Assert.Null (node.getAttribute ("absent"));
		Assert.Equal (Color.Transparent, node.getColor ("absent"));
		// A six-digit colour gets full alpha, FF, in front; an eight-digit one keeps its first
		// pair, 80, as alpha. An absent attribute gives Transparent.
		Assert.Equal (new Color (unchecked((int)0xFF4C566C)), node.getColor ("rgb"));
		Assert.Equal (new Color (unchecked((int)0x804C566C)), node.getColor ("argb"));
		Assert.Equal (2, node.getColors ("rgb").Length);

		FakeXmlNode view = new FakeXmlNode ("view", "", new[] { "id", "v" }, node);
		// The XmlNode constructor copies the tree: edits to the copy's child leave the original
		// alone, and a later change to the original's id does not reach the copy.
		XmlNode copy = new XmlNode (view);
		copy.getChild (0).putAttribute ("rgb", "#000000");
		copy.getChild (0).setReplacementText ("changed");
		Assert.Equal ("#4C566C", node.getAttribute ("rgb"));
		Assert.Equal ("text", node.getText ());
		view.putAttribute ("id", "w");
		Assert.Equal ("w", view.fullAttributeAccess () ["id"]);
		Assert.Equal ("v", copy.getAttribute ("id"));
	}

	/// <summary>
	/// Writes a plist value as text with dictionary keys sorted, so the expected string does not
	/// depend on the dictionary's order.
	/// </summary>
	static string Show (object o)
	{
		if (o is Dictionary<string, object> d)
			return "{" + string.Join (",", d.OrderBy (p => p.Key).Select (p => p.Key + "=" + Show (p.Value))) + "}";
		return o is object[] a ? "[" + string.Join (",", a.Select (Show)) + "]" : o.ToString ();
	}

	// Whole trees read back: nested arrays and dictionaries before later entries, and a text of
	// 65536 characters or more, whose count is a 4-byte integer.
	[Fact]
	public void NestedCollectionsAndLongTextsReadBackWhole ()
	{
		string content = Path.Combine (Path.GetTempPath (), "plist-" + Guid.NewGuid ().ToString ("N"));
		// 70000 characters exceed 65535, the largest count two bytes can hold.
		string longText = new string ('x', 70000);
		Directory.CreateDirectory (Path.Combine (content, "bad_sollevan"));
		File.WriteAllText (Path.Combine (content, "bad_sollevan", "app_plist.xml"),
			"<app id=\"bad_sollevan\"><view id=\"a\"><block><content>eins</content></block></view><view id=\"b\">" + longText + "</view></app>");
		string dat = content + ".dat";
		// Packer.Pack builds the bundle bytes from the content folder for the listed app, with
		// bad_sollevan as the default app.
		File.WriteAllBytes (dat, Packer.Pack (content, new[] { "bad_sollevan" }, "bad_sollevan", 1));
		using (DatResource res = new DatResource (new MyStreamRead (dat))) {
			Plist plist = res.getPlist ("bad_sollevan");
			Assert.Equal (longText, plist.getRoot ().getChild (1).getText ());
			// The binary plist's first object is its root.
			Assert.Equal ("{ATTRIBUTES={id=bad_sollevan},CHILDREN=[{ATTRIBUTES={id=a},CHILDREN=[{CHILDREN=[{TAG=content,TEXT=eins}],TAG=block}],TAG=view},{ATTRIBUTES={id=b},TAG=view,TEXT=" + longText + "}],TAG=app}",
				Show (plist.readRef (0)));
		}
	}

	// The shipped bundle is what the pack command makes from stubs/Server/content.
	[Fact]
	public void PackerRebuildsTheShippedBundle ()
	{
		string home = ServerMain.ProjectDir ();
		string packed = Path.Combine (Path.GetTempPath (), "repacked_app_plist2.dat");
		Assert.Equal (0, Packer.Run (new[] { "pack", Path.Combine (home, "content"), packed }));
		// The comparison is byte for byte with the bundle under src, so packing must give the same
		// bytes each time for the same content.
		Assert.Equal (File.ReadAllBytes (Path.Combine (home, "..", "..", "src", "Assets", "app_plist2.dat")), File.ReadAllBytes (packed));
	}
}
