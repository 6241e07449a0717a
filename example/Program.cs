/*
 * Demonstrates the life of a bill head with body lines: insert with a drawn number, an update, a
 * refused stale update, a soft delete, and a second bill hard-deleted with its rows. OrderHead and
 * OrderLine map properties to the BillHead and BillBody columns through ModelDB attributes, and
 * NewOrder assembles a head with one list of lines. Every step reuses the bill number that the
 * first save writes back into the order. Each DBResult is printed, and ReadBack then queries the
 * default database on a separate connection. The stale update must run after the successful one,
 * because it reuses the TimeMark read before that update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using HcUtility.Comm;
using HcUtility.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace HcUtility.Example
{
    /// <summary>A bill head on the demo table BillHead.</summary>
    public class OrderHead : ModelObjectBillHead
    {
        /// <summary>
        /// The constructor fixes the table and the bill type, so every OrderHead carries YwType
        /// "EX" unless a caller changes it.
        /// </summary>
        public OrderHead() { TableName = "BillHead"; YwType = "EX"; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public string BillNo { get; set; }

        /// <summary>
        /// This property has no setter and mirrors the base YwType; it is written to the YwType
        /// column only when a row is inserted.
        /// </summary>
        [ModelDB(InsFieldName = "YwType", MDBType = ModelDBOprationType.Insert)]
        public string OrderType { get { return YwType; } }

        [ModelDB]
        public string Remark { get; set; }

        /// <summary>
        /// This property has no ModelDB attribute. It only carries the value read back from
        /// BillHead, which the update steps pass to Save.
        /// </summary>
        public decimal TimeMark { get; set; }
    }

    /// <summary>A body row on the demo table BillBody.</summary>
    public class OrderLine : ModelObjectBillBody
    {
        /// <summary>
        /// Each new line defaults to an insert, so NewOrder sets only LineNo and Goods.
        /// </summary>
        public OrderLine() { TableName = "BillBody"; DbOperationType = DbOperationType.DbotIns; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public string BillNo { get; set; }

        /// <summary>
        /// BillNo and LineNo together form the key, so two lines of one bill must not share a
        /// LineNo.
        /// </summary>
        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public int LineNo { get; set; }

        [ModelDB]
        public string Goods { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            ModelObjectDBBill bills = new ModelObjectDBBill();

            // BillNo "*" asks the save to draw a number; BillSaveTests expects the type followed
            // by eight digits to be written back into order.BillNo.
            OrderHead order = NewOrder("two lines", "apples", "pears");
            Print("Save new bill", bills.Save(order));
            Console.WriteLine("  bill no {0}; {1}", order.BillNo, ReadBack(order.BillNo));

            // Column 0 of the returned row is TimeMark, converted from whatever type the provider
            // returns.
            decimal timeMark = Convert.ToDecimal(Read("select TimeMark from BillHead where BillNo=@no", order.BillNo)[0]);
            OrderHead current = new OrderHead { BillNo = order.BillNo, Remark = "updated", TimeMark = timeMark, DbOperationType = DbOperationType.DbotUpd };
            Print("Update with the current TimeMark", bills.Save(current));
            Console.WriteLine("  " + ReadBack(order.BillNo));

            OrderHead stale = new OrderHead { BillNo = order.BillNo, Remark = "stale", TimeMark = timeMark, DbOperationType = DbOperationType.DbotUpd };
            Print("Update with a stale TimeMark", bills.Save(stale));
            Console.WriteLine("  " + ReadBack(order.BillNo));

            // Passing true marks the row deleted instead of removing it. The apostrophe in the
            // user name is doubled in the generated SQL, so ReadBack still reports heads=1.
            Print("Soft delete", bills.Delete(new OrderHead { BillNo = order.BillNo }, "O'Neil", true));
            Console.WriteLine("  " + ReadBack(order.BillNo));

            OrderHead second = NewOrder("to delete", "plums");
            Print("Save second bill", bills.Save(second));
            Console.WriteLine("  bill no {0}; {1}", second.BillNo, ReadBack(second.BillNo));
            // The extra statement runs before the head is deleted, as ModelObjectDBTests checks,
            // so the body rows go too. The bill number is concatenated into that SQL.
            Print("Delete second bill and its rows", new ModelObjectDB().Delete(new OrderHead { BillNo = second.BillNo },
                "delete from BillBody where BillNo='" + second.BillNo + "'"));
            // With the head gone, the counts are 0 and the joined columns are empty.
            Console.WriteLine("  " + ReadBack(second.BillNo));
        }

        private static OrderHead NewOrder(string remark, params string[] goods)
        {
            // A LoginUserCode is set here; the after-save procedure records it in BillSaveTests.
            OrderHead order = new OrderHead { BillNo = "*", Remark = remark, LoginUserCode = "demo", DbOperationType = DbOperationType.DbotIns };
            List<ModelObjectBase> lines = new List<ModelObjectBase>();
            for (int i = 0; i < goods.Length; i++)
                lines.Add(new OrderLine { LineNo = i + 1, Goods = goods[i] });
            // BodyList holds one list per body table, and this order has a single body table.
            order.BodyList.Add(lines);
            return order;
        }

        private static void Print(string step, DBResult result)
        {
            Console.WriteLine("{0}: Success={1}, Message={2}", step, result.Success, result.Message);
        }

        private static string ReadBack(string billNo)
        {
            // Read returns object[], which binds to the params array of string.Format, so its six
            // values fill {0} to {5}.
            return string.Format("in the database: heads={0}, Remark={1}, TimeMark={2}, ISDELETE={3}, DELETEUSER={4}, body rows={5}",
                Read("select (select count(*) from BillHead where BillNo=@no), Remark, TimeMark, ISDELETE, DELETEUSER,"
                    + " (select count(*) from BillBody where BillNo=@no) from (select 1) one left join BillHead on BillNo=@no", billNo));
        }

        /// <summary>Reads the first row of a query whose @no parameter is the given bill number.</summary>
        private static object[] Read(string sql, string billNo)
        {
            // The database is the one named by the appSettings entry "defaultDatabase".
            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection conn = db.CreateConnection())
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                conn.Open();
                cmd.Connection = conn;
                // The single "no" parameter serves every @no in the query.
                db.AddInParameter(cmd, "no", DbType.String, billNo);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first row is read into an array sized to the column count.
                    reader.Read();
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    return row;
                }
            }
        }
    }
}
