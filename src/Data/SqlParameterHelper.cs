/*
 * Wraps values as linq2db DataParameter objects with a fixed database type; each public method
 * only picks the DataType and hands the value to Get.
 */
using LinqToDB;
using LinqToDB.Data;

namespace MelveVo.Plugin.Misc.SpeedFilters.Data
{
    /// <summary>
    /// Builds typed procedure parameters; a null value is sent as NULL
    /// </summary>
    public static class SqlParameterHelper
    {
        /// <summary>
        /// A null value becomes DBNull.Value, so the parameter still carries its type. For example,
        /// GetInt32Parameter("id", null) gives an Int32 parameter holding DBNull.
        /// </summary>
        private static DataParameter Get(string name, object value, DataType type) =>
            new(name, value ?? DBNull.Value, type);

        public static DataParameter GetInt32Parameter(string name, int? value) => Get(name, value, DataType.Int32);

        public static DataParameter GetStringParameter(string name, string value) => Get(name, value, DataType.NVarChar);

        public static DataParameter GetBooleanParameter(string name, bool? value) => Get(name, value, DataType.Boolean);

        public static DataParameter GetDecimalParameter(string name, decimal? value) => Get(name, value, DataType.Decimal);
    }
}
