// Stand-in for WireSock's connector program: a process named WiresockConnect that runs until it is ended.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
