namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// The special character handling as a call on the text itself.
    /// </summary>
    internal static class ALSpecialCharHandlingExtensions
    {
        public static string TrimAndReplaceSpecialChars(this string Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(Value);
        }
    }
}
