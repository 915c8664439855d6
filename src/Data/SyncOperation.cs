namespace WifiSync.Data
{
    /// <summary>
    /// What a sync entry has to do; SyncList.Sort groups AddA with UpdateA and AddB with UpdateB.
    /// </summary>
    public enum SyncOperation
    {
        No,
        AddA,
        AddB,
        UpdateA,
        UpdateB
    }
}
