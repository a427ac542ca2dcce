/*
 * Pairs a gift record with its loaded bitmap and a deprecation flag.
 */
using InteractiveGameClientWPF.Service.TikTokData;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Service.TikTokGifts.Data
{
    public class ImageContainer
    {
        public Gift gift;
        public BitmapImage image;
        public bool isDeprecated;
    }
}
