namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// Outcome of WarnWriter.BackupExecuteResult: whether the run history was moved to the backup table.
    /// </summary>
    public class BackupResult
    {
        public bool Backuped { get; set; }
    }
}
