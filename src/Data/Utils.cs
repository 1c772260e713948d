using System;

namespace MIVETRO.Data
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The text stored for a value: null and DBNull give "", a bool gives "1" or "0", anything
        /// else Convert.ToString.
        /// </summary>
        public static string ToString(object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return Convert.ToString(value);
        }
    }
}
