/*
 * Coordinates the item, label and link repositories to build Pricer items from inventory items and
 * to link label barcodes to items. CreateLink checks the barcode against the configured prefixes
 * and looks up the label through ExistingLabel. It refuses if the label already has a link,
 * otherwise posts a new label carrying one link and, if asked, polls the label job until it
 * finishes. Progress and errors go to the DataLayer log through UpdateStatus. The link methods
 * catch their own exceptions and return null, so callers see failure only as a null result.
 */
using System;
using System.Collections.Generic;
using LanvaTix.Models;
using LanvaTix.Models.Pricer;
using System.Security.Cryptography;
using static Xamarin.Essentials.Permissions;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.CommunityToolkit.Effects;
using Plugin.CurrentActivity;
using System.Net.Http;
using System.Linq;
using System.Dynamic;

namespace LanvaTix.Data
{
    public class PricerManager
    {

        /// <summary>
        /// These are set only by the constructor, which rejects null for each of them; the null!
        /// initializers never survive construction. itemRepo can later be replaced through the
        /// Items setter.
        /// </summary>
        IPricerRepo<Item> itemRepo = null!;
        IPricerRepo<Link> linkRepo = null!;
        IPricerRepo<Label> labelRepo = null!;
        DataLayer dataSource = null!;
        PricerWebSettings pricerWebSettings = null!;

        public bool WaitForUnlink = false;


        public PricerManager(DataLayer datasource, IPricerRepo<Item> itemRepo,
                             IPricerRepo<Label> labelRepo, IPricerRepo<Link> linkRepo, PricerWebSettings pricerSettings)
        {
            this.itemRepo = itemRepo ?? throw new ArgumentNullException(nameof(itemRepo));
            this.labelRepo = labelRepo ?? throw new ArgumentNullException(nameof(labelRepo));
            this.linkRepo = linkRepo ?? throw new ArgumentNullException(nameof(linkRepo));
            this.dataSource = datasource ?? throw new ArgumentNullException(nameof(dataSource));
            this.pricerWebSettings = pricerSettings ?? throw new ArgumentNullException(nameof(pricerSettings));
        }

        public IPricerRepo<Item> Items { get => itemRepo; set => itemRepo = value; }

        public IPricerRepo<Link> Links
        {
            get => linkRepo;
        }
        public IPricerRepo<Label> Labels
        {
            get => labelRepo;
        }


        /// <summary>
        /// Copies inventory fields onto a new Pricer item and marks LastAction as "Created". Only
        /// the first barcode becomes Primary_UPC, and a null barcode Data becomes "".
        /// </summary>
        public Item CreatePricerItemFromInventoryItem(InventoryItemPlus invItem)
        {
            if (invItem == null)
            {
                throw new ArgumentNullException(nameof(invItem));
            }
            var pricerItem = new LanvaTix.Models.Pricer.Item
            {
                ItemId = invItem.ItemNumber,
                ItemName = invItem.Description1,
                ItemName2 = invItem.Description2,
                Unit = invItem.Unit,
                Price = invItem.Price,
                PromoPrice = invItem.PromoPrice,
                OnPromo = invItem.PromoInEffect,
                LastAction = "Created",

            };
            // ?. followed by > 0 is false when Barcodes is null. With no barcodes, Primary_UPC
            // stays unset.
            if (invItem.Barcodes?.Count > 0)
            {
                var barcode = invItem.Barcodes![0].Data ?? "";
                pricerItem.Primary_UPC = barcode;
            }

            return pricerItem;
        }


        public Label CreatePricerLabelFromBarcode(string barcode)
        {
            return new Label(barcode);
        }

        public async Task<List<Link>> LinksForLabelBarcode(string eslBarcode)
        {
            // Exceptions from Labels.Get are not caught here and reach the caller.
            var existLabel = await this.Labels.Get(eslBarcode, "L");
            // The result is never null: a missing label, or a label with null or empty Links, both
            // give an empty list.
            if (existLabel != null && existLabel.Links != null && existLabel.Links.Count > 0)
            {
                return existLabel.Links;
            }
            return new List<Link>();
        }

        public bool ItemNumberIsLinkedToLabel(string itemNumber, Label eLabel)
        {
            if (string.IsNullOrEmpty(itemNumber))
            {
                throw new ArgumentException($"'{nameof(itemNumber)}' cannot be null or empty.", nameof(itemNumber));
            }

            if (eLabel == null)
            {
                throw new ArgumentNullException(nameof(eLabel));
            }

            // A label counts as linked if any of its links has this ItemId, compared ignoring case
            // under the current culture.
            return eLabel.Links.Any(a => a.ItemId.Equals(itemNumber, StringComparison.CurrentCultureIgnoreCase));

        }
        /// <summary>
        /// Attempts to link the barcode to the item create label if not exists.
        /// </summary>
        /// <param name="item">Item returned from the pricer web api</param>
        /// <param name="barcode">Label barcode returned from the pricer web api</param>
        /// <returns>Returns linked label or throws error if unable to link</returns>
        public async Task<Link?> CreateLink(Item item, string barcode, bool waitForResult = true)
        {
            // Everything, argument checks included, runs inside this try. Any exception is logged
            // through UpdateStatus, and the method then returns null.
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                if (string.IsNullOrEmpty(barcode))
                {
                    throw new ArgumentException($"'{nameof(barcode)}' cannot be null or empty.", nameof(barcode));
                }

                // The prefix is checked before any web call, so a barcode with the wrong prefix
                // never reaches the label lookup.
                if (BarcodePrefixIsOK(barcode) == false)
                {
                    throw new Exception($"'{barcode}' must start with {pricerWebSettings.LabelPrefixes}");
                }


                UpdateStatus($"Link {barcode} to item {item.ItemId} {item.ItemName}");

                // ##1 If label does not exist to create it for link to item.
                // if it does exist and has different itemid then throw exception (not allowed to change links here).

                //Check if the label is free.
                UpdateStatus($"Check to make sure label {barcode} is not assigned to another item");
                Label? labelToLink = null;
                // ExistingLabel returns null both when the label is missing and when the lookup
                // throws, so both cases are treated as a free label.
                var existingLabel = await ExistingLabel(barcode);
                // Only FirstLink is inspected. A label that exists but has no first link passes
                // this check, and a brand-new Label object is then posted in its place; nothing is
                // copied from the existing one.
                if (existingLabel != null && existingLabel.FirstLink != null)
                {
                    if (existingLabel.FirstLink.ItemId == item.ItemId)
                    {
                        throw new Exception($"Label {barcode} is already linked to this item");
                    }
                    else
                    {
                        throw new Exception($"Label {barcode} is already linked to another" + 
                            $" item! Id:'{existingLabel.FirstLink.ItemId}'");
                    }
                }
                labelToLink = new Label(barcode);
                UpdateStatus($"Label {barcode} is available for assigment.");

                //Make a new link for the  new label.
                var newLink = new Link(barcode, item.ItemId);

                labelToLink.Links = new List<Link> { newLink };

                //now the label is all set to be linked to the item, make a web call to create/update it.
                UpdateStatus($"Linking {barcode} to {item.ItemId}.");
                // The empty id makes this an add/update of the whole label. The returned int is
                // the job id that gets polled below.
                var labelResultId = await Labels.AddUpdate(labelToLink, "");
                if (waitForResult == true)
                {
                    // A job id of 0 throws inside WaitForPricerLabelResult before any polling. A
                    // job that ends in a status other than COMPLETED returns false and is turned
                    // into an exception here.
                    if (await WaitForPricerLabelResult(labelResultId) == false)
                    {
                        throw new Exception($"Label job {labelResultId} did not complete for label {barcode}");
                    }
                }
               
                // With waitForResult false, this positive-id check is the only test of success,
                // and the link is returned before the job has finished.
                if (labelResultId > 0)
                {
                    UpdateStatus($"Label {barcode} is now linked to {item.ItemId}.");
                    return newLink;
                }
                else
                {
                    throw new Exception($"Did not link label {barcode} to item {item.ItemId}");
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Error:" + ex.Message + " " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Polls GetResult until the job status leaves "" or IN_PROGRESS. The first wait is 100 ms
        /// and every later wait is 500 ms, so over the 30-second limit roughly 60 polls happen,
        /// plus time spent in calls. Once the limit passes, it throws instead of returning false.
        /// </summary>
        private async Task<bool> WaitForPricerResult<TResult>(int resultId, string endpoint,string resourceType) where TResult : class
        {
            //wait for the label add to complete. check until 'COMPLETE'

            var TIMEOUTSECS = 30;
            var WAITTHISLONG = 100;
            var timeoutAt = DateTime.Now.AddSeconds(TIMEOUTSECS);
            var waitFor = WAITTHISLONG;
            var resultStatus = "";
            // Any status other than empty or IN_PROGRESS ends the loop; only 'COMPLETED' returns
            // true, so a failed job status returns false.
            while (resultStatus == "" || resultStatus == "IN_PROGRESS")
            {
                System.Threading.Thread.Sleep(waitFor);
                // The deadline is checked after each sleep and before the request, so a poll never
                // starts after the 30 seconds are up.
                if (DateTime.Now > timeoutAt)
                {
                    throw new Exception($"Timeout waiting for {resourceType} result {resultId}");
                }
                TResult? addResult = await GetResult<TResult>(resultId, endpoint: endpoint);
                // A null result leaves the status unchanged, so the loop keeps polling. A TResult
                // other than the two handled types also leaves the status at "" until the timeout.
                if (addResult != null)
                {
                    if (addResult is Items_Result i)
                    {
                        resultStatus = i.status;
                    }
                    else if (addResult is Labels_Result l)
                    {
                        resultStatus = l.status;
                    }
                    UpdateStatus($"Got result {resultId} : {resultStatus}");
                }
                // From the second pass on, the wait is 5 × 100 = 500 ms.
                waitFor = WAITTHISLONG * 5;
            }
            return resultStatus == "COMPLETED";
        }

        /// <summary>
        /// Always goes through the item repository, even for label results. The endpoint string is
        /// what separates items-result from labels-result.
        /// </summary>
        public async Task<T?> GetResult<T>(int id, string endpoint)
        {
            return await this.itemRepo.GetResult<T>(id, endpoint);
        }
        private async Task<bool> WaitForPricerItemResult(int resultId)
        {
            // Only 0 is caught here. A negative id passes this check but is rejected by the
            // repository's GetResult, which requires a value above 0.
            if (resultId == 0)
            {
                throw new Exception($"Did not add/update item. ResultId=0.");
            }
            return await WaitForPricerResult<Items_Result>(resultId, endpoint:"items-result", resourceType: "items");
        }
        private async Task<bool> WaitForPricerLabelResult(int resultId)
        {
            // Only 0 is caught here. A negative id passes this check but is rejected by the
            // repository's GetResult, which requires a value above 0.
            if (resultId == 0)
            {
                throw new Exception($"Did not add/update label. ResultId=0.");
            }
            return await WaitForPricerResult<Labels_Result>(resultId, endpoint: "labels-result", resourceType: "label");
        }
        /// <summary>
        /// Checks the barcode first, then fetches the label with projection "L". A Get that returns
        /// null also gives null, but without the "free" status message.
        /// </summary>
        public async Task<Label?> ExistingLabel(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                throw new ArgumentException($"LabelisUnlinked:'{nameof(barcode)}' cannot be null or empty.", nameof(barcode));
            }
            if (BarcodePrefixIsOK(barcode) == false)
            {
                throw new Exception($"LabelisUnlinked:'{barcode}' must start with {pricerWebSettings.LabelPrefixes}");
            }

            Label? retLabel = null;


            try
            {
                var eLabel = await this.labelRepo.Get(barcode, "L");
                retLabel = eLabel;
            }
            catch (Exception _)
            {
                UpdateStatus($"Label {barcode} is free to be assigned to an item");
                return null;
            }
            return retLabel;
        }

        /// <summary>
        /// Posts a label with one link straight away: there is no existence check and no polling.
        /// On a positive result it returns the local Label object, not one read back from the
        /// server. Errors are logged and give null.
        /// </summary>
        public async Task<Label?> CreateLinkOld(Item item, string barcode)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                if (string.IsNullOrEmpty(barcode))
                {
                    throw new ArgumentException($"'{nameof(barcode)}' cannot be null or empty.", nameof(barcode));
                }

                if (BarcodePrefixIsOK(barcode) == false)
                {
                    throw new Exception($"'{barcode}' must start with {pricerWebSettings.LabelPrefixes}");
                }


                UpdateStatus($"Link {barcode} to item {item.ItemId} {item.ItemName}");

                Label? labelToLink = new Label(barcode)
                {
                    Links = new List<Link>
                    {
                       new Link(barcode, item.ItemId)
                    }
                };

                UpdateStatus($"Attempt to create Label {barcode} linked to {item.ItemId}.");
                var res = await Labels.AddUpdate(labelToLink, "");
                if (res > 0)
                {
                    UpdateStatus($"Label {barcode} is now linked to {item.ItemId}.");
                    return labelToLink;
                }
                else
                {
                    UpdateStatus($"Failed to create Label {barcode} linked to {item.ItemId}.");
                    throw new Exception($"Did not link label {barcode} to item {item.ItemId}");
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Error:" + ex.Message + " " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// LabelPrefixes is a comma-separated list, and empty entries are dropped. Entries are
        /// compared as written, without trimming, using a case-insensitive StartsWith. Example:
        /// with "51,52", the barcode "52ab" matches on the second entry. An empty list rejects
        /// every barcode.
        /// </summary>
        public bool BarcodePrefixIsOK(string barcode)
        {
            var prefixes = pricerWebSettings.LabelPrefixes;
            foreach (var s in prefixes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                if (barcode.StartsWith(s,StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike CreateLink, this method has no prefix check, and it reuses the fetched label
        /// object, replacing its links with one new link. An exception from Get, such as a missing
        /// label, lands in the catch, so a label that does not exist gives null rather than being
        /// created.
        /// </summary>
        public async Task<Label?> LinkLabelBarcodeToItemOld(Item item, string barcode)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                if (string.IsNullOrEmpty(barcode))
                {
                    throw new ArgumentException($"'{nameof(barcode)}' cannot be null or empty.", nameof(barcode));
                }

                //If label does not exist to create it for link to item.
                //if it does exist and has different itemid then throw exception (not allowed to set change here).
                var labelToLink = await labelRepo.Get(barcode, "L");
                if (labelToLink != null && labelToLink.FirstLink != null)
                {
                    throw new Exception($"Label {barcode} is already linked to" +
                                        $" item '{labelToLink.FirstLink.ItemId}'");
                }
                labelToLink ??= new Label(barcode);
                labelToLink.Links = new List<Link>
                   {
                       new Link(barcode, item.ItemId)
                   };

                var retVal = await Labels.AddUpdate(labelToLink, "");

                if (retVal > 0)
                {
                    return labelToLink;
                }
                else
                {
                    throw new Exception($"Did not link {item.ItemId} to {barcode}");
                }
            }
            catch (Exception ex)
            {
                dataSource.LogDataLayerMessage(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Logging failures are swallowed so that a status message can never interrupt the
        /// operation it reports on.
        /// </summary>
        public void UpdateStatus(string message)
        {
            try
            {
                dataSource.LogDataLayerMessage(message);
            }
            catch (Exception _)
            {
            }
        }


        public async Task<int> RemoveItemLinks(string itemId)
        {
            try
            {
                if (itemId == null)
                {
                    throw new ArgumentNullException(nameof(itemId));
                }
                // DeleteSubLinks throws when 0 links are removed, so an item with no links is
                // logged as an error and gives 0.
                return await Items.DeleteSubLinks(itemId);
            }
            catch (Exception ex)
            {
                dataSource.LogDataLayerMessage($"Remove item links error: {ex.ToString()}");
            }
            return 0;
        }

        /// <summary>
        /// Returns "" when every field matches, and "Does not exist" when item2 is null. Otherwise
        /// it returns the labels of the differing fields, joined in a fixed order with trailing
        /// spaces. Example: if only Price and Unit differ, the result is "Price Unit ".
        /// </summary>
        public string ItemsMatch(Item item1, Item item2)
        {
            if (item1 == null)
            {
                throw new ArgumentNullException(nameof(item1));
            }
            if (item2 == null)
            {
                return "Does not exist";
            }
            bool idMatch, nameMatch, name2Match, priceMatch, promoPriceMatch, onPromoMatch, unitMatch, primaryUpcMatch, linkedBarcodeMatch;
            // Only the id is compared ignoring case. ItemName is compared exactly, and for the
            // optional strings null and "" count as equal.
            idMatch = item1.ItemId.Equals(item2.ItemId, StringComparison.CurrentCultureIgnoreCase);
            nameMatch = item1.ItemName.Equals(item2.ItemName);
            name2Match = (item1.ItemName2 ?? "") == (item2.ItemName2 ?? "");
            priceMatch = item1.Price == item2.Price;
            promoPriceMatch = item1.PromoPrice == item2.PromoPrice;
            onPromoMatch = item1.OnPromo == item2.OnPromo;
            unitMatch = (item1.Unit ?? "") == (item2.Unit ?? "");
            primaryUpcMatch = (item1.Primary_UPC ?? "") == (item2.Primary_UPC ?? "");
            linkedBarcodeMatch = (item1.LinkedBarcode ?? "") == (item2.LinkedBarcode ?? "");

            string[] matchFields = new string[9] {"ID ", "Desc ", "Desc2 ", "Price ", "PromoPrice ", "On Promo ", "Unit ", "PrimaryUPC ", "Linked Barcode "};

            var misMatches = idMatch ? "" : matchFields[0];
            misMatches += nameMatch ? "" : matchFields[1];
            misMatches += name2Match ? "" : matchFields[2];
            misMatches += priceMatch ? "" : matchFields[3];
            misMatches += promoPriceMatch ? "" : matchFields[4];
            misMatches += onPromoMatch ? "" : matchFields[5];
            misMatches += unitMatch ? "" : matchFields[6];
            misMatches += primaryUpcMatch ? "" : matchFields[7];
            misMatches += linkedBarcodeMatch ? "" : matchFields[8];
            return misMatches;
        }

        public async Task<bool> FlashLabel(string id, FlashParams flashParams)
        {
            // Whitespace-only ids are rejected here, which is stricter than the repository's
            // null-or-empty check.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or whitespace.", nameof(id));
            }

            if (flashParams is null)
            {
                throw new ArgumentNullException(nameof(flashParams));
            }

            // The result is true only for HTTP 200. Not Found and Bad Request arrive as exceptions
            // thrown by the repository, and any other status gives false.
            return await labelRepo.Flash(id, flashParams);

        }
        public async Task<bool> FlashItem(string id, FlashParams flashParams)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or whitespace.", nameof(id));
            }
            if (flashParams is null)
            {
                throw new ArgumentNullException(nameof(flashParams));
            }

            // The result follows the same status rules as FlashLabel, but goes through the item
            // repository.
            return await itemRepo.Flash(id, flashParams);
        }
    }
}
