namespace Drasania.Net {

/// <summary>What to do after a failed request: retry as the same user, or log in again.</summary>
public enum FailureAction
{
	Retry,
	LoginAgain
}

}
