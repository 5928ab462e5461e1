/*
 * Shows the saved pictures whose media library name contains "FS_" in a Pivot that reuses three
 * slots, however many pictures there are. Each slot's Image.Tag holds the viewerItemList index of
 * the picture it shows. When the selection moves, the other two slots are reloaded with the list
 * neighbors of the new picture, wrapping at both ends, and pictures no longer in any slot drop
 * their cached bitmaps. Loading builds and fills the Pivot, and unloading tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;

using Microsoft.Phone.Controls;

namespace FunShot
{
    public partial class ViewerControl : UserControl
    {
        /// <summary>
        /// Number of recycled Pivot slots; LoadBitmapList fills slots 0 to 2 by position, so this
        /// must be at least three.
        /// </summary>
        private readonly int MAXITEMCOUNT = 3;
        private Pivot pivotViewer;

        /// <summary>
        /// List position of the picture in the selected slot, refreshed from that slot's Tag on
        /// each selection change and by GetSelectedFileIndex.
        /// </summary>
        public int currentBitmapIndex;

        public List<ViewerItem> viewerItemList;

        public ViewerControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ViewerControl_Loaded);
            Unloaded += new RoutedEventHandler(ViewerControl_Unloaded);
        }

        void ViewerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Init Pivot Items 
            InitPivotItems();

            // Load Images 
            LoadBitmapList();
        }
        TextBlock tb;

        private void InitPivotItems()
        {
            // Create the Pivot control
            pivotViewer = new Pivot();
            LayoutRoot.Children.Add(pivotViewer);

            using MediaLibrary ml = new MediaLibrary();
            PictureCollection pcollection = ml.SavedPictures;

            // After unloading the list is left empty rather than null, so a reload refills it
            // instead of appending duplicates.
            if (viewerItemList == null)
            {
                viewerItemList = new List<ViewerItem>();
            }

            for (int i = 0; i < pcollection.Count; i++)
            {
                if (pcollection[i].Name.Contains("FS_") == true)
                {
                    ViewerItem item = new ViewerItem(i);
                    viewerItemList.Add(item);
                }
            }

            // Keeps Settings.ShotCount equal to the number of listed pictures, because the
            // selection handler does nothing while the two differ.
            if (Settings.Instance.ShotCount != viewerItemList.Count)
            {
                Settings.Instance.ShotCount = viewerItemList.Count;
            }

            tb = new TextBlock()
            {
                Width = 150, Height = 50, Margin = new Thickness(0, 640, 0, 0),
                TextAlignment = TextAlignment.Center,
                FontSize = 25,
                Foreground = new SolidColorBrush(Colors.White),
                FontWeight = FontWeights.Bold,
                Text = "1/" + Settings.Instance.ShotCount.ToString(),
            };

            LayoutRoot.Children.Add(tb);

            for (int i = 0; i < MAXITEMCOUNT; i++)
            {
                // Create the PivotItem
                PivotItem pItem = new PivotItem();
                pItem.Margin = new Thickness(0, -10, 0, 0);

                Image newImage = new Image();
                newImage.Margin = new Thickness(0);
                pItem.Content = newImage;

                // Add the PivotItem to the Pivot's collection of items
                pivotViewer.Items.Add(pItem);
            }

            pivotViewer.SelectionChanged += new SelectionChangedEventHandler(pivotViewer_SelectionChanged);
        }

        /// <summary>
        /// Seeds the slots with the last, second-to-last and first list entries, so both neighbors
        /// of slot 0 are already loaded; one picture fills all three slots with entry 0, and two
        /// pictures give 1, 0, 0.
        /// </summary>
        private void LoadBitmapList()
        {
            if (viewerItemList.Count == 0)
            {
                return;
            }

            using MediaLibrary ml = new MediaLibrary();

            (((pivotViewer.Items[0] as PivotItem).Content as Image).Source) = viewerItemList[viewerItemList.Count - 1].GetImage(ml);
            ((pivotViewer.Items[0] as PivotItem).Content as Image).Tag = viewerItemList.Count - 1;
            (((pivotViewer.Items[1] as PivotItem).Content as Image).Source) = viewerItemList[viewerItemList.Count - 2 < 0 ? 0 : viewerItemList.Count - 2].GetImage(ml);
            ((pivotViewer.Items[1] as PivotItem).Content as Image).Tag = viewerItemList.Count - 2 < 0 ? 0 : viewerItemList.Count - 2;
            (((pivotViewer.Items[2] as PivotItem).Content as Image).Source) = viewerItemList[0].GetImage(ml);
            ((pivotViewer.Items[2] as PivotItem).Content as Image).Tag = 0;
        }

        void ViewerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in InitPivotItems.
            pivotViewer.SelectionChanged -= new SelectionChangedEventHandler(pivotViewer_SelectionChanged);

            foreach (PivotItem pi in pivotViewer.Items)
            {
                (pi.Content as Image).Source = null;
                pi.Content = null;
            }

            pivotViewer.Items.Clear();
            LayoutRoot.Children.Clear();

            if (viewerItemList != null)
            {
                for (int i = 0; i < viewerItemList.Count; i++)
                {
                    viewerItemList[i].ClearImage();
                }
                viewerItemList.Clear();
            }
        }

        public Int32 GetSelectedFileIndex()
        {
            currentBitmapIndex = (Int32)((pivotViewer.SelectedItem as PivotItem).Content as Image).Tag;
            return viewerItemList[currentBitmapIndex].GetMediaLibraryIndex();
        }

        private void btnPrevImage_Click(object sender, RoutedEventArgs e)
        {
            // Moving back from the first slot wraps to the last, so the three slots act as a ring.
            if (pivotViewer.SelectedIndex == 0)
            {
                pivotViewer.SelectedIndex = pivotViewer.Items.Count - 1;
                return;
            }
            pivotViewer.SelectedIndex--;
        }

        private void btnNextImage_Click(object sender, RoutedEventArgs e)
        {
            if (pivotViewer.SelectedIndex == (pivotViewer.Items.Count - 1))
            {
                pivotViewer.SelectedIndex = 0;
                return;
            }
            pivotViewer.SelectedIndex++;
        }

        void pivotViewer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewerItemList.Count == 0)
            {
                return;
            }

            if(Settings.Instance.ShotCount != viewerItemList.Count)
            {
                return;
            }

            // nFront and nRear are the slots after and before the selected one in the ring. Moving
            // forward through the slots walks down the list: the slot after gets the entry one
            // lower and the slot before gets the entry one higher, each wrapping around the list.
            int nFront = pivotViewer.SelectedIndex == MAXITEMCOUNT - 1 ? 0 : pivotViewer.SelectedIndex + 1;
            int nRear = pivotViewer.SelectedIndex == 0 ? MAXITEMCOUNT - 1 : pivotViewer.SelectedIndex - 1;

            currentBitmapIndex = (Int32)((pivotViewer.SelectedItem as PivotItem).Content as Image).Tag;

            Int32 nIndexOfViewerItem = currentBitmapIndex == 0 ? viewerItemList.Count - 1 : currentBitmapIndex - 1;
            Int32 nIndexRearOfNextViewerItem = currentBitmapIndex == viewerItemList.Count - 1 ? 0 : currentBitmapIndex + 1;

            // The Tags of both neighbor slots are read before they are overwritten, to learn which
            // pictures are leaving view.
            Int32 nIndexOfPrevFront = (Int32)(((pivotViewer.Items[nRear] as PivotItem).Content as Image).Tag);
            Int32 nIndexOfPrevRear = (Int32)(((pivotViewer.Items[nFront] as PivotItem).Content as Image).Tag);

            using MediaLibrary ml = new MediaLibrary();

            ((pivotViewer.Items[nRear] as PivotItem).Content as Image).Source = viewerItemList[nIndexRearOfNextViewerItem].GetImage(ml);
            ((pivotViewer.Items[nRear] as PivotItem).Content as Image).Tag = nIndexRearOfNextViewerItem;
            ((pivotViewer.Items[nFront] as PivotItem).Content as Image).Source = viewerItemList[nIndexOfViewerItem].GetImage(ml);
            ((pivotViewer.Items[nFront] as PivotItem).Content as Image).Tag = nIndexOfViewerItem;

            if (tb != null)
            {
                // Counts from the end of the list: with 5 pictures, entry 4 shows "1/5" and entry
                // 0 shows "5/5".
                tb.Text = (Settings.Instance.ShotCount - currentBitmapIndex).ToString() + "/" + Settings.Instance.ShotCount.ToString();
            }

            // A picture is released only if no slot still shows it. With 5 pictures, moving from
            // the slot holding 4 to the slot holding 3 refills the neighbors with 2 and 4; the old
            // neighbors were 4 and 0, so only entry 0 is cleared.
            if (nIndexOfPrevFront != currentBitmapIndex && nIndexOfPrevFront != nIndexOfViewerItem && nIndexOfPrevFront != nIndexRearOfNextViewerItem)
            {
                viewerItemList[nIndexOfPrevFront].ClearImage();
            }
            if (nIndexOfPrevRear != currentBitmapIndex && nIndexOfPrevRear != nIndexOfViewerItem && nIndexOfPrevRear != nIndexRearOfNextViewerItem)
            {
                viewerItemList[nIndexOfPrevRear].ClearImage();
            }
        }
    }
}
