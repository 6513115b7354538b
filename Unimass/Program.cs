/*
 * Main passes a new Program and the arguments to Massrock.Start. The RunInstaller class applies
 * its base settings, then names the installed Windows service Program.Name, the same name the
 * constructor sets.
 */
using System.ComponentModel;
using System.ServiceProcess;
using Jalmevik.Forest;
using Jalmevik.Mass;

namespace Unimass
{
    class Program : UnimassService<ForestToken>
    {
        public const string Name = "Unimass";

        Program()
        {
            ServiceName = Name;
        }

        static void Main(string[] args)
        {
            Massrock.Start(new Program(), args);
        }
    }

    [RunInstaller(true)]
    public class UnimassInstaller : MassInstaller
    {
        protected override void SetServiceProperty(ServiceInstaller si)
        {
            base.SetServiceProperty(si);
            si.ServiceName = Program.Name;
        }
    }
}
