namespace Drasania.Net
{
	/// <summary>
	/// The outcome of a TurboNet request: the server's "result" field, or what went wrong on the way.
	/// </summary>
	public enum ResponseStatus
	{
		SUCCESS,
		FAILED,
		INVALID_RESPONSE,
		INVALID_CREDENTIALS,
		INVALID_ACCESS_TOKEN,
		BELONGS_TO_OTHER_USER,
		USER_MESSAGE,
		WWW_ERROR,
		DEVICE_NOT_VERIFIED,
		DEVICE_BANNED,
		OLD_VERSION,
		WRONG_PARAMETERS
	}
}
