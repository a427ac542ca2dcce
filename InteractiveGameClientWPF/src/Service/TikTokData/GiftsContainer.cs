/*
 * Holds a list of gifts together with an integer version number.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service.TikTokData
{
    public class GiftsContainer
    {
        public List<Gift> gifts;
        public int version;
    }
}
