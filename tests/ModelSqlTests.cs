/*
 * Checks the exact SQL text generated from Item's ModelDB attributes. The expected strings cover
 * overridden field and parameter names and a property that takes part only in insert and delete.
 * They also cover the quoting in a soft delete and the refusal to build a delete without a
 * delete-flagged property.
 */
using System;
using Xunit;

namespace HcUtility.Tests
{
    public class ModelSqlTests
    {
        [Fact]
        public void GeneratesInsertUpdateAndDeleteSql()
        {
            Item item = new Item();
            // Org is marked InsertDelete, so it appears in the insert and the delete but not in
            // the update.
            Assert.Equal("Insert Into TItem ([Id],[ItemName],[Org] )  Values (@Id,@pName,@Org ) ", item.GenInsertSql());
            Assert.Equal("update TItem set [ItemName]=@uName where [Id]=@Id", item.GenUpdateSql());
            Assert.Equal(" delete from TItem where Id=@Id and [Org]=@dOrg", item.GenDeleteSql());
            // The apostrophe in the user is doubled, and ISDELETE, DELETETIME and DELETEUSER are
            // set instead of removing the row.
            Assert.Equal(" update TItem set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='o''k' where Id=@Id and [Org]=@dOrg", item.GenDeleteSql("o'k"));
        }

        [Fact]
        public void DeleteWithoutDeleteFlaggedPropertyThrows()
        {
            // NoKeyItem has no delete-flagged property, so both the hard-delete and soft-delete
            // forms throw.
            Assert.Throws<NotSupportedException>(() => new NoKeyItem().GenDeleteSql());
            Assert.Throws<NotSupportedException>(() => new NoKeyItem().GenDeleteSql("u"));
        }
    }
}
