/*
 * Integration tests for the comanda printing service. A shared fixture starts a Python SQL Server
 * imitation loaded from Belnenor.sql. Before each test, the constructor empties both tables and
 * the printers folder, since xUnit builds a new instance for every test. Each test seeds comandas,
 * runs the service either in-process or under mono-service, and then checks two things: the
 * per-printer text files, and which comandas still have Imprimir = 1.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using ServicioImprimirComanda;
using Xunit;

// Starts the SQL Server stand-in with Belnenor.sql, and ends it after the tests.
public class SqlServer : IDisposable {
    private readonly Process server;

    public SqlServer() {
        // The relative paths to the stub server and to the printers folder the service writes are
        // resolved from the test output directory.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        server = Process.Start(new ProcessStartInfo("python3", "../../../../stubs/sqlserver/sqlserver.py ../../../../src/Proyectos/ServicioImprimirComanda/Belnenor.sql") { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the server prints its first line, so no test connects before it is ready.
        server.StandardOutput.ReadLine();
    }

    public void Dispose() {
        server.Kill();
    }
}

public class ServicioImprimirComandaTests : IClassFixture<SqlServer> {
    private const string Conexion = @"Data Source=.\SQLEXPRESS2005;Initial Catalog=Belnenor;User ID=sa;Password=x";

    public ServicioImprimirComandaTests(SqlServer server) {
        Sql("DELETE FROM RestaurantImprimirAPP", "DELETE FROM RestaurantComandaDetalle");
        if (Directory.Exists("printers")) {
            Directory.Delete("printers", true);
        }
    }

    private static void Sql(params string[] statements) {
        using (SqlConnection connection = new SqlConnection(Conexion)) {
            connection.Open();
            foreach (string statement in statements) {
                new SqlCommand(statement, connection).ExecuteNonQuery();
            }
        }
    }

    // The comandas still pending, such as "1,4,".
    private static string Pendientes() {
        string pendientes = "";
        using (SqlConnection connection = new SqlConnection(Conexion)) {
            connection.Open();
            SqlDataReader reader = new SqlCommand("SELECT idComanda FROM RestaurantImprimirAPP WHERE Imprimir = 1 ORDER BY idComanda", connection).ExecuteReader();
            while (reader.Read()) {
                pendientes += reader["idComanda"] + ",";
            }
        }
        return pendientes;
    }

    [Fact]
    public void ImprimeCadaComandaPendienteEnLaImpresoraDeCadaRuta() {
        // Comanda 3 has Imprimir = 0, so its Flan is never printed. Cerveza has an empty route and
        // is expected on the default printer.
        Sql("INSERT INTO RestaurantImprimirAPP VALUES (1, 1), (2, 1), (3, 0)",
            "INSERT INTO RestaurantComandaDetalle VALUES (1, 2, 'Tacos', 'COCINA'), (1, 1, 'Cerveza', ''), (2, 3, 'Sopa', 'COCINA'), (3, 1, 'Flan', 'COCINA')");
        // Seeds comandas 10 to 59, each with one BARRA line, so BARRA.txt must end up with exactly
        // 50 lines.
        for (int comanda = 10; comanda < 60; comanda++) {
            Sql("INSERT INTO RestaurantImprimirAPP VALUES (" + comanda + ", 1)", "INSERT INTO RestaurantComandaDetalle VALUES (" + comanda + ", 1, 'Cafe', 'BARRA')");
        }

        // With many comandas pending, a second tick comes while the first is still printing.
        Service1 servicio = new Service1();
        // Two runs overlap, one here and one on the pool thread. The exact file contents below
        // prove that no comanda was printed twice.
        System.Threading.Tasks.Task otro = System.Threading.Tasks.Task.Run(() => servicio.OnTimedEvent(null, null));
        servicio.OnTimedEvent(null, null);
        otro.Wait();

        Assert.Equal("2\tTacos\n3\tSopa\n", File.ReadAllText("printers/COCINA.txt"));
        Assert.Equal("1\tCerveza\n", File.ReadAllText("printers/default.txt"));
        Assert.Equal(50, File.ReadAllLines("printers/BARRA.txt").Length);
        Assert.Equal("", Pendientes());
    }

    [Fact]
    public void UnaComandaQueFallaQuedaPendiente() {
        // The printer BARRA fails: a comanda that printed on another printer before it is not printed again; one that printed nowhere stays pending.
        Directory.CreateDirectory("printers/BARRA.txt");
        // Expected outcomes: 5 prints on COCINA and clears. 6 fails only on BARRA and stays
        // pending. 7 prints Flan on COCINA, so it clears despite Te failing. 4 has a NULL route,
        // prints nowhere and stays pending.
        Sql("INSERT INTO RestaurantImprimirAPP VALUES (4, 1), (5, 1), (6, 1), (7, 1)",
            "INSERT INTO RestaurantComandaDetalle VALUES (4, 1, 'Agua', NULL), (5, 1, 'Pan', 'COCINA'), (6, 1, 'Cafe', 'BARRA'), (7, 1, 'Flan', 'COCINA'), (7, 1, 'Te', 'BARRA')");

        new Service1().imprimirComanda();

        Assert.Equal("1\tPan\n1\tFlan\n", File.ReadAllText("printers/COCINA.txt"));
        Assert.False(File.Exists("printers/default.txt"));
        Assert.Equal("4,6,", Pendientes());
    }

    private static bool Esperar(Func<bool> condicion, int segundos) {
        // Polls every 500 ms until the deadline, then checks once more, so a condition that turns
        // true right at the end still returns true.
        for (DateTime fin = DateTime.Now.AddSeconds(segundos); DateTime.Now < fin; System.Threading.Thread.Sleep(500)) {
            if (condicion()) {
                return true;
            }
        }
        return condicion();
    }

    private static void Kill(string signal) {
        // The pid comes from the lock file that mono-service writes through -l. The pause
        // afterwards gives the service time to act on the signal.
        Process.Start("kill", signal + " " + File.ReadAllText("servicio.lock").Trim()).WaitForExit();
        System.Threading.Thread.Sleep(1000);
    }

    [Fact]
    public void BajoMonoServiceImprimeSePausaContinuaYSeDetiene() {
        if (Directory.Exists("eventlog")) {
            Directory.Delete("eventlog", true);
        }
        File.Delete("servicio.lock");
        Sql("INSERT INTO RestaurantImprimirAPP VALUES (6, 1)",
            "INSERT INTO RestaurantComandaDetalle VALUES (6, 2, 'Tacos', 'COCINA'), (6, 1, 'Tortas', 'COCINA')");
        // --no-daemon keeps mono-service in the foreground, so this Process is the service itself
        // and WaitForExit sees it stop.
        ProcessStartInfo inicio = new ProcessStartInfo("mono-service", "--no-daemon -l:servicio.lock ServicioImprimirComanda.exe") { UseShellExecute = false };
        // Makes Mono's EventLog write entries as files under eventlog, which are read back at the
        // end.
        inicio.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.GetFullPath("eventlog");
        Process servicio = Process.Start(inicio);
        try {
            Assert.True(Esperar(() => Pendientes() == "", 40));
            // For mono-service, USR1 pauses the service, USR2 continues it and TERM stops it.
            Kill("-USR1");
            Sql("INSERT INTO RestaurantImprimirAPP VALUES (7, 1)", "INSERT INTO RestaurantComandaDetalle VALUES (7, 1, 'Flan', '')");
            // While paused, comanda 7 must still be pending after 25 seconds.
            Assert.False(Esperar(() => Pendientes() == "", 25));
            Kill("-USR2");
            Assert.True(Esperar(() => Pendientes() == "", 40));
            Kill("-TERM");
            Assert.True(servicio.WaitForExit(30000));
        }
        finally {
            // Stops a service that ignored TERM, so it cannot outlive the test.
            if (!servicio.HasExited) {
                servicio.Kill();
            }
        }
        Assert.Equal("2\tTacos\n1\tTortas\n", File.ReadAllText("printers/COCINA.txt"));
        Assert.Equal("1\tFlan\n", File.ReadAllText("printers/default.txt"));
        string log = string.Concat(Array.ConvertAll(Directory.GetFiles("eventlog/MyNewLog"), File.ReadAllText));
        // The log entries must contain the quantity 2 and the route COCINA as whole fields, each
        // starting after a newline and ending in a NUL.
        Assert.Contains("\n2\0", log);
        Assert.Contains("\nCOCINA\0", log);
    }
}
