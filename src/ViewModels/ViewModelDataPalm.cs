/*
 * Lists and deletes PALM sessions and their items kept in local storage. The constructor loads the
 * session list. Choosing SelectedPalmSession loads that session's items and updates its scan
 * tallies, while a null selection loads every local item. Deletes go through
 * DataSource.DeleteLocalPalmSessionIncludeItems by group, vendor guid and id, and the bulk deletes
 * then reload the session list. Days sets the age cutoff for DeleteOldPalmSessions, and
 * DeleteAllPalmSessions sets it to zero.
 */
using LanvaTix.Data;
using LanvaTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelDataPalm : ViewModelBaseWithData
    {

  
        /// <summary>
        /// Age cutoff in days for DeleteOldPalmSessions; negative values are rejected there.
        /// </summary>
        public int Days { get; set; } = 60;

        public ViewModelDataPalm(DataLayer repo, INavigation mainPageNav):base(repo, mainPageNav)
        {
           RefreshPalmSessions();
        }

  
        public bool NetworkIsAvailable
        {
            get
            {
                return DataSource.NetworkIsAvailable;
            }
        }

        /// <summary>
        /// The meta data of locally stored PALM sessions
        /// </summary>
        private List<PalmSession>? localPalmSessions;
        public List<PalmSession>? LocalPalmSessions
        {
            get { return localPalmSessions; }
            set
            {
                localPalmSessions = value;
                OnPropertyChanged(nameof(LocalPalmSessions));
            }
        }

        /// <summary>
        /// Nothing here is awaited, so the reload finishes before the call returns; errors only set
        /// ModelStatus.
        /// </summary>
        private async void RefreshPalmSessions()
        {
            try
            {
                LocalPalmSessions = DataSource.LocalPalmSessions();
            }
            catch (Exception ex)
            {
                ModelStatus = "Error " + ex.Message;
            }
        }

        /// <summary>
        /// The metadata for the PALM session n local storage
        /// </summary>
        private PalmSession? selectedPalmSession;
        public PalmSession? SelectedPalmSession
        {
            get { return selectedPalmSession; }
            set
            {
                if (selectedPalmSession != value) //prevent infinite loop
                {
                    // Items are reloaded before the change notification, so anything reacting to
                    // the new selection already sees its items.
                    selectedPalmSession = value;
                    RefreshPalmItems(); //! but don't refresh the sessions again
                    OnPropertyChanged(nameof(SelectedPalmSession));
                }
            }
        }

        public PalmItem? SelectedPalmItem { get; set; }

        /// <summary>
        /// The PALM items in local storage
        /// </summary>
        private List<PalmItem>? localPalmItems;
        public List<PalmItem>? LocalPalmItems
        {
            get { return localPalmItems; }
            set
            {
                localPalmItems = value;
                OnPropertyChanged(nameof(LocalPalmItems));
            }
        }

        /// <summary>
        /// Refreshes the same session to update scan status
        /// Or refreshes all items if selectedPalmSession is null
        /// </summary>
        private void RefreshPalmItems()
        {
            try
            {
                // Cleared first, so a failed load leaves no list rather than the previous
                // session's items.
                LocalPalmItems = null;
                if (selectedPalmSession != null)
                {
                    LocalPalmItems = GetLocalPalmItems(selectedPalmSession.PalmID);
                    // Writes the tallies back into the selected session object. For example, 12
                    // items with 9 scanned gives "Scanned 9 of 12 items in Group " followed by its
                    // GroupID.
                    SelectedPalmSession.ItemsCount = LocalPalmItems.Count;
                    SelectedPalmSession.ItemsScanned = LocalPalmItems.Where(w => w.Scanned).Count();
                    ModelStatus = $"Scanned {SelectedPalmSession.ItemsScanned} of {LocalPalmItems.Count} items in Group {selectedPalmSession.GroupID}";
                }
                else
                { //select everything
                    LocalPalmItems = DataSource.AllLocalPalmItems();
                    ModelStatus = $"{LocalPalmItems.Count} Order Items in total.";
                }
                OnPropertyChanged(nameof(RefreshPalmItems));
            }
            catch (Exception ex)
            {
                ModelStatus = ("PalmItems:" + ex.Message);
            }
        }

        public List<PalmItem>? GetLocalPalmItems(int palmId)
        {
           return DataSource.LocalPalmItems(palmId);
        }

        /// <summary>
        /// Returns false when nothing is selected or the delete fails. The selection itself is not
        /// cleared.
        /// </summary>
        public bool DeleteCurrentPalmSession()
        {
            if (selectedPalmSession != null)
            {
                string groupId = selectedPalmSession.GroupID;
                string vendorGuid = selectedPalmSession.VendorGuid;
                int palmId = selectedPalmSession.PalmID;
                if (DataSource.DeleteLocalPalmSessionIncludeItems(groupId, vendorGuid, palmId))
                {
                    RefreshPalmSessions();
                    ModelStatus = $"Deleted Locally Saved Items in {groupId} : {palmId}";
                    return true;
                }
            }
            return false;
        }
        public bool DeletePalmSession(PalmSession session) 
        {
            if (session == null) throw new Exception("Cannot delete null session");
            return DataSource.DeleteLocalPalmSessionIncludeItems(session.GroupID, session.VendorGuid, session.PalmID);
        }
        public bool DeleteAllPalmSessions()
        {
            Days = 0;
            return DeleteOldPalmSessions();
        }
         /// <summary>
         /// Deletes sessions stamped earlier than Days before now. Days 60 removes sessions more
         /// than 60 days old, and Days 0 removes everything stamped before this moment. The message
         /// counts only deletes that succeeded; with no loaded list it reads just "Deleted ". The
         /// session list is reloaded in finally, even after an error.
         /// </summary>
         public bool DeleteOldPalmSessions()
        {
            try
            {
                if (Days < 0) throw new Exception("Days Old value must be 0 or greater");

                ModelStatus = "Deleted " +
                        localPalmSessions
                            ?.Where(w => w.TimeStamp < DateTime.Now.AddDays(-Days))
                            .Sum(s => DeletePalmSession(s) ? 1 : 0);
                return true;
            }
            catch (Exception ex)
            {
                ModelStatus =  "Error:" + ex.Message;
                return false;
            }
            finally
            {
                RefreshPalmSessions();
            }
           
        }
        public void ShowAllPalmItems()
        {
            // Setting null when the selection is already null fires no setter logic, so the
            // refresh is called here. Otherwise the setter does the refresh.
            if (selectedPalmSession == null) RefreshPalmItems();
            SelectedPalmSession = null;
        }
    }
}
