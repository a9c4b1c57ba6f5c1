/*
 * SetSettings fills two settings objects, and each Run then opens a fresh connection, binds the
 * variables, executes the SQL and serializes the rows as XML. Run reads both settings, so
 * SetSettings has to come first, or the connection string and the SQL read as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;
using Microsoft.Data.SqlClient;

namespace MsSqlEnvironment
{
    /// <summary>
    /// Runs the SQL of the runtime configuration (Sql) against the ConnectionString of the
    /// on-premises settings, the variables as parameters (@name). The rows come back as
    /// &lt;Rows&gt;&lt;Row&gt;&lt;column&gt;value&lt;/column&gt;&lt;/Row&gt;&lt;/Rows&gt;; server messages are debug output.
    /// </summary>
    public class MsSqlRuntime : IEnvironmentRuntime, IDebugOutputProducer
    {
        /// <summary>
        /// Built by the factory's helper, so the Sql name matches what the designer saved.
        /// </summary>
        private readonly ConfigurationSettings _config = MsSqlFactory.NewRuntimeConfig();
        private readonly ConfigurationSettings _onPremises = new ConfigurationSettings("MsSqlOnPremises", "SQL Server connection", "ConnectionString");

        public event Action<string> OnDebugOutputProduced;

        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _config.FromXml(templateSettings);
            _onPremises.FromXml(onPremisesSettings);
        }

        public string Run(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs = null, IDictionary<string, object> inputVariables = null, IDictionary<string, object> inputInitVariables = null)
        {
            // A new connection per Run, disposed when Run returns or throws.
            using (var connection = new SqlConnection(_onPremises["ConnectionString"]))
            using (var command = new SqlCommand(_config["Sql"], connection))
            {
                // Attached before Open, so server messages from the whole execution, such as PRINT
                // output, reach subscribers. Nothing is sent when there are none.
                connection.InfoMessage += (s, e) => OnDebugOutputProduced?.Invoke(e.Message);
                // Init variables are bound first, then input variables, each under "@" plus its
                // name, so a variable named customerId becomes @customerId. A null value is bound
                // as DBNull.Value, so it reaches SQL as NULL.
                foreach (var variable in RuntimeVariables.InitThenInput(inputInitVariables, inputVariables))
                    command.Parameters.AddWithValue("@" + variable.Key, variable.Value ?? DBNull.Value);
                connection.Open();
                var rows = new XElement("Rows");
                using (var reader = command.ExecuteReader())
                {
                    // Only the first result set is read. With no rows the result is "<Rows />",
                    // and NULL cells become empty elements.
                    while (reader.Read())
                        rows.Add(new XElement("Row", Enumerable.Range(0, reader.FieldCount)
                            .Select(i => new XElement(ElementName(reader.GetName(i), i), reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i))))));
                }
                return rows.ToString();
            }
        }

        /// <summary>
        /// A column with no name at index 2 becomes Column2. Other names are XML-encoded, so "Order
        /// Id" becomes Order_x0020_Id.
        /// </summary>
        private static string ElementName(string columnName, int index)
        {
            return string.IsNullOrEmpty(columnName) ? "Column" + index : System.Xml.XmlConvert.EncodeLocalName(columnName);
        }
    }
}
