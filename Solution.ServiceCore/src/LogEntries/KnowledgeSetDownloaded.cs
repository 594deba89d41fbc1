namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// This metric is logged when the knowledge set is downloaded.
    /// </summary>
    public class KnowledgeSetDownloaded : TerraBaseMetricEntry
    {
        /// <summary>
        /// Only the version is required, and it must be above zero.
        /// </summary>
        public override bool IsValid()
        {
            return KnowledgeSetVersion > 0;
        }

        /// <summary>
        /// Only Action is set, so Function and Result become "-"; Area is "1".
        /// </summary>
        public static implicit operator TerraIMetricEntry(KnowledgeSetDownloaded logEntry)
        {
            var newEntry = CreateTerraMetricEntry(logEntry);
            newEntry.Action = GetString(logEntry.KnowledgeSetVersion);

            return Setup(newEntry);
        }


        public override EventTypeID EventID
        {
            get { return EventTypeID.KnowledgeSetDownloaded; }
        }

        #region Properties

        public int KnowledgeSetVersion { get; set; }

        #endregion
    }
}
