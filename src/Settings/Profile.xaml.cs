/*
 * Edits the shared Definitions values in a dialog: the constructor copies them into the text boxes
 * and radio buttons, Save writes them back, and Cancel closes without writing.
 */
using System.Windows;
using System.Windows.Input;

namespace KnobsterToMelbetraAaoBridge.Settings
{
    public partial class Profile : Window
    {
        public Profile()
        {
            InitializeComponent();

            tbDevId.Text = Definitions.Instance.WebApiID.ToString();
            tbWebAddress.Text = Definitions.Instance.WebApiIP;
            tbWebPort.Text = Definitions.Instance.WebApiPort.ToString();
            rbForceOn.IsChecked = Definitions.Instance.ForceKeyUp;
            rbForceOff.IsChecked = !Definitions.Instance.ForceKeyUp;
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// An empty or too large number keeps its current value, since the input filter still
        /// allows deletions; the changes take effect on the next send, without restarting.
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(tbDevId.Text, out int id))
                Definitions.Instance.WebApiID = id;
            Definitions.Instance.WebApiIP = tbWebAddress.Text;
            if (int.TryParse(tbWebPort.Text, out int port))
                Definitions.Instance.WebApiPort = port;
            Definitions.Instance.ForceKeyUp = (bool)rbForceOn.IsChecked;
            this.Close();
        }

        /// <summary>
        /// Rejects each piece of typed text that does not parse as an integer by marking the input
        /// handled, so a letter or a lone minus sign never reaches the box.
        /// </summary>
        private void tbDevId_TextChanged(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int.Parse(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same integer filter, applied to the port field.
        /// </summary>
        private void tbWebPort_TextChanged(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int.Parse(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }
    }
}
