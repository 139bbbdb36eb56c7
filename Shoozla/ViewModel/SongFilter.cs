/*
 * Three filter values, All, Artwork and Empty, declared in that order.
 */
namespace Shoozla.ViewModel
{
    public enum SongFilter
    {
        All,
        Artwork,
        Empty
    }
}
