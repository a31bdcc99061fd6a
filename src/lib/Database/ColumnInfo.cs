/*
 * Immutable pair of a column name and its ColumnKind, exposed through two getters.
 */
using System;

namespace Database
{
    public class ColumnInfo
    {
        private String name;
        private ColumnKind columnType;

        public ColumnInfo(String name, ColumnKind columnType)
        {
            this.name = name;
            this.columnType = columnType;
        }

        public String GetName()
        {
            return name;
        }

        public ColumnKind GetColumnType()
        {
            return columnType;
        }
    }
}
