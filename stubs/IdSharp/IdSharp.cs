/*
 * Stand-in for the IdSharp tagging library, which no package registry serves. It holds only what
 * IDSharpProcessor calls: the ID3v1 and ID3v2 tags of an mp3 file with their text fields and
 * attached pictures. The real reading and writing is handed on to the TagLibSharp package.
 */
namespace IdSharp.Tagging.ID3v1
{
    using System;

    /// <summary>The ID3v1 fields IDSharpProcessor reads.</summary>
    public interface IID3v1Tag
    {
        string Artist { get; set; }

        string Title { get; set; }

        string Album { get; set; }

        string Year { get; set; }
    }

    /// <summary>The ID3v1 tag at the end of an mp3 file, read once when it is made.</summary>
    public class ID3v1Tag : IID3v1Tag
    {
        public ID3v1Tag(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                var tag = (TagLib.Id3v1.Tag)file.GetTag(TagLib.TagTypes.Id3v1, false);
                if (tag != null)
                {
                    this.Artist = tag.FirstPerformer;
                    this.Title = tag.Title;
                    this.Album = tag.Album;
                    this.Year = tag.Year == 0 ? string.Empty : tag.Year.ToString();
                }
            }
        }

        public string Artist { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Year { get; set; }

        public static bool DoesTagExist(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                return (file.TagTypesOnDisk & TagLib.TagTypes.Id3v1) != 0;
            }
        }
    }
}

namespace IdSharp.Tagging.ID3v2
{
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using IdSharp.Tagging.ID3v2.Frames;

    /// <summary>Kinds of attached picture; the code stands for the ID3v2 APIC picture type.</summary>
    public enum PictureType
    {
        CoverFront = 3
    }

    /// <summary>The ID3v2 fields and pictures IDSharpProcessor reads and writes.</summary>
    public interface IID3v2Tag
    {
        string Artist { get; set; }

        string Title { get; set; }

        string Album { get; set; }

        string Genre { get; set; }

        string Year { get; set; }

        AttachedPictureList PictureList { get; }

        void Save(string path);
    }

    /// <summary>The pictures attached to a tag.</summary>
    public class AttachedPictureList : List<IAttachedPicture>
    {
        /// <summary>Adds an empty picture to the list and returns it to be filled.</summary>
        public IAttachedPicture AddNew()
        {
            var picture = new AttachedPicture();
            this.Add(picture);
            return picture;
        }
    }

    /// <summary>The ID3v2 tag at the start of an mp3 file, read when it is made from a path.</summary>
    public class ID3v2Tag : IID3v2Tag
    {
        /// <summary>The ID3v2.4 frame that holds the year.</summary>
        private static readonly TagLib.ByteVector RecordingTime = "TDRC";

        public ID3v2Tag()
        {
            this.PictureList = new AttachedPictureList();
        }

        public ID3v2Tag(string path)
            : this()
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, false);
                if (tag == null)
                {
                    return;
                }

                this.Artist = tag.FirstPerformer;
                this.Title = tag.Title;
                this.Album = tag.Album;
                this.Genre = tag.FirstGenre;
                this.Year = tag.GetTextAsString(RecordingTime);
                foreach (TagLib.IPicture stored in tag.Pictures)
                {
                    var picture = new AttachedPicture();
                    picture.PictureType = (PictureType)(int)stored.Type;
                    picture.Picture = System.Drawing.Image.FromStream(new MemoryStream(stored.Data.Data));
                    this.PictureList.Add(picture);
                }
            }
        }

        public string Artist { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public string Year { get; set; }

        public AttachedPictureList PictureList { get; private set; }

        public static bool DoesTagExist(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                return (file.TagTypesOnDisk & TagLib.TagTypes.Id3v2) != 0;
            }
        }

        /// <summary>Writes the fields and pictures into the ID3v2 tag of the file at path.</summary>
        public void Save(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, true);
                tag.Performers = string.IsNullOrEmpty(this.Artist) ? new string[0] : new[] { this.Artist };
                tag.Title = this.Title;
                tag.Album = this.Album;
                tag.Genres = string.IsNullOrEmpty(this.Genre) ? new string[0] : new[] { this.Genre };
                tag.SetTextFrame(RecordingTime, string.IsNullOrEmpty(this.Year) ? new string[0] : new[] { this.Year });

                var pictures = new List<TagLib.IPicture>();
                foreach (IAttachedPicture attached in this.PictureList)
                {
                    if (attached.Picture == null)
                    {
                        continue;
                    }

                    using (var stream = new MemoryStream())
                    {
                        attached.Picture.Save(stream, ImageFormat.Png);
                        var picture = new TagLib.Picture(new TagLib.ByteVector(stream.ToArray()));
                        picture.MimeType = "image/png";
                        picture.Type = (TagLib.PictureType)(int)attached.PictureType;
                        pictures.Add(picture);
                    }
                }

                tag.Pictures = pictures.ToArray();
                file.Save();
            }
        }
    }
}

namespace IdSharp.Tagging.ID3v2.Frames
{
    /// <summary>A picture attached to an ID3v2 tag.</summary>
    public interface IAttachedPicture
    {
        System.Drawing.Image Picture { get; set; }

        PictureType PictureType { get; set; }
    }

    internal class AttachedPicture : IAttachedPicture
    {
        public System.Drawing.Image Picture { get; set; }

        public PictureType PictureType { get; set; }
    }
}
