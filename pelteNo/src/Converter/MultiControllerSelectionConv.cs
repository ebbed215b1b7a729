/*
 * This multi-value converter decides whether an element tied to one controller item is shown, by
 * checking whether that item sits at the list's selected index. It reads the selected index from
 * values[0], the list from values[1] and the item from values[2]. The list may be a
 * ListCollectionView or an ObservableCollection of VPNController. It walks the list counting
 * positions. With the parameter "AutomationIsSelected" it returns the strings "Selected" or
 * "NotSelected" in place of a Visibility.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using pelteNo.Utility;
using System.Windows.Controls;

namespace pelteNo.Converter
{
    class MultiControllerSelectionConv : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListCollectionView grpView = null;
            ObservableCollection<VPNController> controllerList = null;

            // values[1] is tried first as a ListCollectionView, then as
            // ObservableCollection<VPNController>. If it is neither, the result is Hidden, unlike
            // the Collapsed returned for the other not-selected cases, so the element keeps its
            // layout space.
            grpView = values[1] as ListCollectionView;
            if (grpView == null)
            {
                controllerList = values[1] as ObservableCollection<VPNController>;
                if (controllerList == null)
                {
                    if (parameter != null && parameter.ToString() == "AutomationIsSelected") { return "NotSelected"; }
                    return Visibility.Hidden;
                }
            }
            try
            {
                // if selected index is -1, hide the combo box, this will happen
                // when the connect is visible and user clicks on connect
                if ((int)values[0] == -1)
                {
                    if (parameter != null && parameter.ToString() == "AutomationIsSelected") { return "NotSelected"; }
                    return Visibility.Collapsed;
                }

                // The counter i moves up once per enumerated item and is matched against the
                // selected index. Example: list A, B, C with selected index 1 and item B gives
                // Visible at i = 1, while item C gives Collapsed.
                int selectedIndex = (int)values[0];
                int i = 0;
                if (grpView != null)
                {
                    foreach (object item in grpView)
                    {
                        // The == here compares object references, so an equal but distinct
                        // instance never matches.
                        if (item == values[2] && i == selectedIndex)
                        {
                            if (parameter != null && parameter.ToString() == "AutomationIsSelected") { return "Selected"; }
                            return Visibility.Visible;
                        }
                        i++;
                    }
                }
                else if (controllerList != null)
                {
                    foreach (VPNController item in controllerList)
                    {
                        if (item == values[2] && i == selectedIndex)
                        {
                            if (parameter != null && parameter.ToString() == "AutomationIsSelected") { return "Selected"; }
                            return Visibility.Visible;
                        }
                        i++;
                    }
                }
                if (parameter != null && parameter.ToString() == "AutomationIsSelected") { return "NotSelected"; }
                return Visibility.Collapsed;
            }
            catch (Exception)
            {
                // Any exception inside the try, such as values[0] not being a boxed int, returns
                // null in place of a visibility or string.
                return null;
            }

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
