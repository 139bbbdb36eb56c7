/*
 * Stand-in for the IdSharp tagging library, which no package registry serves. It holds only what
 * IDSharpProcessor calls: the ID3v1 and ID3v2 tags of an mp3 file with their text fields and
 * attached pictures. The real reading and writing is handed on to the TagLibSharp package; files are
 * opened with ReadStyle.None, which reads the tags only, so a tag with no audio after it still reads.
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
            using (TagLib.File file = TagLib.File.Create(path, TagLib.ReadStyle.None))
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
            using (TagLib.File file = TagLib.File.Create(path, TagLib.ReadStyle.None))
            {
                return (file.TagTypesOnDisk & TagLib.TagTypes.Id3v1) != 0;
            }
        }
    }
}

namespace IdSharp.Tagging.ID3v2
{
    using System.Collections.Generic;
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
            using (TagLib.File file = TagLib.File.Create(path, TagLib.ReadStyle.None))
            {
                var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, false);
                if (tag == null)
                {
                    return;
                }

                this.Artist = JoinValues(tag.Performers);
                this.Title = tag.Title;
                this.Album = tag.Album;
                this.Genre = JoinValues(tag.Genres);
                this.Year = tag.GetTextAsString(RecordingTime);
                foreach (TagLib.IPicture stored in tag.Pictures)
                {
                    this.PictureList.Add(new AttachedPicture(stored));
                }
            }
        }

        public string Artist { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public string Year { get; set; }

        public AttachedPictureList PictureList { get; private set; }

        /// <summary>Every value of a text frame as one text, as an ID3v2.3 frame shows them ("AC/DC").</summary>
        private static string JoinValues(string[] values)
        {
            return values.Length == 0 ? null : string.Join("/", values);
        }

        public static bool DoesTagExist(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path, TagLib.ReadStyle.None))
            {
                return (file.TagTypesOnDisk & TagLib.TagTypes.Id3v2) != 0;
            }
        }

        /// <summary>Writes the fields and pictures into the ID3v2 tag of the file at path.</summary>
        public void Save(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path, TagLib.ReadStyle.None))
            {
                var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, true);
                tag.Performers = string.IsNullOrEmpty(this.Artist) ? new string[0] : new[] { this.Artist };
                tag.Title = this.Title;
                tag.Album = this.Album;
                tag.Genres = string.IsNullOrEmpty(this.Genre) ? new string[0] : new[] { this.Genre };
                tag.SetTextFrame(RecordingTime, string.IsNullOrEmpty(this.Year) ? new string[0] : new[] { this.Year });

                var pictures = new List<TagLib.IPicture>();
                foreach (AttachedPicture attached in this.PictureList)
                {
                    if (attached.Stored != null)
                    {
                        attached.Stored.Type = (TagLib.PictureType)(int)attached.PictureType;
                        pictures.Add(attached.Stored);
                    }
                }

                tag.Pictures = pictures.ToArray();
                if ((file.TagTypesOnDisk & TagLib.TagTypes.Id3v1) == 0)
                {
                    // TagLibSharp makes an ID3v1 tag for every mp3 file it opens; only one found on disk is written back.
                    file.RemoveTags(TagLib.TagTypes.Id3v1);
                }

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

    /// <summary>
    /// A picture as the tag stores it: one read from a file is written back byte for byte, and is decoded
    /// only when Picture is read; one that the caller sets is encoded as PNG at once.
    /// </summary>
    internal class AttachedPicture : IAttachedPicture
    {
        private System.Drawing.Image picture;

        public AttachedPicture()
        {
        }

        public AttachedPicture(TagLib.IPicture stored)
        {
            this.Stored = new TagLib.Picture(stored);
            this.PictureType = (PictureType)(int)stored.Type;
        }

        /// <summary>Gets the picture's data, MIME type and description as they are written; null while no picture is set.</summary>
        public TagLib.Picture Stored { get; private set; }

        public System.Drawing.Image Picture
        {
            get
            {
                if (this.picture == null && this.Stored != null)
                {
                    this.picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(this.Stored.Data.Data));
                }

                return this.picture;
            }

            set
            {
                this.picture = value;
                this.Stored = null;
                if (value != null)
                {
                    using (var stream = new System.IO.MemoryStream())
                    {
                        value.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        this.Stored = new TagLib.Picture(new TagLib.ByteVector(stream.ToArray()));
                        this.Stored.MimeType = "image/png";
                    }
                }
            }
        }

        public PictureType PictureType { get; set; }
    }
}
