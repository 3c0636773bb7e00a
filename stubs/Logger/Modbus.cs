// Stand-in for a logger: the Modbus slave on its RS485 line, read with "modbus read" (the device page's Modbus read).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Logger
{
    public partial class Device
    {
        /// <summary>
        /// The registers of the slaves on the RS485 line, by (slave, function, address): slave 1 is a
        /// level transmitter whose holding registers (function 3) hold the level in mm (100, u16), the
        /// water temperature (200-201, float) and a pulse count (300-301, u32), taken at the start,
        /// and whose input register 0 (function 4) holds the logger's battery in mV.
        /// </summary>
        private readonly Dictionary<(int, int, int), ushort> _registers = new Dictionary<(int, int, int), ushort>();

        /// <summary>A register of a slave (null when the slave holds none there), for whoever reads the logger's state.</summary>
        public ushort? Register(int slave, int function, int address) => _registers.TryGetValue((slave, function, address), out ushort v) ? v : (ushort?)null;

        private void initRegisters()
        {
            _registers[(1, 3, 100)] = (ushort)Math.Round(1200 + 100 * Math.Sin(Now.TimeOfDay.TotalHours));
            byte[] water = BitConverter.GetBytes((float)Math.Round(temperature(), 1));
            _registers[(1, 3, 200)] = (ushort)(water[3] << 8 | water[2]);
            _registers[(1, 3, 201)] = (ushort)(water[1] << 8 | water[0]);
            _registers[(1, 3, 300)] = 1;
            _registers[(1, 3, 301)] = 0xE240;
            _registers[(1, 4, 0)] = (ushort)Math.Round(battery() * 1000);
        }

        /// <summary>
        /// modbus read SLAVE ADDRESS COUNT -t u|s|f -e be|le|bes|les -f 3|4 [-p PERIPH DELAY]: reads
        /// COUNT registers (1, or 2 for a 32-bit value) and tells them, then the value they make in
        /// the given type and byte order (be: as sent, le: reversed, bes / les: their bytes swapped).
        /// With -p the slave is supplied by the output PERIPH for DELAY ms first.
        /// </summary>
        private void modbus(string args, Output output)
        {
            string[] a = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('"')).ToArray();
            string option(string name, int index = 1) { int i = Array.IndexOf(a, name); return i >= 0 && i + index < a.Length ? a[i + index] : null; }
            string type = option("-t"), endian = option("-e"), function = option("-f");
            if (a.Length < 4 || a[0] != "read" || !int.TryParse(a[1], out int slave) || !int.TryParse(a[2], out int address)
                || !int.TryParse(a[3], out int count) || (count != 1 && count != 2) || (type != "u" && type != "s" && type != "f")
                || (count == 1 && type == "f") || Array.IndexOf(new[] { "be", "le", "bes", "les" }, endian) < 0 || (function != "3" && function != "4"))
            {
                output.Line("argument: " + args);
                return;
            }
            if (option("-p") != null)
                output.Line("Supply " + option("-p") + ": " + option("-p", 2) + " ms");
            if (!_registers.Keys.Any(k => k.Item1 == slave))
            {
                output.Line("Modbus: no answer from slave " + slave);
                return;
            }
            var words = new List<ushort>();
            for (int i = 0; i < count; i++)
            {
                if (!_registers.TryGetValue((slave, int.Parse(function), address + i), out ushort w))
                {
                    output.Line("Modbus: exception 2 (illegal data address " + (address + i) + ")");
                    return;
                }
                words.Add(w);
            }
            output.Line("Registers: " + string.Join(" ", words.Select(w => "0x" + w.ToString("X4"))));
            // the bytes as sent (high byte first), put in the order the byte order names
            byte[] bytes = words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
            if (endian == "le" || endian == "les") Array.Reverse(bytes);
            if (endian == "bes" || endian == "les")
                for (int i = 0; i + 1 < bytes.Length; i += 2) { byte b = bytes[i]; bytes[i] = bytes[i + 1]; bytes[i + 1] = b; }
            Array.Reverse(bytes);
            string value = type == "f" ? BitConverter.ToSingle(bytes, 0).ToString(CultureInfo.InvariantCulture)
                : count == 2 ? (type == "s" ? BitConverter.ToInt32(bytes, 0).ToString(CultureInfo.InvariantCulture) : BitConverter.ToUInt32(bytes, 0).ToString(CultureInfo.InvariantCulture))
                : (type == "s" ? BitConverter.ToInt16(bytes, 0).ToString(CultureInfo.InvariantCulture) : BitConverter.ToUInt16(bytes, 0).ToString(CultureInfo.InvariantCulture));
            output.Line("Value: " + value);
        }
    }
}
