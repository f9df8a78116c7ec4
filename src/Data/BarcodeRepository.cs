/*
 * Builds an in-memory lookup from scanned barcode text to item number, filled from palm items,
 * count details or orders. Each source item contributes its trimmed barcodes, mapped to its item
 * or SKU number, and also its own number mapped to itself, so scanning a printed item number
 * resolves too. The constructors and CreateDictionary overloads replace the whole map, while
 * AddBarcodes and AddBarcode extend it. When two items share a barcode, TryAdd keeps the first
 * mapping and later ones are only counted.
 */
using LanvaTix.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanvaTix.Data
{
    public class BarcodeRepository
    {
        /// <summary>
        /// Keys are barcodes (trimmed when loaded) and item numbers; values are item numbers.
        /// Lookups use the default case-sensitive string comparer.
        /// </summary>
        private IDictionary<string, string> dict = new Dictionary<string, string>();

        public BarcodeRepository()
        {
            CreateDictionary(new List<CountDetailPlus>());
        }

        public BarcodeRepository(ObservableCollection<PalmItem> palmItems)
        {
            CreateDictionary(palmItems);
        }

        public BarcodeRepository(List<CountDetailPlus> countItems)
        {
            CreateDictionary(countItems);
        }

        public BarcodeRepository(ObservableCollection<Order> orderItems)
        {
            CreateDictionary(orderItems);
        }

        public void AddBarcodes(ObservableCollection<Order> orderItems)
        {
            AddToDictionary(orderItems);
        }

        private void CreateDictionary(ObservableCollection<PalmItem> palmItems)
        {
            // Clearing first means a later call discards all earlier mappings; a null collection
            // then leaves the map empty.
            dict.Clear();
            if (palmItems == null)
                return;

            int dups = 0;
            foreach (PalmItem item in palmItems)
            {
                if (item.BarcodeStrings != null)
                    foreach (var barcode in item.BarcodeStrings)
                    {
                        // Barcodes are trimmed, so " 123 " and "123" share one key; a barcode
                        // already present keeps its first item.
                        bool success = dict.TryAdd(barcode.Trim(), item.ItemNumber);
                        if (!success)
                            dups++;
                    }
                //If the item.ItemNumber isn't already a barcode, then add it as a reference
                dict.TryAdd(item.ItemNumber, item.ItemNumber);
            } // foreach palmItem
        }

        /// <summary>
        /// Unlike the CreateDictionary overloads this does not clear first, so AddBarcodes keeps
        /// the existing mappings and adds the new ones.
        /// </summary>
        private void AddToDictionary(ObservableCollection<Order> items)
        {
            if (items == null)
                return;

            int dups = 0;
            int ctr = 0;
            foreach (Order item in items)
            {
                if (item.Barcodes != null)
                    foreach (var barcode in item.Barcodes)
                    {
                        bool success = dict.TryAdd(barcode.Trim(), item.SKUNum);
                        if (!success)
                            dups++;
                    }
                // The SKU is added untrimmed, and only if no barcode already uses that text.
                dict.TryAdd(item.SKUNum, item.SKUNum);
                ctr++;
            }
        }

        private void CreateDictionary(ObservableCollection<Order> items)
        {
            dict.Clear();
            AddToDictionary(items);
        }
        private void CreateDictionary(List<CountDetailPlus> items)
        {
            dict.Clear();
            if (items == null)
                return;
            int dups = 0;
            int ctr = 0;
            foreach (CountDetailPlus item in items)
            {
                if (item.BarcodeStrings != null)
                    foreach (var barcode in item.BarcodeStrings)
                    {
                        bool success = dict.TryAdd(barcode.Trim(), item.ItemNumber);
                        if (!success)
                            dups++;
                    }
                dict.TryAdd(item.ItemNumber, item.ItemNumber);
                ctr++;
            }
        }
        public bool BarcodeExists(string barcode)
        {
            // The key is not trimmed here, so a barcode with surrounding spaces is not found even
            // though loaded barcodes were trimmed.
            return dict.ContainsKey(barcode);
        }

        public bool AddBarcode(string itemNumber, string barcode)
        {
            // Returns false when the barcode is already mapped; the presence check uses the raw
            // text while the stored key is trimmed.
            return (!dict.ContainsKey(barcode)) ? dict.TryAdd(barcode.Trim(), itemNumber) : false;
        }

        public string LookupItemNumber(string barcode)
        {
            string result = null;
            if (dict == null)
                return barcode;

            result = "";
            // Falls back to returning the input unchanged when no mapping exists, so callers
            // always get a string to use as the item number. Example: with "0123" mapped to "A1",
            // " 0123 " returns "A1" and "X9" returns "X9". A null barcode throws on Trim.
            bool gotIt = dict.TryGetValue(barcode.Trim(), out result);
            return (gotIt == true ? result : barcode);
        }

    }
}
