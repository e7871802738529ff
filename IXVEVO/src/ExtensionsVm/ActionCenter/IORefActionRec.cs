using IXVEVO.ActionCenterVm.DataStructures;
using IXVEVO.CoreVm;



namespace IXVEVO.ExtensionsVm.ActionCenter
{
    // <summary>
    // IORef-driven notification information storage
    // Used by the ActionCenterData class
    // </summary>
    public class IORefActionRec : ActionRecBase
    {

        /// <summary>
        /// Only the numbered constructor assigns this; after the default constructor it stays null,
        /// which is why Reset uses a null check.
        /// </summary>
        public IORefRec IORefData { get; }

        protected override void Reset()
        {
            base.Reset();
            IORefData?.Reset();             // Cleanly initialize this member
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IORefActionRec()
        {
            Reset();
        }

        /// <summary>
        /// Constructor
        /// Takes a model specific unique number as its parameter
        /// </summary>
        /// <param name="ioRefOrNegIndex"></param>
        public IORefActionRec(int ioRefOrNegIndex)
        {
            // Reset is not called on this path, so any base state comes from the ActionRecBase
            // constructor alone.
            IORefData = new IORefRec(ioRefOrNegIndex);
        }
    }
}
