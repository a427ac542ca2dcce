/*
 * Wraps an ImageContainer holding a TikTok gift for the picker list. It exposes the gift's name,
 * cost, id and image with fallbacks when the container or its gift is null, plus an IsSelected
 * flag that raises change notification.
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.TikTokData;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data
{
    public class TikTokGiftWithImage : INotifyPropertyChanged, IGiftItem
    {
        private readonly ImageContainer tiktokDataContainer;
        private bool isSelected;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TikTokGiftWithImage(ImageContainer tiktokDataContainer)
        {
            this.tiktokDataContainer = tiktokDataContainer;
        }

        /// <summary>
        /// Falls back to Tools.Error and then to "" when the gift or its name is missing.
        /// </summary>
        public string DisplayedName => tiktokDataContainer?.gift?.name ?? Tools.Error ?? "";

        /// <summary>
        /// A missing gift shows as "&lt;cost label&gt;: -1" here, while Cost returns 0 for the same
        /// case.
        /// </summary>
        public string DisplayedCost => $"{Lang.Instance.TikTokPickerWindowCostText.Trans}: {tiktokDataContainer?.gift?.cost ?? -1}";

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaiseNotifyPropertyChanged();
                }
            }
        }

        public string Id => tiktokDataContainer?.gift?.id ?? "";

        public int Cost => tiktokDataContainer?.gift?.cost ?? 0;

        public BitmapImage Image => tiktokDataContainer?.image;

        public override string ToString()
        {
            var gift = tiktokDataContainer?.gift;
            if (gift == null)
                return "null_gift_object";

            // A gift named Rose with id 5 and cost 1 gives "gift_name=Rose, id=5, cost=1".
            return $"gift_name={gift.name}, id={gift.id}, cost={gift.cost}";
        }
    }
}
