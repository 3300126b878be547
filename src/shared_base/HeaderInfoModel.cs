namespace shared_base
{
    using Android.Content;
    using Android.Graphics;

    /// <summary>This interface should be implemented by sharedbase users, but also adds
    /// behavior.</summary>
    public interface HeaderInfoModel
    {

        string getHeaderImage();

        string getHeader();

        string getSubHeader();

        string getHeaderActionTarget();

        string getHeaderDetailActionTarget();

        string getHeaderDetailImage();

        string getHeaderActionOverlay();

        string getHeaderFont();

        string getSubHeaderFont();

        /// <summary>Gets the color of the header background.</summary>
        Color getHeaderBackgroundColor();

        /// <summary>Gets the color of the header text.</summary>
        Color getHeaderForegroundColor();

        /// <summary>Gets the color of the sub header text.</summary>
        Color getSubHeaderForegroundColor();

        /// <summary>
        /// Color is a struct and cannot be null, so each of these flags tells whether the matching
        /// color getter holds a real value.
        /// </summary>
        bool hasHeaderBackgroundColor();

        bool hasHeaderForegroundColor();

        bool hasSubHeaderForegroundColor();

        bool hasHeaderImage();
        bool hasHeader();
        bool hasSubHeader();

        bool hasHeaderAction();

        /// <summary>
        /// Alignment is given as three separate flags for each header line, not as one value.
        /// </summary>
        bool isSubHeaderCenterAlignment();
        bool isSubHeaderRightAlignment();
        bool isSubHeaderLeftAlignment();

        bool isHeaderCenterAlignment();
        bool isHeaderRightAlignment();
        bool isHeaderLeftAlignment();
    }
}
