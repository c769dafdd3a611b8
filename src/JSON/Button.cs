namespace KnobsterToMelbetraAaoBridge.JSON
{
    /// <summary>
    /// One button or dial event, sent as dev, chn, btn and bval.
    /// </summary>
    public class Button
    {
        public int dev { get; set; }
        public int chn { get; set; }
        public int btn { get; set; }
        public int bval { get; set; }
    }
}
