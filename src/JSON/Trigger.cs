/*
 * Empty Trigger type; CommObject's triggers list holds it as elements.
 */
namespace KnobsterToMelbetraAaoBridge.JSON
{
    public class Trigger
    {
    }
}
