namespace TalveRel
{
    /// <summary>
    /// Settings and gates shared by every window. The caller sets the settings before it opens a
    /// window; each has a working default.
    /// </summary>
    public static class Define_Global
    {
        public static string g_TERMINAL_NUMBER = "TR000001";

        // "Y" or "N".
        public static string g_IS_KIOSK = "N";

        // "Y" or "N". With g_IS_KIOSK "Y", the signature and the PIN are taken on this terminal.
        public static string g_INTERNAL_SIGN = "N";

        // Seconds to wait for the signature.
        public static string g_SIGN_TIMEOUT_FLAG = "30";

        // "Y" or "N".
        public static string g_LOG_FLAG = "Y";

        // Serial port of the card reader (a device path under Mono).
        public static string g_READER_PORT = "COM1";

        // Seconds the reader waits for a card.
        public static string g_READER_TIMEOUT = "30";

        public static string g_HOST_IP = "127.0.0.1";

        public static string g_HOST_PORT = "9100";

        // Cleared while a card is read; a second read meanwhile gets K082.
        public static bool isCardRead_Possible = true;

        // Set while a held card waits for its signature.
        public static bool isSignCancel_Possible = false;
    }
}
