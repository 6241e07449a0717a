/*
 * Builds parameterized SQL text for insert, update, physical delete and logical delete from a
 * model's own properties. Each generator walks the properties through TypeDescriptor and keeps
 * those whose ModelDBAttribute has the matching operation flag. It takes column and parameter
 * names from the attribute, or from the property name when the attribute's name is blank.
 * Placeholders use the @name form, so the caller must add parameters with those names and values
 * before running the text. TableName must be set first, because it is written into the SQL as is.
 * BodyList holds lists of child models, and DbOperationType records the pending operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.ComponentModel;
using System.Runtime.Serialization;

namespace HcUtility.Core
{
    /// <summary>
    /// No member of this class carries DataMember, so TableName, BodyList and DbOperationType are
    /// not part of the data contract.
    /// </summary>
    [DataContractAttribute]
    /// <summary>
    /// Model层的基类
    /// </summary>
    public class ModelObjectBase:IModelObject
    {
       
        /// <summary>
        /// 对象对应于数据库的表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 对象表体集合
        /// </summary>
        protected List<List<ModelObjectBase>> _bodyList = new List<List<ModelObjectBase>>();

        /// <summary>
        /// 表体Model列表
        /// </summary>
        public List<List<ModelObjectBase>> BodyList {
            // Each inner list holds one body table's rows; the setter replaces the whole
            // collection, and setting it to null leaves callers of the getter with null.
            get
            {
                return _bodyList;
            }
            set 
            {
                _bodyList=value;
            }
        }

        /// <summary>
        /// 增删改的操作类型
        /// </summary>
        protected Comm.DbOperationType _dbOperationType;

        /// <summary>
        /// 单据增删改的操作类型
        /// </summary>
        public Comm.DbOperationType DbOperationType
        {
            get {
                return _dbOperationType;
            }
            set {
                _dbOperationType = value;
            }
        } 

        /// <summary>
        /// 生成Insert语句
        /// </summary>
        /// <returns></returns>
        public virtual string GenInsertSql()
        {
            // Column names and parameter placeholders are built in the same pass, so the n-th
            // column lines up with the n-th value.
            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            string strColumn=string.Empty;
            string strValue= string.Empty;

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);

            // Properties come in TypeDescriptor order, and a property carrying several
            // ModelDBAttribute instances is visited once per attribute.
            foreach (PropertyDescriptor p in properties)
            {
                foreach (Attribute attr in p.Attributes)
                {                 
                    if (attr is ModelDBAttribute)
                    {
                        //单据增删改标志以1开头的，为插入语句操作，推算所需要的列名及变量名
                        ModelDBAttribute MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象
                        // Bit test: the property qualifies when the Insert flag is among its
                        // MDBType flags, so one attribute can mark a property for insert, edit and
                        // delete at once.
                        if (ModelDBOprationType.Insert == (ModelDBOprationType.Insert & MyAttr.MDBType))
                        {
                            // A separator goes before every entry except the first, so neither
                            // list starts with a comma.
                            if (sbColumn.Length != 0)
                            {
                                sbColumn.Append(",");
                                sbValue.Append(",");
                            }

                            // Only an exactly empty name falls back to the property name; for a
                            // property Code with no names set, this yields [Code] and @Code.
                            strColumn = MyAttr.InsFieldName == string.Empty ? p.Name : MyAttr.InsFieldName;
                            strValue = MyAttr.InsParamName == string.Empty ? p.Name : MyAttr.InsParamName;


                            sbColumn.Append("[" + strColumn + "]");
                            sbValue.Append("@" + strValue);
                        }
                    }
                }
            }

            // Example with Code and Name marked for insert on table T: Insert Into T
            // ([Code],[Name] )  Values (@Code,@Name ) .
            sbSql.Append("Insert Into " + TableName);
            sbSql.Append(" (");
            sbSql.Append( sbColumn.ToString());
            sbSql.Append(" ) ");
            sbSql.Append(" Values");
            sbSql.Append(" (");
            sbSql.Append(sbValue.ToString());
            sbSql.Append(" ) ");

            return sbSql.ToString();
        }


        /// <summary>
        /// 生成Update语句
        /// </summary>
        public virtual string  GenUpdateSql()
        {
         
            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            string strColumn = string.Empty;
            string strParam = string.Empty;

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);

            foreach (PropertyDescriptor p in properties)
            {
                foreach (Attribute attr in p.Attributes)
                {
                    if (attr is ModelDBAttribute)
                    {
                        ModelDBAttribute MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象
                        // This is the same flag test as the insert generator, but it uses the Edit
                        // flag and the Upd names.
                        if (ModelDBOprationType.Edit == (ModelDBOprationType.Edit & MyAttr.MDBType))
                        {
                            //单据增删改标志以1开头的，为更新语句操作，推算所需要的列名及变量名
                            strColumn = MyAttr.UpdFieldName == string.Empty ? p.Name : MyAttr.UpdFieldName;
                            strParam = MyAttr.UpdParamName == string.Empty ? p.Name : MyAttr.UpdParamName;

                            // Non-key properties become SET assignments and key properties become
                            // WHERE conditions, so this statement never assigns a key column.
                            if (!MyAttr.IsPrimary)
                            {
                                if (sbColumn.Length != 0)
                                {
                                    sbColumn.Append(",");
                                }

                                sbColumn.Append("[" + strColumn + "]=@" + strParam);
                            }

                            if (MyAttr.IsPrimary)
                            {
                                if (sbWhere.Length != 0)
                                {
                                    sbWhere.Append(" and ");
                                }

                                sbWhere.Append("[" + strColumn + "]=@" + strParam);
                            }
                        }
                       
                    }
                }
            }

            // Example with key Id and field Name on table T: update T set [Name]=@Name where
            // [Id]=@Id; several keys are joined with and.
            sbSql.Append("update " + TableName);
            sbSql.Append(" set ");
            sbSql.Append(sbColumn.ToString());
            sbSql.Append(" where ");
            sbSql.Append(sbWhere.ToString());

            return sbSql.ToString();
        }
        /// <summary>
        /// 生成Delete语句 通过主键删除
        /// </summary>
        public virtual string GenDeleteSql()
        {

            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            string strColumn = string.Empty;
            string strParam = string.Empty;

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);

            foreach (PropertyDescriptor p in properties)
            {
                foreach (Attribute attr in p.Attributes)
                {
                    if (attr is ModelDBAttribute)
                    {
                        ModelDBAttribute MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象
                        // Every Delete-flagged property becomes a condition whether or not it is
                        // marked primary, so the row must match all of them.
                        if (ModelDBOprationType.Delete == (ModelDBOprationType.Delete & MyAttr.MDBType))
                        {
                            //为删除语句操作，推算所需要的列名及变量名
                            strColumn = MyAttr.DelFieldName == string.Empty ? p.Name : MyAttr.DelFieldName;
                            strParam = MyAttr.DelParamName == string.Empty ? p.Name : MyAttr.DelParamName;

                            if (sbWhere.Length != 0)
                            {
                                sbWhere.Append(" and ");
                            }

                            sbWhere.Append(strColumn + "=@" + strParam);
                           
                        }

                    }
                }
            }

            // With no Delete-flagged property there would be no condition at all, so the call is
            // refused with NotSupportedException instead of returning text.
            if (sbWhere.ToString() == string.Empty)
            {
                throw new System.NotSupportedException("请增加Model的属性已组成条件");
            }

            // Example with Id flagged on table T: delete from T where Id=@Id, with a leading
            // space.
            sbSql.Append(" delete from " + TableName);
            sbSql.Append(" where ");
            sbSql.Append(sbWhere.ToString());

            return sbSql.ToString();
        }


        /// <summary>
        /// 生成逻辑删除的Update语句
        /// </summary>
        public virtual string GenDeleteSql(string USERID)
        {

            // Builds the same WHERE clause as the parameterless overload, but marks the row as
            // deleted instead of removing it.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            string strColumn = string.Empty;
            string strParam = string.Empty;

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);

            foreach (PropertyDescriptor p in properties)
            {
                foreach (Attribute attr in p.Attributes)
                {
                    if (attr is ModelDBAttribute)
                    {
                        ModelDBAttribute MyAttr = (ModelDBAttribute)attr;//转型为特性属性对象
                        if (ModelDBOprationType.Delete == (ModelDBOprationType.Delete & MyAttr.MDBType))
                        {
                            //为删除语句操作，推算所需要的列名及变量名
                            strColumn = MyAttr.DelFieldName == string.Empty ? p.Name : MyAttr.DelFieldName;
                            strParam = MyAttr.DelParamName == string.Empty ? p.Name : MyAttr.DelParamName;

                            if (sbWhere.Length != 0)
                            {
                                sbWhere.Append(" and ");
                            }

                            sbWhere.Append(strColumn + "=@" + strParam);

                        }

                    }
                }
            }

            if (sbWhere.ToString() == string.Empty)
            {
                throw new System.NotSupportedException("请增加Model的属性已组成条件");
            }

            // Single quotes are doubled because the user id is written into the text as a quoted
            // literal, not as a parameter; a null id concatenates as empty, giving DELETEUSER=''.
            string safeUserId = USERID == null ? null : USERID.Replace("'", "''");

            // The table must have ISDELETE, DELETETIME and DELETEUSER columns; for user ab on T
            // keyed by Id this yields update T set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='ab'
            // where Id=@Id.
            sbSql.Append(" update " + TableName + " set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='" + safeUserId + "'");
            sbSql.Append(" where ");
            sbSql.Append(sbWhere.ToString());

            return sbSql.ToString();
        }
    }
}
