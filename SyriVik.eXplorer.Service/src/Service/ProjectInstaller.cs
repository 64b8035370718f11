/*
 * Installer, found through RunInstaller(true), that registers the service under LocalSystem with a
 * delayed automatic start. It starts the service as soon as installation finishes.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SyriVik.eXplorer.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
            this.AfterInstall += delegate
            {
                // This name must match the ServiceName set in InitializeComponent, or the start
                // after install fails.
                using (ServiceController service = new ServiceController("SyriVik.eXplorer.Service"))
                {
                    service.Start();
                }
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is released here; the base class disposes the
            // installers it holds.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DelayedAutoStart = true;
            this.serviceInstaller.Description = "Manages SyriVik.eXplorer";
            this.serviceInstaller.DisplayName = "SyriVik.eXplorer.Service";
            this.serviceInstaller.ServiceName = "SyriVik.eXplorer.Service";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});

        }
    }
}
