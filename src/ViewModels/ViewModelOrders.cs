/*
 * Lists locally stored orders and the distinct Vguid strings found among them, and tracks the
 * order the user selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Models = LanvaTix.Models;

namespace LanvaTix.ViewModels
{
    public class ViewModelOrders : ViewModelBaseWithData
    {
        public ViewModelOrders(Data.DataLayer repo, INavigation mainPageNav)
            : base(repo, mainPageNav)
        {
        }

        /// <summary>
        /// Nothing is awaited, so the method runs synchronously; errors reach only ModelStatus. In
        /// both BuyGuideMode branches, an empty vGUID loads every order and rebuilds Vguids, while
        /// any other value filters by it and leaves Vguids as it was.
        /// </summary>
        private async void RefreshData(string vGUID = "")
        {

            try
            {
                if (BuyGuideMode)
                {
                    // A null vGUID does not equal string.Empty, so it takes the filtered path.
                    if (vGUID != string.Empty)
                    {
                        //Load the local orders from database filtered by selected Vguid
                        LocalOrders = DataSource.SQLDb.GetOrders(vGUID);
                    }

                    else
                    {
                        LocalOrders = DataSource.SQLDb.GetOrders("");
                        Vguids = LocalOrders.Select(s => s.VguidString).Distinct().ToList();
                    }
                }
                else
                {
                    if (vGUID != string.Empty)
                    {
                        //Load the local orders from database filtered by selected Vguid
                        LocalOrders = DataSource.SQLDb.GetOrders(vGUID);
                    }

                    else
                    {
                        LocalOrders = DataSource.SQLDb.GetOrders("");
                        Vguids = LocalOrders.Select(s => s.VguidString).Distinct().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                ModelStatus = "Error " + ex.Message;
            }

        }

        /// <summary>
        /// Plain auto-properties that raise no change notification when reassigned.
        /// </summary>
        public List<Models.Order> LocalOrders { get; set; }
        public List<string> Vguids { get; set; }

        Models.Order selectedItem;
        public Models.Order SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Reference comparison; notification is raised only for a different Order object.
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
    }
}
