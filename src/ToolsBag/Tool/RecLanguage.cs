namespace ToolsBag.Tool
{
    /// <summary>
    /// The cultures that the exports are written in.
    /// </summary>
    public static class RecLanguage
    {
        public const string En_US = "en-US";
        public const string De_DE = "de-DE";
        public const string Ja_JP = "ja-JP";
        public const string Fr_FR = "fr-FR";
        public const string Sp_SP = "sp-SP";
    }
}
