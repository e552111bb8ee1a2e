/*
 * Keeps a list of streams that callers add, remove or clear, each under a lock on the list so
 * threads do not interleave changes.
 */
using System.Collections;
using System.IO;

namespace AudioStreams
{
	/// <summary>
	/// The streams to be mixed into playback.
	/// </summary>
	public class Mixer
	{
		private ArrayList streams = new ArrayList();

		public void AddStream(Stream stream)
		{
			lock (streams)
			{
				streams.Add(stream);
			}
		}

		public void RemoveStream(Stream stream)
		{
			lock (streams)
			{
				// ArrayList.Remove drops only the first equal entry, so a stream added twice stays
				// in once.
				streams.Remove(stream);
			}
		}

		public void ClearStreams()
		{
			lock (streams)
			{
				streams.Clear();
			}
		}
	}
}
