using Multicad;

namespace Reinforcements.Frame
{
    /// <summary>
    /// Элемент конструкции, связываемый с объектом PART
    /// </summary>
    public class PartInsert : FrameElementInsert
    {
        public PartInsert(McObjectId mcObjectId) : base(mcObjectId) { }




        /// <summary>
        /// Parts are shown by their name.
        /// </summary>
        public override string ToString()
        {
            return RfName;
        }
    }
}
