namespace Drasania.Net
{
	/// <summary>
	/// Something that makes progress (network requests, timers) each time it is polled, usually once a frame.
	/// </summary>
	public interface Pollable
	{
		void Poll ();
	}
}
