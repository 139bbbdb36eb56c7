/*
 * Reads and writes the ID3 tags of MP3 files with the IdSharp library, mapping them to and from
 * Mp3File objects. ReadID3Tag prefers an ID3v2 tag and falls back to ID3v1. It returns null when
 * the file is missing, untagged or fails to parse. SaveID3Tag always writes an ID3v2 tag, creating
 * one when the file has none. It reports failure by tracing the exception and returning false.
 */
using System;
using System.IO;

using IdSharp.Tagging.ID3v1;
using IdSharp.Tagging.ID3v2;
using System.Diagnostics;
using System.Drawing.Imaging;
using IdSharp.Tagging.ID3v2.Frames;
using System.Drawing;

namespace Shoozla.DataModel
{
    public class IDSharpProcessor : IMP3Processor
    {

        /// <summary>
        /// With fullRead false, an attached picture only sets HasCover, and no image is loaded into
        /// the result. With fullRead true, Cover receives the first picture in the tag.
        /// </summary>
        public Mp3File ReadID3Tag(FileInfo song, bool fullRead)
        {
            if (!song.Exists)
            {
                Trace.WriteLine("[ERROR] ReadID3Tag: File not found: " + song);
                return null;
            }
            Mp3File eltToReturn = null;
            try
            {
                if (ID3v2Tag.DoesTagExist(song.FullName))
                {
                    IID3v2Tag tag = new ID3v2Tag(song.FullName);
                    eltToReturn = new Mp3File(song);
                    eltToReturn.Artist = tag.Artist;
                    eltToReturn.Title = tag.Title;
                    eltToReturn.AlbumName = tag.Album;
                    eltToReturn.Genre = tag.Genre;
                    eltToReturn.Year = tag.Year;
                    if (tag.PictureList.Count > 0)
                    {
                        if (fullRead)
                        {
                            eltToReturn.Cover = tag.PictureList[0].Picture;
                        }
                        else
                        {
                            eltToReturn.HasCover = true;
                        }
                    }
                }
                else if (ID3v1Tag.DoesTagExist(song.FullName)) //only ID3V1
                {
                    // Only artist, title, album and year are copied from an ID3v1 tag, and Cover
                    // is left unset.
                    IID3v1Tag tag = new ID3v1Tag(song.FullName);
                    eltToReturn = new Mp3File(song);
                    eltToReturn.Artist = tag.Artist;
                    eltToReturn.Title = tag.Title;
                    eltToReturn.AlbumName = tag.Album;
                    eltToReturn.Year = tag.Year;
                }
                else
                {
                    Trace.WriteLine(string.Format("[INFO] ReadID3Tag: {0} : no mp3 TAG", song));
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ERROR] ReadID3Tag: Exception: " + exc.Message);
                // Any parse failure discards the partly filled object, so callers see null just as
                // for a missing or untagged file.
                eltToReturn = null;
            }
            finally
            {
                // This runs on every path and marks a freshly read file as unchanged, whatever the
                // assignments above did to Dirty. A null result has nothing to clear.
                if (eltToReturn != null)
                {
                    eltToReturn.Dirty = false;
                }
            }
            return eltToReturn;
        }
        public bool SaveID3Tag(Mp3File song)
        {
            try
            {
                IID3v2Tag tag = null;
                // When the file has no ID3v2 tag, an empty one is filled in here and attached to
                // the file by Save.
                if (!ID3v2Tag.DoesTagExist(song.FileName.FullName))
                {
                    tag = new ID3v2Tag();
                }
                else
                {                
                    tag = new ID3v2Tag(song.FileName.FullName);
                }
                tag.Year = song.Year;
                tag.Album = song.AlbumName;
                tag.Genre = song.Genre;
                tag.Title = song.Title;
                tag.Artist = song.Artist;
                if (song.HasCover && song.Cover != null)
                {
                    // Any existing pictures are removed first, so the saved tag holds one picture:
                    // the front cover.
                    tag.PictureList.Clear() ;                    
                    IAttachedPicture picture = tag.PictureList.AddNew();
                    // The cover is re-encoded as PNG into memory and loaded back, so the tag
                    // receives a new Image built from a copy of song.Cover.
                    using (MemoryStream m = new MemoryStream())
                    using (Bitmap bitmap = new Bitmap(song.Cover))
                    {
                        bitmap.Save(m, ImageFormat.Png);
                        m.Position = 0;
                        picture.Picture = System.Drawing.Image.FromStream(m);
                        picture.PictureType = PictureType.CoverFront;
                    }
                    
                }
                tag.Save(song.FileName.FullName);
                // After a successful save the in-memory cover reference is dropped, and the image
                // now lives only in the file.
                song.Cover = null;
                return true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ERROR] SaveID3Tag: Exception: " + exc.Message);
                return false;
            }
        }

    }
}
