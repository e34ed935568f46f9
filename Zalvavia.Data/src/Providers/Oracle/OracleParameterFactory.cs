/*
 * Creates Oracle parameters for the library's parameter factory: from a name and value, from a
 * template, from a stored procedure's definition or from the columns of a result set. It holds its
 * own OracleExtProviderFactory, which the base class reaches through Factory.
 */
using System;
using System.Data.Common;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Zalvavia.Data.Providers.Oracle
{
    /// <summary>
    /// Factory class for creating and managing parameters for Oracle-based provides.
    /// </summary>
    public class OracleParameterFactory : DbParameterFactory
    {
        private readonly OracleExtProviderFactory _Factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleParameterFactory" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public OracleParameterFactory(string connectionString)
            : base(connectionString)
        {
            this._Factory = new OracleExtProviderFactory();
        }

        /// <inheritdoc />
        protected override DbExtProviderFactory Factory
        {
            get { return this._Factory; }
        }

        /// <inheritdoc />
        public override DbParameter CreateParameter(string name, object value)
        {
            OracleParameter parameter = new OracleParameter(name, value);

            // string values are always bound as NVarchar2
            if (value is string) parameter.OracleDbType = OracleDbType.NVarchar2;

            return parameter;
        }

        /// <inheritdoc />
        protected override void DeriveParameters(DbCommand command)
        {
            // Asks the database for the parameters of the stored procedure named by the command
            // and adds them to it.
            OracleCommandBuilder.DeriveParameters((OracleCommand)command);
        }

        /// <inheritdoc />
        protected override DbParameter[] CreateTableParameters(DbDataReader dataReader)
        {
            // Builds one parameter per result column, in column order, taking the name, provider
            // type, size and nullability from the reader's schema table. The parameters carry no
            // values.
            DbParameter[] parameters =
                (from System.Data.DataRow schemaRow in dataReader.GetSchemaTable().Rows
                orderby (int)schemaRow["ColumnOrdinal"]
                select new OracleParameter
                                     {
                                         ParameterName = schemaRow["ColumnName"].ToString(),
                                         OracleDbType = (OracleDbType) schemaRow["ProviderType"],
                                         Size = (int)schemaRow["ColumnSize"],
                                         IsNullable = (bool)schemaRow["AllowDbNull"]
                                     }).ToArray();

            return parameters;
        }

        /// <inheritdoc />
        protected override DbParameter CreateParameterFromTemplate(DbParameter template, string parameterName, object value)
        {
            // Copies type, size, nullability and direction from the template under a new name. A
            // null value becomes DBNull.Value, so it is sent as a database NULL.
            OracleParameter templateParameter = (OracleParameter)template;

            var parameter = new OracleParameter
                            {
                                ParameterName = parameterName,
                                OracleDbType = templateParameter.OracleDbType,
                                Size = templateParameter.Size,
                                IsNullable = templateParameter.IsNullable,
                                Direction = templateParameter.Direction,
                                Value = value ?? DBNull.Value
                            };

            return parameter;
        }
    }
}
