/*
 * Saves trees of model objects in one transaction and deletes single models, taking SQL and
 * parameters from each object. Save opens a connection and transaction and runs the
 * BeforeSaveHandler hook. It then writes each item through SaveHeadAndBodyList: the item's own
 * row, then SaveBodyList for each body list, recursing into child rows. Finally it runs
 * AfterSaveHandler and commits. Helpers report failure by returning a DBResult with Success false.
 * Callers turn that into a ModelDbException, so one catch rolls back and the failing message
 * survives. Every command created is added to one shared list that Save disposes at the end.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System;
using System.Data.Common;
using HcUtility.Comm;
using System.ComponentModel;
using HcUtility.Logging;

namespace HcUtility.Core
{
    /// <summary>
    /// An empty dbname selects the default configured database; any other value selects that named
    /// configuration.
    /// </summary>
    interface IModelObjectDB
    {
        //保存单档数据（只支持深度最多三层的单据数据，不支持多档数据） 
        //主要用于没有表头表体的对象保存，如基础信息等
        //最后的事务只使用一个数据库
        //任何一个SQL执行失败都会退出且返回失败信息
        DBResult Save(List<ModelObjectBase> dataList, string dbname = "");
        //保存单档档数据
        DBResult Save(ModelObjectBase modData, string dbname = "");
    }
    public class ModelObjectDB : IModelObjectDB
    {
        /// <summary>
        /// 保存单档档数据
        /// </summary>
        /// <param name="modData"></param>
        /// <returns></returns>
        public DBResult Save(ModelObjectBase modData, string dbname = "")
        {
            // Null input fails at once without touching the database. Otherwise the item is
            // wrapped in a one-element list, so the list overload does the work in a single
            // transaction.
            DBResult rtn = new DBResult();
            if (modData == null)
            {
                rtn.Success = false;
                rtn.Message = "没有输入任何需要修改的数据";
                return rtn;
            }
            List<ModelObjectBase> modDataList = new List<ModelObjectBase>();
            modDataList.Add(modData);
            return Save(modDataList, dbname);
        }
        /// <summary>
        ///保存单档数据（只支持深度最多三层的单据数据，不支持多档数据）
        /// </summary>
        /// <param name="dataList">数据需要是单档</param>
        /// <returns></returns>
        public DBResult Save(List<ModelObjectBase> dataList, string dbname = "")
        {
            DBResult rtn = new DBResult();
            rtn.Success = false;
            rtn.Message = "保存数据出错";
            // Shared with every helper and hook. Each command added here is disposed in the
            // finally block, whether the save commits or rolls back.
            List<DbCommand> listCmd = new List<DbCommand>();
            // The default database is always created first; a non-empty dbname then replaces it
            // with the named configuration.
            Database db = DatabaseFactory.CreateDatabase();
            if (dbname != "")
                db = DatabaseFactory.CreateDatabase(dbname);
            using (IDbConnection idbConn = db.CreateConnection())
            {
                // Open and BeginTransaction sit outside the try. A failure there reaches the
                // caller as an exception, not as a DBResult.
                idbConn.Open();
                IDbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    // The hook runs inside the transaction before any row is written. An override
                    // can therefore change the objects, such as assigning numbers, before their
                    // parameters are read.
                    rtn = BeforeSaveHandler(dataList, db, idbConn, idbTran, ref listCmd);
                    if (!rtn.Success)
                    {
                        // This throw and the ones below route every failure into the single
                        // rollback path, while rtn still holds the failing step's message.
                        throw new ModelDbException(rtn.Message);
                    }
                    // Items are written in list order. The first failing item stops the loop, and
                    // the earlier writes are rolled back with it.
                    foreach (ModelObjectBase data in dataList)
                    {
                        //保存单据
                        rtn = SaveHeadAndBodyList(listCmd, db, idbConn, idbTran, data);
                        if (!rtn.Success)
                            throw new ModelDbException(rtn.Message);
                    }
                    rtn = AfterSaveHandler(dataList, db, idbConn, idbTran, ref listCmd);
                    if (!rtn.Success)
                    {
                        throw new ModelDbException(rtn.Message);
                    }
                    // Commit happens only after every item and both hooks succeed. The success
                    // message then overwrites whatever the last hook returned.
                    idbTran.Commit();
                    rtn.Success = true;
                    rtn.Message = "数据保存成功";
                    LoggingUtil.Write(rtn.Message, LoggingCategory.General, LoggingPriority.Lowest);
                }
                catch (Exception ex)
                {
                    idbTran.Rollback();
                    rtn.Success = false;
                    // For a ModelDbException, the message already on rtn from the failing step is
                    // kept. Any other exception replaces it with the full exception text.
                    if (!(ex is ModelDbException))
                    {
                        rtn.Message = ex.ToString();
                    }
                    LoggingUtil.Write(ex.ToString(), LoggingCategory.General, LoggingPriority.Normal);
                }
                finally
                {

                    // Null entries are skipped. Because hooks take listCmd by ref, whatever list
                    // the variable holds at this point is the one disposed.
                    foreach (DbCommand cmd in listCmd)
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                    idbConn.Close();
                }
            }
            return rtn;
        }
        /// <summary>
        /// 单据保存相关的事务处理
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        private DBResult SaveHeadAndBodyList(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ModelObjectBase modeldata)
        {
            // Writes the item's own row first, then its body lists, so the parent row exists
            // before child rows. The catch only clears Success; the failing step's message
            // survives because rtn was assigned before the throw.
            DBResult rtn = new DBResult();
            rtn.Success = false;
            try
            {
                //保存单据表头
                rtn = SaveHead(cmdList, db, idbConn, idbTran, modeldata);
                if (!rtn.Success)
                {
                    throw new ModelDbException(rtn.Message);
                }
                //保存连接数据
                if (modeldata.BodyList != null)
                {
                    foreach (List<ModelObjectBase> moblist in modeldata.BodyList)
                    {

                        rtn = SaveBodyList(cmdList, db, idbConn, idbTran, moblist);
                        if (!rtn.Success)
                        {
                            throw new ModelDbException(rtn.Message);
                        }
                    }

                }
                rtn.Success = true;
                rtn.Message = "保存成功";
            }
            catch
            {
                rtn.Success = false;
            }
            return rtn;
        }
        /// <summary>
        /// 保存单据的表头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="head"></param>
        /// <returns></returns>
        private DBResult SaveHead(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ModelObjectBase modeldata)
        {
            DBResult rtn = new DBResult();
            rtn.Success = false;
            try
            {
                DbCommand cmd = null;
                // Insert and update map directly to their SQL. Any other operation value falls
                // through to the delete statement.
                if (modeldata.DbOperationType == DbOperationType.DbotIns)
                {
                    cmd = db.GetSqlStringCommand(modeldata.GenInsertSql());
                }
                else if (modeldata.DbOperationType == DbOperationType.DbotUpd)
                {
                    cmd = db.GetSqlStringCommand(modeldata.GenUpdateSql());
                }
                else
                    cmd = db.GetSqlStringCommand(modeldata.GenDeleteSql());

                // Registered before executing, so Save disposes it even when ExecuteNonQuery
                // throws.
                cmdList.Add(cmd);
                cmd.Connection = (DbConnection)idbConn;
                cmd.Transaction = (DbTransaction)idbTran;
                // Parameters are picked by the same operation type, which keeps the SQL text and
                // the parameter set matched.
                SetDbParam(modeldata, db, cmd);
                cmd.ExecuteNonQuery();
                rtn.Success = true;
                rtn.Message = "保存成功";
            }
            catch (Exception ex)
            {
                rtn.Success = false;
                // ORA-00001 is Oracle's unique-constraint violation and gets a short "already
                // exists" message. Other errors carry the full exception text.
                if (ex is System.Data.OracleClient.OracleException && ex.Message.Contains("ORA-00001"))
                {
                    rtn.Message = "数据保存出现异常：数据已经存在,请刷新后再试";
                }
                else
                {
                    rtn.Message = "数据保存出现异常!" + ex.ToString();
                }
            }
            return rtn;
        }
        private DBResult SaveBodyList(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, List<ModelObjectBase> moblist)
        {
            DBResult rtn = new DBResult();
            rtn.Success = false;
            try
            {
                // One command per operation type is created lazily from the first row of that type
                // and reused for the rest of this list; each later row only swaps parameters.
                // Example: three inserts and one delete build two commands and run four
                // statements. Rows of one list are thus taken to share the same SQL per operation.
                DbCommand cmdUpd = null;
                DbCommand cmdIns = null;
                DbCommand cmdDel = null;
                foreach (ModelObjectBase data in moblist)
                {
                    switch (data.DbOperationType)
                    {
                        //如果是insert操作
                        case DbOperationType.DbotIns:
                            if (cmdIns == null)
                            {
                                cmdIns = db.GetSqlStringCommand(data.GenInsertSql());
                                cmdIns.Connection = (DbConnection)idbConn;
                                cmdIns.Transaction = (DbTransaction)idbTran;
                                cmdList.Add(cmdIns);
                            }
                            // SetDbParam clears the previous row's parameters before adding this
                            // row's values.
                            SetDbParam(data, db, cmdIns);
                            cmdIns.ExecuteNonQuery();
                            break;
                        case DbOperationType.DbotUpd:
                            if (cmdUpd == null)
                            {
                                cmdUpd = db.GetSqlStringCommand(data.GenUpdateSql());
                                cmdUpd.Connection = (DbConnection)idbConn;
                                cmdUpd.Transaction = (DbTransaction)idbTran;
                                cmdList.Add(cmdUpd);
                            }
                            SetDbParam(data, db, cmdUpd);
                            cmdUpd.ExecuteNonQuery();
                            break;
                        //如果是Delete操作
                        case DbOperationType.DbotDel:
                            if (cmdDel == null)
                            {
                                cmdDel = db.GetSqlStringCommand(data.GenDeleteSql());
                                cmdDel.Connection = (DbConnection)idbConn;
                                cmdDel.Transaction = (DbTransaction)idbTran;
                                cmdList.Add(cmdDel);
                            }
                            SetDbParam(data, db, cmdDel);
                            cmdDel.ExecuteNonQuery();
                            break;
                        // Rows with any other operation value are not written, but their child
                        // lists below are still processed.
                        default:
                            break;
                    }
                    // Each row's child lists are saved right after the row, recursively and
                    // without a depth limit. Each list gets its own lazily built commands.
                    foreach (List<ModelObjectBase> subBodyList in data.BodyList)
                    {
                        rtn = SaveBodyList(cmdList, db, idbConn, idbTran, subBodyList);
                        if (!rtn.Success)
                        {
                            throw new ModelDbException(rtn.Message);
                        }
                    }
                }
                rtn.Success = true;
                rtn.Message = "保存成功";
            }
            catch (Exception ex)
            {
                rtn.Success = false;
                // Only ex.Message is kept. A failure nested one level down therefore reaches the
                // caller with this prefix twice.
                rtn.Message = "保存出现异常!" + ex.Message;
            }
            return rtn;
        }
        /// <summary>
        /// 保存单据前的处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="mod">返回修改后的mod</param>
        /// <returns></returns>
        protected virtual DBResult BeforeSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            //默认保存前处理函数
            //可以在此插入相关业务的事务操作_重载本函数
            return new DBResult() { Success = true, Message = "" };
        }
        /// <summary>
        /// 保存单据后的处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        protected virtual DBResult AfterSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            //默认保存后处理函数
            //可以在此插入相关业务的事务操作_重载本函数
            return new DBResult() { Success = true, Message = "" };
        }
        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="BillNo"></param>
        /// <param name="sqllist"></param>
        /// <returns></returns>
        public DBResult Delete(ModelObjectBase modeldata, params string[] sqllist)
        {
            // Deletes one model in its own transaction on the default database. Each extra SQL
            // string runs first, then the model's delete statement, and all commit or roll back
            // together.
            DBResult rtn = new DBResult();
            if (modeldata == null)
            {
                rtn.Success = false;
                rtn.Message = "没有输入任何需要修改的数据";
                return rtn;
            }
            // Forcing the delete type also makes SetDbParam bind the Delete-flagged properties
            // under their DelParamName.
            modeldata.DbOperationType = DbOperationType.DbotDel;

            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                DbTransaction dbTran = conn.BeginTransaction();

                try
                {
                 
                    // Extra statements run in the given order and without parameters. They all
                    // finish before the model row is removed.
                    foreach (string s in sqllist)
                    {
                        DbCommand cmd = db.GetSqlStringCommand(s);
                        db.ExecuteNonQuery(cmd, dbTran);
                    }
                    //提交标准单据数据
                    DbCommand cmdReal = db.GetSqlStringCommand(modeldata.GenDeleteSql());
                    SetDbParam(modeldata, db, cmdReal);
                    db.ExecuteNonQuery(cmdReal, dbTran);
                    dbTran.Commit();
                    rtn.Success = true;
                    rtn.Message = "删除数据成功";
                    LoggingUtil.Write(rtn.Message, LoggingCategory.General, LoggingPriority.Lowest);
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    rtn.Success = false;
                    // Only an exception other than ModelDbException sets the message; otherwise
                    // Message stays as initialised.
                    if (!(ex is ModelDbException))
                    {
                        rtn.Message = ex.ToString();
                    }
                    LoggingUtil.Write(ex.ToString(), LoggingCategory.General, LoggingPriority.Normal);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rtn;
        }
        public DBResult Delete(ModelObjectBase modeldata, string USERID,bool updelete, params string[] sqllist)
        {
            // Follows the same flow as the other Delete overload. The one difference in the
            // statements run is that USERID is passed to GenDeleteSql.
            DBResult rtn = new DBResult();
            if (modeldata == null)
            {
                rtn.Success = false;
                rtn.Message = "没有输入任何需要修改的数据";
                return rtn;
            }
            modeldata.DbOperationType = DbOperationType.DbotDel;

            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                DbTransaction dbTran = conn.BeginTransaction();

                try
                {

                    foreach (string s in sqllist)
                    {
                        DbCommand cmd = db.GetSqlStringCommand(s);
                        db.ExecuteNonQuery(cmd, dbTran);
                    }
                    //提交标准单据数据
                    DbCommand cmdReal = db.GetSqlStringCommand(modeldata.GenDeleteSql(USERID));
                    SetDbParam(modeldata, db, cmdReal);
                    db.ExecuteNonQuery(cmdReal, dbTran);
                    dbTran.Commit();
                    rtn.Success = true;
                    rtn.Message = "删除数据成功";
                    LoggingUtil.Write(rtn.Message, LoggingCategory.General, LoggingPriority.Lowest);
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    rtn.Success = false;
                    if (!(ex is ModelDbException))
                    {
                        rtn.Message = ex.ToString();
                    }
                    LoggingUtil.Write(ex.ToString(), LoggingCategory.General, LoggingPriority.Normal);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rtn;
        }
        protected virtual void SetDbParam(ModelObjectBase data, Database db, DbCommand cmd)
        {
            // Builds the command's parameters from the object's properties through TypeDescriptor.
            // It is virtual, so a subclass can bind parameters another way.
            string paraName = string.Empty;
            DbType dbtype;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(data);
            // Clearing first is what lets SaveBodyList reuse one command for many rows without
            // stale values from the previous row.
            cmd.Parameters.Clear();

            foreach (PropertyDescriptor pd in pdc)
            {
                foreach (Attribute attr in pd.Attributes)
                {
                    // Only properties carrying ModelDBAttribute become parameters; all others are
                    // ignored.
                    if (attr is ModelDBAttribute)
                    {
                        ModelDBAttribute mattr = (ModelDBAttribute)attr;

                        if (data.DbOperationType == DbOperationType.DbotIns)
                        {
                            // Bit test against the flags. With the default InsertEdit (3), 3 &
                            // Insert (1) = 1, so the property binds on insert. For delete, 3 &
                            // Delete (4) = 0, so it is skipped.
                            if (ModelDBOprationType.Insert == (mattr.MDBType & ModelDBOprationType.Insert))
                            {
                                paraName = mattr.InsParamName == string.Empty ? pd.Name : mattr.InsParamName;
                                // The DbType is derived from the property's declared type, and the
                                // value is read from this object when the parameter is added.
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, paraName, dbtype, pd.GetValue(data));
                            }
                        }
                        else if (data.DbOperationType == DbOperationType.DbotUpd)
                        {
                            if (ModelDBOprationType.Edit == (mattr.MDBType & ModelDBOprationType.Edit))
                            {
                                paraName = mattr.UpdParamName == string.Empty ? pd.Name : mattr.UpdParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, paraName, dbtype, pd.GetValue(data));
                            }
                        }
                        else
                        {
                            // Any type other than insert or update binds the Delete-flagged
                            // properties, matching SaveHead's fallback to GenDeleteSql.
                            if (ModelDBOprationType.Delete == (mattr.MDBType & ModelDBOprationType.Delete))
                            {
                                paraName = mattr.DelParamName == string.Empty ? pd.Name : mattr.DelParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, paraName, dbtype, pd.GetValue(data));
                            }
                        }
                    }
                }
            }

        }
    }
}
