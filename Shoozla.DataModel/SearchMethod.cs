/*
 * Hint about which part of a song's data a cover was found by; AddCoverToStorage takes it.
 */
namespace Shoozla.DataModel
{
    #region Mp3File related

    /// <summary>
    /// Only for week interpretation of the song's data
    /// Does not assures anything until ID3Lookup returns
    /// mp3AcousticID parameter
    /// 
    /// works only as intuition
    /// </summary>
    public enum SearchMethod
    {
        Album = 0,
        Song = 1,
        Artist = 2,
        All = 3
    }

    #endregion Mp3File related
}
