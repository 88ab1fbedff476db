/// <summary>
/// The "type" of a result table: PB_NO_ERROR for an "ok" reply, else what went wrong.
/// </summary>
public enum PlayblazerRequestError
{
	PB_NO_ERROR,
	PB_NETWORK_ERROR,
	PB_NO_DATA_ERROR,
	PB_DATA_PARSING_ERROR,
	PB_REQUEST_RESPONSE_ERROR
}
