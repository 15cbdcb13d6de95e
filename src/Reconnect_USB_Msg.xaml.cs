using System.ComponentModel;
using System.Windows;

namespace Managed_midi_0 {
    
    /// <summary>
    /// Directions for reconnecting the pedal after Reflash Now has copied the firmware
    /// </summary>
    public partial class Reconnect_USB_Msg : Window {

        public Reconnect_USB_Msg()
        {
            InitializeComponent();
        }

        // the main window shows and hides this one window again, so closing it only hides it
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
