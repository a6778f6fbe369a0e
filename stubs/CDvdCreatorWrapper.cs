// Stand-in for the DVD authoring engine, a native engine in the product that is not rebuilt here.
// It authors no real DVD: wr_start writes into the output folder a VIDEO_TS folder with one
// VTS_NN_1.VOB per movie holding that input's bytes, and titles.txt with one line per title giving
// the stream options and the PAL flag it was handed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AlnoZa.DVSDVDCreator
{
    public static class CDvdCreatorWrapper
    {
        private class Movie
        {
            public string File;
            public TDVSVideoStreamOptions Video;
            public TDVSAudioStreamOptions Audio;
        }

        private static readonly List<Movie> movies = new List<Movie>();
        private static OnProgressCallback progress;
        private static OnStatusCallback status;
        private static bool pal;
        private static volatile bool cancelled;
        private static string outputDirectory;

        public static void wr_create()
        {
            movies.Clear();
            cancelled = false;
        }

        public static void wr_setProgressDelegate(OnProgressCallback callback)
        {
            progress = callback;
        }

        public static void wr_setStatusDelegate(OnStatusCallback callback)
        {
            status = callback;
        }

        public static void wr_setPal(bool isPal)
        {
            pal = isPal;
        }

        public static void wr_movieAdd(string file, ref int id)
        {
            movies.Add(new Movie { File = file });
            id = movies.Count;
        }

        public static void wr_addOutputVideoFormat(int movieId, int index, TDVSVideoStreamOptions options)
        {
            movies[movieId - 1].Video = options;
        }

        public static void wr_addOutputAudioFormat(int movieId, int index, TDVSAudioStreamOptions options)
        {
            movies[movieId - 1].Audio = options;
        }

        public static void wr_setTmpDirectory(string directory)
        {
        }

        public static void wr_setOutputDirectory(string directory)
        {
            outputDirectory = directory;
        }

        public static void wr_cancel()
        {
            cancelled = true;
        }

        /// <summary>Status 6 with error code 2 tells of an input that can't be read; the run stops there.</summary>
        public static void wr_start()
        {
            string videoTs = Path.Combine(outputDirectory, "VIDEO_TS");
            Directory.CreateDirectory(videoTs);
            var titles = new StringBuilder();
            progress(0);
            for (int i = 0; i < movies.Count && !cancelled; i++)
            {
                Movie movie = movies[i];
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(movie.File);
                }
                catch (Exception)
                {
                    status(6, 2);
                    return;
                }
                File.WriteAllBytes(Path.Combine(videoTs, string.Format("VTS_{0:00}_1.VOB", i + 1)), data);
                titles.AppendFormat("Title {0}: {1}x{2} {3} fps {4} bit/s, audio format {5} {6} bit/s {7} Hz {8} channels, PAL {9}\r\n",
                    i + 1, movie.Video.nWidth, movie.Video.nHeight, movie.Video.dFrameRate, movie.Video.nBitRate,
                    movie.Audio.nFormatType, movie.Audio.nBitRate, movie.Audio.nSampleRate, movie.Audio.nChannels, pal);
                progress((i + 1) / (double)movies.Count);
            }
            File.WriteAllText(Path.Combine(outputDirectory, "titles.txt"), titles.ToString());
        }
    }
}
