/*
 * Maps a CLR type to a DbType for command parameters: string, DateTime, nullable DateTime and
 * decimal map directly, and every other type, int included, falls back to String.
 */
using System;
using System.Data;


namespace HcUtility.Core
{
    public class TypeConvertUtil
    {
        public static DbType ConverTypeToDbType(Type type)
        {
            //支持绝大多数的数据库
            if (type == typeof(string))
                return DbType.String;
            else if (type == typeof(DateTime))
                return DbType.DateTime;
            else if (type == typeof(DateTime?))
                return DbType.DateTime;
            else if (type == typeof(decimal))
                return DbType.Decimal;
            else
                return DbType.String;
        }
    }
}
