namespace VoiceAutocadPC
{
    /// <summary>
    /// The fields of a block message such as
    /// "FileName: Door, Category: A, ScaleX: 1, ScaleY: 1, Rotation: 0", in that order.
    /// </summary>
    class CommandMessage
    {
        public string FileName { get; set; }
        public string Category { get; set; }
        public string ScaleX { get; set; }
        public string ScaleY { get; set; }
        public string Rotation { get; set; }
    }
}
