/*
 * Picks the WPF data template for each recents detail row by its ItemType, looking up a keyed
 * resource from the container element. Items that are not RecentDetailsItemViewData, and types
 * with no matching case, get the "unknownViewTemplate" resource.
 */
using System;using System.ComponentModel;using System.Windows;using System.Windows.Controls;using RennoZa.Common.Recent.DataTypes;

namespace GarsaRo.Modules.Recents
{
    // DataTemplateSelector for the PhoneCalls
    public class RecentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches this element and its ancestors and throws if the key cannot be
            // found anywhere.
            var element = container as FrameworkElement;

            if (element != null && item != null && item is RecentDetailsItemViewData)
            {
                var recent= (RecentDetailsItemViewData)item;

                switch (recent.ItemType)
                {
                    case EnumRecentType.Call: return element.FindResource("callViewTemplate") as DataTemplate;
                    case EnumRecentType.Voicemail: return element.FindResource("voicemailViewTemplate") as DataTemplate;
                    case EnumRecentType.Message: return element.FindResource("messageViewTemplate") as DataTemplate;
                    case EnumRecentType.Attachment: return element.FindResource("attachmentViewTemplate") as DataTemplate;
                    case EnumRecentType.RecentInfo: return element.FindResource("infoViewTemplate") as DataTemplate;
                    case EnumRecentType.DateChange: return element.FindResource("dateViewTemplate") as DataTemplate;
                    // Name rows get a template here, but UpdateRecentData has no branch for them,
                    // so only the shared fields are set.
                    case EnumRecentType.Name: return element.FindResource("nameViewTemplate") as DataTemplate;
                    default: return element.FindResource("unknownViewTemplate") as DataTemplate;
                }
            }

            return element.FindResource("unknownViewTemplate") as DataTemplate;
        }

    }
}
