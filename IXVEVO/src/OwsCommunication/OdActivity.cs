/*
 * Carries an activity's name, enabled flag and suggested order.
 */
namespace IXVEVO.OwsCommunication
{
    public class OdActivity
    {
        public string name { get; set; }
        public bool enabled { get; set; }
        public uint suggestedOrder { get; set; }

        public override string ToString()
        {
            // Order 3, name scan, enabled false gives act:[3] scan enabled:False.
            return string.Format("act:[{0}] {1} enabled:{2}", this.suggestedOrder, this.name, this.enabled);
        }
    }
}
