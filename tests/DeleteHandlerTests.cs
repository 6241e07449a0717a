/*
 * Calls Bill's delete handlers on a connection and transaction the test owns. The first test
 * checks that both procedure calls are recorded inside that transaction and disappear on rollback.
 * The second temporarily replaces sMsSysBeforeDelete with a version that refuses the delete. Its
 * finally block restores the recording version that the first test relies on.
 */
using System.Data;
using System.Data.Common;
using HcUtility.Comm;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace HcUtility.Tests
{
    public class DeleteHandlerTests
    {
        /// <summary>
        /// Both procedure definitions share this header, and the tests append only a body.
        /// </summary>
        private const string BeforeDeleteHead = "create or replace procedure sMsSysBeforeDelete(in ps_BillNo varchar(20), in ps_YwType varchar(20), "
            + "in ps_UserCode varchar(50), in ps_UserName varchar(50), out pi_Result int, out ps_Message varchar(2000)) ";

        [Fact]
        public void HandlersRunTheirProceduresInTheCallersTransaction()
        {
            Bill bill = new Bill { BillNo = TestDb.NewBillNo(), YwType = "D" };
            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                Assert.True(bill.BeforeDeleteHandler(db, conn, tran).Success);
                Assert.True(bill.AfterDeleteHandler(db, conn, tran).Success);
                // The command must use the same connection and transaction, because the recorded
                // calls are not yet committed.
                DbCommand cmd = db.GetSqlStringCommand("select count(*) from SysProcCall where BillNo=@no");
                cmd.Connection = conn;
                cmd.Transaction = tran;
                db.AddInParameter(cmd, "no", DbType.String, bill.BillNo);
                // count(*) comes back as a 64-bit integer, so the expected value is a long.
                Assert.Equal(2L, cmd.ExecuteScalar());
                tran.Rollback();
            }
            // After the rollback a separate connection must find no recorded calls.
            Assert.Equal(0, TestDb.Count("SysProcCall where BillNo=@no", bill.BillNo));
        }

        [Fact]
        public void RefusingProcedureGivesItsMessage()
        {
            Database db = DatabaseFactory.CreateDatabase();
            // This body sets a zero result and a message, which the handler must turn into a
            // failed DBResult.
            db.ExecuteNonQuery(db.GetSqlStringCommand(BeforeDeleteHead + "begin set pi_Result = 0; set ps_Message = 'bill is locked'; end"));
            try
            {
                using (DbConnection conn = db.CreateConnection())
                {
                    conn.Open();
                    DbTransaction tran = conn.BeginTransaction();
                    DBResult rtn = new Bill { BillNo = TestDb.NewBillNo(), YwType = "D" }.BeforeDeleteHandler(db, conn, tran);
                    Assert.False(rtn.Success);
                    Assert.Equal("bill is locked", rtn.Message);
                    tran.Rollback();
                }
            }
            finally
            {
                // The recording body is restored even when an assertion fails, so later runs see
                // calls recorded again.
                db.ExecuteNonQuery(db.GetSqlStringCommand(BeforeDeleteHead
                    + "begin call sMsSysRecordCall('sMsSysBeforeDelete', ps_BillNo, ps_YwType, ps_UserCode, pi_Result, ps_Message); end"));
            }
        }
    }
}
