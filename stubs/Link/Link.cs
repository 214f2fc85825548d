// Stand-in for the link: the USB (FTDI) or serial dongle and the AT89 target part behind it.
// It is hardware that is not here. This is no emulator of the 8051 core: it takes the bytes the
// host writes, speaks the protocol as the project's code speaks it (shared/LINK.md), and answers
// from what it holds: the target's memories (blank 0xFF until written; a write programs bits
// from 1 to 0, chip erase blanks every area, an erase-and-write erases the bytes it writes), its
// RAM, SFRs and XRAM, the SFR map table, the breakpoints and its run or halt state, and in update
// mode the link's own firmware. It queues only the replies the caller reads.
// Control bytes 0x78 and 0x79 each carry two commands in the project's code; they are told apart
// by the link's state: 0x78 clears the SFR map table while one is written, else it runs the
// oscillator counter; 0x79 clears the breakpoints while any are set, else it runs the oscillator
// calibration with the two data bytes that follow. A link reset (0x80) clears both tables.
// What it answers beyond shared/LINK.md: a reset keeps update mode unless the boot flag is 0xFF;
// 0xC0 after the OCD client byte enters update mode with the boot flag 0x00. Read status (0x60)
// is 0x01 while programming is enabled, else 0x00. The firmware status (0x77) has bit 0 update
// mode, 1 a session, 2 the OCD client, 3 programming, 4 the target running, 5 breakpoints set.
// The oscillator counter is 44236 / (256 - the session's baud value), the calibration that count
// plus the word sent; the second byte of each comes once the first is read. R0 is RAM at PSW &
// 0x18, ACC is SFR 0xE0, XRAM and code are at DPTR (a code read at DPTR plus the offset). Load
// page buffer fills a 32-byte page buffer that the next code page write programs with its page.
// In update mode the boot flag write answers 80, its acknowledge; the version write answers
// 80 (refused) while the boot flag is 0xFF, else 0x00; a firmware page write answers 65 below
// 0x0800, 68 past 8 KB, else 0x00; the date (0x75) is day, month, century and year of the last
// firmware page written.
using System;
using System.Collections.Generic;

namespace LinkStandIn
{
    public class Link
    {
        /// <summary>The one link attached to this machine; it keeps its memories while the process lives.</summary>
        public static readonly Link Attached = new Link();

        const int FirmwareSize = 8192;            // the link's own flash, written in update mode
        const int FirmwareBootSize = 0x0800;      // the boot section, never written by an update
        const byte ReplyAccepted = 0x00;

        readonly Queue<byte> _replies = new Queue<byte>();
        readonly Queue<byte> _later = new Queue<byte>();   // sent once the host has read what came before
        readonly List<byte> _command = new List<byte>();
        bool _commandIsControl;
        int _high = -1;                           // high nibble byte waiting for its low half

        bool _synced, _session, _updateMode, _programming, _programmingEnabled, _running, _clientOcd;
        bool _lastWasOcdClient;
        byte _breakCause, _baud;
        byte _bootFlag = 0xFF, _firmwareVersion = 2;
        byte[] _firmwareDate = Date(DateTime.Now);

        // The target's memories, each addressed by the 16-bit address of the commands.
        readonly Dictionary<byte, byte[]> _areas = new Dictionary<byte, byte[]>();
        readonly SortedDictionary<int, byte> _pageBuffer = new SortedDictionary<int, byte>();
        readonly byte[] _ram = new byte[256];
        readonly byte[] _sfr = new byte[256];
        readonly byte[] _xram = new byte[65536];
        readonly byte[] _sfrMap = new byte[16];
        readonly Dictionary<int, int> _breakpoints = new Dictionary<int, int>();
        readonly byte[] _firmware = Blank(FirmwareSize);

        // Programming commands: opcode -> (area, writes?, erases first?). Reads answer the count.
        static readonly Dictionary<byte, (char Area, bool Write, bool Erase)> Programming = new Dictionary<byte, (char, bool, bool)>
        {
            { 0x50, ('C', true, false) }, { 0x70, ('C', true, true) }, { 0x30, ('C', false, false) },
            { 0x40, ('C', true, false) }, { 0x20, ('C', false, false) }, { 0x51, ('B', true, false) },
            { 0xD0, ('D', true, false) }, { 0xD2, ('D', true, true) }, { 0xB0, ('D', false, false) },
            { 0xC0, ('D', true, false) }, { 0xA0, ('D', false, false) },
            { 0xE1, ('F', true, false) }, { 0xF1, ('F', true, true) }, { 0x61, ('F', false, false) },
            { 0xE8, ('H', true, false) }, { 0xF8, ('H', true, true) }, { 0x68, ('H', false, false) },
            { 0xE4, ('L', true, false) }, { 0x64, ('L', false, false) },
            { 0xCE, ('K', true, true) }, { 0x24, ('K', false, false) },
            { 0x52, ('U', true, false) }, { 0x72, ('U', true, true) }, { 0x32, ('U', false, false) },
            { 0x42, ('U', true, false) }, { 0x22, ('U', false, false) },
            { 0x58, ('A', true, false) }, { 0x78, ('A', true, true) }, { 0x38, ('A', false, false) },
            { 0x28, ('A', false, false) },
            { 0x53, ('M', true, false) }, { 0x73, ('M', true, true) }, { 0x33, ('M', false, false) },
        };

        public Link()
        {
            foreach (char area in "CDFHLKUAM")
                _areas[(byte)area] = Blank(65536);
        }

        /// <summary>Bytes waiting for the host.</summary>
        public int Available
        {
            get { lock (_replies) return _replies.Count; }
        }

        /// <summary>Takes up to count waiting reply bytes into buffer; returns how many it took.</summary>
        public int Take(byte[] buffer, int count)
        {
            lock (_replies)
            {
                int taken = 0;
                while (taken < count && taken < buffer.Length && _replies.Count > 0)
                    buffer[taken++] = _replies.Dequeue();
                if (_replies.Count == 0 && _later.Count > 0)
                    _replies.Enqueue(_later.Dequeue());
                return taken;
            }
        }

        /// <summary>Drops the replies the host has not read.</summary>
        public void DropReplies()
        {
            lock (_replies)
            {
                _replies.Clear();
                _later.Clear();
            }
        }

        /// <summary>The host's bytes, as they come off the wire.</summary>
        public void Receive(byte[] buffer, int offset, int count)
        {
            lock (_replies)
            {
                for (int i = offset; i < offset + count; i++)
                    Receive(buffer[i]);
            }
        }

        void Receive(byte b)
        {
            if (b >= 0x40)                          // link bytes go out raw
            {
                Raw(b);
                return;
            }
            if ((b & 0x10) == 0)                    // high nibble: 0x0h data, 0x2h control
            {
                _high = b;
                return;
            }
            if (_high < 0)
                return;
            bool control = (_high & 0x20) != 0;
            byte value = (byte)(((_high & 0x0F) << 4) | (b & 0x0F));
            _high = -1;
            Token(control, value);
        }

        void Raw(byte b)
        {
            bool ocdClientBefore = _lastWasOcdClient;
            _lastWasOcdClient = false;
            _high = -1;
            _command.Clear();
            switch (b)
            {
                case 0x80:                          // reset: the boot flag decides the mode
                    _synced = _session = _programming = _programmingEnabled = false;
                    Array.Clear(_sfrMap, 0, _sfrMap.Length);
                    _breakpoints.Clear();
                    _updateMode = _bootFlag != 0xFF;
                    break;
                case 0x55:
                    _synced = true;
                    Reply(0x55);
                    break;
                case 0xAA:                          // link version 2 probe and update-mode query
                    if (_synced)
                        Reply(_updateMode ? (byte)0xAA : (byte)0x55);
                    break;
                case 0xA5:
                case 0x5A:
                    if (!_synced || _updateMode)
                        break;
                    _session = true;
                    _clientOcd = b == 0x5A;
                    _lastWasOcdClient = _clientOcd;
                    _running = !_clientOcd;         // the OCD client holds the target at reset
                    _breakCause = 0x00;
                    break;
                case 0xC0:                          // after the OCD client byte: reset into update mode
                    if (ocdClientBefore)
                    {
                        _session = _synced = false;
                        _updateMode = true;
                        _bootFlag = 0x00;
                    }
                    break;
            }
        }

        void Token(bool control, byte value)
        {
            if (!_session && !_updateMode)
                return;
            if (_command.Count == 0 || control)
            {
                _command.Clear();
                _commandIsControl = control;
            }
            _command.Add(value);
            int needed = _updateMode ? UpdateLength() : _commandIsControl ? ControlLength() : _programming ? ProgrammingLength() : DebugLength();
            if (_command.Count < needed)
                return;
            byte[] command = _command.ToArray();
            _command.Clear();
            if (_updateMode)
                Update(command);
            else if (_commandIsControl)
                Control(command);
            else if (_programming)
                Program(command);
            else
                Debug(command);
        }

        int ControlLength()
        {
            switch (_command[0])
            {
                case 0x70: case 0x75: return 3;
                case 0x71: return 4;
                case 0x72: case 0x73: return 2;
                case 0x79: return _breakpoints.Count > 0 ? 1 : 3;
                default: return 1;
            }
        }

        int DebugLength()
        {
            switch (_command[0])
            {
                case 0x61: case 0x00: case 0x10: case 0x02: case 0x04: return 2;
                case 0x01: case 0x11: case 0x13: case 0x15: case 0x03: case 0x05: return 3;
                case 0x60: return 4;
                default: return 1;
            }
        }

        int ProgrammingLength()
        {
            if (_command[0] == 0x60)
                return 4;
            if (!Programming.TryGetValue(_command[0], out var op))
                return 1;
            if (_command.Count < 4 || !op.Write)
                return 4;
            return 4 + _command[3];
        }

        int UpdateLength()
        {
            if (_commandIsControl)
                return _command[0] == 0x70 ? 2 : _command[0] == 0x71 ? 3 : 1;
            return _command[0] == 0x70 ? 67 : _command[0] == 0x30 ? 3 : 1;
        }

        void Control(byte[] c)
        {
            switch (c[0])
            {
                case 0x70: _sfrMap[c[1] & 0x0F] = c[2]; break;
                case 0x71: _breakpoints[c[1]] = (c[2] << 8) | c[3]; break;
                case 0x72: _baud = c[1]; break;
                case 0x74:
                    for (int i = 0; i < 128; i++)
                        if ((_sfrMap[i / 8] >> (i % 8) & 1) == 1)
                            Reply(_sfr[0x80 + i]);
                    break;
                case 0x75:
                    for (int i = 0; i < c[2]; i++)
                        Reply(_ram[(c[1] + i) & 0xFF]);
                    break;
                case 0x76: Reply(_firmwareVersion); break;
                case 0x77: Reply(FirmwareStatus()); break;
                case 0x78:
                    if (Array.Exists(_sfrMap, m => m != 0))
                        Array.Clear(_sfrMap, 0, _sfrMap.Length);
                    else
                        Reply16(OscillatorCount());
                    break;
                case 0x79:
                    if (c.Length == 1)
                        _breakpoints.Clear();
                    else
                        Reply16((OscillatorCount() + ((c[1] << 8) | c[2])) & 0xFFFF);
                    break;
            }
        }

        void Debug(byte[] c)
        {
            int dptr = (_sfr[0x83] << 8) | _sfr[0x82];
            switch (c[0])
            {
                case 0xC0: Reply(_running ? (byte)0xF0 : _breakCause); break;
                case 0xE0: Halt(0x00); Reply(_breakCause); break;
                case 0x20: Reply(0x00); _running = true; break;
                case 0x80: case 0xA8: _running = true; break;
                case 0xA0: Halt(0x00); break;
                case 0x40: Reply(_ram[_sfr[0xD0] & 0x18]); break;
                case 0x61: _ram[_sfr[0xD0] & 0x18] = c[1]; break;
                case 0x00: Reply(_ram[c[1]]); break;
                case 0x01: _ram[c[1]] = c[2]; break;
                case 0x1E: Reply(_sfr[0xE0]); break;
                case 0x10: Reply(_sfr[c[1]]); break;
                case 0x11: _sfr[c[1]] = c[2]; break;
                case 0x13: _sfr[c[1]] &= c[2]; break;
                case 0x15: _sfr[c[1]] |= c[2]; break;
                case 0x02: Reply(_xram[dptr]); break;
                case 0x03: _xram[dptr] = c[2]; break;
                case 0x04: Reply(_areas[(byte)'C'][(dptr + c[1]) & 0xFFFF]); break;
                case 0x05: _areas[(byte)'C'][dptr] = c[2]; break;
                case 0x21: _programming = true; _running = false; break;
                case 0x60: Reply(ReadStatus()); break;
            }
        }

        void Program(byte[] c)
        {
            switch (c[0])
            {
                case 0xAC: _programmingEnabled = true; return;
                case 0x8A:
                    foreach (byte[] area in _areas.Values)
                        Array.Fill(area, (byte)0xFF);
                    return;
                case 0xA3: return;
                case 0x23:
                    _programming = _programmingEnabled = false;
                    _running = true;
                    Reply(0x00);
                    return;
                case 0x60: Reply(ReadStatus()); return;
            }
            if (!Programming.TryGetValue(c[0], out var op))
                return;
            int address = (c[1] << 8) | c[2];
            if (!op.Write)
            {
                for (int i = 0; i < c[3]; i++)
                    Reply(_areas[(byte)op.Area][(address + i) & 0xFFFF]);
                return;
            }
            if (op.Area == 'B')                 // the page buffer, by the byte's place in a 32-byte page
            {
                for (int i = 4; i < c.Length; i++)
                    _pageBuffer[(address + i - 4) & 0x1F] = c[i];
                return;
            }
            byte[] memory = _areas[(byte)op.Area];
            if (op.Area == 'C' && c[0] == 0x50)
            {
                foreach (var loaded in _pageBuffer)
                    memory[(address & 0xFFE0) | loaded.Key] &= loaded.Value;
                _pageBuffer.Clear();
            }
            for (int i = 4; i < c.Length; i++)
            {
                int at = (address + i - 4) & 0xFFFF;
                memory[at] = op.Erase ? c[i] : (byte)(memory[at] & c[i]);
            }
        }

        void Update(byte[] c)
        {
            if (_commandIsControl)
            {
                switch (c[0])
                {
                    case 0x70:                      // boot flag: 0xFF starts the firmware at reset
                        _bootFlag = c[1];
                        Reply(80);
                        break;
                    case 0x71:                      // version (and revision), only while the update is open
                        if (_bootFlag != 0xFF)
                            _firmwareVersion = c[1];
                        Reply(_bootFlag == 0xFF ? (byte)80 : ReplyAccepted);
                        break;
                    case 0x74: Reply(_bootFlag); break;
                    case 0x75: foreach (byte b in _firmwareDate) Reply(b); break;
                    case 0x76: Reply(_firmwareVersion); break;
                    case 0x77: Reply(FirmwareStatus()); break;
                }
                return;
            }
            int address = (c[1] << 8) | c[2];
            if (c[0] == 0x70)
            {
                if (address < FirmwareBootSize)
                    Reply(65);                      // the boot section
                else if (address + 64 > FirmwareSize)
                    Reply(68);                      // past the link's flash
                else
                {
                    Array.Copy(c, 3, _firmware, address, 64);
                    _firmwareDate = Date(DateTime.Now);
                    Reply(ReplyAccepted);
                }
            }
            else if (c[0] == 0x30)
            {
                for (int i = 0; i < 64; i++)
                    Reply(address + i < FirmwareSize ? _firmware[address + i] : (byte)0xFF);
            }
        }

        void Halt(byte cause)
        {
            _running = false;
            _breakCause = cause;
        }

        // Bit 0 update mode, bit 1 a session started, bit 2 the OCD client, bit 3 programming,
        // bit 4 the target running, bit 5 breakpoints set.
        byte FirmwareStatus()
        {
            return (byte)((_updateMode ? 1 : 0) | (_session ? 2 : 0) | (_clientOcd ? 4 : 0) | (_programming ? 8 : 0)
                | (_running ? 16 : 0) | (_breakpoints.Count > 0 ? 32 : 0));
        }

        // Programming status: 0x01 while programming is enabled.
        byte ReadStatus()
        {
            return _programmingEnabled ? (byte)0x01 : (byte)0x00;
        }

        // Target clocks in one millisecond at the frequency the session's baud value stands for
        // (baud value = 256 - ceil(44.236 * divisor / MHz)).
        int OscillatorCount()
        {
            return (int)(44236.0 / (256 - _baud));
        }

        void Reply(byte b)
        {
            _replies.Enqueue(b);
        }

        // The oscillator tools answer their two bytes one at a time, as the target application
        // produces them: the host reads the first before the second comes.
        void Reply16(int value)
        {
            Reply((byte)(value >> 8));
            _later.Enqueue((byte)value);
        }

        static byte[] Blank(int size)
        {
            byte[] area = new byte[size];
            Array.Fill(area, (byte)0xFF);
            return area;
        }

        static byte[] Date(DateTime date)
        {
            return new byte[] { (byte)date.Day, (byte)date.Month, (byte)(date.Year / 100), (byte)(date.Year % 100) };
        }
    }
}
