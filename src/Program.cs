/*
 * Extracts two embedded resources to the working directory, initializes WinIo, then runs one of
 * three actions chosen by the first argument, reading the other three as numbers. Mode 0 scans
 * packed addresses and prints a comma-separated list of those whose value at offset 0x08 has 0x01
 * in the top byte and 0x08 in the next. Mode 1 writes a value and mode 2 reads one and prints it.
 * InitializeWinIo must succeed before any GetCfgVal or SetCfgVal call, and ShutdownWinIo runs
 * before each return after that point.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace oneport_hotplug
{
    class Program
    {
        #region Dll Import
        [DllImport("WinIo.dll")]
        public static extern bool InitializeWinIo();

        [DllImport("WinIo.dll")]
        public static extern void ShutdownWinIo();
        
        [DllImport("WinIo.dll")]
        public static extern uint GetCfgVal(uint pfa, uint offset);

        [DllImport("WinIo.dll")]
        public static extern uint SetCfgVal(uint pfa, uint offset, uint value);
        #endregion

        static int Main(string[] args)
        {
            // Extraction failures are swallowed, so the run continues even when the files cannot
            // be written.
            try
            {
                File.WriteAllBytes("WinIo.dll", oneport_hotplug.Properties.Resources.WinIo64_dll);
                File.WriteAllBytes("WinIo64.sys", oneport_hotplug.Properties.Resources.WinIo64_sys);
            }
            catch (Exception)
            {
            }

            // All four arguments are required and must parse as integers; too few, or a
            // non-number, throws before WinIo is initialized.
            long mode = Int64.Parse(args[0]);
            long bus = Int64.Parse(args[1]);
            long offset = Int64.Parse(args[2]);
            long value = Int64.Parse(args[3]);
            string addresses = "";

            if (!InitializeWinIo())
            {
                Console.WriteLine("InitializeWinIo fail");
                return -1;
            }

            if (mode == 0)
            {
                int subclass = 0;
                int baseclass = 0;
                int Device;
                int topbusmax;
                int slotmax;
                int funcmax;

                // Zero selects a default: 256 buses but only slot 0 and function 0, so mode 0 with
                // all zeros checks 256 addresses.
                if (bus == 0)
                {
                    topbusmax = 256;
                }
                else
                {
                    topbusmax = (int)bus;
                }

                if (offset == 0)
                {
                    slotmax = 1;
                }
                else
                {
                    slotmax = (int)offset;
                }

                if (value == 0)
                {
                    funcmax = 1;
                }
                else
                {
                    funcmax = (int)value;
                }

                for (int i = 0; i < topbusmax; i++)
                {
                    for (int j = 0; j < slotmax; j++)
                    {
                        for (int k = 0; k < funcmax; k++)
                        {
                            // Packs bus, slot and function into the address passed to GetCfgVal.
                            // For example, bus 1, slot 2, function 3 gives 256 + 16 + 3 = 275.
                            Device = (i << 8) + (j << 3) + k;
                            // Both bytes come from the same 32-bit value at offset 0x08, read
                            // twice; for example 0x01080200 gives subclass 0x08 and baseclass
                            // 0x01.
                            subclass = (int)((GetCfgVal((uint)Device, 0x08) >> 16) & 0xFF);
                            baseclass = (int)((GetCfgVal((uint)Device, 0x08) >> 24) & 0xFF);

                            if (addresses.IndexOf(Device.ToString()) == -1)
                            {
                                if (subclass == 0x08 && baseclass == 0x01)
                                {
                                    if (addresses != "")
                                    {
                                        addresses += ",";
                                    }
                                    addresses += Device.ToString();
                                }
                            }
                        }
                    }
                }

                // The list is written without a newline, and empty output means no address
                // matched.
                Console.Write(addresses);
                ShutdownWinIo();
                return 0;
            }

            if (mode == 1)
            {
                // Here bus is used as the packed address, and the write counts as failed,
                // returning -1, unless SetCfgVal returns the written value.
                if (SetCfgVal((uint)bus, (uint)offset, (uint)value) != value)
                {
                    ShutdownWinIo();
                    return -1;
                }
            }
            else if (mode == 2)
            {
                // The raw 32-bit value is printed in decimal.
                Console.WriteLine(GetCfgVal((uint)bus, (uint)offset).ToString());
                ShutdownWinIo();
                return 0;
            }

            // Reached after a successful write, or for any mode other than 0, 1 or 2, which does
            // nothing and still exits with 0.
            ShutdownWinIo();
            return 0;
        }
    }
}
