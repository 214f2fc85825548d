/*
 * Gives names to the status bytes the debug link reports and decides which of them mean the target
 * has stopped at a break. IsStatusBreak accepts exactly the sixteen codes 0x00 through 0x0F. The
 * idle, not-connected, software-break (SW_BRK) and garbage values all fall outside that range.
 */
using System;

namespace AT89Devices
{
    class AT89LPBreakPointSources
    {
        /// <summary>
        /// Both link states lie above 0x0F, so IsStatusBreak treats them as no break.
        /// </summary>
        public const Byte TARGET_NOT_CONNECTED_WAITING_FOR_BAUDRATE = 0xFF;
        public const Byte TARGET_IN_EXECUTION_MODE = 0xF0; // Idle State
        /// <summary>
        /// Software break n is 0x10 + n, from SW_BRK0 = 0x10 up to SW_BRK15 = 0x1F. None of them
        /// counts as a status break.
        /// </summary>
        public const byte SW_BRK0 = 0x10;
        public const byte SW_BRK1 = 0x11;
        public const byte SW_BRK2 = 0x12;
        public const byte SW_BRK3 = 0x13;
        public const byte SW_BRK4 = 0x14;
        public const byte SW_BRK5 = 0x15;
        public const byte SW_BRK6 = 0x16;
        public const byte SW_BRK7 = 0x17;
        public const byte SW_BRK8 = 0x18;
        public const byte SW_BRK9 = 0x19;
        public const byte SW_BRK10 = 0x1A;
        public const byte SW_BRK11 = 0x1B;
        public const byte SW_BRK12 = 0x1C;
        public const byte SW_BRK13 = 0x1D;
        public const byte SW_BRK14 = 0x1E;
        public const byte SW_BRK15 = 0x1F;
        public const byte RESET_OR_FORCE_BREAK = 0x00;
        public const byte SOFTWARE_BREAKPOINT_TRAP = 0x01;
        /// <summary>
        /// The hardware breakpoint numbers are split: 0–3 use 0x02–0x05 and 4–7 use 0x0A–0x0D, with
        /// the stack, watchdog and flow causes in between.
        /// </summary>
        public const byte BREAKPOINT_0 = 0x02;
        public const byte BREAKPOINT_1 = 0x03;
        public const byte BREAKPOINT_2 = 0x04;
        public const byte BREAKPOINT_3 = 0x05;
        public const byte STACK_UNDERFLOW = 0x06;
        public const byte STACK_OVERFLOW = 0x07;
        public const byte WATCHDOG_TIMER_OVERFLOW = 0x08;
        public const byte PROGRAM_FLOW_BREAK = 0x09;
        public const byte BREAKPOINT_4 = 0x0A;
        public const byte BREAKPOINT_5 = 0x0B;
        public const byte BREAKPOINT_6 = 0x0C;
        public const byte BREAKPOINT_7 = 0x0D;
        public const byte RESERVED = 0x0E;
        public const byte UNKNOWN = 0x0F;
        /// <summary>
        /// Lies outside 0x00–0x0F, so IsStatusBreak returns false for it.
        /// </summary>
        public const byte GARBAGE_BREAK_VALUE = 0xCC;
        //
        public bool IsStatusBreak(Byte Status)
        {
            // Each branch tests one named code, so the chain is equivalent to Status <= 0x0F. For
            // example, 0x09 returns true, while 0x10, 0xF0 and 0xCC return false.
            bool Retval = false;

            if (Status == RESET_OR_FORCE_BREAK)
                Retval = true;
            else
                if (Status == SOFTWARE_BREAKPOINT_TRAP)
                    Retval = true;
                else
                    if (Status == BREAKPOINT_0)
                        Retval = true;
                    else
                        if (Status == BREAKPOINT_1)
                            Retval = true;
                        else
                            if (Status == BREAKPOINT_2)
                                Retval = true;
                            else
                                if (Status == BREAKPOINT_3)
                                    Retval = true;
                                else
                                    if (Status == STACK_UNDERFLOW)
                                        Retval = true;
                                    else
                                        if (Status == STACK_OVERFLOW)
                                            Retval = true;
                                        else
                                            if (Status == WATCHDOG_TIMER_OVERFLOW)
                                                Retval = true;
                                            else
                                                if (Status == PROGRAM_FLOW_BREAK)
                                                    Retval = true;
                                                else
                                                    if (Status == BREAKPOINT_4)
                                                        Retval = true;
                                                    else
                                                        if (Status == BREAKPOINT_5)
                                                            Retval = true;
                                                        else
                                                            if (Status == BREAKPOINT_6)
                                                                Retval = true;
                                                            else
                                                                if (Status == BREAKPOINT_7)
                                                                    Retval = true;
                                                                else
                                                                    if (Status == RESERVED)
                                                                        Retval = true;
                                                                    else
                                                                        if (Status == UNKNOWN)
                                                                            Retval = true;
                                                                        else
                                                                            Retval = false;
            
            return Retval;
        }

    }
}
