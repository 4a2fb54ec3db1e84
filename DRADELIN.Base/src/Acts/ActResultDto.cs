/*
 * Holds the damages and photos produced by an act, serialized under the JSON names "damages" and
 * "photos". Both setters replace the contents of a fixed backing list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.AutoDamages;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.Acts
{
    public class ActResultDto
    {
        [JsonIgnore]
        private readonly List<AutoDamageDto> _damages = new List<AutoDamageDto>();

        [JsonProperty("damages")]
        public IEnumerable<AutoDamageDto> Damages
        {
            get => _damages;
            set
            {
                // The input is copied before Clear, so assigning the property its own current list
                // keeps the items. A null input leaves the list empty.
                var damages = value?.ToList() ?? new List<AutoDamageDto>();
                _damages.Clear();
                _damages.AddRange(damages);
            }
        }

        [JsonIgnore]
        private readonly List<XImage> _images = new List<XImage>();

        [JsonProperty("photos")]
        public IEnumerable<XImage> Images
        {
            get => _images;
            set
            {
                // Same snapshot-then-replace as Damages; a null input clears the photos.
                var images = value?.ToList() ?? new List<XImage>();
                _images.Clear();
                _images.AddRange(images);
            }
        }
    }
}
