/*
 * Fills the panel with one OrderControl for each order in the tree of locations, places, devices
 * and orders. The cards are sorted by upload time, earliest first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using TELIDUploadCloud_WPF.Helpers;

namespace TELIDUploadCloud_WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for OrderPanel.xaml
    /// </summary>
    public partial class OrderPanel : UserControl
    {
        #region CONSTRUCTORS

        public OrderPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region PUBLIC

        /// <summary>
        /// AddOrders calls this first, so each call replaces the shown orders instead of adding to
        /// them.
        /// </summary>
        public void ClearOrders()
        {
            rootPanel.Children.Clear();
        }

        public void AddOrders(List<Location> currentStructure)
        {
            ClearOrders();

            // Cards are gathered here and sorted before any of them goes into the panel.
            List<OrderControl> tmpOrderControls = new List<OrderControl>();

            foreach (var location in currentStructure)
            {
                foreach (var place in location.places)
                {
                    foreach (var device in place.devices)
                    {
                        foreach (var order in device.orders)
                        {
                            // uploadTime is in milliseconds since 1970. Dividing by 1000 drops the
                            // fraction, so 12345678 ms becomes 12345 s, which is then turned into
                            // local time. The device name comes from the enclosing device, and
                            // Remarks is left unset.
                            tmpOrderControls.Add(new OrderControl{ OrderName = order.name, Inspector = order.inspector, DeviceName = device.name, UploadTime = caltatra.DevTools.Converter.UNIXTime.UnixTimeToDateTime((uint)(order.uploadTime / 1000)).ToLocalTime()});
                        }
                    }
                }
            }

            // Ascending order, so the oldest upload comes first.
            tmpOrderControls.Sort((x,y)=> x.UploadTime.CompareTo(y.UploadTime));
            foreach(var orderControl in tmpOrderControls)
            {
                rootPanel.Children.Add(orderControl);
            }
        }

        #endregion
    }
}
