using System.Collections.Generic;
using AlnoZa.Presets;

namespace AlnoZa.Controls
{
    /// <summary>One row of a custom list item: the text it shows.</summary>
    public class CustomListItemRow
    {
        public string Text { get; set; }
    }

    /// <summary>A list item made of rows; Tag keeps the object the item stands for.</summary>
    public class CustomListItem<T> : List<T>
    {
        public object Tag { get; set; }
    }

    /// <summary>A combo box entry that shows its text and keeps its item.</summary>
    public class ComboBoxItem<T>
    {
        public ComboBoxItem(T item, string text)
        {
            Item = item;
            Text = text;
        }

        public T Item { get; private set; }
        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class GuiLib
    {
        /// <summary>One item a preset, its first row showing the preset's name.</summary>
        public static IList<CustomListItem<CustomListItemRow>> CreateCustomItemsList(IEnumerable<Preset> presets)
        {
            var items = new List<CustomListItem<CustomListItemRow>>();
            foreach (var preset in presets)
            {
                var item = new CustomListItem<CustomListItemRow>();
                item.Add(new CustomListItemRow { Text = preset.Name });
                item.Tag = preset;
                items.Add(item);
            }
            return items;
        }
    }
}
