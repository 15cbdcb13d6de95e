using System;

namespace Managed_midi_0
{
    public class RD
    {
        /// <summary>
        /// Members after None take consecutive values, so Receiver_Unlock is 1 and Get_UID is 14.
        /// Inserting or reordering a member renumbers every member after it.
        /// </summary>
        public enum midimessage {
            None = 0,
            Receiver_Unlock,
            ProductID,
            FirmwareID,
            HardwareID,
            /// <summary>
            /// The three calibration members are kept together, ahead of the data requests.
            /// </summary>
            Sw_thresh_Cal,
            Heel_Up_Cal,
            Toe_Down_Cal,
            Get_User_Cal_Data,
            Get_Factory_Cal_Data,
            Restore_Factory_Cal_Max,
            Restore_Factory_Cal_Min,
            Restore_Factory_Cal_Threshold,
            RebootMSD,
            Get_UID,
        };

        /// <summary>
        /// These are byte positions in a calibration reply. Zero holds position 0 so each value is
        /// a 16-bit reading split into an MSB and an LSB, with the checksum last at 7.
        /// </summary>
        public enum caldata {
            Zero = 0,
            calibMin_MSB,	//1 calmin
            calibMin_LSB,	//2 calmin
            calibMax_MSB,	//3 calmax
            calibMax_LSB,	//4 calmax
            /// <summary>
            /// The switch threshold pair comes after the min/max pairs and must stay in that order.
            /// </summary>
            thresholdSwitch_MSB,  //5
            thresholdSwitch_LSB,	//6
            /// <summary>
            /// The checksum must stay the last index, so a new field goes above it.
            /// </summary>
            chksum,	//7
        }

        /// <summary>
        /// These are byte positions in a unique-ID reply: four words of four bytes each (UID0 to
        /// UID3) at positions 1 to 16. The checksum sits at 17.
        /// </summary>
        public enum uiddata {
            Zero = 0,
            UID0_1,  //UID
            UID0_2,  //UID
            UID0_3,  //UID
            UID0_4,  //UID
            UID1_1,  //UID
            UID1_2,  //UID	
            UID1_3,  //UID	
            UID1_4,  //UID	
            UID2_1,  //UID
            UID2_2,  //UID	
            UID2_3,  //UID	
            UID2_4,  //UID	
            UID3_1,  //UID
            UID3_2,  //UID	
            UID3_3,  //UID	
            UID3_4,  //UID	
            /// <summary>
            /// The checksum must stay after UID3_4. Adding bytes moves it.
            /// </summary>
            chksum,
        }

        /// <summary>
        /// This always returns 4 bytes in the machine's byte order. On little-endian x86,
        /// 0x01020304 gives {0x04, 0x03, 0x02, 0x01}.
        /// </summary>
        public static byte[] ConvertInt32ToByteArray(UInt32 i)
        {
            return BitConverter.GetBytes(i);
        }

        /// <summary>
        /// These are status bytes. For 0x80 to 0xE0 the low nibble carries the channel, so 0xB3 is
        /// a ControlChange on channel index 3 and must be masked with 0xF0 before matching.
        /// </summary>
        public enum miditype {
            InvalidType           = 0x00,    ///< For notifying errors
            NoteOff               = 0x80,    ///< Note Off
            NoteOn                = 0x90,    ///< Note On
            AfterTouchPoly        = 0xA0,    ///< Polyphonic AfterTouch
            ControlChange         = 0xB0,    ///< Control Change / Channel Mode
            ProgramChange         = 0xC0,    ///< Program Change
            AfterTouchChannel     = 0xD0,    ///< Channel (monophonic) AfterTouch
            PitchBend             = 0xE0,    ///< Pitch Bend
            /// <summary>
            /// SystemExclusive and SystemExclusiveStart share 0xF0. Converting 0xF0 back to a name
            /// may give either one.
            /// </summary>
            SystemExclusive       = 0xF0,    ///< System Exclusive
            SystemExclusiveStart  = 0xF0,    ///< System Exclusive Start
            TimeCodeQuarterFrame  = 0xF1,    ///< MIDI Time Code Quarter Frame
            SongPosition          = 0xF2,    ///< Song Position Pointer
            SongSelect            = 0xF3,    ///< Song Select
            Undefined_F4          = 0xF4,    ///< Undefined (Reserved)
            Undefined_F5          = 0xF5,    ///< Undefined (Reserved)
            TuneRequest           = 0xF6,    ///< Tune Request
            SystemExclusiveEnd    = 0xF7,    ///< End of System Exclusive
            Clock                 = 0xF8,    ///< MIDI Beat Clock
            Undefined_F9          = 0xF9,    ///< Undefined (Reserved)
            /// <summary>
            /// Tick shares 0xF9 with Undefined_F9, so a name lookup on 0xF9 is ambiguous.
            /// </summary>
            Tick                  = 0xF9,    ///< MIDI Tick 
            Start                 = 0xFA,    ///< MIDI Start
            Continue_Do           = 0xFB,    ///< MIDI Continue
            /// <summary>
            /// There is no explicit value here, so this follows Continue_Do and becomes 0xFC.
            /// </summary>
            MidiStop                ,    ///< MIDI Stop
            Undefined_FD          = 0xFD,    ///< Undefined (Reserved)
            ActiveSensing         = 0xFE,    ///< Active Sensing
            SystemReset           = 0xFF,    ///< System Reset  
        };

       
	    /*
	     * Channel Mode Messages
	     * These are encoded in a Control Change message.
	     */
        public enum changenumber
        {
            BankSelect = 0x00,   ///< [CC  0] Bank Select
            ModulationWheel = 0x01,   ///< [CC  1] Modulation Wheel or Lever
            BreathController = 0x02,   ///< [CC  2] Breath Controller

            FootController = 0x04,   ///< [CC  4] Foot Controller
            PortamentoTime = 0x05,   ///< [CC  5] Portamento Time
            DataEntryMSB = 0x06,   ///< [CC  6] Data Entry
            ChannelVolume = 0x07,   ///< [CC  7] Channel Volume (formerly Main Volume)
            Balance = 0x08,   ///< [CC  8] Balance
            Pan = 0x0A,   ///< [CC 10] Pan
            ExpressionController = 0x0B,   ///< [CC 11] Expression Controller
            EffectControl1 = 0x0C,   ///< [CC 12] Effect Control 1
            EffectControl2 = 0x0D,   ///< [CC 13] Effect Control 2

            GeneralPurposeController1 = 0x10,   ///< [CC 16] General Purpose Controller 1
            GeneralPurposeController2 = 0x11,   ///< [CC 17] General Purpose Controller 2
            GeneralPurposeController3 = 0x12,   ///< [CC 18] General Purpose Controller 3
            GeneralPurposeController4 = 0x13,   ///< [CC 19] General Purpose Controller 4

            /// <summary>
            /// This is 0x20 above DataEntryMSB, the offset that pairs a controller's MSB with its
            /// LSB.
            /// </summary>
            DataEntryLSB = 0x26,   ///< [CC 38] Data Entry

            /// <summary>
            /// From 64 up, each member is a single controller number with no LSB partner.
            /// </summary>
            Sustain = 0x40,   ///< [CC 64] Damper Pedal on/off (Sustain)
            Portamento = 0x41,   ///< [CC 65] Portamento On/Off
            Sostenuto = 0x42,   ///< [CC 66] Sostenuto On/Off
            SoftPedal = 0x43,   ///< [CC 67] Soft Pedal On/Off
            Legato = 0x44,   ///< [CC 68] Legato Footswitch
            Hold = 0x45,   ///< [CC 69] Hold 2

            SoundController1 = 0x46,   ///< [CC 70] Sound Controller 1 (variation: 'Sound Variation')
            SoundController2 = 0x47,   ///< [CC 71] Sound Controller 2 (variation: 'Timbre/Harmonic Intens.')
            SoundController3 = 0x48,   ///< [CC 72] Sound Controller 3 (variation: 'Release Time')
            SoundController4 = 0x49,   ///< [CC 73] Sound Controller 4 (variation: 'Attack Time')
            SoundController5 = 0x4A,   ///< [CC 74] Sound Controller 5 (variation: 'Brightness')
            SoundController6 = 0x4B,   ///< [CC 75] Sound Controller 6
            SoundController7 = 0x4C,   ///< [CC 76] Sound Controller 7
            SoundController8 = 0x4D,   ///< [CC 77] Sound Controller 8
            SoundController9 = 0x4E,   ///< [CC 78] Sound Controller 9
            SoundController10 = 0x4F,   ///< [CC 79] Sound Controller 10

            GeneralPurposeController5 = 0x50,   ///< [CC 80] General Purpose Controller 5
            GeneralPurposeController6 = 0x51,   ///< [CC 81] General Purpose Controller 6
            GeneralPurposeController7 = 0x52,   ///< [CC 82] General Purpose Controller 7
            GeneralPurposeController8 = 0x53,   ///< [CC 83] General Purpose Controller 8

            PortamentoControl = 0x54,   ///< [CC 84] Portamento Control

            Effects1 = 0x5B,   ///< [CC 91] Effects 1 Depth (formerly External Effects Depth)
            Effects2 = 0x5C,   ///< [CC 92] Effects 2 Depth (formerly Tremolo Depth)
            Effects3 = 0x5D,   ///< [CC 93] Effects 3 Depth (formerly Chorus Depth)
            Effects4 = 0x5E,   ///< [CC 94] Effects 4 Depth (formerly Celeste [Detune] Depth)
            Effects5 = 0x5F,   ///< [CC 95] Effects 5 Depth (formerly Phaser Depth)

            DataIncrement = 0x60,   ///< [CC 96] Data Increment (Data Entry +1) (Value Ignored)
            DataDecrement = 0x61,   ///< [CC 97] Data Decrement (Data Entry -1) (Value Ignored)

            NRPNLSB = 0x62,   ///< [CC 98] Non-Registered Parameter Number LSB
            NRPNMSB = 0x63,   ///< [CC 99] Non-Registered Parameter Number MSB

            RPNLSB = 0x64,   ///< [CC 100] Registered Parameter Number LSB
            RPNMSB = 0x65,   ///< [CC 101] Registered Parameter Number MSB

            /// <summary>
            /// Members from 120 to 127 are channel mode messages, not ordinary controllers.
            /// </summary>
            AllSoundOff = 0x78,   ///< [CC 120] All Sound Off
            ResetAllControllers = 0x79,   ///< [CC 121] Reset All Controllers
            LocalControl = 0x7A,   ///< [CC 122] Local Control On/Off
            AllNotesOff = 0x7B,   ///< [CC 123] All Notes Off
            OmniModeOff = 0x7C,   ///< [CC 124] Omni Mode Off (+ all notes off)
            OmniModeOn = 0x7D,   ///< [CC 125] Omni Mode On (+ all notes off)
            MonoModeOn = 0x7E,   ///< [CC 126] Mono Mode On (+ poly off, + all notes off)
            PolyModeOn = 0x7F    ///< [CC 127] Poly Mode On (+ mono off, + all notes off)
        };

    /**
     *  Registered Parameter numbers
     *  To be used with controller Registered Parameter Number LSB(100) and MSB(101)
     *  to select the type of RPN and set its values by controller Data Entry 6(MSB) and 38(LSB).
     * (Named registeredparameternumbers so that the implementation of a RPN falls under its own
     * umbrella of named objects)
     */
        public enum registeredparameternumbers
        {
            PitchBendSensitivity = 0x000,  /// < Pitch Bend Sensitivity [0,127]
            ChannelFineTuning = 0x001,  /// < Channel Fine Tuning     [0,16383]
            ChannelCoarseTuning = 0x002,  /// < Channel Coarse Tuning   [28,100]
            SelectTuningProgram = 0x003,  /// < Tuning Program Select   [0,127]
            SelectTuningBank = 0x004,  /// < Tuning Bank Select      [0,127]
            ModulationDepthRange = 0x005  /// < Modulation Depth Range  [0,127]
        };
    }
}
