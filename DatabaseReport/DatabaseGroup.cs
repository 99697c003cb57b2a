namespace DatabaseReport
{
    /// <summary>A database and the names of its tables.</summary>
    public class DatabaseGroup
    {
        public string dbName;
        public string[] tbName;
    }
}
