/*
 * Converts strings to other types with the TypeDescriptor converter for the target type, and
 * reports failure either as false with a null result or by returning a caller's default.
 */
using System;
using System.ComponentModel;

namespace LanraBex.Common
{
    /// <summary>
    /// 字符串转换的帮助类。
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 把字符串转换为指定的类型。
        /// </summary>
        /// <param name="value">要转换的字符串</param>
        /// <param name="type">目标类型</param>
        /// <param name="result">转换的结果，失败时为null</param>
        /// <returns>是否转换成功</returns>
        public static bool TryParse(string value, Type type, out object result)
        {
            // Any exception from the converter becomes a false result, so bad input never escapes
            // as an exception.
            try
            {
                result = TypeDescriptor.GetConverter(type).ConvertFromString(value);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// 把字符串转换为T类型，失败时返回默认值。
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="value">要转换的字符串</param>
        /// <param name="defaultValue">转换失败时的默认值</param>
        /// <returns>转换的结果</returns>
        public static T TryParse<T>(string value, T defaultValue)
        {
            object result;
            // E.g. TryParse("12", 0) returns 12, while TryParse("x", 0) fails and returns 0.
            if (TryParse(value, typeof(T), out result))
                return (T)result;
            return defaultValue;
        }
    }
}
