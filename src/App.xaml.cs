using System.Windows;

namespace Managed_midi_0 {
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
