// The host's part: it loads the tray module, runs its lifecycle and stops it on a line or the end of input.
using System;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.AO;

var module = new Pri2Module();
module.Init().Wait();
module.InfraRegister().Wait();
module.Connect().Wait();
module.Prepare().Wait();
module.Start().Wait();
ActiveObjectFactory.WaitIdle();

Console.WriteLine("Tray module started; press Enter to stop.");
Console.ReadLine();

module.Stop().Wait();
module.Disconnect().Wait();
module.Terminate().Wait();
Console.WriteLine("Tray module stopped.");
