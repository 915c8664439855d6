namespace WifiSync
{
    /// <summary>
    /// A server's conflict mode, as CardDatabase.GetPriority maps it.
    /// </summary>
    public enum Priority
    {
        Update,
        Parent,
        Child
    }
}
