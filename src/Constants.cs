namespace VoiceAutocadPC
{
    /// <summary>
    /// File names that SendKeyEvents treats apart from a plain block: the blocks of category B
    /// are exploded after they are inserted, and the names of the three C lists are the layouts of
    /// the format templates in blocks/, each added from its own template.
    /// </summary>
    static class Constants
    {
        public static readonly string[] CategoryB = { "Title block" };

        /// <summary>Layouts of "Formats imperial set.dwt".</summary>
        public static readonly string[] CategoryCImperial = { "ANSI A", "ANSI B", "ANSI C", "ANSI D", "ANSI E" };

        /// <summary>Layouts of "Formats imperial arch set.dwt".</summary>
        public static readonly string[] CategoryCImperialArch = { "ARCH A", "ARCH B", "ARCH C", "ARCH D", "ARCH E", "ARCH E1" };

        /// <summary>Layouts of "Formats metric set.dwt".</summary>
        public static readonly string[] CategoryCMetrics = { "A0", "A1", "A2", "A3", "A4" };
    }
}
