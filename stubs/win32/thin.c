/*
 * Stand-in for one Windows DLL name (setupapi.dll, cfgmgr32.dll, hid.dll, kernel32.dll,
 * winusb.dll): an empty library that only depends on libwin32sim.so, where the functions live,
 * so every DLL name Mono loads shares the one shim state (handle tables) in the process.
 */
