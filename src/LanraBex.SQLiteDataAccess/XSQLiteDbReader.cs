/*
 * Reads typed column values from an SQLite data reader for the shared reader wrapper, picking the
 * reader getter that matches the requested type. Null columns yield the caller's default value,
 * and dates in the SQLite minimum or maximum year are mapped to the .NET DateTime extremes.
 */
using System;
using System.Data;
using System.Data.SQLite;

using LanraBex.Model;
using LanraBex.Common;

namespace LanraBex.DataAccess.SQLite
{
    public class XSQLiteDbReader : DataReaderWrap
    {

        public XSQLiteDbReader(SQLiteDataReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Returns defaultValue for SQL NULL; otherwise returns, boxed as object, the value read by
        /// the getter matching resultType's TypeCode.
        /// </summary>
        public override object Get(int index, object defaultValue, Type resultType)
        {
            if (this.InnerReader.IsDBNull(index))
                return defaultValue;

            // Enum types report their underlying type's code, so they are read as plain integers.
            // Nullable types such as int? report Object and take the GetValue branch.
            TypeCode code = Type.GetTypeCode(resultType);

            object value = null;
            switch (code)
            {
                case TypeCode.Boolean:
                    value = this.InnerReader.GetBoolean(index);
                    break;
                case TypeCode.Byte:
                    value = this.InnerReader.GetByte(index);
                    break;
                case TypeCode.Char:
                    value = this.InnerReader.GetChar(index);
                    break;
                case TypeCode.DateTime:
                    DateTime dt = this.InnerReader.GetDateTime(index);
                    // Only the year is compared, so any date in the SQLite minimum or maximum year
                    // becomes DateTime.MinValue or DateTime.MaxValue.
                    if (dt.Year == Globals.SQLITE_MIN_DATE_TIME.Year)
                        dt = DateTime.MinValue;
                    else if (dt.Year == Globals.SQLITE_MAX_DATE_TIME.Year)
                        dt = DateTime.MaxValue;
                    value = dt;
                    break;
                case TypeCode.Decimal:
                    value = this.InnerReader.GetDecimal(index);
                    break;
                case TypeCode.Double:
                    value = this.InnerReader.GetDouble(index);
                    break;
                case TypeCode.Single:
                    value = this.InnerReader.GetFloat(index);
                    break;
                case TypeCode.Int16:
                    value = this.InnerReader.GetInt16(index);
                    break;
                case TypeCode.Int32:
                    value = this.InnerReader.GetInt32(index);
                    break;
                case TypeCode.Int64:
                    value = this.InnerReader.GetInt64(index);
                    break;
                case TypeCode.String:
                    value = this.InnerReader.GetString(index);
                    break;
                // GetValue returns the column in the provider's own type, without converting it to
                // resultType.
                case TypeCode.Object:
                    value = this.InnerReader.GetValue(index);
                    break;
                // Type codes with no case here, such as SByte, UInt16, UInt32 and UInt64, return
                // null even for a non-null column.
                default:
                    break;
            }

            return value;
        }
    }

}
