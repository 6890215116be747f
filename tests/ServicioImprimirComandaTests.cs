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
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        server = Process.Start(new ProcessStartInfo("python3", "../../../../stubs/sqlserver/sqlserver.py ../../../../src/Proyectos/ServicioImprimirComanda/Belnenor.sql") { UseShellExecute = false, RedirectStandardOutput = true });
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
        Sql("INSERT INTO RestaurantImprimirAPP VALUES (1, 1), (2, 1), (3, 0)",
            "INSERT INTO RestaurantComandaDetalle VALUES (1, 2, 'Tacos', 'COCINA'), (1, 1, 'Cerveza', ''), (2, 3, 'Sopa', 'COCINA'), (3, 1, 'Flan', 'COCINA')");

        new Service1().imprimirComanda();

        Assert.Equal("2\tTacos\n3\tSopa\n", File.ReadAllText("printers/COCINA.txt"));
        Assert.Equal("1\tCerveza\n", File.ReadAllText("printers/default.txt"));
        Assert.Equal("", Pendientes());
    }

    [Fact]
    public void UnaComandaQueFallaQuedaPendiente() {
        Sql("INSERT INTO RestaurantImprimirAPP VALUES (4, 1), (5, 1)",
            "INSERT INTO RestaurantComandaDetalle VALUES (4, 1, 'Agua', NULL), (5, 1, 'Pan', 'COCINA')");

        new Service1().imprimirComanda();

        Assert.Equal("1\tPan\n", File.ReadAllText("printers/COCINA.txt"));
        Assert.False(File.Exists("printers/default.txt"));
        Assert.Equal("4,", Pendientes());
    }
}
