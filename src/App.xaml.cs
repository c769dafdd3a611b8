using System.Windows;

namespace KnobsterToMelbetraAaoBridge
{
    public partial class App : Application
    {
    }
}
