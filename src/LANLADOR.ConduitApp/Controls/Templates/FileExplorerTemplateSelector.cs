/*
 * Picks the list template: item view models get ItemTemplate, and any other bound object,
 * including null, gets FolderTemplate.
 */
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls.Templates
{
    public class FileExplorerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ItemListViewItemViewModel)
                return ItemTemplate;
            else
                return FolderTemplate;
        }
    }
}
