using System;
using Rendario.Applications.Licensing;

// A short caller of the library: asks whether PRODUCT / APPLICATION is licensed on this machine and prints the trace.
if (args.Length != 2) {
    Console.WriteLine("usage: dotnet run --project example -- PRODUCT APPLICATION");
    return;
}

var memento = new TraceMemento();
var isLicensed = LicenseServiceClient.IsLicensed(args[0], args[1], ref memento);

Console.WriteLine("Licensed: {0}", isLicensed);
Console.WriteLine("On the internal network: {0}", memento.IsOnRendarioNetwork);
Print("Support PC", memento.SupportPcMemento);
Print("Primary", memento.PrimaryHostMemento);
Print("Backup", memento.BackupHostMemento);

static void Print(string name, HostMemento host) {
    var error = host.ExceptionText?.Split('\n')[0].TrimEnd();
    Console.WriteLine("{0}: Hostname={1} Connected={2} Verified={3} Error={4}", name, host.Hostname, host.Connected, host.Verified, error);
}
