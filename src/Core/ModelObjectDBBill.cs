/*
 * Extends the transactional save for bill objects that carry a bill number. Before rows are
 * written, each new bill whose number is empty or "*" gets a fresh number. That number is copied
 * into its inserted body rows at every depth, and each updated bill passes a time-mark check.
 * After all rows are written, the bill's own after-save step runs once per distinct bill number.
 * Items that are not ModelObjectBill make the casts throw, which fails the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using HcUtility.Comm;
using System.Data.Common;
using System.Data;

namespace HcUtility.Core
{
    /// <summary>
    /// 带单据编号的保存功能
    /// </summary>
    public class ModelObjectDBBill : ModelObjectDB
    {
        /// <summary>
        /// 保存单据前的处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="mod">返回修改后的mod</param>
        /// <returns></returns>
        protected override DBResult BeforeSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Starts as success, so an empty list passes the hook.
            DBResult rtn = new DBResult();
            rtn.Success = true;
            rtn.Message = "";
            try
            {
                foreach (ModelObjectBase data in dataList)
                {
                    // A non-bill item makes this cast throw. The catch turns that into a failure
                    // carrying the exception text, and Save rolls back.
                    ModelObjectBill mobBill = (ModelObjectBill)data;
                    if (mobBill.DbOperationType == DbOperationType.DbotIns)
                    {
                        //检查并修改单据号
                        string ps_BillNo = mobBill.GetBillNoValue().ToString();
                        // Empty or "*" marks a bill that still needs a number. A number already
                        // set on an insert is kept.
                        if (ps_BillNo == string.Empty || ps_BillNo == "*")
                        {
                            ps_BillNo = mobBill.GetNewBillNo(db);
                            // Written into the bill before SaveHead reads parameters, so the
                            // insert statement carries the new number.
                            mobBill.SetPropertyValue(mobBill.GetBillNoFieldName(), ps_BillNo);
                            if (ps_BillNo == "" || ps_BillNo == "*")
                            {
                                rtn.Message = "取得单据号出现错误!";
                                throw new ModelDbException(rtn.Message);
                            }
                        }
                    }
                    //修改body的单据号
                    foreach (List<ModelObjectBase> moblist in data.BodyList)
                    {
                        // Runs for every bill, not only inserts. Only body rows being inserted are
                        // overwritten, so existing rows of an update keep their number.
                        rtn = SaveBodyListBillNo(moblist, mobBill.GetBillNoValue().ToString());
                        if (!rtn.Success)
                        {
                            throw new ModelDbException(rtn.Message);
                        }
                    }
                    if (mobBill.DbOperationType == DbOperationType.DbotUpd)
                    {
                        // Runs inside the save transaction and gets the command list by ref, so
                        // any commands it adds are disposed by Save.
                        rtn = mobBill.CheckTimeMark(db, idbConn, idbTran, ref listCmd);
                        //如果发现用户已经更新ERP数据库的数据,则终止和用户条件状态
                        if (!rtn.Success)
                        {
                            // The first failed check stops the loop. Its result goes back to Save,
                            // which rolls back.
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                rtn.Success = false;
                if (!(ex is ModelDbException))
                    rtn.Message = ex.ToString();
            }
            return rtn;
        }
        /// <summary>
        /// 保存单据后的处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        protected override DBResult AfterSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            //保存成功后一般要根据整个语句执行情况做一些处理
            //如在有序列号管理的单据里自动生成序列号记录
            DBResult rtn = new DBResult();
            rtn.Success = true;
            //检查重复的单据
            List<string> dataBillNoList = new List<string>();
            try
            {
                foreach (ModelObjectBase data in dataList)
                {
                    ModelObjectBill dataBill = (ModelObjectBill)data;
                    string billno = dataBill.GetBillNoValue().ToString();
                    if (dataBillNoList.Contains(billno))
                    {
                        continue;
                    }
                    else
                    {
                        dataBillNoList.Add(billno);
                    }
                    rtn = dataBill.AfterSaveHandler(db, idbConn, idbTran, ref listCmd);
                    if (!rtn.Success)
                        throw new ModelDbException(rtn.Message);
                }
            }
            catch (Exception ex)
            {
                rtn.Success = false;
                if (!(ex is ModelDbException))
                    rtn.Message = ex.ToString();
            }
            return rtn;
        }
        /// <summary>
        /// 将表体数据中的单据号置为mod中的单据号
        /// </summary>
        /// <param name="moblist"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        private DBResult SaveBodyListBillNo(List<ModelObjectBase> moblist, string billNo)
        {
            DBResult rtn = new DBResult();
            // An empty list returns success. Otherwise the result is that of the first failing
            // row, or of the last row.
            rtn.Success = true;
            foreach (ModelObjectBase data in moblist)
            {
                rtn = SaveBodyBillNo(data, billNo);
                if (!rtn.Success)
                {
                    break;
                }
            }
            return rtn;
        }
        /// <summary>
        /// 将表体数据中的单据号置为mod中的单据号
        /// </summary>
        /// <param name="moblist"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        private DBResult SaveBodyBillNo(ModelObjectBase modeldata, string billNo)
        {
            DBResult rtn = new DBResult();
            rtn.Success = true;
            ModelObjectBill mbBill = (ModelObjectBill)modeldata;
            // Only rows being inserted take the header's number. The recursion below still visits
            // the children of updated or deleted rows.
            if (mbBill.DbOperationType == DbOperationType.DbotIns)
                mbBill.SetPropertyValue(mbBill.GetBillNoFieldName(), billNo);
            foreach (List<ModelObjectBase> subBodyList in modeldata.BodyList)
            {
                rtn = SaveBodyListBillNo(subBodyList, billNo);
                if (!rtn.Success)
                {
                    break;
                }
            }
            return rtn;
        }
        /// <summary>
        /// 取得新单据号
        /// </summary>
        /// <returns></returns>
        private string GetNewBillNo(Database db, string ywType)
        {
            // Calls the stored procedure sSysGetBillNo with ywType and reads the number from a
            // 20-character output parameter. It runs through Database outside the save
            // transaction. A null output converts to an empty string.
            string strBillNo = string.Empty;
            using (DbCommand cmd = db.GetStoredProcCommand("sSysGetBillNo"))
            {
                //单据类型
                db.AddInParameter(cmd, "ps_BillType", DbType.String, ywType);
                //返回单据号
                db.AddOutParameter(cmd, "ps_BillNo", DbType.String, 20);
                db.ExecuteNonQuery(cmd);
                strBillNo = Convert.ToString(db.GetParameterValue(cmd, "ps_BillNo"));
            }
            return strBillNo;
        }
    }
}
