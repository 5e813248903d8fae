/*
 * Broadcast message whose IsSuccess flag reports the outcome of a data sync.
 */
namespace expo
{
    public class DataSyncMessage : BroadCastMessage
    {
        public DataSyncMessage()
        { }
        public bool IsSuccess { get; set; }        
    }
}
