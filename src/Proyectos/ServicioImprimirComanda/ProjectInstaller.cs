/*
 * Registers the service executable with the Windows service control manager when an installer tool
 * runs over this assembly. The RunInstaller attribute lets the tool find this class. The
 * constructor builds two installers, one for the process account and one for the service entry,
 * and adds both to the Installers collection that the install framework processes.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace ServicioImprimirComanda {
    [RunInstallerAttribute(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer {
        public ProjectInstaller() {

            // This call is required by the Component Designer.
            InitializeComponent();

        }

        private System.ComponentModel.IContainer components;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing) {
            try {
                if (((disposing) && (components != null))) {
                    components.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// The service runs under LocalSystem, so no username or password is supplied. It starts
        /// automatically at boot under the name set on ServiceInstaller1.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.ServiceProcessInstaller1 = new ServiceProcessInstaller();
            this.ServiceInstaller1 = new ServiceInstaller();
            // 
            // ServiceProcessInstaller1
            // 
            this.ServiceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.ServiceProcessInstaller1.Password = null;
            this.ServiceProcessInstaller1.Username = null;
            // 
            // ServiceInstaller1
            // 
            this.ServiceInstaller1.DisplayName = "AUTOBOT";
            this.ServiceInstaller1.ServiceName = "AUTOBOT";
            this.ServiceInstaller1.StartType =  ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] {
                this.ServiceProcessInstaller1,
                this.ServiceInstaller1});

        }

        private ServiceProcessInstaller _ServiceProcessInstaller1;

        internal virtual ServiceProcessInstaller ServiceProcessInstaller1 {
            [System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._ServiceProcessInstaller1;
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._ServiceProcessInstaller1 = value;
            }
        }

        private ServiceInstaller _ServiceInstaller1;

        internal virtual ServiceInstaller ServiceInstaller1 {
            [System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._ServiceInstaller1;
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._ServiceInstaller1 = value;
            }
        }
    }
}
