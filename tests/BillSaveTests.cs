/*
 * Saves bills through ModelObjectDBBill against the configured database, then checks the rows it
 * leaves. The first test covers drawing a number for BillNo "*" and the call to the after-save
 * procedure. The second covers refusing an update whose TimeMark no longer matches the row.
 */
using System;
using System.Collections.Generic;
using HcUtility.Comm;
using HcUtility.Core;
using Xunit;

namespace HcUtility.Tests
{
    public class BillSaveTests
    {
        [Fact]
        public void NewBillDrawsItsNumberAndRunsAfterSave()
        {
            string type = "N" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Bill bill = new Bill { BillNo = "*", YwType = type, Remark = "new", LoginUserCode = "u1", DbOperationType = DbOperationType.DbotIns };
            bill.BodyList.Add(new List<ModelObjectBase>
            {
                new BillLine { BillNo = "*", LineNo = 1, DbOperationType = DbOperationType.DbotIns },
                new BillLine { BillNo = "*", LineNo = 2, DbOperationType = DbOperationType.DbotIns }
            });

            DBResult rtn = new ModelObjectDBBill().Save(bill);
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal(type + "00000001", bill.BillNo);
            Assert.Equal(2, TestDb.Count("BillBody where BillNo=@no", bill.BillNo));
            // SysProcCall records each procedure call, so this reads back the type and user the
            // after-save procedure received.
            Assert.Equal(type + "/u1", TestDb.Scalar("select concat(YwType, '/', UserCode) from SysProcCall where ProcName='sMsSysAfterSave' and BillNo=@no", bill.BillNo));
            // The after-save procedure must run once per save, not once per row.
            Assert.Equal(1, TestDb.Count("SysProcCall where ProcName='sMsSysAfterSave' and BillNo=@no", bill.BillNo));
        }

        [Fact]
        public void UpdateIsCheckedAgainstTheTimeMark()
        {
            string no = TestDb.NewBillNo();
            Bill bill = new Bill { BillNo = no, Remark = "new", DbOperationType = DbOperationType.DbotIns };
            Assert.True(new ModelObjectDBBill().Save(bill).Success);
            // The TimeMark is read after the insert so the first update presents the current
            // value.
            decimal timeMark = Convert.ToDecimal(TestDb.Scalar("select TimeMark from BillHead where BillNo=@no", no));

            Bill current = new Bill { BillNo = no, Remark = "current", TimeMark = timeMark, DbOperationType = DbOperationType.DbotUpd };
            DBResult rtn = new ModelObjectDBBill().Save(current);
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal("current", TestDb.Scalar("select Remark from BillHead where BillNo=@no", no));

            Bill stale = new Bill { BillNo = no, Remark = "stale", TimeMark = timeMark, DbOperationType = DbOperationType.DbotUpd };
            rtn = new ModelObjectDBBill().Save(stale);
            Assert.False(rtn.Success);
            Assert.Equal("数据已被其他人修改!请刷新后重试!", rtn.Message);
            Assert.Equal("current", TestDb.Scalar("select Remark from BillHead where BillNo=@no", no));
        }
    }
}
