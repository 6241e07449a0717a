/*
 * Extends the model base with bill logic: bill number, bill type and timestamp are found through
 * overridable field names and read or written by reflection. GetNewBillNo asks the sSysGetBillNo
 * stored procedure for a number based on the bill type. CheckTimeMark reads the stored timestamp
 * by primary key and compares it with the model's value. The delete and save handlers run fixed
 * stored procedures that report success through output parameters, and these handlers and
 * CheckTimeMark use the connection and transaction passed in, so a caller can keep a whole save in
 * one transaction. ModelObjectBillHead adds login user data, which the handlers send to the
 * procedures, and a validated client status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using System.ComponentModel;
using System.Data.Common;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using HcUtility.Comm;


namespace HcUtility.Core
{
    /// <summary>
    /// 单据对象操作基类
    /// 包括单据的表头及表体基类
    /// </summary>
    public abstract class ModelObjectBill:ModelObjectBase
    {
        /// <summary>
        /// 单据号字段名称
        /// </summary>
        public virtual String GetBillNoFieldName()
        {
                // Override to name a different property; GetBillNoValue and the procedure handlers
                // look the property up by this exact name.
                return "BillNo";
        }

        public virtual String GetOrgCode()
        {
            
                return "OrgCode";
             
        }

        /// <summary>
        /// 单据类型字段名称
        /// </summary>
        /// <returns></returns>
        public virtual String GetYwTypeFieldName()
        {
            // An empty name makes GetPropertyValue return null, which the procedure handlers treat
            // as no bill type, so they skip the call.
            return "YwType";
        }

        /// <summary>
        /// 时间戳字段名称
        /// </summary>
        /// <returns></returns>
        public virtual String GetTimeMarkFieldName()
        {
            // An empty name makes CheckTimeMark return success without touching the database.
            return "TimeMark";
        }

        /// <summary>
        /// 调用此方法之前，要先调用GetBillNoFieldName获取到单据号字段
        /// </summary>
        /// <returns></returns>
        public virtual System.Object GetBillNoValue()
        {
            // Resolves the field name itself, so overriding GetBillNoFieldName is enough; a
            // missing property gives null instead of an exception.
            return GetPropertyValue(GetBillNoFieldName());
        }

        /// <summary>
        /// 获取单据号
        /// 此方法已实现，不需要，各子类重构此方法
        /// </summary>
        /// <returns></returns>
        public virtual String GetNewBillNo(Database db)
        {
            string strBillNo = String.Empty;
            // Runs through the Database object with no connection or transaction passed in, unlike
            // the other database methods here; the using block disposes the command.
            using (DbCommand dbc = db.GetStoredProcCommand("sSysGetBillNo")) 
            {
                // The bill type property must exist and be non-null, because its value is
                // converted with ToString before the call.
                db.AddInParameter(dbc, "ps_BillType", DbType.String, GetPropertyValue(GetYwTypeFieldName()).ToString());
                // The output is sized to 20 characters, and a DBNull result converts to an empty
                // string.
                db.AddOutParameter(dbc, "ps_BillNo", DbType.String, 20);

                db.ExecuteNonQuery(dbc);

                strBillNo = Convert.ToString(db.GetParameterValue(dbc, "ps_BillNo"));
            }
            return strBillNo;
        }

        /// <summary>
        /// 判定时间戳是否一致
        /// 调用此方法之前，要先调用GetTimeMarkFieldName获取到时间戳字段
        /// 如果没有时间戳，返回空，说明直接处理
        /// </summary>
        /// <returns></returns>
        public virtual DBResult CheckTimeMark(Database db, System.Data.IDbConnection idbConn, System.Data.IDbTransaction idbTran, 
            ref List<System.Data.Common.DbCommand> listCmd)
        {
            DBResult rc = new DBResult();

            rc.Success = true;
            rc.Message = "";

            String tmFieldName = GetTimeMarkFieldName();
            if(!String.IsNullOrEmpty(tmFieldName))
            {
                // Only a default operation type or a delete is checked; any other operation
                // returns success at once.
                if (DbOperationType != default(Comm.DbOperationType) && DbOperationType != Comm.DbOperationType.DbotDel) 
                {
                    return rc;
                }
               
                ModelDBAttribute MyAttr;//转型为特性属性对象

                DbCommand cmd = null;
                string strColumn = string.Empty;
                string strParam = string.Empty;

                StringBuilder sbWhere = new StringBuilder();
                StringBuilder sbSql = new StringBuilder();

                // Example with TimeMark on table T keyed by Id: select  convert(bigint ,TimeMark)
                // from T where Id=@Id; the bigint conversion lets the result be compared as a
                // number.
                sbSql.Append("select  convert(bigint ," + tmFieldName + ") from " + TableName);
                sbSql.Append(" where ");

                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);

                foreach (PropertyDescriptor p in properties)
                {
                    foreach (Attribute attr in p.Attributes)
                    {
                        if (attr is ModelDBAttribute)
                        {
                            MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象

                            // Key detection follows GenUpdateSql: only Edit-flagged properties
                            // marked primary enter the WHERE clause.
                            if (ModelDBOprationType.Edit == (ModelDBOprationType.Edit & MyAttr.MDBType))
                            {
                                //单据增删改标志以1开头的，为更新语句操作，推算所需要的列名及变量名
                                strColumn = MyAttr.UpdFieldName == string.Empty ? p.Name : MyAttr.UpdFieldName;
                                strParam = MyAttr.UpdParamName == string.Empty ? p.Name : MyAttr.UpdParamName;

                                //主键存在则为Where条件
                                if (MyAttr.IsPrimary)
                                {
                                    if (sbWhere.Length != 0)
                                    {
                                        sbWhere.Append(" and ");
                                    }

                                    sbWhere.Append(strColumn + "=@" + strParam);
                                }
                            }
                        }
                    }
                }

                sbSql.Append(sbWhere.ToString());

                cmd = db.GetSqlStringCommand(sbSql.ToString());

                #region 设置连接条件

                // Binding the command to the caller's connection and transaction makes the read
                // run inside that transaction.
                cmd.Connection = (DbConnection)idbConn;
                cmd.Transaction = (DbTransaction)idbTran;

                #endregion

                // A second pass adds one parameter per WHERE condition, built from the same names,
                // so each @name in the text has a matching parameter.
                foreach (PropertyDescriptor p in properties)
                {
                    foreach (Attribute attr in p.Attributes)
                    {
                        if (attr is ModelDBAttribute)
                        {
                            MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象

                            if (ModelDBOprationType.Edit == (ModelDBOprationType.Edit & MyAttr.MDBType))
                            {
                                //单据增删改标志以1开头的，为更新语句操作，推算所需要的列名及变量名
                                strParam = MyAttr.UpdParamName == string.Empty ? p.Name : MyAttr.UpdParamName;

                                //主键存在则为Where条件
                                if (MyAttr.IsPrimary)
                                {
                                    // Only string, DateTime and decimal map to their own DbType;
                                    // other key types, such as int, are sent as String.
                                    DbType dbType = TypeConvertUtil.ConverTypeToDbType(p.PropertyType);

                                    db.AddInParameter(cmd, "@" + strParam, dbType, p.GetValue(this));
                                }
                            }
                        }
                    }
                }

                // The command is added to listCmd before it runs, so it is in the list even when
                // execution throws.
                if (listCmd != null)
                {
                    listCmd.Add(cmd);
                }

                // If no row matches, ExecuteScalar returns null, which Convert.ToDecimal turns
                // into 0, as it does for a null model value.
                object oNewTimeMark = cmd.ExecuteScalar();
                object oOldTimeMark = GetPropertyValue(GetTimeMarkFieldName());

                // Example: a stored value of 1005 and a model value of 1004 differ, so Success
                // becomes false with the concurrency message; equal values leave Success true.
                if (Convert.ToDecimal(oNewTimeMark) != Convert.ToDecimal(oOldTimeMark))
                {
                    rc.Success = false;
                    rc.Message = "数据已被其他人修改!请刷新后重试!";
                }
            }

            return rc;
        }

        /// <summary>
        /// 删除前置处理过程
        /// </summary>
        /// <param name="idbConn"></param>
        /// <param name="idbTran"></param>
        /// <returns></returns>
        public virtual DBResult BeforeDeleteHandler(Database db, System.Data.IDbConnection idbConn, System.Data.IDbTransaction idbTran)
        {
            String strPrcName = "sMsSysBeforeDelete";

            return ProcedureHandlerComm(db, idbConn,idbTran,strPrcName);
        }

        /// <summary>
        /// 删除后置处理过程
        /// </summary>
        /// <param name="idbConn"></param>
        /// <param name="idbTran"></param>
        /// <returns></returns>
        public virtual DBResult AfterDeleteHandler(Database db,System.Data.IDbConnection idbConn, System.Data.IDbTransaction idbTran)
        {
            String strPrcName = "sMsSysAfterDelete";

            return ProcedureHandlerComm(db, idbConn,idbTran,strPrcName);
        }

        /// <summary>
        /// 保存后置行为
        /// </summary>
        /// <param name="idbConn"></param>
        /// <param name="idbTran"></param>
        /// <returns></returns>
        public virtual DBResult AfterSaveHandler(Database db, System.Data.IDbConnection idbConn, System.Data.IDbTransaction idbTran, 
            ref List<DbCommand> listCmd)
        {
            String strPrcName = "sMsSysAfterSave";

            return ProcedureHandlerComm(db, idbConn, idbTran, strPrcName);
        }

        /// <summary>
        /// 所有执行的存储过程，传参数为BillNo，YwType,UserCode,UserName
        /// 按目前的题，以下存储过程用到的字段名字BillNo、YwType、UserCode、UserName
        /// 存储过程：sMsSysBeforeDelete
        /// 存储过程：sMsSysAfterDelete
        /// 存储过程：sMsSysAfterSave
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="idbTran"></param>
        /// <param name="prcName"></param>
        /// <returns></returns>
        private DBResult ProcedureHandlerComm(Database db, System.Data.IDbConnection idbConn, System.Data.IDbTransaction idbTran, String prcName)
        {
            DBResult rc = new DBResult();

            rc.Success = true;

            String strYwTypeName = GetYwTypeFieldName();
            // Body models return an empty type field name, so the lookup yields null and
            // Convert.ToString gives an empty string, and the procedure is then skipped with a
            // success result.
            String strYwType = Convert.ToString(GetPropertyValue(strYwTypeName));

            //如果单据类型为空，则不处理后置调用
            if(String.IsNullOrEmpty(strYwType))
            {
                rc.Success = true;
                rc.Message = "不需要处理";

                return rc;
            }

            DbCommand dbc = null;
            try
            {
                dbc = db.GetStoredProcCommand(prcName);
                dbc.Connection = (DbConnection)idbConn;
                dbc.Transaction = (DbTransaction)idbTran;

                dbc.Parameters.Clear();
                // The bill number property must exist and be non-null, because ToString is called
                // on it before the procedure runs.
                db.AddInParameter(dbc, "ps_BillNo", DbType.String, GetPropertyValue(GetBillNoFieldName()).ToString());
                db.AddInParameter(dbc, "ps_YwType", DbType.String, strYwType);

                #region 公共属性，父类执行存储过程要传的凭证参数

                decimal logUserID = 0;
                String logUserCode = string.Empty;
                String logUserName = string.Empty;
                // Only head models carry login data; for any other model the user code and name
                // are sent as empty strings.
                if (this is ModelObjectBillHead)
                {
                    ModelObjectBillHead MyModel = (ModelObjectBillHead)this;
                    logUserID = MyModel.LoginUserID;
                    logUserCode = MyModel.LoginUserCode;
                    logUserName = MyModel.LoginUserName;
                }

                db.AddInParameter(dbc, "ps_UserCode", DbType.String, logUserCode);
                db.AddInParameter(dbc, "ps_UserName", DbType.String, logUserName);

                #endregion

                #region 返回值

                // The procedure must set pi_Result to 1 for success and any other number counts as
                // failure; a DBNull result throws on conversion and is reported by the catch with
                // the exception text.
                db.AddOutParameter(dbc, "pi_Result", DbType.Int32, 32);
                db.AddOutParameter(dbc, "ps_Message", DbType.String, 2000);

                #endregion

                dbc.ExecuteNonQuery();

                rc.Success = Convert.ToInt32(db.GetParameterValue(dbc, "pi_Result")) == 1;
                rc.Message = Convert.ToString(db.GetParameterValue(dbc, "ps_Message"));

                // Throwing moves failure handling to the catch, which keeps the procedure's own
                // message set just above.
                if (!rc.Success)
                {
                    throw new ModelDbException(rc.Message);
                }
            }
            catch (Exception ex)
            {
                rc.Success = false;

                // Any other exception replaces the message with the full exception text, so this
                // method reports errors through its result instead of throwing.
                if (!(ex is ModelDbException)) 
                {
                    rc.Message = ex.ToString();
                }
            }
            finally
            {
                // Disposes only the command; the connection and transaction passed in stay with
                // the caller.
                if (dbc != null)
                    dbc.Dispose();
            }

            return rc;
        }

        /// <summary>
        /// 未知Model类型，用于原地取值的方法，给以下方法提供支持
        /// GetBillNoValue
        /// CheckTimeMark
        /// 所有处理过程
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public object  GetPropertyValue(String propertyname)
        {
            Type objInfo = null;

            try
            {
                objInfo = this.GetType();
                // GetProperty matches a public property by exact, case-sensitive name; a missing
                // name gives null, and the NullReferenceException that follows is caught and null
                // returned, as with any other failure.
                PropertyInfo propInfo = objInfo.GetProperty(propertyname);
                object val = propInfo.GetValue(this,null);

                return val;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 未知Model类型，用于原地赋值的方法，给以下方法提供支持
        /// 主要用于原地回写，单据号、时间戳
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public bool SetPropertyValue(String propertyname, object value)
        {
            Type objInfo = null;

            try
            {
                objInfo = this.GetType();
                // A missing property surfaces as NullReferenceException and is rewrapped with the
                // type and property name; other failures, such as a value of the wrong type,
                // propagate unchanged.
                PropertyInfo propInfo = objInfo.GetProperty(propertyname);
                propInfo.SetValue(this, value, null);

                return true;
            }
            catch (NullReferenceException ex)
            {
                throw new Exception(objInfo.ToString() + "中没有(" + propertyname + ")属性!错误信息:" + ex.ToString());
            }
        }
    }

    /// <summary>
    /// 单据主表Model基类
    /// </summary>
    public abstract class ModelObjectBillHead:ModelObjectBill
    {
        #region 公共登录信息

        private decimal _loginUserID;
        /// <summary>
        /// 登录工号标示
        /// </summary>
        public decimal LoginUserID
        {
            get { return _loginUserID; }
            set { _loginUserID = value; }
        }

        /// <summary>
        /// Sent to the stored procedures as ps_UserCode, while LoginUserName goes as ps_UserName.
        /// </summary>
        private string _loginUserCode;
        /// <summary>
        /// 登录工号
        /// </summary>
        public string LoginUserCode
        {
            get { return _loginUserCode; }
            set { _loginUserCode = value; }
        }

        private string _loginUserName;
        /// <summary>
        /// 登录工号名称
        /// </summary>
        public string LoginUserName
        {
            get { return _loginUserName; }
            set { _loginUserName = value; }
        }

        #endregion

        #region 客户端状态，惰性处理

        /// <summary>
        /// A new head reports 0 until a valid code is assigned.
        /// </summary>
        private String _modelUIStatus = "0";
        /// <summary>
        /// 客户端操作，保存按钮的状态
        /// None：0、Append：I、Edit：E、Delete：D
        /// </summary>
        public String  ModelUIStatus 
        {
            get 
            {
                return _modelUIStatus;
            }
            set 
            {
                // The comparison is case-sensitive, so e is refused while E is accepted.
                String[] strAsTypes = { "0", "I", "E", "D" };

                // Only an exact match passes; an empty string or null is refused.
                int iCount = strAsTypes.Where(s => s == value).Count();

                if (iCount == 0)
                {
                    throw new Exception("ModelUIStatus的值不合法!");
                }

                _modelUIStatus = value; 
            }
        }

        /// <summary>
        /// Starts at 0, so a new head has a non-empty bill type and the procedure handlers run for
        /// it unless it is cleared.
        /// </summary>
        private String _ywType = "0";
        /// <summary>
        /// 赋值后根据存储过程按优先级处理
        /// 1、重构方法
        /// 2、方法传参数
        /// 3、成员变量
        /// </summary>
        public String  YwType
        {
            get
            {
                return _ywType;
            }
            set 
            {
                _ywType = value;
            }
        }

        #endregion
    }
}
