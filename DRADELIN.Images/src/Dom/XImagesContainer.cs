/*
 * Groups the images that belong to one object, identified by ObjectType and ObjectId, and clones
 * them deeply.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Cloning;

namespace DRADELIN.Images.Dom
{
    [Serializable]
    public class XImagesContainer : ICloneable<XImagesContainer>
    {
        [JsonIgnore]
        private readonly List<XImage> _images = new List<XImage>();

        [JsonProperty("ObjectType")]
        public string ObjectType { get; set; } = "";

        [JsonProperty("ObjectId")]
        public string ObjectId { get; set; } = "";

        [JsonProperty("Images")]
        public IEnumerable<XImage> Images
        {
            // The getter returns the live internal list, while the setter copies the given items
            // into it.
            get { return _images; }
            set
            {
                _images.Clear();
                // A null value clears the list and leaves it empty.
                _images.AddRange(value?? Enumerable.Empty<XImage>());
            }
        }
        public  void AddImage(XImage image)
        {
            if (image == null) throw new ArgumentNullException("image");
            _images.Add(image);
        }

        public void RemoveImage(XImage image)
        {
            // XImage defines no Equals, so this removes a matching reference only.
            _images.Remove(image);
        }

        [JsonIgnore]
        public XImagesContainer Clone
        {
            get
            {
                // AddRange in the setter enumerates the Select, so each image is cloned once.
                return new XImagesContainer { ObjectType = this.ObjectType, ObjectId = this.ObjectId, Images = this.Images.Select(x => x.Clone) };
            }
        }
    }
}
