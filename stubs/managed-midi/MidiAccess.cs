// Stand-in for the managed-midi package (namespace Commons.Music.Midi), which the NuGet registry here
// does not serve: only the members the program calls, handing the work on to NAudio.Midi's MidiIn and
// MidiOut over the Windows MIDI API. A port's Name is the device's product name, its Id the device's index.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Midi;

namespace Commons.Music.Midi
{
    public interface IMidiPortDetails
    {
        string Id { get; }
        string Name { get; }
    }

    public interface IMidiAccess
    {
        IEnumerable<IMidiPortDetails> Inputs { get; }
        IEnumerable<IMidiPortDetails> Outputs { get; }
        Task<IMidiInput> OpenInputAsync(string portId);
        Task<IMidiOutput> OpenOutputAsync(string portId);
    }

    public interface IMidiInput : IDisposable
    {
        event EventHandler<MidiReceivedEventArgs> MessageReceived;
    }

    public interface IMidiOutput : IDisposable
    {
        void Send(byte[] mevent, int offset, int length, long timestamp);
    }

    public class MidiReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Only Data is offered here; managed-midi's event arguments also carry Start, Length and
        /// Timestamp alongside the bytes.
        /// </summary>
        public byte[] Data { get; set; }
    }

    public static class MidiAccessManager
    {
        /// <summary>
        /// This stub always goes through NAudio and the Windows MIDI API, unlike managed-midi,
        /// whose default access picks a backend by platform.
        /// </summary>
        public static IMidiAccess Default { get; } = new WinMMMidiAccess();
    }

    class WinMMMidiAccess : IMidiAccess
    {
        class PortDetails : IMidiPortDetails
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        public IEnumerable<IMidiPortDetails> Inputs =>
            Enumerable.Range(0, MidiIn.NumberOfDevices).Select(i => new PortDetails { Id = i.ToString(), Name = MidiIn.DeviceInfo(i).ProductName });

        public IEnumerable<IMidiPortDetails> Outputs =>
            Enumerable.Range(0, MidiOut.NumberOfDevices).Select(i => new PortDetails { Id = i.ToString(), Name = MidiOut.DeviceInfo(i).ProductName });

        public Task<IMidiInput> OpenInputAsync(string portId) =>
            Task.Run(() => (IMidiInput)new WinMMMidiInput(new MidiIn(int.Parse(portId))));

        public Task<IMidiOutput> OpenOutputAsync(string portId) =>
            Task.Run(() => (IMidiOutput)new WinMMMidiOutput(new MidiOut(int.Parse(portId))));
    }

    class WinMMMidiInput : IMidiInput
    {
        readonly MidiIn port;

        public event EventHandler<MidiReceivedEventArgs> MessageReceived;

        public WinMMMidiInput(MidiIn port)
        {
            this.port = port;
            // a short message arrives packed as status | data1 << 8 | data2 << 16
            port.MessageReceived += (sender, e) => MessageReceived?.Invoke(this, new MidiReceivedEventArgs {
                Data = new[] { (byte)e.RawMessage, (byte)(e.RawMessage >> 8), (byte)(e.RawMessage >> 16) }
            });
            port.Start();
        }

        public void Dispose()
        {
            port.Dispose();
        }
    }

    class WinMMMidiOutput : IMidiOutput
    {
        readonly MidiOut port;

        public WinMMMidiOutput(MidiOut port)
        {
            this.port = port;
        }

        public void Send(byte[] mevent, int offset, int length, long timestamp)
        {
            int message = 0;
            for (int i = 0; i < length; i++)
                message |= mevent[offset + i] << (8 * i);
            port.Send(message);
        }

        public void Dispose()
        {
            port.Dispose();
        }
    }
}
