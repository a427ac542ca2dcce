/*
 * Groups a list of event configuration items under a display text and a flag recording whether the
 * group is collapsed.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature.EventsConfig
{
    public class CategoryItem
    {
        public List<EventConfigItem> Events { get; set; }
        public bool IsCollapsed { get; set; }
        public string Text { get; set; } = "test category name";
    }
}
