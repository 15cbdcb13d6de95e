using Managed_midi_0;
using Xunit;

public class RequestTests
{
    // every request is sent as bytes [2], [1], [0] of RD.ConvertInt32ToByteArray, as the main window does
    [Fact]
    public void RequestCodeGivesStatusThenTwoDataBytes()
    {
        byte[] sendMidiMessage_byte = RD.ConvertInt32ToByteArray(0x0BB06302);   // REQUEST_UID

        Assert.Equal(new byte[] { 0xB0, 0x63, 0x02 },
            new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] });
    }
}
