namespace Beltetro.LLC.Structures
{
	using Beltetro.SerialProtocol;
}
