/*
 * Holds the summary of a saved protocol: its index, display name, operation type and category,
 * each a plain read-write value.
 */
namespace Modulus
{
	public class ProtocolInfo 
	{	
        int protocolIndex;
        string protName = "Protocol";
        OperationType operationType;
		ProtocolCat category = ProtocolCat.User;

        public int ProtocolIndex
        {
            get { return protocolIndex; }
            set { protocolIndex = value; }
        }

        public string Name { get { return protName; } set { protName = value; } }
        public OperationType OperationType { get { return operationType; } set { operationType = value; } }
		public ProtocolCat Category { get { return category; } set { category = value; } }

		/// <summary>
		/// A new instance defaults to a Luminescence user protocol named "Protocol" with index 0.
		/// </summary>
		public ProtocolInfo()
		{
			OperationType = OperationType.Luminescence;
			Category = ProtocolCat.User;
		}


	}

}
