namespace shared_base
{
    /// <summary>
    /// Build constants of this app. DEV_APP is true only in a build with DEV_APP defined
    /// (dotnet build -p:DevApp=true).
    /// </summary>
    public static class Setup
    {
        public const string APP_ID = "bad_sollevan";

#if DEV_APP
        public static readonly bool DEV_APP = true;
#else
        public static readonly bool DEV_APP = false;
#endif

        public const string BUILD_TAG = "1.0";

        /// <summary>
        /// Used by the push poll; content requests use the root's server_host and server_port.
        /// </summary>
        public const string HOST_AND_PORT = "http://127.0.0.1:8377";

        /// <summary>
        /// Placeholder for missing files and images: a transparent 1x1 PNG.
        /// </summary>
        public static readonly byte[] IMAGE_NOT_FOUND = {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
            0x89, 0x00, 0x00, 0x00, 0x0B, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0x60, 0x00, 0x02, 0x00,
            0x00, 0x05, 0x00, 0x01, 0xE9, 0xFA, 0xDC, 0xD8, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44,
            0xAE, 0x42, 0x60, 0x82
        };

        /// <summary>
        /// Images at least this wide are stretched to the screen width; the root's image_stretch
        /// attribute sets it when an app loads.
        /// </summary>
        public static int MAGIC_IMAGE_STRETCH_BORDER = 250;
    }
}
