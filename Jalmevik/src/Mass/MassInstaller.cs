/*
 * Abstract installer base that registers one service installer and one process installer, letting
 * subclasses adjust each through virtual hooks before it is added; defaults are automatic start
 * and the LocalSystem account.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Mass
{
    /// <summary>
    /// 这个类实现了对windows服务的安装控制功能
    /// </summary>
    public abstract class MassInstaller : Installer
    {
        private ServiceInstaller serviceInstaller = new ServiceInstaller();
        private ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();

        /// <summary>
        /// The hooks run from this base constructor, so anything a derived constructor body assigns
        /// is not yet set when an override executes.
        /// </summary>
        public MassInstaller()
        {
            SetServiceProperty(serviceInstaller);
            Installers.Add(serviceInstaller);

            SetProcessProperty(serviceProcessInstaller);
            Installers.Add(serviceProcessInstaller);
        }

        protected virtual void SetServiceProperty(ServiceInstaller si)
        {
            si.StartType = ServiceStartMode.Automatic;
        }

        protected virtual void SetProcessProperty(ServiceProcessInstaller spi)
        {
            spi.Account = ServiceAccount.LocalSystem;
        }
    }
}
