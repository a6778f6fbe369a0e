/*
 * Value struct pairing audio and video bitrates with a duration.
 */
namespace AlnoZa.DVSDVDCreator
{
	public struct TEstimationItem
	{
		public int nAudioBitrate;
		public int nVideoBitrate;
		public double dDuration;
	}
}
