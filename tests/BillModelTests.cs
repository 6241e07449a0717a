/*
 * Checks Bill's base members without touching a database. ModelUIStatus must reject a value
 * outside its list and keep its old value, and properties must be readable and writable by name.
 */
using System;
using Xunit;

namespace HcUtility.Tests
{
    public class BillModelTests
    {
        [Fact]
        public void ModelUIStatusRefusesValuesOutsideItsList()
        {
            Bill bill = new Bill();
            bill.ModelUIStatus = "E";
            Assert.Equal("E", bill.ModelUIStatus);
            Assert.Throws<Exception>(() => bill.ModelUIStatus = "X");
            Assert.Equal("E", bill.ModelUIStatus);
        }

        [Fact]
        public void PropertiesAreReadAndWrittenByName()
        {
            Bill bill = new Bill();
            Assert.True(bill.SetPropertyValue("BillNo", "B1"));
            Assert.Equal("B1", bill.GetPropertyValue(bill.GetBillNoFieldName()));
            Assert.Equal("B1", bill.GetBillNoValue());
            // A missing name reads as null, but writing to it throws, and the message contains the
            // name in parentheses.
            Assert.Null(bill.GetPropertyValue("Missing"));
            Exception ex = Assert.Throws<Exception>(() => bill.SetPropertyValue("Missing", "x"));
            Assert.Contains("(Missing)", ex.Message);
        }
    }
}
