namespace Cynotor.Ng.Stoppable
{
    /// <summary>
    /// Stop level of a framework part; instances stop in ascending level, user objects last.
    /// </summary>
    public enum StoppableInstanceLevel
    {
        LevelUser = 1000
    }

    /// <summary>
    /// Offset of a user object within the user band; a higher one stops later.
    /// </summary>
    public enum UserStopLevel
    {
        First = 0
    }

    /// <summary>
    /// Progress of the stop procedure.
    /// </summary>
    public interface IStopping
    {
        void IStopping_StopBegin(object sender, object clientRef, string instanceName, int id);
        void IStopping_StopComplete(object sender, object clientRef, string instanceName, int id);
        void IStopping_StopChecked(object sender, object clientRef, string instanceName, string stopStatus, int id);
        void IStopping_Done(object sender, object clientRef);
    }
}
