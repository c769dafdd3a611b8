using System.Collections.Generic;

namespace KnobsterToMelbetraAaoBridge.JSON
{
    /// <summary>
    /// Payload of the WebAPI json query: variables to read and write, buttons and triggers.
    /// </summary>
    public class CommObject
    {
        public List<SimVar> getvars { get; set; }
        public List<SimVar> setvars { get; set; }
        public List<Button> buttons { get; set; }
        public List<Trigger> triggers { get; set; }
    }
}
