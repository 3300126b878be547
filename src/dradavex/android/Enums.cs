/*
 * Two plain enums naming toolbar item kinds and URL span kinds.
 */
namespace dradavex.android {

	public enum ToolbarItemKind
	{
	    REFRESH, SEARCH, SORT, MAP, DEVAPP, FORWARD, BACK, WEB, EMAIL
	}

	public enum MyUrlSpanTypes
	{
    	MAIL, PHONE, LINK
	}
}
