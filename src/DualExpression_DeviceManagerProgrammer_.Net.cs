using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Commons.Music.Midi;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Managed_midi_0
{
    public partial class MainWindow : Window
    {
        #region PRILARIX Device Communication

            /// <summary>
            /// StartReflashNow sends REQUEST_MSD1; Timer_Reflash_Tick then sends REQUEST_MSD2.
            /// </summary>
            public const uint REQUEST_MSD1 = 0x0BB06365;       // Device to Enter MSD
            public const uint REQUEST_MSD2 = 0x0BB0635A;       // Device to Enter MSD


            public const uint RECEIVE_UNLOCK1 = 0x0BB0636D;
            public const uint RECEIVE_UNLOCK2 = 0x0BB0635B;
            public const uint REQUEST_VERSION_NUMS = 0xB06301; // Device to send the firmware and hardware versions 

            public const uint REQUEST_UID = 0x0BB06302;        // Request the UID 
            public const uint REQUEST_USER_CAL_DATA = 0x0BB06303;  // Request the Calibration Data fom flash
            public const uint REQUEST_FACTORY_CAL_DATA = 0x0BB06308;// Request the Factory Calibration Data fom flash

            public const uint SET_USER_CAL_FROM_FACTORY = 0x0BB06307; // Request the Restore Calibration Data from Factory
            public const uint SET_CAL_HEEL_MAX = 0x0BB06306;   // Calibrate Heel - this transfers current adc value into cal memory
            public const uint SET_CAL_TOE_MIN = 0x0BB06305;    // Calibrate Toe - this transfers current adc value into cal memory
            public const uint SET_CAL_THRESH_SW = 0x0BB06304;  // Calibrate SW - this transfers current adc value into cal memory

            public const uint BURN_FACTORY_CAL_MAX = 0x0BB05000;   // unique bytes for resetting factory cal max value 
            public const uint BURN_FACTORY_CAL_MIN = 0x0BB05100;   // unique bytes for resetting factory cal min value
            public const uint BURN_FACTORY_CAL_THRES = 0x0BB05200; // unique bytes for resetting factory cal threshold value
            public const uint BURN_FACTORY_LSB = 0x0BB05300;       // unique bytes for resetting factory cal LSB value 

        #endregion

        #region variables and Defines

        // midi pin subscriptions - the managed dll needs to have the MidiAccess, Midi Output and Midi Input services
        // it needs to subscribe to for input and output on the midi device
        
        //temp folder for storing downloaded code
        string tempFolder = System.IO.Path.GetTempPath();

        IMidiAccess access;
        IMidiOutput output;
        IMidiInput input;

        // these store the header and product specific into (Dual Express Controller) from the returning midi data
        // ingeracts with the textboxes on the 1st Tab page
        byte[] PRODUCT_ID = new byte[6];
        /// <summary>
        /// Five version characters plus slot 5, which is set to a space before display.
        /// </summary>
        byte[] HW_VER = new byte[6];
        byte[] FW_VER = new byte[6];
        /// <summary>
        /// Filled by the Get_UID reply, indexes 0-15.
        /// </summary>
        byte[] UID_CODE = new byte[16];


        //converting the data from the hardware into the calibration values
        // these are just to keep track of the factory run firmware calibration values
        public struct CalibData
        {
            public ushort CalMin;
            public ushort CalMax;
            public ushort Threshold_SW;
        }

        // generic midi message declarations used through the code as it responds to the different
        // midi commands that it either sends or that come in from the hardware device
        private byte StatusByte;
        private byte DataByte1;
        private byte DataByte2;


        // this is the message structure that gets populated by the GUI depending on which tab is open
        // Sending messsages on Midi Out with this structure filled out 
        // tells the device what to start sending back
        public struct MidiData
        {
            public byte Status;
            public byte Data1;
            public byte Data2;
            public byte Type;
            public byte TabOpen;
            public bool DataChanged;    // when new midi data comes in gets set, timer clears at same time the text box is updated
        }

        
        // the next 3 sections hold the variables for to reflash the 
        // firmware that gets object "burned into the SAM chip
        public struct UIDData           // all read from the Device - 
        {
            public UInt32 Word0;
            public UInt32 Word1;
            public UInt32 Word2;
            public UInt32 Word3;
        }

        
        
        // lots of comparisons to see what hardware info is connected
        byte chkSum;
        public const bool MIDI_NOT_CONNECTED = false;
        public const bool MIDI_CONNECTED = true;

        // used to keep track of the state of the connection to the hardware device
        bool USB_Connected;
        /// <summary>
        /// Ensures the disconnect popup is shown once per disconnect.
        /// </summary>
        bool USB_Message_displayed;


        // when using timers to delay for responses this is what is used
        
        public struct DRIVE_REFLASH
        {
            public int Timeout_Delay;
            public string MSD_Drive;
            public string Drive_Letter;
            public bool Drive_Found;
            public bool Started;
            public bool AutoplayDisabled;
            public bool Wait_for_Restart;  // this one we are wating for the reconnect to happen after USB branks up and goes away and comes back
        }

        // If we are trying to get data back from the linked hardware
        // this is used to count  the messages as well as the data that is returned
        int Requested_Data_Counter;
        int Request_ErrorCounter;

        // when wainting for user to select something or download to take place
        // then presen an error 
        int ReusableTimer_Type;

        string File_To_Burn;

        // current requesed message and the  calibration data structure storage
        RD.midimessage Requested_Data;
        DRIVE_REFLASH Reflash;
        CalibData FactoryCal;
        CalibData UserCal;
        /// <summary>
        /// Holds the high byte between the two messages of a pair, and is reset to 0 once the value
        /// is built.
        /// </summary>
        ushort MSB_In;

        // updated in the timer tick function when new data from hardware is read state machine
        // what we got back, was the data for text, or starting to reflash
        // not used - 0x0
        // flash reflash - is when we are starting to update the Hardware bootloader code - 0xF -2 cases
        // used this to indicate which tab i sopen and what data came back
        MidiData MID_Message;
        
        // update firware from the net 
        WebClient wc = new WebClient();

        // wait timers for the user window events to so they do not crash the system
        DispatcherTimer Timer_OneTime = new DispatcherTimer(); // popup windows for the errors - and one time user interaction reqs
        DispatcherTimer Timer_CheckUSB = new DispatcherTimer();
        DispatcherTimer Timer_WaitForDrive = new DispatcherTimer();
        DispatcherTimer Timer_Request_Data = new DispatcherTimer();
        DispatcherTimer Timer_Reflash = new DispatcherTimer();
        DispatcherTimer Timer_Text_Update = new DispatcherTimer();
        
        // set up window with the directions for reconnect after downloading new firmware
        Reconnect_USB_Msg ReconnectMsgWindow = new Reconnect_USB_Msg();

        /// <summary>
        /// Either "online" or "local"; it decides whether Btn_ReflashNow_Click downloads or copies.
        /// </summary>
        string Binfile_source = "online";


        #endregion

        // checks the MIDI ports to see if theh PRILARIX DEVICE is plugged into a USB port. 
        // this enable to the other functions as the are using the MIDI port to communicate with
        private void SetupMidiDevices() 
        {
          try
          {
            // if we are not connected yet to a device - the USB cable was just plugged in / the software just launched
            // see if a device has just been connected, if already connected just return
            access = Commons.Music.Midi.MidiAccessManager.Default;
                    
            // The output is disposed here and reopened by SwitchToOutputDevice when the named port
            // is found.
            if (output != null)
            {
                output.Dispose();
            }

            // With no outputs the method returns before looking at inputs, so the input side is
            // opened only when an output exists.
            if (!access.Outputs.Any())
                return;

            // because output was disposed, we need to reselect current
            foreach (var o in access.Outputs.ToList())
            {
              if (o.Name == "PRILARIX DUAL EXPRESSION")
                        SwitchToOutputDevice(o.Id, false);
            }

            if (!access.Inputs.Any())
                return;

            foreach (var i in access.Inputs.ToList())
            {
              if (i.Name == "PRILARIX DUAL EXPRESSION")
                SwitchToInputDevice(i.Id, false);
            }
          }
          catch (Exception e)
          {
            MessageBox.Show("Error 01 SetupMidiDevices - " ,e.ToString());
          }
        }

        // always start sending and receiving data on the tab1 datapage
        // tab1 is the first tab and has open to 0 (first tab)
        void SwitchToOutputDevice(string deviceId, bool withUI)
        {
       
          try
          {
            if (output != null)
            {
              output.Dispose(); 
              output = null;
              
            }

            // .Result blocks the UI thread until the port is open. Failures surface as an
            // exception caught below.
            output = access.OpenOutputAsync(deviceId).Result;

          }
          catch (Exception ex)
          {
            MessageBox.Show("Error 02 USB SwitchToOutputDevice - ", ex.ToString());
          }

        }

        void SwitchToInputDevice(string deviceId, bool withUI) 
        {
          try
          {
            if (input != null)
            {
              input.Dispose();
              input = null;
            }

            input = access.OpenInputAsync(deviceId).Result;


            /* Timers for the sending requests of message from the device and 
             * returning midi messages from the hardware device which are interpreted here, and
             * used for updating the the*/ 

             USB_Connected = MIDI_CONNECTED;
             // The "not connected" popup can be shown again after the next disconnect.
             USB_Message_displayed = false;

            ComboBox1.Items.Clear();
            ComboBox1.Items.Add("PRILARIX DUAL EXPRESSION");

            if(ComboBox1.Items.Count > 0)
              ComboBox1.SelectedIndex = 0;

            // Text updates stay off until a tab is selected; TabControl_SelectionChanged turns
            // them back on.
            Timer_Text_Update.IsEnabled = false;
            MID_Message.TabOpen = Tab_Selected.Reflash;                                        

            // subscribes to the connection - creates a new thread that the hardware commincates through
            input.MessageReceived += (obj, e) => {

              // this is how the messages get interpreted - hardware sends and we want 
              Process_Incoming_Midi_Msg(e);
              
            };
            
            
            // Every new connection restarts the request chain: unlock, versions, user calibration,
            // factory calibration, UID.
            Requested_Data = RD.midimessage.Receiver_Unlock;
            Timer_Request_Data.IsEnabled = true;
          }

          catch(Exception ex)
          {
            MessageBox.Show("Error 03 USB SwitchToInputDevice - ", ex.ToString());
          }
        }

        // since the user may be using there pc for other things we have to start this software first
        // start some timers that wait for the user to do selection before actually closing a drive 
        // and booting in to the new object code
        public MainWindow()
        {
          try
          {
            Timer_CheckUSB.Interval = TimeSpan.FromMilliseconds(200.0);
            Timer_CheckUSB.Tick += Timer_CheckUSB_Tick;

            Timer_OneTime.Interval = TimeSpan.FromMilliseconds(100.0);
            Timer_OneTime.Tick += Timer_OneTime_Tick;

            Timer_WaitForDrive.Interval = TimeSpan.FromMilliseconds(100.0);
            Timer_WaitForDrive.Tick += Timer_WaitForDrive_Tick;

            Timer_Request_Data.Interval = TimeSpan.FromMilliseconds(50.0);
            Timer_Request_Data.Tick += Timer_RequestID_Tick;

            Timer_Reflash.Interval = TimeSpan.FromMilliseconds(50.0);
            Timer_Reflash.Tick += Timer_Reflash_Tick;

            Timer_Text_Update.Interval = TimeSpan.FromMilliseconds(1);
            Timer_Text_Update.Tick += Timer_Text_Update_Tick;

            // The controls must exist before Timer_CheckUSB starts, because its tick writes to
            // them.
            InitializeComponent();
            Timer_CheckUSB.Start();


            ComboBox_BinFiles.SelectedIndex = -1;
          }
          catch (Exception ex)
          {
            MessageBox.Show("Error 04 Timers - ", ex.ToString());
          }
        }

        /// <summary>
        /// Packs one byte value into the three-byte calibration message. The top byte is
        /// PRILARIX_ID plus index. Values 128-255 set 0x01 in the middle byte and send x - 128 in
        /// the low byte, so the low byte stays under 128.
        /// </summary>
        uint FormatByteforMIDITX(uint x, int index)
        {
            byte PRILARIX_ID = 0xAA;      
            uint x_uint32;

            // lower 127 first
            if (x < 128)
            {
                // In C# + binds tighter than <<, so this equals the bracketed form in the else
                // branch.
                x_uint32 = (uint)(PRILARIX_ID + index << 16);
                x_uint32 = x_uint32 + x;
            }
            else
            {
                // Example: x = 200, index = 3 gives (0xAA + 3) << 16 = 0xAD0000, plus 0x100, plus
                // 72, which is 0xAD0148. x = 100, index = 0 gives 0xAA0064.
                x = x - 128;       // this is the copmenent of the value greater than 127 
                x_uint32 = (uint)((PRILARIX_ID + index) << 16);
                x_uint32 = x_uint32 + 0x100 + x;
            }
  
            return x_uint32;
        }

        // these are the factory calibration values, but these are stored so not to loose this 
        // data if the user does some damage to the other user calibration data
        void Burn_Factory_Flash_Settings()
        {
          byte[] sendMidiMessage_byte;

          uint Cal_MSB, Cal_LSB;


            if (output != null)
            {
                // Example: CalMax 968 gives MSB 3, sent as 0xAA0003, and LSB 200, sent as
                // 0xAD0148.
                Cal_MSB = (uint)(FactoryCal.CalMax & 0xFF00) >> 8;
                Cal_LSB = (uint)(FactoryCal.CalMax & 0xFF);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_MSB, 0));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0]}, 0, 3, 0);
                Thread.Sleep(5);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_LSB, 3));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                Thread.Sleep(5);
            }

            if (output != null)
            {
                Cal_MSB = (uint)(FactoryCal.CalMin & 0xFF00) >> 8;
                Cal_LSB = (uint)(FactoryCal.CalMin & 0xFF);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_MSB, 1));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                Thread.Sleep(5);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_LSB, 3));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                Thread.Sleep(5);
            }

            if (output != null)
            {
                Cal_MSB = (uint)(FactoryCal.Threshold_SW & 0xFF00) >> 8;
                Cal_LSB = (uint)(FactoryCal.Threshold_SW & 0xFF);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_MSB, 2));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                Thread.Sleep(5);
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(FormatByteforMIDITX(Cal_LSB, 3));
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                // The longer pause after the last pair gives the device time before the request
                // chain starts again in Timer_CheckUSB_Tick.
                Thread.Sleep(50);
            }
        }


        // This function does nothing at the moment
        private void USB_Found()
        {

        }

        /* for TX/RX on the MIDI IO - this variable is used to see if a restart has happend - a USB
         * had been plugged in - unfortunately is application needs a restart if you unplug the cable -
         * or you have to restart the device anyway for the calibration routins to work */
        private bool IsConnected() // implemented as a seperate function to be clean. can be put in the timer event if you want
        {
            bool isVendorPresent = false;

            if (USB_Connected)
            {
                foreach (var o in access.Outputs.ToList())
                {
                 if (o.Name == "PRILARIX DUAL EXPRESSION")
                  isVendorPresent = true;
                }

            }
            else
              isVendorPresent = false;

         return isVendorPresent;
         
        }

    // before using the output - the midi ports need to be checked that they have not been closed by the 
    // user
    private void Timer_CheckUSB_Tick(object sender, EventArgs e)
    {
        try
        {
            // Polled every 200 ms. On a disconnect it tears down the ports once. While no device
            // is connected, each tick calls SetupMidiDevices to look for the device again.
            if (IsConnected() == false)
            {
                if (USB_Connected)
                {
                    USB_Connected = MIDI_NOT_CONNECTED;  // Flag for USB Connection
                    if (output != null)
                        output.Dispose();
                    if (input != null)
                        input.Dispose();
                    output = null;
                    input = null;

                    // During a reflash the device is expected to drop off the bus. The disconnect
                    // is turned into Wait_for_Restart instead of the "connect USB" message.
                    if (Reflash.Started)
                    {
                        Reflash.Started = false;
                        Reflash.Wait_for_Restart = true;
                    }
                    else if (USB_Message_displayed == MIDI_NOT_CONNECTED)
                    {

                        // Reached only once per disconnect; SwitchToInputDevice resets
                        // USB_Message_displayed when the device comes back.
                        Txt_Max_Toe_User.Text = "";
                        Txt_Min_Heel_User.Text = "";
                        Txt_SwThresh.Text = "";

                        Txt_Max_Toe_Factory.Text = "";
                        Txt_Min_Heel_Factory.Text = "";
                        Txt_SwThresh_Factory.Text = "";
                        Txt_RawValue.Text = "";

                        Txt_FWVersion.Text = "";
                        Txt_HWVersion.Text = "";
                        Txt_Product.Text = "";
                        Txt_UID.Text = "";

                        ProgressBar1.Value = 0;

                        Requested_Data_Counter = 0;

                        ComboBox1.Text = "";
                        ComboBox1.SelectedIndex = -1;

                        // The message is shown from Timer_OneTime 50 ms later, not from inside
                        // this tick.
                        ReusableTimer_Type = ReusableTimer.USB_Disconnected_Msg;
                        Timer_OneTime.Interval = TimeSpan.FromMilliseconds(50);
                        Timer_OneTime.IsEnabled = true;
                    }
                    USB_Message_displayed = true;
                }
                else
                    SetupMidiDevices();
            }

            // this means a restart of the device is required 
            // this happend after the software a reconnect of the device
            // otherwisw - the middivice is not REALY disconnected so the next time 
            // it is plugged in - that device has to be unplugged the values will be wrong because
            // the device was not correctly restarted
            else if (Reflash.Wait_for_Restart)
            {
                // After a reflash, the first tick that sees the device again writes the factory
                // calibration back and restarts the full request chain from Receiver_Unlock.
                Reflash.Wait_for_Restart = false;
                // first get the factory Calibration firmware settings back - before proceeding
                Burn_Factory_Flash_Settings();

                ReconnectMsgWindow.Hide();
 
                Btn_ReflashNow.Content = "Reflash Now";
                Requested_Data = RD.midimessage.Receiver_Unlock;
                Timer_Request_Data.IsEnabled = true;
                File_To_Burn = "";
                TextBox1.Text = ""; // clear the midi text box 

                FileToBurn.Text = "";
                ComboBox_BinFiles.SelectedIndex = -1; 
                Binfile_source = "online";

            }
            Timer_CheckUSB.IsEnabled = true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error 05 Timer_CheckUSB_Tick - ", ex.ToString());
        }

    }


    public void Timer_OneTime_Tick(object sender, EventArgs e)
    {
      switch (ReusableTimer_Type)
      {
        case ReusableTimer.DropdownComboBox_BinFiles:
          ComboBox_BinFiles.IsDropDownOpen = true;
        break;

        case ReusableTimer.WaitForWebData:
          MessageBox.Show("Error Not able to download file - Check Internet Connection");
          Btn_GetCode.Content = "Get Code";
        break;

        case ReusableTimer.WaitForMSD_Drive:
          MessageBox.Show("Error MSD Drive not Found for Reflash");
        break;

        case ReusableTimer.USB_Disconnected_Msg:
          MessageBox.Show("No MIDI devices connected, Please connect USB");
        break;
      }
      // All popups from this timer are one-shot; callers re-enable it and set its interval each
      // time.
      Timer_OneTime.IsEnabled = false;
    }

    /* used after the device has started the MSD (Mass Storage Drive) Program 
     * need to wait for it to show up as a external drive (with the correct
     * name . starts the burning of the bin file object code inside FW dir  ) */            
    private void Timer_WaitForDrive_Tick(object sender, EventArgs e)
    {
      // The interval is 100 ms, so the 20000 ms limit is about 200 ticks. Timeout_Delay is reset
      // only in Btn_ReflashNow_Click.
      Reflash.Timeout_Delay = Reflash.Timeout_Delay + 100;

      if (Reflash.Timeout_Delay > 20000)     // 20 second timeout
      {
        Timer_WaitForDrive.IsEnabled = false;
        Reflash.Drive_Found = false;
        MessageBox.Show("Error WaitForDrive Timeout");
      }
      else
        CheckDrive();
    }

    /// <summary>
    /// A one-shot tick that sends the request for the current Requested_Data step. Callers set
    /// Requested_Data and then enable the timer. The tick disables itself, and the replies in
    /// Process_Incoming_Midi_Msg move the chain on.
    /// </summary>
    private void Timer_RequestID_Tick(object sender, EventArgs e)
    {
        byte[] sendMidiMessage_byte;

        // midi message 176 - which is status bit
        
        if (Requested_Data == RD.midimessage.Receiver_Unlock)
        {
            if (output != null)
            {
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(RECEIVE_UNLOCK1);
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }
            Thread.Sleep(5);

            if (output != null)
            {
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(RECEIVE_UNLOCK2);
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }
            Thread.Sleep(5);

            if (output != null)
            {
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_VERSION_NUMS);
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }
            Requested_Data = RD.midimessage.ProductID;
        }
        else if (Requested_Data == RD.midimessage.ProductID)
        {
          if (output != null)
          {
            sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_VERSION_NUMS);
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
          }
        }
///////////////////////////////////////  Calibaration Requestes

        // request AutoCalibration Data - Factory - The original factory calibration
        else if (Requested_Data == RD.midimessage.Get_Factory_Cal_Data)
        {
          if (output != null)
          {
            sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_FACTORY_CAL_DATA);
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
          }
        }
        // Read EEPROM Calibration Data - User - The last calibration made
        else if (Requested_Data == RD.midimessage.Get_User_Cal_Data)
        {
          if (output != null)
          {
            sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_USER_CAL_DATA);
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
          }
        }
        else if (Requested_Data == RD.midimessage.Get_UID)
        {
          if (output != null)
          {
            sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_UID);
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
          }
         
        }
////////////////////////////////////////
        // delay before trying next time
        Timer_Request_Data.IsEnabled = false;
        chkSum = 0;
        Requested_Data_Counter = 0;
        
    }


    // always turn the syetem into a MSD not a DFU_Bootloader.
    // if it was a DFU could not do anything - so returns to functions requested till it is in the MSD mode
    private void Timer_Reflash_Tick(object sender, EventArgs e)
    {
        byte[] sendMidiMessage_byte;
        // both of these two solutions work to enter the MSD. REQUEST_MSD1 also works 
        if (output != null)
        {
           sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_MSD2);
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
        }
        else 
        {
            MessageBox.Show("Error - MIDI Disconnected");
        }
        // A one-shot: it sends once, then hands over to the drive polling.
        Timer_Reflash.IsEnabled = false;
        Timer_WaitForDrive.IsEnabled = true;
     }

        
    // this function looks for new updates to the red text console 
    // which is the midi message display console of the incoming midi data 
    // on tab2
    private void Timer_Text_Update_Tick(object sender, EventArgs e)
    {
        if (MID_Message.Type == 0) // show text
        {
            if (MID_Message.DataChanged == true)
            {
                MID_Message.DataChanged = false;

                // The log keeps about 200 lines: the newest line is added at the top and the last
                // line is dropped once the count is over 200.
                if (TextBox1.LineCount > 200)
                {
                    TextBox1.Text = TextBox1.Text.Remove((TextBox1.Text.LastIndexOf(Environment.NewLine)));
                }

                TextBox1.Text = string.Format("Channel {0:d2} : Control Change {1:d2} : Expression {2:d2}{3}", 1, 11, MID_Message.Data2, "\r\n") + TextBox1.Text;
                Txt_RawValue.Text = DataByte2.ToString();

                if (MID_Message.Data2 < 128)
                    ProgressBar1.Value = MID_Message.Data2;

            }
        }
    }

    // copy the prepared firmware.bin onto the device drive - file has to be of the correct
    // product with coreect firmware version to all work
    void BurnFile()
    {
        try
        {
            // Both a found drive and a downloaded or copied firmware.bin in the temp folder are
            // required. Otherwise nothing happens and no error is shown.
            if ((Reflash.Drive_Found == true) && File.Exists(tempFolder + "firmware.bin"))
            {
              // File.Copy without the overwrite flag throws if the target exists, so the old file
              // is deleted and the loop waits until it has really gone.
              File.Delete(Reflash.Drive_Letter.Trim() + "firmware.bin"); // some bins are larger than others so they need to be deleted before a new file is put into the drive
              while (File.Exists(Reflash.Drive_Letter.Trim() + "firmware.bin"))
              {
              }

              File.Copy(tempFolder + "firmware.bin", Reflash.Drive_Letter.Trim() + "firmware.bin");

                    Btn_ReflashNow.Content = "Reflash Done";


                // This restores the Autoplay setting saved in Btn_ReflashNow_Click. It stays 1
                // only if it was already 1 before the reflash.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers", true);
                if (Reflash.AutoplayDisabled == true)
                {
                    key.SetValue("DisableAutoplay", 1);
                }
                else
                {
                    Reflash.AutoplayDisabled = false;
                    key.SetValue("DisableAutoplay", 0);
                }
                key.Close();
                ReconnectMsgWindow.Show();
                // Timer_CheckUSB_Tick clears this flag when the MIDI device is seen again.
                Reflash.Wait_for_Restart = true;
            }
        }
          catch (Exception ex)
          {
            MessageBox.Show("Error 06 BurnFile " + ex.Message);
          }
      }

/* this is used to check that a device has entered the MSD mode and can now
 * be written to. */
      private void CheckDrive()
      {
        // search the files looking for the known vendor - the firware.bin file is display it, this needs to match the product that is 
        // attached  
        try
        {
            foreach (DriveInfo device in DriveInfo.GetDrives())
            {
              if (device.IsReady && (device.VolumeLabel == "CRP DISABLD") ) // at the moment this is good enough for this vendors MSD label
              {
                 // The timer stops before BurnFile runs, so the copy is not started again on the
                 // next tick.
                 Timer_WaitForDrive.IsEnabled = false;
                 // DriveInfo.Name includes the trailing backslash (for example "E:\"), so
                 // appending "firmware.bin" gives a path at the drive root.
                 Reflash.Drive_Letter = device.Name;

                 if (Reflash.Drive_Letter.Length > 0)
                 {
                    Reflash.Drive_Found = true;
                    Btn_ReflashNow.Content = "Wait..3";
                    BurnFile();
                 }
               }
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show("Error 07 CheckDrive - ", ex.Message);
          }
      }

        // Other Fucntions / Event Handlers

        private void BtnCalUpdate_Click(object sender, RoutedEventArgs e)
        {
         
            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;

        }

        private void Btn_CalSwitchThresh_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendMidiMessage_byte;

            Requested_Data = RD.midimessage.Sw_thresh_Cal;

            Requested_Data_Counter = 0;
            if (output != null)
            {
              sendMidiMessage_byte = RD.ConvertInt32ToByteArray(SET_CAL_THRESH_SW);
              output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }

            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;

        }

        private void Btn_CalDown_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendMidiMessage_byte;

            Requested_Data = RD.midimessage.Toe_Down_Cal;

            Requested_Data_Counter = 0;
            if (output != null)
            {
              sendMidiMessage_byte = RD.ConvertInt32ToByteArray(SET_CAL_TOE_MIN);
              output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }

            // The bar shows the extreme being captured: 127 for toe and 0 for heel.
            ProgressBar1.Value = 127;

            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;

        }

        private void Btn_CalUp_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendMidiMessage_byte;

            Requested_Data = RD.midimessage.Heel_Up_Cal;

            Requested_Data_Counter = 0;
            if (output != null)
            {
              sendMidiMessage_byte = RD.ConvertInt32ToByteArray(SET_CAL_HEEL_MAX);
              output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }

            ProgressBar1.Value = 0;

            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;


        }

        private void Btn_Cal_Restore_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendMidiMessage_byte;

            if (output != null)
            {
                // The device copies factory calibration into user calibration, and the read below
                // shows the result.
                sendMidiMessage_byte = RD.ConvertInt32ToByteArray(SET_USER_CAL_FROM_FACTORY);
                output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            }


            Timer_Text_Update.IsEnabled = false;

            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;
        }


        private void BtnCalUpdate_Click(object sender, EventArgs e)
        {     
            Requested_Data = RD.midimessage.Get_User_Cal_Data;
            Timer_Request_Data.IsEnabled = true;
        }

        // when you select a file - request the calibration data
        private void ComboBox_BinFiles_OnSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the list is cleared
            // or reset after a reflash.
            if (ComboBox_BinFiles.SelectedIndex >= 0)
            {
                File_To_Burn = ComboBox_BinFiles.SelectedItem.ToString();
                Binfile_source = "online";
                FileToBurn.Text = File_To_Burn;

                // Reading user and then factory calibration refreshes FactoryCal before a reflash,
                // so it is current when it is written back afterwards.
                Requested_Data = RD.midimessage.Get_User_Cal_Data;
                Requested_Data_Counter = 0;
                if (output != null)
                {
                  byte[] sendMidiMessage_byte;

                  sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_FACTORY_CAL_DATA);
                  output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
                }

                Requested_Data = RD.midimessage.Get_User_Cal_Data;
                Timer_Request_Data.IsEnabled = true;
            }
        }

        // close the map file and see what files are available dependent on the UID and firware
        // ID of the device 
        // UID = 2byte command body
        private void DownloadFirmwareMapCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
              // Unsubscribing first means each Get Code click leaves only the one handler it
              // added.
              wc.DownloadStringCompleted -= DownloadFirmwareMapCompleted;
              if (e.Cancelled && e.Error == null)
              {
                  MessageBox.Show("Get Code failed to download Firmware Map");
              }
              else
              {
                string s = e.Result;
                wc.Dispose();

                string[] lines = s.Split('\n');


                // This cancels the pending 2 s "not able to download" popup.
                Timer_OneTime.IsEnabled = false;
                Btn_GetCode.Content = "Select Firmware";

                foreach (string BinFile in lines)
                {
                  // Map rows are comma-separated: product ID, hardware version, file path. Lines
                  // containing "----" or "HW_ID" are skipped.
                  if ((!BinFile.Contains("----")) && (!BinFile.Contains("HW_ID")))
                  {
                    string[] columns = BinFile.Split(',');
                    if (columns.Length > 1)
                    {
                     
                      // The hardware column is compared with the displayed text, so it must
                      // include the leading "v" added when HW_VER was shown.
                      if ((String.Compare(NXP.ProductID, columns[0].Trim()) == 0) && (String.Compare(Txt_HWVersion.Text.Trim(), columns[1].Trim()) == 0)) // product ID and Hardware versions must match
                      {
                        ComboBox_BinFiles.Items.Add(Path.GetFileName(columns[2].Trim()));
                      }
                    }
                  }

                }

                // The drop-down is opened 250 ms later from Timer_OneTime_Tick.
                ReusableTimer_Type = ReusableTimer.DropdownComboBox_BinFiles;
                Timer_OneTime.Interval = TimeSpan.FromMilliseconds(250.0);
                Timer_OneTime.IsEnabled = true;

              }

            }
            catch (Exception ex)
            {
              MessageBox.Show("Error 08 DownloadFirmwareMapCompleted -" + ex.Message);
            }
        }

        // used to make sure a few things happen
        // 1 - include that any binfile needs to match the PID and HWID
        //     this makes sure that anything put into the device won't brick it
        //     you can't just download eerything - all objects lik k1000 and DX7 
        //     are all for independent products
        // 2 - delete firmware.bin from temp so a new one can be downloaded
        // 3 - minor cosmetics too
        private void Btn_GetCode_Click(object sender, RoutedEventArgs e)
        {
          try
          {
            if (USB_Connected)
            {
              // With Proxy null, WebClient connects directly and skips proxy detection.
              wc.Proxy = null;

              // Items are removed from the end so the remaining indexes do not shift.
              for (int i = ComboBox_BinFiles.Items.Count; i > 0; --i)                         //from the selection box to empty the file list
                ComboBox_BinFiles.Items.RemoveAt(i - 1);

              Btn_GetCode.Content = "Wait..";

              ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
              string firmware_Map_URL = "https://firmware.pedal-vendor.example/DualExpressionFirmware.map";

              // create a new one of these before to remove them from the listening
              wc.DownloadStringCompleted += DownloadFirmwareMapCompleted; 
              wc.DownloadStringAsync(new Uri(firmware_Map_URL));

              // If the map has not arrived within 2 s, the error popup is shown. A later
              // completion still fills the list.
              ReusableTimer_Type = ReusableTimer.WaitForWebData;
              Timer_OneTime.Interval = TimeSpan.FromSeconds(2.0);
              Timer_OneTime.IsEnabled = true;
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show("Error 09 Btn_GetCode_Click -" + ex.Message);
          }
        }



    private void StartReflashNow()
    {
        byte[] sendMidiMessage_byte;

        if (output != null)
        {
            // REQUEST_MSD1 goes out here and REQUEST_MSD2 follows from Timer_Reflash_Tick 50 ms
            // later.
            sendMidiMessage_byte = RD.ConvertInt32ToByteArray(REQUEST_MSD1);  // REQUEST_MSD1 NORMAL BUTTON, FIRMWARE MAP
            output.Send(new byte[] { sendMidiMessage_byte[2], sendMidiMessage_byte[1], sendMidiMessage_byte[0] }, 0, 3, 0);
            // this works to put device into MSD storage mode
            Timer_Reflash.IsEnabled = true;
        }

    }


    /* use this data download the filename selected off the webpage
     */ 
    private void FileDownloadComplete(object sender, AsyncCompletedEventArgs e)
    {
        // Size in bytes of the file
        FileInfo fileToTestSize = new FileInfo(tempFolder + "firmware.bin");

        wc.DownloadFileCompleted -= FileDownloadComplete;
        // A result under 100 bytes is treated as a failed download, the same as a transfer error.
        if (e.Error != null || fileToTestSize.Length < 100)
        {
            MessageBox.Show("Error - No File Found on Website. Please update Map file");
            Reflash.Started = false;
            Btn_ReflashNow.Content = "Reflash Now";
            File_To_Burn = "";
            wc.Dispose();
        }
        else if (e.Cancelled && e.Error == null)
        {
            MessageBox.Show("Get Code failed to download");
        }
        else
        {
            wc.Dispose();
            Btn_ReflashNow.Content = "Wait..2";
            StartReflashNow();
            Reflash.Drive_Found = false;
            Timer_WaitForDrive.IsEnabled = true;
        }

    }

    private void Btn_ReflashNow_Click(object sender, RoutedEventArgs e)
    {
        Timer_Text_Update.IsEnabled = false;
        if (USB_Connected)
        {
            try
            {
                // Local files carry a full path and online ones a file name, so anything of 7
                // characters or fewer counts as "nothing selected".
                if (File_To_Burn != null && File_To_Burn.Length > 7)
                {
                    // Zero factory values would be written back by Burn_Factory_Flash_Settings
                    // after the reflash, so the user must confirm going ahead.
                    if ((FactoryCal.CalMax == 0) || (FactoryCal.CalMin == 0) || (FactoryCal.Threshold_SW == 0))
                    {
                        switch (MessageBox.Show("Factory Calibration Error", "Factory Calibration Values not Valid or 0. Do you want to continue", MessageBoxButton.YesNoCancel))
                        {
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.No:
                            return;
                        case MessageBoxResult.Yes:
                                break;
                        }
                    }
                    { 
                        switch (MessageBox.Show("Do you want to update the firmware?", "The selected firmware version will be flashed to your device.", MessageBoxButton.YesNoCancel))
                        {
                            case MessageBoxResult.Cancel:
                                break;
                            case MessageBoxResult.No:
                                break;

                            case MessageBoxResult.Yes:
                                if (File_To_Burn.Trim().Length > 3)
                                {

                                    Reflash.Started = true;

                                    // Autoplay is turned on here for the duration of the reflash,
                                    // and the earlier state is kept in Reflash.AutoplayDisabled
                                    // for BurnFile to restore.
                                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers", true);
                                    if ((int)key.GetValue("DisableAutoplay") == 1)
                                    {
                                        Reflash.AutoplayDisabled = true;
                                    }
                                    else
                                    {
                                        Reflash.AutoplayDisabled = false;
                                        key.SetValue("DisableAutoplay", 1);
                                    }
                                    key.Close();

                                    Btn_ReflashNow.Content = "Wait..1";
                                    Reflash.Timeout_Delay = 0;

                                    // "online" downloads File_To_Burn from the firmware site;
                                    // "local" copies the file picked in Btn_File_Click. Both end
                                    // with the same temp firmware.bin.
                                    if (Binfile_source == "online")
                                    {
                                        string URL_bin_path = @"https://firmware.pedal-vendor.example/" + File_To_Burn;


                                        // The old temp file is removed first so a failed download
                                        // cannot leave an earlier image in place for BurnFile.
                                        if (File.Exists(tempFolder + "firmware.bin"))
                                        {
                                            File.Delete(tempFolder + "firmware.bin"); // some bins are larger than others so they need to be deleted before a new file is put into the drive
                                        }
                                        wc.Proxy = null;
                                        // this section weill download a chosen file from the online site firmware.bin - which is the firmware object code - need internet access
                                        wc.DownloadFileCompleted += FileDownloadComplete;
                                        wc.DownloadFileAsync(new System.Uri(URL_bin_path), tempFolder + "firmware.bin");
                                    }
                                    else
                                    {

                                        /* this section is required if you want to use the local storage for your own firmware you are developing. */

                                        if (File.Exists(tempFolder + "firmware.bin"))
                                        {
                                            File.Delete(tempFolder + "firmware.bin"); // some bins are larger than others so they need to be deleted before a new file is put into the drive
                                        }
                                        while(File.Exists(tempFolder + "firmware.bin"))
                                        {
                                        }
                                        File.Copy(File_To_Burn, tempFolder + "firmware.bin");

                                        Btn_ReflashNow.Content = "Wait..2";
                                        StartReflashNow();

                                        Reflash.Drive_Found = false;
                                        Timer_WaitForDrive.IsEnabled = true;    // wait for the device to create a filer ready to store files and reprogram
                                    }

                                }
                                else
                                    MessageBox.Show("Please click \"Select Version\" and select firmware above");
                                break;
                        }
                    }
                }
                else
                    MessageBox.Show("Please click \"Select Version\" and select firmware above");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error 10 Btn_ReflashNow_Click -" + ex.Message);
                Btn_ReflashNow.Content = "Reflash Done";
            }
        }
    }


    private void Button1_Click_1(object sender, RoutedEventArgs e)
    {
        TextBox1.Clear();
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        TabControl tabControl = sender as TabControl;

        if (tabControl.SelectedIndex == Tab_Selected.MidiDisplay)
        {
          Timer_Text_Update.IsEnabled = true;
          MID_Message.TabOpen = Tab_Selected.MidiDisplay;
        }
        
        else if (tabControl.SelectedIndex == Tab_Selected.Calibration)
        {
          Timer_Text_Update.IsEnabled = true;
          MID_Message.TabOpen = Tab_Selected.Calibration;
        }

        else if (tabControl.SelectedIndex == Tab_Selected.Reflash)
        {
          Timer_Text_Update.IsEnabled = true;
          MID_Message.TabOpen = Tab_Selected.Reflash;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Error 11 TabControl -" + ex.Message);
      }
    }

    

    /* this is the routine were all the data coming from the hardware
     is response to the request from the software, or to initiate a reboot into MSD
     or check a certain predefined midi messge */
    public void Process_Incoming_Midi_Msg(MidiReceivedEventArgs e)
    {
      /* constantly interpreting Byte data and translating */
      StatusByte = e.Data[0];
      // Data[1] and Data[2] are read without a length check, so every message that reaches this
      // handler must carry at least three bytes.
      DataByte1 = e.Data[1];
      DataByte2 = e.Data[2];
      
        // The MIDI input raises MessageReceived off the UI thread, so all parsing runs inside
        // Dispatcher.Invoke. That keeps the request state, the counters and the text boxes on the
        // UI thread, where the timer ticks and button handlers also change them.
        this.Dispatcher.Invoke(() =>
        {
          // This is the combined reply to REQUEST_VERSION_NUMS, one data byte per message. Counts
          // 0-3 fill PRODUCT_ID[0..3], 4-8 fill FW_VER[0..4], 9-13 fill HW_VER[0..4], and count 14
          // is the check byte, so 15 messages in all.
          if ((Requested_Data == RD.midimessage.ProductID) && (StatusByte == 0xB0) && (DataByte1 == 0x62))
          {
              if (Requested_Data_Counter < 4)	
                  {
                      PRODUCT_ID[Requested_Data_Counter++] = DataByte2;
                      // Chksum XOR DataByte2
                      chkSum = (byte)(chkSum ^ DataByte2);
                  }
                  else if (Requested_Data_Counter < 9)
                  {	
                      FW_VER[Requested_Data_Counter-4] = DataByte2;
                      Requested_Data_Counter++;
                      chkSum = (byte)(chkSum ^ DataByte2);
                  }
                  else if (Requested_Data_Counter < 14)
                  {	
                      HW_VER[Requested_Data_Counter-9] = DataByte2;
                      Requested_Data_Counter++;
                      chkSum = (byte)(chkSum ^ DataByte2);
                  }
                  else if (Requested_Data_Counter >= 14)
                  {	
                      Requested_Data_Counter = 0;
                    chkSum = (byte)(chkSum ^ DataByte2);
                    // Every reply in this handler passes only when the XOR of all its bytes, check
                    // byte included, is 0xFF. For example, data bytes 0x31 and 0x32 XOR to 0x03,
                    // so the device must send 0xFC as the check byte.
                    if (chkSum == 0xFF)
                    {
                      chkSum = 0;
                      Requested_Data = RD.midimessage.None;

                      // ConverttoInt reads at most four leading ASCII digits from PRODUCT_ID, so
                      // NXP.ProductID has to parse to the same four-digit number for the name to
                      // be shown.
                      if (int.Parse(NXP.ProductID) == ConverttoInt(PRODUCT_ID))
                          Txt_Product.Text = "PRILARIX DUAL EXPRESSION";
                      else
                          Txt_Product.Text = "PRODUCT ID " + System.Text.Encoding.Default.GetString(PRODUCT_ID).Trim();

                      // FW_VER[5] is never filled by this reply; it is forced to a space so the
                      // Trim removes it. The same holds for HW_VER[5] below.
                      FW_VER[5] = 0x20;
                      Txt_FWVersion.Text = ("v" + System.Text.Encoding.Default.GetString(FW_VER)).Trim();

                      HW_VER[5] = 0x20;
                      Txt_HWVersion.Text = ("v" + System.Text.Encoding.Default.GetString(HW_VER)).Trim();


                      // request AutoCalibration Data
                      Request_ErrorCounter = 0;
                      Requested_Data = RD.midimessage.Get_User_Cal_Data;
                      Timer_Request_Data.IsEnabled = true;
                    }
                    else
                    {
                        Request_ErrorCounter++;
                        // The request is repeated until 20 bad checksums in a row, then the chain
                        // stops at None and the user is asked to reconnect.
                        if (Request_ErrorCounter < 20)
                        {
                            Requested_Data = RD.midimessage.ProductID;
                            Timer_Request_Data.IsEnabled = true;
                        }
                        else
                        {
                            Request_ErrorCounter = 0;
                            Requested_Data_Counter = 0;
                            Requested_Data = RD.midimessage.None;
                            MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                        }
                    }
                  }
                else 
                {           // addition for more robust parsing of data 
                    Request_ErrorCounter = 0;
                    Requested_Data_Counter = 0;
                }
            }
            else if ((Requested_Data == RD.midimessage.ProductID) && (StatusByte == 0xB0) && (DataByte1 != 0x0b))
            {
              PRODUCT_ID[Requested_Data_Counter] = DataByte1;
              chkSum = (byte)(chkSum ^ DataByte1);
              Requested_Data_Counter++;
              PRODUCT_ID[Requested_Data_Counter] = DataByte2;
              chkSum = (byte)(chkSum ^ DataByte2);
              Requested_Data_Counter++;
              // The counter goes 2, 4, 6, so the checksum is tested after the third message and
              // the counter is reset whether or not it passes.
              if (Requested_Data_Counter > 5)
              {
                if (chkSum == 0xFF)
                {
                  Requested_Data = RD.midimessage.None;

                  PRODUCT_ID[5] = 0x20;

                  if (int.Parse(NXP.ProductID) == ConverttoInt(PRODUCT_ID))
                  {
                    Txt_Product.Text = "PRILARIX DUAL EXPRESSION";

                    chkSum = 0;
                    Requested_Data = RD.midimessage.FirmwareID;
                    Timer_Request_Data.IsEnabled = true;
                    Thread.Sleep(1);
                  }
                  else
                  {

                    {
                      Request_ErrorCounter++;
                      if (Request_ErrorCounter < 20)
                      {
                        Requested_Data = RD.midimessage.ProductID;
                        Timer_Request_Data.IsEnabled = true;
                      }
                      else
                      {
                        Request_ErrorCounter = 0;
                        Requested_Data = RD.midimessage.None;
                        MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                        Txt_Product.Text = "** No Product Connected **";
                      }
                    }


                  }
                }

                Requested_Data_Counter = 0;
              }
            }

            else if ((Requested_Data == RD.midimessage.FirmwareID) && (StatusByte == 0xB0) && (DataByte1 != 0x0B))
            {
              FW_VER[Requested_Data_Counter] = DataByte1;
              chkSum = (byte)(chkSum ^ DataByte1);
              Requested_Data_Counter++;
              FW_VER[Requested_Data_Counter] = DataByte2;
              chkSum = (byte)(chkSum ^ DataByte2);
              Requested_Data_Counter++;
              if (Requested_Data_Counter > 5)
              {
                if (chkSum == 0xFF)
                {
                  Requested_Data = RD.midimessage.None;
                  FW_VER[5] = 0x20;
                  Txt_FWVersion.Text = ("v" + System.Text.Encoding.Default.GetString(FW_VER)).Trim();
                  File_To_Burn = "";        // delete it so they have to select the updated one

                  {
                    chkSum = 0;
                    Requested_Data = RD.midimessage.HardwareID;
                    TextBox2.Text = "Requested_Data=HardwareID";
                    Timer_Request_Data.IsEnabled = true;
                    Thread.Sleep(1);
                  }

                }
                else // we have a problem - need to try again after 100ms - restart the request process again
                {
                  Request_ErrorCounter++;
                  if (Request_ErrorCounter < 20)
                  {
                    Requested_Data = RD.midimessage.FirmwareID;
                    Timer_Request_Data.IsEnabled = true;
                  }
                  else
                  {
                    Request_ErrorCounter = 0;
                    Requested_Data = RD.midimessage.None;
                    MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                  }
                }
                Requested_Data_Counter = 0;
              }
            }

          else if ((Requested_Data == RD.midimessage.HardwareID) && (StatusByte == 0xB0) && (DataByte1 != 0x0B))
          {
            HW_VER[Requested_Data_Counter] = DataByte1;
            chkSum = (byte)(chkSum ^ DataByte1);
            Requested_Data_Counter++;
            HW_VER[Requested_Data_Counter] = DataByte2;
            chkSum = (byte)(chkSum ^ DataByte2);
            TextBox2.Text = "Recieved_Data=HardwareID " + System.Text.Encoding.Default.GetString(HW_VER);
            Requested_Data_Counter++;
            if (Requested_Data_Counter > 5)
            {
              if (chkSum == 0xFF)
              {
                // This is where you need to check if the hardware needs to upgde the firmware, from the id's that are reported here
                Requested_Data = RD.midimessage.None;

                HW_VER[5] = 0x20;
                Txt_HWVersion.Text = ("v" + System.Text.Encoding.Default.GetString(HW_VER)).Trim();

                // request AutoCalibration Data
                chkSum = 0;
                Requested_Data = RD.midimessage.Get_User_Cal_Data;
                Timer_Request_Data.IsEnabled = true;
                Thread.Sleep(1);

              }
              else // we have a problem - need to try again after 100ms - restart the request process again
              {
                Request_ErrorCounter++;
                if (Request_ErrorCounter < 20)
                {
                  Requested_Data = RD.midimessage.HardwareID;
                  Timer_Request_Data.IsEnabled = true;
                }
                else
                {
                  Request_ErrorCounter = 0;
                  Requested_Data = RD.midimessage.None;
                  MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                }
              }

              Requested_Data_Counter = 0;
            }
          }

          else if ((Requested_Data == RD.midimessage.Get_User_Cal_Data) && (StatusByte == 0xB0) && (DataByte1 == 0x62))
          {
            // Calibration reply layout by count: 1-2 give CalMin as MSB then LSB, 3-4 give CalMax,
            // 5-6 give Threshold_SW, and 7 is the check byte. chkSum and the counter start at zero
            // because Timer_RequestID_Tick clears them after each send.
            Requested_Data_Counter++;
            if (Requested_Data_Counter == 1)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 2)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              // Example: MSB 3 and LSB 200 give 3 * 256 + 200 = 968.
              UserCal.CalMin = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter == 3)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 4)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              UserCal.CalMax = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter == 5)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 6)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              UserCal.Threshold_SW = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter >= 7)
            {
              Requested_Data_Counter = 0;
              chkSum = (byte)(chkSum ^ DataByte2);
              if (chkSum == 0xFF)
              {
                Txt_Max_Toe_User.Text = UserCal.CalMax.ToString();
                Txt_Min_Heel_User.Text = UserCal.CalMin.ToString();
                Txt_SwThresh.Text = UserCal.Threshold_SW.ToString();

                Request_ErrorCounter = 0;
                // A good user-calibration read moves the chain on to factory calibration, then to
                // the UID.
                Requested_Data = RD.midimessage.Get_Factory_Cal_Data;
                Timer_Request_Data.IsEnabled = true;
              }
              else
              {
                Request_ErrorCounter++;

                if (Request_ErrorCounter < 20)
                {
                  Requested_Data = RD.midimessage.Get_User_Cal_Data;
                  Timer_Request_Data.IsEnabled = true;
                }
                else
                {
                  Request_ErrorCounter = 0;
                  Requested_Data_Counter = 0;
                  Requested_Data = RD.midimessage.None;
                  MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                }
              }
            }
            else
            {
              Request_ErrorCounter = 0;
              Requested_Data_Counter = 0;
              // message receiver was not ready
            }
          }
          else if ((Requested_Data == RD.midimessage.Get_Factory_Cal_Data) && (StatusByte == 0xB0) && (DataByte1 == 0x62))
          {
            Requested_Data_Counter++;
            if (Requested_Data_Counter == 1)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 2)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              // These values are what Burn_Factory_Flash_Settings writes back after a reflash, and
              // what Btn_ReflashNow_Click checks for zero.
              FactoryCal.CalMin = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter == 3)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 4)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              FactoryCal.CalMax = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter == 5)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              MSB_In = DataByte2;
            }
            else if (Requested_Data_Counter == 6)
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              FactoryCal.Threshold_SW = (ushort)(MSB_In * 256 + DataByte2);
              MSB_In = 0;
            }
            else if (Requested_Data_Counter >= 7)
            {
              Requested_Data_Counter = 0;
              chkSum = (byte)(chkSum ^ DataByte2);
              if (chkSum == 0xFF)
              {
                Txt_Max_Toe_Factory.Text = FactoryCal.CalMax.ToString();
                Txt_Min_Heel_Factory.Text = FactoryCal.CalMin.ToString();
                Txt_SwThresh_Factory.Text = FactoryCal.Threshold_SW.ToString();

                Request_ErrorCounter = 0;
                Requested_Data = RD.midimessage.Get_UID;
                Timer_Request_Data.IsEnabled = true;
              }
              else
              {
                Request_ErrorCounter++;

                if (Request_ErrorCounter < 20)
                {
                  Requested_Data = RD.midimessage.Get_Factory_Cal_Data;
                  Timer_Request_Data.IsEnabled = true;
                }
                else
                {
                  Request_ErrorCounter = 0;
                  Requested_Data_Counter = 0;
                  Requested_Data = RD.midimessage.None;
                  MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                  // use alternate Factory Cal settings till reported otherwise

                 if ((Settings1.Default.FactoryCal_Max > 0) && (Settings1.Default.FactoryCal_Min > 0) && (Settings1.Default.FactoryCal_Theshold > 0))
                  {
                    FactoryCal.CalMax = Settings1.Default.FactoryCal_Max;
                    FactoryCal.CalMin = Settings1.Default.FactoryCal_Min;
                    FactoryCal.Threshold_SW = Settings1.Default.FactoryCal_Theshold;
                  }

                }
              }
            }

          }
          else if ((Requested_Data == RD.midimessage.Get_UID) && (StatusByte == 0xB0) && (DataByte1 == 0x62))
          {
            Requested_Data_Counter++;
            if (Requested_Data_Counter == 1)
            {
              // The first UID byte seeds chkSum directly instead of being XORed in. Counts 1-16
              // fill UID_CODE[0..15] and count 17 is the check byte.
              chkSum = DataByte2;
              Txt_UID.Text = "";
              UID_CODE[Requested_Data_Counter - 1] = DataByte2;
            }
            else if ((Requested_Data_Counter >= 2) && (Requested_Data_Counter <= 16))
            {
              chkSum = (byte)(chkSum ^ DataByte2);
              UID_CODE[Requested_Data_Counter - 1] = DataByte2;
            }

            else if (Requested_Data_Counter >= 17)
            {
              Requested_Data_Counter = 0;
              chkSum = (byte)(chkSum ^ DataByte2);
              if (chkSum == 0xFF)
              {
                // A space is placed before every fourth byte and the leading one is trimmed later.
                // Example: 16 bytes show as four groups of eight hex digits, such as "0011AABB
                // 0011AABB 0011AABB 0011AABB".
                for (byte bytesCounter = 0; bytesCounter < 16; bytesCounter++)
                {
                  if ((bytesCounter % 4) == 0)
                    Txt_UID.Text = Txt_UID.Text + " ";
                  Txt_UID.Text = Txt_UID.Text + UID_CODE[bytesCounter].ToString("X2");
                } // for 

                Request_ErrorCounter = 0;
                Requested_Data = RD.midimessage.None;
                // The UID is the last step of the request chain, so the request timer is left off
                // here.
                Timer_Request_Data.IsEnabled = false;
                Txt_UID.Text = Txt_UID.Text.Trim();

              }
              else
              {
                Request_ErrorCounter++;

                if (Request_ErrorCounter < 20)
                {
                  Requested_Data = RD.midimessage.Get_UID;
                  Timer_Request_Data.IsEnabled = true;
                }
                else
                {
                  Request_ErrorCounter = 0;
                  Requested_Data_Counter = 0;
                  Requested_Data = RD.midimessage.None;
                  MessageBox.Show("Error - Not receiving Data fom Module - reconnect USB");
                }
              }
            }
            else
            {
              Request_ErrorCounter = 0;
              Requested_Data_Counter = 0;
            }

          }
            // Parse incoming data here (the status from the unit)
            else if ((StatusByte >> 4) == 0x0B)
            {
                // Controller 11 is shown only when no request is pending, so live expression
                // values appear only after the request chain has finished or given up.
                if (DataByte1 == 11 && this.Requested_Data == RD.midimessage.None)
                {
                    this.MID_Message.Type = 0;
                    this.MID_Message.DataChanged = true;
                    this.MID_Message.Data2 = DataByte2;
                    this.Requested_Data_Counter = 0;
                }
            }
        });
    }


        /// <summary>
        /// Reads decimal ASCII digits up to the first non-digit or the fourth digit, whichever
        /// comes first. An empty array or a leading non-digit gives 0.
        /// </summary>
        private int ConverttoInt(byte[] byt)
        {
            Int32 Value = 0;
            Int32 s = 10000;
            foreach (int c in byt)
            {
                // if not a number character ignore it
                if (c < 48 || c > 57)
                    break;
                // Example: the bytes "1234" give 1000 + 200 + 30 + 4 = 1234. "12" followed by a
                // non-digit gives 1200, because the place value starts at thousands.
                s /= 10;
                Value += (c - 48) * s;
                if (s == 1)
                    break;
            }
            return Value;
        }

    private void DataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      input = null;
      output = null;
        Application.Current.Shutdown();
        // The process is killed right after Shutdown, so no later cleanup code runs.
        Process.GetCurrentProcess().Kill();
    }

        private void Btn_File_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.FileName = "Document";
            dlg.DefaultExt = ".bin";
            dlg.Filter = "binary files (.bin)|*.bin";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                for (int i = ComboBox_BinFiles.Items.Count; i > 0; --i)         // remove the firmware.bin before putting
                    ComboBox_BinFiles.Items.RemoveAt(i - 1);                    // in a new file list

                File_To_Burn = dlg.FileName;
                FileToBurn.Text = Path.GetFileName(dlg.FileName);
                // The list is emptied so no online entry can be selected while a local file is
                // chosen.
                Binfile_source = "local";
            }
        }

    }
}
