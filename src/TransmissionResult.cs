/// <summary>
/// Outcome of passing a pipe item from one connector to its pair.
/// </summary>
public enum TransmissionResult
{
	Success,
	CanNotTransmit,
	CanNotReceive,
	ConnectorTypeMismatch,
	ItemFilterRestricted,
	NoPairedConnector
}
