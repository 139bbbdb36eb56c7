/*
 * Levels passed with the song count to work out how many songs are searched at once.
 */
namespace Shoozla.DataModel.Helper
{
    public enum ThreadingFactorEnum
    {
        Single = 0,
        Medium = 1,
        Maximum = 2
    }
}
