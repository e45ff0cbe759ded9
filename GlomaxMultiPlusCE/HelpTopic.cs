/*
 * Holds one help topic's key, header and body, and shows as its header.
 */
namespace Modulus
{
	internal class HelpTopic
	{
		public string Key;
		public string Header;
		public string Body;

		public override string ToString()
		{
			return Header;
		}
	}
}
