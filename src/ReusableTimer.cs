/*
 * Groups five distinct integer constants, numbered one through five in order, so none of them has
 * the value zero.
 */
namespace Managed_midi_0
{
    public static class ReusableTimer
    {
        public const int DropdownComboBox_BinFiles = 1;
        public const int WaitForWebData = 2;
        public const int WaitForMSD_Drive = 3;
        public const int Reflash_FactoryCal = 4;
        public const int USB_Disconnected_Msg = 5;
    }
}
