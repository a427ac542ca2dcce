/*
 * Wraps a gift entry and its image as a picker item. Name, cost, id and image are read from the
 * container on every access rather than copied. When the container or the gift is null, the name
 * falls back to the error text or an empty string, the cost to -1 and the image to null. Count
 * starts at 1 and goes into the result record with the type "gift".
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data
{
    public class TikTokGiftWithImage : IItemWithImage<SelectedTriggerResult>
    {
        private readonly string infoPrefix;
        private readonly ImageContainer tiktokDataContainer;

        public int Count { get; set; } = 1;

        public TikTokGiftWithImage(ImageContainer tiktokDataContainer, string infoPrefix = null)
        {
            this.tiktokDataContainer = tiktokDataContainer;
            this.infoPrefix = infoPrefix;
        }

        public string DisplayedName
        {
            get
            {
                return tiktokDataContainer?.gift?.name ?? Tools.Error ?? "";
            }
        }

        public bool IsEditable { get; set; }
        /// <summary>
        /// Unlike the trigger item, this is a plain auto-property that raises no notification, so
        /// changing it does not refresh a bound view.
        /// </summary>
        public bool EnableEditMode { get; set; }

        public string DisplayedInfo
        {
            get
            {
                // With the prefix "Cost" and a cost of 42 the text is "Cost: 42"; with no prefix
                // it is "42"; with no gift it is "-1".
                return $"{(infoPrefix != null ? $"{infoPrefix}: " : "")}{tiktokDataContainer?.gift?.cost ?? -1}";
            }
        }

        /// <summary>
        /// DisplayedInfo always contains at least the cost digits, so it is never empty and this
        /// property is true for every item.
        /// </summary>
        public bool HasDisplayedInfo => !string.IsNullOrEmpty(DisplayedInfo) || IsEditable;

        public BitmapImage Image
        {
            get
            {
                return tiktokDataContainer?.image;
            }
        }

        public SelectedTriggerResult ConvertToResult()
        {
            return new SelectedTriggerResult()
            {
                id = tiktokDataContainer?.gift?.id,
                type = "gift",
                count = Count
            };
        }

        public override string ToString()
        {
            var gift = tiktokDataContainer?.gift;
            return gift == null ? "null_object" : $"name={gift.name}, id={gift.id}, cost={gift.cost}";
        }
    }
}
