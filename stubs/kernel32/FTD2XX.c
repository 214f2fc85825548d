/* Stand-in for FTDI's installed D2XX driver, FTD2XX.DLL. UsbIO only asks whether it loads; the
   work is done by the FTD2XX_NET stand-in. */
int FTD2XX_StandIn = 1;
