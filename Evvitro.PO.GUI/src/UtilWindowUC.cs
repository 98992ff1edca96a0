/*
 * Static helpers shared by windows and user controls: they play a named alert sound, fill
 * ComboBoxes with key/value pairs, flatten transfer sub-products into inventory Body rows, and
 * search the visual tree for a child of a given type. Every combo filler first clears the box and
 * sets SelectedValuePath to Key and DisplayMemberPath to Value, so SelectedValue returns the long
 * key of the chosen KeyValuePair. The try/catch blocks rethrow unchanged, so exceptions reach the
 * caller as they were raised.
 */
using Evvitro.PO.Backend.Entities.Inventory;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Transfers;
using System.Media;
using System.IO;
using Body = Evvitro.PO.Backend.Entities.Inventory.Body;

namespace Evvitro.PO.GUI
{
    public static class UtilWindowUC
    {
        /// <summary>
        /// Builds BaseDirectory + Sounds/ + name + .wav and silently skips a missing file;
        /// SoundPlayer.Play plays asynchronously, so the call returns before the sound ends.
        /// </summary>
        public static void Alert(string sound)
        {
            string url =  AppDomain.CurrentDomain.BaseDirectory + "Sounds/" + sound + ".wav";
            if (File.Exists(url))
            {
                System.Media.SoundPlayer sp = new SoundPlayer(url);
                sp.Play();
            }
        }
        public enum WindowId
        {
            SubProductInProcess = 1,
            SubProductTransferScannedDetail = 2,
        }

        /// <summary>
        /// Offers page sizes 20, 30 and 50 and preselects 20, the first item.
        /// </summary>
        public static void FillPageSizeDDL(ComboBox cb)
        {
            try
            {
                cb.Items.Clear();
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Items.Add(new KeyValuePair<long, string>(20, "20"));
                cb.Items.Add(new KeyValuePair<long, string>(30, "30"));
                cb.Items.Add(new KeyValuePair<long, string>(50, "50"));
                cb.SelectedIndex = 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Produces one Body per batch of each sub-product, copying the sub-product id onto every
        /// batch row: two transfers with three and one batches give four bodies in that order. An
        /// empty list yields an empty list; a null list or null Batches throws.
        /// </summary>
        public static List<Body> GetBodies(List<SubProductTransfer> SubProductsTransfer)
        {
            try
            {
                List<Body> bodies = new List<Body>();

                for (int i = 0; i < SubProductsTransfer.Count; i++)
                {
                    foreach (var batch in SubProductsTransfer[i].Batches)
                    {
                        bodies.Add(new Backend.Entities.Inventory.Body()
                        {
                            SelectedProductId = SubProductsTransfer[i].SubProductId,
                            SelectedPresentationId = batch.PresentationId,
                            Quantity = batch.QuantityProduced,
                            Batch = batch.Batch
                        });
                    }       
                }

                return bodies;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// When applyOptionDefault is true, a placeholder pair of optionValueDefault and
        /// optionTextDefault goes ahead of the items, so index 0 is the placeholder; with it off,
        /// index 0 is the first item. With no optionValueSelected the first entry is selected,
        /// otherwise SelectedValue is set to that string.
        /// </summary>
        public static void FillComboBox(ComboBox cb, List<Item> listItems, bool applyOptionDefault = true, string optionTextDefault = "", long optionValueDefault = 0, string optionValueSelected = null)
        {
            try
            {
                cb.Items.Clear();
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                if (applyOptionDefault)
                {
                    cb.Items.Add(new KeyValuePair<long, string>(optionValueDefault, optionTextDefault));
                }
                foreach (var item in listItems)
                {
                    cb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
                if (optionValueSelected is null)
                {
                    cb.SelectedIndex = 0;
                }
                else
                {
                    cb.SelectedValue = optionValueSelected;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills the box the same way as the Item overload, taking Id and Name from each Product.
        /// </summary>
        public static void FillComboBox(ComboBox cb, List<Product> listItems, bool applyOptionDefault = true, string optionTextDefault = "", long optionValueDefault = 0, string optionValueSelected = null)
        {
            try
            {
                cb.Items.Clear();
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                if (applyOptionDefault)
                {
                    cb.Items.Add(new KeyValuePair<long, string>(optionValueDefault, optionTextDefault));
                }
                foreach (var item in listItems)
                {
                    cb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
                if (optionValueSelected is null)
                {
                    cb.SelectedIndex = 0;
                }
                else
                {
                    cb.SelectedValue = optionValueSelected;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fixed transfer status list with keys 0, -1, 1, 2, 3 and 4, where the 0 entry stands for
        /// all statuses. No index is forced, so the selection comes only from optionValueSelected.
        /// </summary>
        public static void FillComboBoxStatusTransfer(ComboBox cb, string optionValueSelected)
        {
            try
            {
                cb.Items.Clear();
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";
                cb.Items.Add(new KeyValuePair<long, string>(0, "Todos"));
                cb.Items.Add(new KeyValuePair<long, string>(-1, "Pendiente"));
                cb.Items.Add(new KeyValuePair<long, string>(1, "En proceso"));
                cb.Items.Add(new KeyValuePair<long, string>(2, "Rechazadas"));
                cb.Items.Add(new KeyValuePair<long, string>(3, "Exitosas"));
                cb.Items.Add(new KeyValuePair<long, string>(4, "Canceladas"));
                cb.SelectedValue = optionValueSelected;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree below depObj: each child is tested
        /// before its own descendants and the first match wins, so a match deep in an earlier child
        /// beats a later direct child. depObj itself is never returned, and a null start or no
        /// match gives null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
    where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i <
        VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

    }
}
