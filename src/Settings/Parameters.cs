/*
 * Settings persisted by XmlSerializer; the parameterless constructor supplies the defaults, which
 * remain for any element missing from the file.
 */
using System.Xml.Serialization;

namespace KnobsterToMelbetraAaoBridge.Settings
{
    public class Parameters
    {
        public int webApiSetID { get; set; }
        public string webApiIP { get; set; }
        public int webApiPort { get; set; }
        public bool forceKeyUp { get; set; }

        public Parameters()
        {
            webApiSetID = 772;
            webApiIP = "127.0.0.1";
            webApiPort = 9080;
            forceKeyUp = false;
        }
    }
}
