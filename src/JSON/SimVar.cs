/*
 * Empty SimVar type; CommObject's getvars and setvars lists hold it.
 */
namespace KnobsterToMelbetraAaoBridge.JSON
{
    public class SimVar
    {
    }
}
