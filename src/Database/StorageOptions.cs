using System;

namespace Database
{
    /// <summary>
    /// How a pager opens the engines of its tables: the size of the buffer
    /// each record file is read and written through.
    /// </summary>
    internal class StorageOptions
    {
        private int pageSize;

        public StorageOptions(int pageSize)
        {
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", pageSize, "The page size must be positive");
            }
            this.pageSize = pageSize;
        }

        public int GetPageSize()
        {
            return pageSize;
        }
    }
}
