/*
 * Holds the groups for one import: category groups added by the caller plus a single default
 * group, and resolves an item's category string to one of them. SetDefaultGroup swaps the default
 * in place, and GetGroup needs a default to be set first. MapOutlookColorToColor turns an Outlook
 * category color index into a color value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        Group _defaultGroup;

        public Group DefaultGroup
        {
            get { return _defaultGroup; }
        }

        /// <summary>
        /// The previous default is removed before the new one is appended after the category
        /// groups, so the list holds one default at a time.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(_defaultGroup))
            {
                Remove(_defaultGroup);
            }

            _defaultGroup = defaultGroup;
            Add(_defaultGroup);
        }

        /// <summary>
        /// Only indices 0 through 25 are mapped. Any other value throws ArgumentOutOfRangeException
        /// naming the value.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0: return ColorHelper.RgbValuesToColor(225, 225, 225);
                case 1: return ColorHelper.RgbValuesToColor(82, 156, 255);
                case 2: return ColorHelper.RgbValuesToColor(255, 134, 134);
                case 3: return ColorHelper.RgbValuesToColor(189, 130, 255);
                case 4: return ColorHelper.RgbValuesToColor(254, 199, 35);
                case 5: return ColorHelper.RgbValuesToColor(83, 214, 126);
                case 6: return ColorHelper.RgbValuesToColor(255, 150, 39);
                case 7: return ColorHelper.RgbValuesToColor(34, 190, 218);
                case 8: return ColorHelper.RgbValuesToColor(161, 161, 161);
                case 9: return ColorHelper.RgbValuesToColor(169, 124, 224);
                case 10: return ColorHelper.RgbValuesToColor(116, 225, 36);
                case 11: return ColorHelper.RgbValuesToColor(37, 255, 93);
                case 12: return ColorHelper.RgbValuesToColor( 77, 155, 78);
                case 13: return ColorHelper.RgbValuesToColor(51, 51, 51);
                case 14: return ColorHelper.RgbValuesToColor(105, 105, 105);
                case 15: return ColorHelper.RgbValuesToColor(169, 169, 169);
                case 16: return ColorHelper.RgbValuesToColor(142, 117, 60);
                case 17: return ColorHelper.RgbValuesToColor(124, 88, 124);
                case 18: return ColorHelper.RgbValuesToColor(208, 180, 102);
                case 19: return ColorHelper.RgbValuesToColor(155, 196, 255);
                case 20: return ColorHelper.RgbValuesToColor(228, 228, 88);
                case 21: return ColorHelper.RgbValuesToColor(251, 172, 172);
                case 22: return ColorHelper.RgbValuesToColor(34, 134, 255);
                case 23: return ColorHelper.RgbValuesToColor(164, 96, 255);
                case 24: return ColorHelper.RgbValuesToColor(230, 230, 159);
                case 25: return ColorHelper.RgbValuesToColor(254, 214, 234);
                default:
                    throw new ArgumentOutOfRangeException("outlookColor", "Could not find known Outlook color: " + outlookColor + ".");
            }
        }

        /// <summary>
        /// Takes the first semicolon-separated category, trimmed, and returns the first group whose
        /// DisplayName matches exactly, case included. Example: "Work; Personal" looks up "Work".
        /// The default group is in the list too, so a category equal to its name returns it.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if(DefaultGroup == null)
            {
                // Reached when GetGroup is called before SetDefaultGroup.
                throw new Exception("Default group has not been set.");
            }

            if (string.IsNullOrEmpty(categories))
            {
                // Null or empty category text maps straight to the default group.
                return DefaultGroup;
            }
            var category = categories.Split(';').First().Trim();
            var result = this.FirstOrDefault(x => x.DisplayName == category);
            if(result == null)
            {
                result = DefaultGroup;
            }
            return result;
        }
    }
}
