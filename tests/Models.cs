using HcUtility.Core;

namespace HcUtility.Tests
{
    /// <summary>A plain model: a key, and a name with its own field and parameter names.</summary>
    public class Item : ModelObjectBase
    {
        public Item() { TableName = "TItem"; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public string Id { get; set; }

        [ModelDB(InsFieldName = "ItemName", InsParamName = "pName", UpdFieldName = "ItemName", UpdParamName = "uName")]
        public string Name { get; set; }

        [ModelDB(MDBType = ModelDBOprationType.InsertDelete, DelFieldName = "[Org]", DelParamName = "dOrg")]
        public string Org { get; set; }
    }

    /// <summary>A model with no delete-flagged property.</summary>
    public class NoKeyItem : ModelObjectBase
    {
        [ModelDB]
        public string Name { get; set; }
    }

    /// <summary>A bill head on the demo table BillHead; its bill type is the base YwType.</summary>
    public class Bill : ModelObjectBillHead
    {
        public Bill() { TableName = "BillHead"; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public string BillNo { get; set; }

        [ModelDB(InsFieldName = "YwType", MDBType = ModelDBOprationType.Insert)]
        public string BillType { get { return YwType; } }

        [ModelDB]
        public string Remark { get; set; }

        public decimal TimeMark { get; set; }
    }

    /// <summary>A body row on the demo table BillBody.</summary>
    public class BillLine : ModelObjectBillBody
    {
        public BillLine() { TableName = "BillBody"; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public string BillNo { get; set; }

        [ModelDB(IsPrimary = true, MDBType = ModelDBOprationType.All)]
        public int LineNo { get; set; }

        [ModelDB]
        public string Goods { get; set; }
    }
}
