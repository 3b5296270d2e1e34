/*
 * Builds image metadata records in two ways: from a JSON object, where missing values become empty
 * strings, zero or one, or from an advertisement, which gets fixed 300 by 250 dimensions and the
 * sponsor's name as its title. Ratio is computed from whichever Width and Height were set.
 */
using System;
using System.Json; 

namespace TALDANIA
{
    public class Asset
    {
        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public String FileType { get; set; }
        public String Caption { get; set; }
        public String Copyright { get; set; }
        public String Provider { get; set; }
        public String Title { get; set; }
		public String Src { get; set; }
        public float Ratio {
            // Float division, so a 300 by 250 ad gives 1.2; a zero Height yields infinity or NaN
            // instead of throwing.
            get { return (float)Width / Height; }
        }

        public static Asset FromJson(JsonObject image) {
            // Width and Height fall back to 1, not 0, so an image without dimensions gets a Ratio
            // of 1 and no division by zero.
            Asset result = new Asset {
                Id = JsonHelper.ValueForKey(image, "id") ?? 0, 
                FileType = JsonHelper.ValueForKey(image, "file_type") ?? "",
                Caption = JsonHelper.ValueForKey(image, "caption") ?? "",
                Copyright = JsonHelper.ValueForKey(image, "copyright") ?? "",
                Provider = JsonHelper.ValueForKey(image, "provider") ?? "",
                Title = JsonHelper.ValueForKey(image, "title") ?? "",
                Width = JsonHelper.ValueForKey(image, "width") ?? 1, 
                Height = JsonHelper.ValueForKey(image, "height") ?? 1,
                Src = JsonHelper.ValueForKey(image, "src") ?? ""
            };
            return result;
        }

        public static Asset FromAd(Ad ad) {
            Asset result = new Asset {
                Id = 0,
                FileType = "image",
                Caption = "advertisement",
                Copyright = "",
                Provider = "",
                Title = ad.SponsorName,
                Width = 300,
                Height = 250,
                Src = ad.ImageUrl
            };
            return result;
        }
    }
}
