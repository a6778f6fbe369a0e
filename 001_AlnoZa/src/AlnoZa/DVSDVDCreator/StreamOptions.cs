/*
 * Plain value structs holding per-stream audio and video settings as public fields, copied on
 * assignment, with every field zero by default.
 */
namespace AlnoZa.DVSDVDCreator
{
	public struct TDVSAudioStreamOptions
	{
		public int nId;
		public int nIndex;
		public int nBitRate;
		public int nSampleRate;
		public int nChannels;
		public int nSampleFormat;
		public int nNativeFormatType;
		public int nFormatType;
	}

	public struct TDVSVideoStreamOptions
	{
		public int nId;
		public int nIndex;
		public int nWidth;
		public int nHeight;
		public int nBitRate;
		/// <summary>
		/// Stored as a double, so fractional frame rates fit.
		/// </summary>
		public double dFrameRate;
		public int nPixelFormat;
		public int nNativeFormatType;
		public int nFormatType;
		public int nContainerType;
		public int nVideoCodecType;
	}
}
