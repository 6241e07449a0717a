/*
 * Drives ModelObjectDB directly: saving a head with body rows in one go, saving to a named
 * connection, and deleting with extra statements or as a soft delete. Each test uses a fresh bill
 * number from TestDb and checks the outcome with direct queries. The failure cases expect nothing
 * written and the provider's error text in the message.
 */
using System.Collections.Generic;
using HcUtility.Comm;
using HcUtility.Core;
using Xunit;

namespace HcUtility.Tests
{
    public class ModelObjectDBTests
    {
        /// <summary>
        /// Each bill gets exactly one body list, even an empty one when no lines are passed.
        /// </summary>
        private static Bill NewBill(string billNo, params BillLine[] lines)
        {
            Bill bill = new Bill { BillNo = billNo, Remark = "new", DbOperationType = DbOperationType.DbotIns };
            bill.BodyList.Add(new List<ModelObjectBase>(lines));
            return bill;
        }

        private static BillLine Line(string billNo, int lineNo, DbOperationType type)
        {
            return new BillLine { BillNo = billNo, LineNo = lineNo, Goods = "goods " + lineNo, DbOperationType = type };
        }

        [Fact]
        public void SaveInsertsThenUpdatesAndDeletesRows()
        {
            string no = TestDb.NewBillNo();
            // Both lines are inserted along with the head in a single Save.
            DBResult rtn = new ModelObjectDB().Save(NewBill(no, Line(no, 1, DbOperationType.DbotIns), Line(no, 2, DbOperationType.DbotIns)));
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal(2, TestDb.Count("BillBody where BillNo=@no", no));

            Bill update = NewBill(no, Line(no, 1, DbOperationType.DbotUpd), Line(no, 2, DbOperationType.DbotDel));
            update.DbOperationType = DbOperationType.DbotUpd;
            update.Remark = "changed";
            ((BillLine)update.BodyList[0][0]).Goods = "changed";
            rtn = new ModelObjectDB().Save(update);
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal("changed", TestDb.Scalar("select Remark from BillHead where BillNo=@no", no));
            Assert.Equal("changed", TestDb.Scalar("select Goods from BillBody where BillNo=@no and LineNo=1", no));
            Assert.Equal(0, TestDb.Count("BillBody where BillNo=@no and LineNo=2", no));
        }

        [Fact]
        public void FailingBodyStatementRollsBackTheHead()
        {
            string no = TestDb.NewBillNo();
            // Both lines have key (no, 1), so the second insert fails. The head inserted earlier
            // in the same save must be rolled back too.
            DBResult rtn = new ModelObjectDB().Save(NewBill(no, Line(no, 1, DbOperationType.DbotIns), Line(no, 1, DbOperationType.DbotIns)));
            Assert.False(rtn.Success);
            // The provider's duplicate-key text passes through in Message.
            Assert.Contains("Duplicate entry", rtn.Message);
            Assert.Equal(0, TestDb.Count("BillHead where BillNo=@no", no));
            Assert.Equal(0, TestDb.Count("BillBody where BillNo=@no", no));
        }

        [Fact]
        public void SaveWritesToTheNamedDatabase()
        {
            string no = TestDb.NewBillNo();
            DBResult rtn = new ModelObjectDB().Save(new List<ModelObjectBase> { NewBill(no) }, "HcDbOther");
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal(1, TestDb.Count("BillHead where BillNo=@no", no, "HcDbOther"));
            Assert.Equal(0, TestDb.Count("BillHead where BillNo=@no", no));
        }

        [Fact]
        public void DeleteRunsTheExtraStatementsAndThenTheDelete()
        {
            string no = TestDb.NewBillNo();
            Assert.True(new ModelObjectDB().Save(NewBill(no, Line(no, 1, DbOperationType.DbotIns))).Success);

            // The extra statement removes the body rows, and only then is the head deleted.
            DBResult rtn = new ModelObjectDB().Delete(new Bill { BillNo = no }, "delete from BillBody where BillNo='" + no + "'");
            Assert.True(rtn.Success, rtn.Message);
            Assert.Equal(0, TestDb.Count("BillHead where BillNo=@no", no));
            Assert.Equal(0, TestDb.Count("BillBody where BillNo=@no", no));
        }

        [Fact]
        public void FailingExtraStatementKeepsTheRow()
        {
            string no = TestDb.NewBillNo();
            Assert.True(new ModelObjectDB().Save(NewBill(no)).Success);

            // A failing extra statement fails the whole delete, so the head row must remain.
            DBResult rtn = new ModelObjectDB().Delete(new Bill { BillNo = no }, "delete from NoSuchTable");
            Assert.False(rtn.Success);
            Assert.Contains("NoSuchTable", rtn.Message);
            Assert.Equal(1, TestDb.Count("BillHead where BillNo=@no", no));
        }

        [Fact]
        public void SoftDeleteMarksTheRowWithTheUser()
        {
            string no = TestDb.NewBillNo();
            Assert.True(new ModelObjectDB().Save(NewBill(no)).Success);

            // true asks for a soft delete, and a user name containing an apostrophe must be stored
            // intact.
            DBResult rtn = new ModelObjectDB().Delete(new Bill { BillNo = no }, "o'brien", true);
            Assert.True(rtn.Success, rtn.Message);
            // A soft delete sets all three columns: the flag, the time and the user.
            Assert.Equal("o'brien", TestDb.Scalar("select DELETEUSER from BillHead where BillNo=@no and ISDELETE=1 and DELETETIME is not null", no));
        }
    }
}
