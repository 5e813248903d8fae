/*
 * Sets ObjectType to the runtime class name, which the database views filter on.
 */
namespace expo
{
    public class BaseDbRecord
    {
        public BaseDbRecord()
        {
            ObjectType = GetType().Name;
        }
        public string ObjectType { get; set; }
    }
}
