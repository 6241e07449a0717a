/*
 * Defines flag values for the operations a property takes part in, and an attribute that marks a
 * model property as a database parameter. ModelObjectDB.SetDbParam reads the attribute by
 * reflection. It binds the property only when its flags include the current operation. The
 * parameter name comes from the matching name property.
 */
using System;

namespace HcUtility.Core
{
    /// <summary>
    /// Combined members are bit unions: InsertEdit 3 = Insert 1 | Edit 2, and All 7 sets all three
    /// bits. SetDbParam tests single bits with &amp;.
    /// </summary>
    [Flags]
    public enum ModelDBOprationType
    {
        Insert = 1,
        Edit = 2,
        Delete = 4,
        InsertEdit = 3,
        InsertDelete = 5,
        EditDelete = 6,
        All = 7
    }

    /// <summary>
    /// HC对象属性Attribute
    /// </summary>
    public class ModelDBAttribute : Attribute
    {
        /// <summary>
        /// 属性的操作类型  在具体到修改时 使用DbOperationType来判断,是否要加参数
        /// </summary>
        public ModelDBOprationType MDBType
        {
            get { return _mdbType; }
            set { _mdbType = value; }
        }

        /// <summary>
        /// With the InsertEdit default, an attribute given no type binds the property on insert and
        /// update but not on delete.
        /// </summary>
        private ModelDBOprationType _mdbType = ModelDBOprationType.InsertEdit;

        /// <summary>
        /// 是否为主键
        /// </summary>
        public bool IsPrimary
        {
            get { return _isPrimary; }
            set { _isPrimary = value; }
        }
        private string _updParamName = string.Empty;
        public string UpdFieldName
        {
            get { return _updFieldName; }
            set { _updFieldName = value; }
        }
        private string _updFieldName = string.Empty;
        /// <summary>
        /// 修改时所用的变量名
        /// </summary>
        public string UpdParamName
        {
            get { return _updParamName; }
            set { _updParamName = value; }
        }

        /// <summary>
        /// When left empty, SetDbParam uses the property name itself as the insert parameter name;
        /// the update and delete names behave the same way.
        /// </summary>
        private string _insParamName = string.Empty;
        public string InsParamName
        {
            get { return _insParamName; }
            set { _insParamName = value; }
        }

        private string _insFieldName = string.Empty;
        public string InsFieldName
        {
            get { return _insFieldName; }
            set { _insFieldName = value; }
        }

        private string _delParamName = string.Empty;
        public string DelParamName
        {
            get { return _delParamName; }
            set { _delParamName = value; }
        }

        private string _delFieldName = string.Empty;
        public string DelFieldName
        {
            get { return _delFieldName; }
            set { _delFieldName = value; }
        }


        private bool _isPrimary = false;
    }
}
