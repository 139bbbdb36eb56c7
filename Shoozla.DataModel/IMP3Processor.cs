/*
 * Contract for reading ID3 tags from an audio file into an Mp3File and writing an Mp3File's tags
 * back to its file. By its own terms ReadID3Tag may return null and must not throw, so callers
 * have to handle a null result.
 */
using System;
using System.Linq;
using System.IO;

namespace Shoozla.DataModel
{
    public interface IMP3Processor
    {
        /// <summary>
        /// Critical Function
        /// -- Must be as fast as possible
        /// (completly dependent on FileIO tasks)
        /// Never throw an exception from this function
        /// Very Important - WORK nice with null return values
        /// </summary>
        /// <returns></returns>
        Mp3File ReadID3Tag(FileInfo song, bool fullRead);

        /// <summary>
        /// based on a validated Mp3File Object
        /// Important Note: this function must write the ID3v1 and ID3v2
        /// tags in the local Mp3File
        /// </summary>
        /// <param name="song"></param>
        /// <returns></returns>
        bool SaveID3Tag(Mp3File song);
    }
}
