// Stand-in for the SAP Crystal Reports runtime (renderer and printer), which can't be had here.
// Only the members the service calls. Load only remembers the file, since the .rpt design can't be read;
// PrintToPrinter plays the printer: per copy, one line per row of the data source, its values separated by tabs,
// appended to printers/<PrinterName>.txt under the current directory (printers/default.txt for the default printer).
using System.Data;
using System.IO;

namespace CrystalDecisions.CrystalReports.Engine {
    public class ReportDocument {
        private string reportFile;
        private DataTable dataSource;
        private PrintOptions printOptions = new PrintOptions();

        public PrintOptions PrintOptions {
            get {
                return printOptions;
            }
        }

        public void Load(string filename) {
            reportFile = filename;
        }

        public void SetDataSource(DataTable dataTable) {
            dataSource = dataTable;
        }

        /// <summary>
        /// Here collated, startPageN and endPageN are ignored and every row is written. The Crystal
        /// Reports method prints only the given page range, and prints all pages when both are 0.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN) {
            string printer = string.IsNullOrEmpty(printOptions.PrinterName) ? "default" : printOptions.PrinterName;
            Directory.CreateDirectory("printers");
            using (StreamWriter writer = File.AppendText(Path.Combine("printers", printer + ".txt"))) {
                for (int copy = 0; copy < nCopies; copy++) {
                    foreach (DataRow row in dataSource.Rows) {
                        writer.WriteLine(string.Join("\t", row.ItemArray));
                    }
                }
            }
        }
    }

    public class PrintOptions {
        public string PrinterName { get; set; }
    }
}
