// Replacement for the branding service's client (Dracoon.Instabrand): the branding is read from the
// "Branding" part of the store's settings.json (Store.cs) for the server host; images are blank
// placeholders.
using System;
using System.Drawing;
using System.Net;
using Dracoon.Sdk;

namespace Dracoon.Instabrand.Interfaces
{
    /// <summary>The branding client logs through the same calls as the SDK.</summary>
    public interface ILog : Dracoon.Sdk.ILog { }
}

namespace Dracoon.Instabrand.Model
{
    public class BrandingInfo
    {
        public DateTime ChangedAt { get; set; }
    }

    public class BrandingColor
    {
        public enum BrandingColorType { MAIN }
        public enum BrandingColorDetailType { COLOR }
    }

    public class BrandingColors
    {
        private readonly Color main;

        internal BrandingColors(Color main)
        {
            this.main = main;
        }

        /// <summary>
        /// Both arguments are ignored: every type and detail gives the one main color from
        /// settings, where the library picks the color by type and detail.
        /// </summary>
        public Color GetColorByType(BrandingColor.BrandingColorType type, BrandingColor.BrandingColorDetailType detailType) => main;
    }

    public class BrandingImage
    {
        public enum BrandingImageType { INGREDIENT_LOGO, SQUARED_LOGO }
        public enum BrandingImageSize { MEDIUM }

        public Image Image { get; internal set; }
    }

    public class BrandingImages
    {
        /// <summary>
        /// Nothing is fetched and the size is ignored: a blank bitmap comes back, 64 by 64 for the
        /// squared logo and 128 by 64 otherwise, where the library downloads the image.
        /// </summary>
        public BrandingImage DownloadImageByType(BrandingImage.BrandingImageType type, BrandingImage.BrandingImageSize size) =>
            new BrandingImage { Image = new Bitmap(type == BrandingImage.BrandingImageType.SQUARED_LOGO ? 64 : 128, 64) };
    }

    public class Branding
    {
        public DateTime ChangedAt { get; set; }
        public string ProductName { get; set; }
        public string SupportUrl { get; set; }
        public string ImprintUrl { get; set; }
        public string PrivacyUrl { get; set; }
        public BrandingColors Colors { get; internal set; }
        public BrandingImages Images { get; internal set; }
    }
}

namespace Dracoon.Instabrand
{
    using Dracoon.Instabrand.Model;

    public class InstabrandHttpConfig
    {
        public InstabrandHttpConfig(bool retryEnabled, int connectionTimeout, int readWriteTimeout, IWebProxy webProxy, string userAgent) { }
    }

    public class InstabrandClient
    {
        public InstabrandClient(Uri serverUri, Interfaces.ILog logger, InstabrandHttpConfig httpConfig)
        {
            if (serverUri == null || !serverUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The server URI must be absolute.", nameof(serverUri));
            }
            ServerUri = serverUri;
            Public = new InstabrandPublic(new Store(serverUri));
        }

        public Uri ServerUri { get; }
        public InstabrandPublic Public { get; }
    }

    public class InstabrandPublic
    {
        private readonly Store store;

        internal InstabrandPublic(Store store)
        {
            this.store = store;
        }

        public BrandingInfo GetBrandingInfo() => new BrandingInfo { ChangedAt = store.Settings.Branding.ChangedAt };

        public Branding GetBranding()
        {
            StoreBranding branding = store.Settings.Branding;
            return new Branding
            {
                ChangedAt = branding.ChangedAt,
                ProductName = branding.ProductName,
                SupportUrl = branding.SupportUrl,
                ImprintUrl = branding.ImprintUrl,
                PrivacyUrl = branding.PrivacyUrl,
                Colors = new BrandingColors(Color.FromArgb(Convert.ToInt32(branding.MainColor.TrimStart('#'), 16))),
                Images = new BrandingImages()
            };
        }
    }
}
