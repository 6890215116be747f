/*
 * Fills a DataSet from one command that may return several result sets, giving each table a name
 * chosen by the caller instead of the adapter's default.
 */
using System.Data;
using System.Data.SqlClient;

namespace ClassDatos {
    public sealed class SqlHelper {
        // Runs the command with its parameters and fills dataSet: the first result set into tableNames[0], the next into tableNames[1], ...
        // The adapter opens the connection when it is closed, and closes it again.
        public static void FillDataset(SqlConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params SqlParameter[] commandParameters) {
            using (SqlCommand command = new SqlCommand(commandText, connection)) {
                command.CommandType = commandType;
                command.Parameters.AddRange(commandParameters);
                using (SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                    for (int index = 0; index < tableNames.Length; index++) {
                        // The adapter calls its result sets Table, Table1, Table2 and so on. With
                        // tableNames {"A", "B"}, Table becomes A and Table1 becomes B, and any
                        // further result set keeps its default name.
                        adapter.TableMappings.Add(index == 0 ? "Table" : "Table" + index, tableNames[index]);
                    }
                    adapter.Fill(dataSet);
                }
            }
        }
    }
}
