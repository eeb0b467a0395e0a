namespace Valtatia.RMHPOS.Extension.Helpers
{
    /// <summary>
    /// Reads numbers from the text of DataRow values, which were written in the current culture.
    /// </summary>
    class GeneralMethods
    {
        /// <summary>
        /// Returns the text parsed as a decimal in the current culture, or dDefault when it is not one.
        /// </summary>
        public static decimal ParseDecimal(string strValue, decimal dDefault)
        {
            decimal dValue;
            return decimal.TryParse(strValue, out dValue) ? dValue : dDefault;
        }

        /// <summary>
        /// Returns the text parsed as an integer in the current culture, or intDefault when it is not one.
        /// </summary>
        public static int ParseInteger(string strValue, int intDefault)
        {
            int intValue;
            return int.TryParse(strValue, out intValue) ? intValue : intDefault;
        }
    }
}
