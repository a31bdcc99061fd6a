namespace Database
{
    /// <summary>
    /// The open database as a TableSchema sees it when it attaches: it opens
    /// the table's engine (OpenHost) with the options it gives.
    /// </summary>
    internal interface IPageHost : IDatabase
    {
        StorageOptions GetOptions();
    }
}
