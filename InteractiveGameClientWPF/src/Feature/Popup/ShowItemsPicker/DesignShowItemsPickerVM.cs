/*
 * Builds fixed sample data that exposes the same bindable properties as the picker's view model.
 * The sample holds four trigger items followed by sixteen gift items, and three of the gifts are
 * preselected. Titles and button labels are literal strings instead of translated texts.
 */
using InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker
{
    public class DesignShowItemsPickerVM
    {
        public DesignShowItemsPickerVM()
        {
            SelectedItems = new List<IItemWithImage<SelectedTriggerResult>>();

            var data = new IItemWithImage<SelectedTriggerResult>[20];
            for (int i = 0; i < 4; i++)
            {
                data[i] = new TikTokTriggerWithImage($"type{i}", "type_long_long_long" + i, null);
            }
            // Only the fourth trigger is editable, with a count of 25, so it displays as "25
            // type_long_long_long3".
            data[3].IsEditable = true;
            data[3].Count = 25;

            for (int i = 4; i < data.Length; i++)
            {
                data[i] = new TikTokGiftWithImage(new ImageContainer()
                {
                    gift = new Service.TikTokData.Gift()
                    {
                        name = (i % 2 == 0 ? $"longlonglonglonggift_name_{i}" : $"gift_name_{i}"),
                        cost = 42
                    }
                });
                // Indices 4, 5 and 6 are preselected, which are the first three gifts.
                if(i < 7)
                {
                    SelectedItems.Add(data[i]);
                }
            }
            Items = data;
        }

        public string PopupTitle => "test";
        public string SaveBtnText => "Save";
        public string CancelBtnText => "Cancel";
        public string SelectedItemsText => "Selected items:";

        public List<IItemWithImage<SelectedTriggerResult>> SelectedItems { get; set; }
        public IItemWithImage<SelectedTriggerResult>[] Items { get; set; }
    }
}
