using Mafi.Localization;

namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// The mod ships no translations, so each text is shown as written.
    /// </summary>
    public static class ModTranslation
    {
        public static LocStrFormatted Loc(string text)
        {
            return new LocStrFormatted(text);
        }

        public static LocStrFormatted LocFmt(string format, params object[] args)
        {
            return new LocStrFormatted(string.Format(format, args));
        }
    }
}
