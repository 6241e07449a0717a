/*
 * A DbParameter whose members are plain field-backed properties: each getter returns exactly what
 * its setter stored, with no checks and no link between Value and DbType. The caller must
 * therefore set DbType, Direction, Size and the rest explicitly.
 */
using System.Data;
using System.Data.Common;


namespace HcUtility.Comm
{
    /// <summary>
    /// The class adds no constructor, so every field keeps its type's default value until it is
    /// set.
    /// </summary>
    public class CustomDbParamter : DbParameter
    {
        private DbType _DbType;

        public override DbType DbType
        {
            get { return _DbType; }
            set { _DbType = value; }
        }
        private ParameterDirection _Direction;

        public override ParameterDirection Direction
        {
            get { return _Direction; }
            set { _Direction = value; }
        }
        private bool _IsNullable;

        public override bool IsNullable
        {
            get { return _IsNullable; }
            set { _IsNullable = value; }
        }
        private string _ParameterName;

        public override string ParameterName
        {
            get { return _ParameterName; }
            set { _ParameterName = value; }
        }

        /// <summary>
        /// Does nothing, so a DbType set earlier stays in place after a reset and is not inferred
        /// again from Value.
        /// </summary>
        public override void ResetDbType()
        {

        }
        private int _Size;

        public override int Size
        {
            get { return _Size; }
            set { _Size = value; }
        }
        private string _SourceColumn;

        public override string SourceColumn
        {
            get { return _SourceColumn; }
            set { _SourceColumn = value; }
        }
        private bool _SourceColumnNullMapping;

        public override bool SourceColumnNullMapping
        {
            get { return _SourceColumnNullMapping; }
            set { _SourceColumnNullMapping = value; }
        }
        private DataRowVersion _SourceVersion;

        public override DataRowVersion SourceVersion
        {
            get { return _SourceVersion; }
            set { _SourceVersion = value; }
        }
        private object _Value;

        /// <summary>
        /// Stored exactly as given; a null is kept as null and is not turned into DBNull.Value
        /// here.
        /// </summary>
        public override object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

    }
}
