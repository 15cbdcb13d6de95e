/*
 * Defines three distinct integer constants, numbered zero through two in order.
 */
namespace Managed_midi_0
{
    public static class Tab_Selected
    {
        public const int Reflash = 0;
        public const int Calibration = 1;
        public const int MidiDisplay = 2;
    }
}
