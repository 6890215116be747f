/*
 * Runs as a Windows service that polls the database every ten seconds for comandas whose Imprimir
 * flag is 1 and prints each one on every printer route the database returns for it. Each timer
 * tick tries a shared lock object, so only one polling pass runs at a time. A pass reads the
 * flagged idComanda values and, for each one, fetches its routes, fills a report per route with
 * that comanda's data, prints it and then clears the flag so later passes skip it. The lifecycle
 * overrides only switch the timer on and off.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using ServicioImprimirComanda.My;

namespace ServicioImprimirComanda {
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class Service1 : System.ServiceProcess.ServiceBase {
        public Service1() : base() {
            this.StringConection = global::ServicioImprimirComanda.My.MySettings.Default.eFactRALNEZO_CFDiConnectionString;
            // 10000.0 milliseconds gives a ten-second period. Assigning through the Alarm property
            // rather than the field is what subscribes OnTimedEvent to Elapsed. The timer stays
            // disabled until OnStart enables it.
            this.Alarm = new System.Timers.Timer(10000.0);
            // This call is required by the designer.
            InitializeComponent();
            // This must come after InitializeComponent, which creates eventLog1 and points it at
            // the Application log; the two assignments below then redirect it to MyNewLog.
            // Checking for and creating an event source needs administrative rights, which the
            // LocalSystem account chosen by the installer has.
            if ((!System.Diagnostics.EventLog.SourceExists("MySource"))) {
                System.Diagnostics.EventLog.CreateEventSource("MySource", "MyNewLog");
            }
            this.eventLog1.Source = "MySource";
            this.eventLog1.Log = "MyNewLog";
        }

        // The main entry point for the process
        [System.MTAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main() {
            global::System.ServiceProcess.ServiceBase[] ServicesToRun;
            // More than one user Service may run within the same process. To add
            // another service to this process, change the following line to
            // create a second service object.
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new Service1() };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            //
            // eventLog1
            //
            this.eventLog1.Log = "Application";
            //
            // Service1
            //
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "Service1";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
        }

        // Clean up any resources being used.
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

        private EventLog _eventLog1;

        internal virtual EventLog eventLog1 {
            [System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._eventLog1;
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._eventLog1 = value;
            }
        }
        private string StringConection;
        private Timer _Alarm;

        /// <summary>
        /// The setter moves the Elapsed subscription from the old timer to the new one. The freshly
        /// built delegate still removes the earlier subscription because delegates compare equal by
        /// target and method.
        /// </summary>
        private Timer Alarm {
            [System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._Alarm;
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                ElapsedEventHandler OnTimedEvent__delegate = new ElapsedEventHandler(OnTimedEvent);
                if ((this._Alarm != null)) {
                    this._Alarm.Elapsed -= OnTimedEvent__delegate;
                }
                this._Alarm = value;
                if ((this._Alarm != null)) {
                    this._Alarm.Elapsed += OnTimedEvent__delegate;
                }
            }
        }

        private readonly object _Imprimiendo = new object();

        public void OnTimedEvent(object source, ElapsedEventArgs e) {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so a pass that takes
            // longer than ten seconds could overlap the next tick. TryEnter returns false at once
            // instead of waiting, so that tick is dropped and any still-flagged rows are picked up
            // by a later pass.
            if (System.Threading.Monitor.TryEnter(_Imprimiendo)) {
                try {
                    imprimirComanda();
                }
                finally {
                    System.Threading.Monitor.Exit(_Imprimiendo);
                }
            }
        }

        /// <summary>
        /// All of the service's work is driven by the timer, so start, continue, pause, stop and
        /// shutdown only enable or disable it. A pass already running is not interrupted.
        /// </summary>
        protected override void OnStart(string[] args) {
            this.Alarm.Enabled = true;
            try {

            }
            catch (Exception ex) {
            }
        }

        protected override void OnPause() {
            this.Alarm.Enabled = false;
            try {

            }
            catch (Exception ex) {
            }
        }

        protected override void OnContinue() {
            this.Alarm.Enabled = true;
            try {

            }
            catch (Exception ex) {
            }
        }

        protected override void OnShutdown() {
            this.Alarm.Enabled = false;
            try {

            }
            catch (Exception ex) {
            }
        }

        protected override void OnStop() {
            this.Alarm.Enabled = false;
            try {

            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// A failure for one comanda is caught and logged inside its own iteration, so the
        /// remaining comandas are still processed. An exception from ComandasImprimir itself is not
        /// caught in this method.
        /// </summary>
        public void imprimirComanda() {
            var _tblComandas = ComandasImprimir();

            if (_tblComandas.Rows.Count > 0) {
                foreach (DataRow item in _tblComandas.Rows) {
                    // Each comanda gets its own connection, which carries the route query and,
                    // after the reader is closed, the flag update.
                    using (SqlConnection _Connection = new SqlConnection(StringConection)) {
                        try {
                            _Connection.Open();
                            using (SqlCommand MyCommand = _Connection.CreateCommand()) {
                                MyCommand.Connection = _Connection;
                                MyCommand.CommandType = CommandType.StoredProcedure;
                                MyCommand.CommandText = "dbo.SPRestaurantRutasImpresion";
                                MyCommand.Parameters.AddWithValue("@idComanda", item["idComanda"]);

                                SqlDataReader rs = MyCommand.ExecuteReader();
                                // impreso is reset for every comanda and becomes true after its
                                // first successful print. It decides whether a later print failure
                                // aborts the comanda or is only logged.
                                bool impreso = false;
                                while (rs.Read()) {
                                    string impresora = (string)rs["RutaImpresion"];

                                    // A second connection is needed because the first one is still
                                    // busy with the open reader. Without multiple active result
                                    // sets, a connection cannot run another command while a reader
                                    // is open on it.
                                    using (SqlConnection _ConectionRuta = new SqlConnection(StringConection)) {
                                        CrystalDecisions.CrystalReports.Engine.ReportDocument rdoc = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                                        // The filled table is later looked up by the name tbl,
                                        // both for logging its row count and as the report's data
                                        // source, so those lookups must keep matching this entry.
                                        string[] tableNames = new string[1];
                                        tableNames[0] = "tbl";

                                        var _parametro = new SqlParameter[2];
                                        var _Datos = new DataSet();
                                        _parametro[0] = new SqlParameter("@idComanda", SqlDbType.Int);
                                        _parametro[0].Value = item["idComanda"];
                                        _parametro[1] = new SqlParameter("@Ruta", SqlDbType.VarChar, 100);
                                        _parametro[1].Value = impresora;

                                        ClassDatos.SqlHelper.FillDataset(_ConectionRuta, CommandType.StoredProcedure, "dbo.SPRestaurantImprimirComanda", _Datos, tableNames, _parametro);


                                        rdoc.Load("C:\\ArchivosComandero\\Comandero\\crImprimirComandas.rpt");
                                        eventLog1.WriteEntry(Convert.ToString(_Datos.Tables["tbl"].Rows.Count));
                                        rdoc.SetDataSource(_Datos.Tables["tbl"]);
                                        // An empty route leaves the printer stored in the report
                                        // file in place.
                                        if (impresora != "") {
                                            rdoc.PrintOptions.PrinterName = impresora;
                                            eventLog1.WriteEntry(impresora);

                                        }
                                        try {
                                            // Prints one copy, uncollated; a start and end page of
                                            // 0 mean every page.
                                            rdoc.PrintToPrinter(1, false, 0, 0);
                                            impreso = true;
                                        }
                                        catch (Exception ex) {
                                            // Example for comanda 15 with routes A and B. If A
                                            // fails first, impreso is false, so the exception is
                                            // rethrown to the outer catch, the update is skipped,
                                            // and comanda 15 prints again on both routes in the
                                            // next pass. If A prints and B then fails, the error
                                            // is only logged, the loop continues and the update
                                            // clears the flag, so B is not retried.
                                            if (!impreso) {
                                                throw;
                                            }
                                            eventLog1.WriteEntry(ex.Message);
                                        }
                                        rdoc = null;
                                    }
                                }
                                rs.Close();

                                using (SqlCommand Comando = _Connection.CreateCommand()) {
                                    Comando.CommandType = CommandType.Text;
                                    // Clearing Imprimir removes the comanda from the query in
                                    // ComandasImprimir. This runs only when the reader loop
                                    // finished without a rethrow, and it also runs when the reader
                                    // returned no routes at all.
                                    Comando.CommandText = "update RestaurantImprimirAPP set Imprimir = 0 where idComanda = @idComanda";
                                    Comando.Parameters.AddWithValue("@idComanda", item["idComanda"]);
                                    Comando.Connection = _Connection;
                                    Comando.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception ex) {
                            eventLog1.WriteEntry(ex.Message);
                        }
                        finally {
                            // Closing here ends the connection even after an error; the using
                            // block then disposes it.
                            if (_Connection.State == ConnectionState.Open) {
                                _Connection.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one row per comanda currently flagged with Imprimir = 1, or an empty table when
        /// there are none. The connection is opened and closed explicitly around the adapter's
        /// Fill, and any SQL error propagates to the caller.
        /// </summary>
        private DataTable ComandasImprimir() {
            DataTable table = new DataTable();
            using (SqlConnection myConnection = new SqlConnection(StringConection)) {
                using (SqlCommand myCommand = new SqlCommand()) {
                    myCommand.CommandType = CommandType.Text;
                    myCommand.CommandText = "SELECT idComanda FROM RestaurantImprimirAPP where Imprimir = 1";
                    myCommand.Connection = myConnection;
                    myCommand.Connection.Open();
                    SqlDataAdapter _adapter = new SqlDataAdapter(myCommand);
                    _adapter.Fill(table);
                    myCommand.Connection.Close();
                    return table;
                }
            }
        }
    }
}
