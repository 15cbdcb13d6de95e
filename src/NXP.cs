/*
 * Holds two public string constants, kept apart from any logic.
 */
namespace Managed_midi_0
{
    public static class NXP
    {
        public const string VERSION_NUM = "V02.10";
        public const string ProductID = "1032";
    }
}
