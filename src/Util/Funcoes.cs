using System;
using System.Globalization;

namespace Util
{
    /// <summary>
    /// Conversions of the values read from the databases and from the queue records. Text is read in
    /// the current culture (pt-BR, set at the start).
    /// </summary>
    public class Funcoes
    {
        public string getString(object valor)
        {
            return valor == null || valor == DBNull.Value ? "" : valor.ToString();
        }

        /// <summary>
        /// DBNull, null and blank text give 0; text is trimmed first.
        /// </summary>
        public decimal getDec(object valor)
        {
            string texto = getString(valor).Trim();
            if (texto == "")
                return 0;
            if (valor is string)
                return decimal.Parse(texto, NumberStyles.Number, CultureInfo.CurrentCulture);
            return Convert.ToDecimal(valor, CultureInfo.CurrentCulture);
        }

        public int getInt(object valor)
        {
            return Convert.ToInt32(getDec(valor));
        }

        /// <summary>
        /// A date as yyyy-MM-dd, for SQL literals and parameters.
        /// </summary>
        public string getDataSql(string data)
        {
            return getDataSql(Convert.ToDateTime(data, CultureInfo.CurrentCulture));
        }

        public string getDataSql(DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DBNull and null give DateTime.MinValue.
        /// </summary>
        public DateTime convData(object valor)
        {
            return valor == null || valor == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(valor, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A field cut from a fixed-width WMS record, without its padding.
        /// </summary>
        public string getStringWMS(string campo)
        {
            return campo.Trim();
        }

        /// <summary>
        /// "1" for true, 1, yes, sim or s (any case); "0" for anything else.
        /// </summary>
        public string ConvertBool(string valor)
        {
            switch ((valor ?? "").Trim().ToLower())
            {
                case "true":
                case "1":
                case "yes":
                case "sim":
                case "s":
                    return "1";
                default:
                    return "0";
            }
        }
    }
}
