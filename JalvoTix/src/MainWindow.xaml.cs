/*
 * Drives a seven-panel wizard: the user picks MP3 or WAV files, chooses either the connected pens
 * or one folder as the target, and enters a starting sticker number. Each file is then passed to
 * A18codec.Convert2A18 with consecutive numbers. The field __ind_state, through StateMachine_Next,
 * decides which panel is visible. Button handlers move between panels, and a BackgroundWorker does
 * the conversion off the UI thread; its completion handler then shows either the finish or the
 * cancel panel. The pen list is filled from UsbManager at start and on the sticker step, and its
 * StateChanged events keep it current. The Focusable flags of the pen and folder buttons record
 * which target was chosen.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using A18Codec_NS;
using iTuner;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Reflection;
using System.Windows.Resources;

namespace JalvoTix
{
    /// <summary>
    /// MainWindow.xaml 
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starting number parsed from the sticker box. The worker adds one per converted file, so
        /// after a run it holds the number that follows the last file's number.
        /// </summary>
        uint isticker = 0;
        /// <summary>
        /// A disk counts as a pen when its Model contains any of these substrings.
        /// </summary>
        private string[] USB_FACTORY_CODE = { "DRP5100" };
        /// <summary>
        /// Empty means no folder has been chosen. Choosing the pen target clears it.
        /// </summary>
        private string destFolder = "";
        
        private UsbManager usbman = new UsbManager();
        /// <summary>
        /// Disks accepted as pens. The UI thread adds and removes entries, and the worker reads a
        /// copy of this list.
        /// </summary>
        private List<UsbDisk> connectedUsbDevice = new List<UsbDisk>();
        /// <summary>
        /// When true, every disk counts as a pen, whatever its Model.
        /// </summary>
        readonly bool bAnydisk = false;
        /// <summary>
        /// Staging folder for the pen target. Files are converted here once and then copied to each
        /// pen.
        /// </summary>
        private readonly string tmppath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jaldetiatemp");
        /// <summary>
        /// Bound to the list box. Its order decides which sticker number each file gets.
        /// </summary>
        private IList<Item> _items = new ObservableCollection<Item>();
        private Point _dragStartPoint;
        private string buildver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Settings folder under the roaming application data folder. It holds the file that
        /// records which build's license was accepted.
        /// </summary>
        private string config_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RaldeNix";
        private string version_file;
        public MainWindow()
        {
            InitializeComponent();
            // Built here rather than in the field initialiser, which cannot read the instance
            // field config_folder. The folder is created next so that writing this file in
            // but_next0_MouseDown finds its directory.
            version_file = config_folder + "\\eula_ok.txt";
            if (!Directory.Exists(config_folder)) Directory.CreateDirectory(config_folder);

            // The list shows each Item's Name, while FullPath is what gets converted.
            lstbox_selfiles.DisplayMemberPath = "Name";
            lstbox_selfiles.ItemsSource = _items;
            // Hooks drag start for reordering rows. ListBoxItem_Drop handles the drop side.
            lstbox_selfiles.PreviewMouseMove += this.ListBox_PreviewMouseMove;
            lbNumfiles.Content = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The scan runs before the event is hooked, so the first pen count comes from a full
            // scan rather than from single events.
            Scan_USB_Connection();
            usbman.StateChanged += UsbPenStateChanged ;
            // __ind_state is still 0 here, so 99 selects the license panel and 0 selects file
            // selection.
            if (Show_EULA())
            {
                StateMachine_Next(99);
            }
            else
            {
                StateMachine_Next(0);
            }
        }

        /// <summary>
        /// from start, check the USB connections
        /// </summary>
        private void Scan_USB_Connection()
        {
            // Rebuilds the pen list from scratch, so pens unplugged since the last scan drop out.
            UsbDiskCollection disks = usbman.GetAvailableDisks();
            connectedUsbDevice.Clear();
            foreach (UsbDisk disk in disks)
            {
                foreach (string ucode in USB_FACTORY_CODE)
                {
                    if (disk.Model.Contains(ucode)|| bAnydisk)
                    {
                        connectedUsbDevice.Add(disk);
                        Debug.Print("<startup> USB plugin drive:" + disk.Name);
                        // Stops after the first matching code, so a disk matching several codes is
                        // added only once.
                        break;
                    }
                   
                }
            }
            Update_Pen_Number();
        }

        /// <summary>
        /// Shows the pen-count badge: the Tag holds the picture path, ten or more pens share the
        /// num_10 picture, and zero pens hide the badge.
        /// </summary>
        private void Update_Pen_Number()
        {
            img_num.Visibility = Visibility.Visible;

            switch (connectedUsbDevice.Count)
            {
                case 0: img_num.Tag = "res/pen/num_1.png"; img_num.Visibility = Visibility.Hidden; break;
                case 1: img_num.Tag = "res/pen/num_1.png"; break;
                case 2: img_num.Tag = "res/pen/num_2.png"; break;
                case 3: img_num.Tag = "res/pen/num_3.png"; break;
                case 4: img_num.Tag = "res/pen/num_4.png"; break;
                case 5: img_num.Tag = "res/pen/num_5.png"; break;
                case 6: img_num.Tag = "res/pen/num_6.png"; break;
                case 7: img_num.Tag = "res/pen/num_7.png"; break;
                case 8: img_num.Tag = "res/pen/num_8.png"; break;
                case 9: img_num.Tag = "res/pen/num_9.png"; break;
                default: img_num.Tag = "res/pen/num_10.png"; break;
            }
            // The pen button is usable only while at least one pen is present.
            but_pen.IsEnabled = img_num.Visibility == Visibility.Visible;
            if (!but_pen.IsEnabled)
            {
                // If the pen was the chosen target, that choice is dropped and Next is disabled,
                // so the user must pick a target again.
                if (but_pen.Focusable)
                {
                    but_pen.Focusable = false;
                    but_next2.IsEnabled = false;
                }
            }
        }

        
        /// <summary>
        /// Handles plug and unplug events. Only disks matching a factory code, or any disk while
        /// bAnydisk is set, change the pen list.
        /// </summary>
        private void UsbPenStateChanged (UsbStateChangedEventArgs e)
        {
            bool bNewPen = false;
            foreach (string ucode in USB_FACTORY_CODE)
            {
                if (e.Disk.Model.Contains(ucode) || bAnydisk)
                {
                    bNewPen = true;
                    break;
                }

            }
            if (bNewPen || bAnydisk)
            {

                if (e.State == UsbStateChange.Connected)
                {
                    connectedUsbDevice.Add(e.Disk);
                    Debug.Print("USB plugin drive:" + e.Disk.Name);
                    if (String.IsNullOrEmpty(e.Disk.Volume))// empty
                    {
                        DriveInfo drive = new DriveInfo(e.Disk.Name);
                    }
                }
                else if (e.State == UsbStateChange.Removed || e.State == UsbStateChange.Plugged)
                {
                    Debug.Print("USB Removed drive:" + e.Disk.Name);

                    foreach (UsbDisk disk in connectedUsbDevice)
                    {
                        // Matches by substring of the disk name, and removes the first match only.
                        if (disk.Name.Contains(e.Disk.Name))
                        {
                            // The break right after Remove is needed, because continuing the
                            // foreach after changing the list would throw.
                            connectedUsbDevice.Remove(disk);
                            break;
                        }
                    }
                    // The step stays 3 from the progress screen until back or restart, so removing
                    // a pen cancels the run only while the worker still runs; the finish and cancel
                    // screens stay.
                    if (__ind_state == 3 && bg_worker != null && bg_worker.IsBusy) // check jaldetia audio pen plug
                    {
                        this.but_endconvert_Click(null, null);
                    }
                }
                // Refreshes the badge and may clear a pen choice that has lost its last pen.
                Update_Pen_Number();
            }

        }
        /// <summary>
        /// A left press on any part of the window that does not handle the press itself drags the
        /// window.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();

        }


        private void But_help_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            // Each left click toggles the help tooltip. but_help_tooltip_MouseLeave closes it
            // again.
            but_help_tooltip.IsOpen =  !but_help_tooltip.IsOpen;
        }

        private void But_min_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            WindowState = WindowState.Minimized;
        }

        private void But_exit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            this.Close();
        }


        private void But_selfiles_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            // Picks files for the list. This replaces the current list, unlike
            // imgAdd_MouseLeftButtonDown, which appends.
            var dialog = new OpenFileDialog { Multiselect = true, Title = "Wähle die Audio-Dateien zum Umwandeln aus", Filter = "Audio Files(*.mp3; *.wav)|*.mp3;*.wav|All files(*.*)|*.*" };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                string[] safenames = dialog.SafeFileNames;
                string[] names = dialog.FileNames;
                _items.Clear();
                // SafeFileNames and FileNames are parallel, so index i gives the short name and
                // full path of the same file.
                for (int i = 0; i < safenames.Length; i++)
                {
                    _items.Add(new Item(safenames[i], names[i], true));
                }
                lbNumfiles.Content = _items.Count.ToString() + " Datei(en) ausgewählt";
            }
        }

        /// <summary>
        /// Files dropped on the picture replace the list. Only names whose upper-cased extension
        /// contains WAV or MP3 are kept, so a.Mp3 qualifies.
        /// </summary>
        private void Image_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                int nAc = 0;
                // The list is cleared even when no dropped file qualifies; the count label then
                // stays empty.
                _items.Clear();
                lbNumfiles.Content = "";
                for (int i = 0; i < filenames.Length; i++)
                {
                    if (System.IO.Path.GetExtension(filenames[i]).ToUpper().Contains("WAV") || System.IO.Path.GetExtension(filenames[i]).ToUpper().Contains("MP3"))
                    {
                        _items.Add(new Item(System.IO.Path.GetFileName(filenames[i]),filenames[i],false));
                        nAc++;
                    }
                }

                if (nAc > 0)
                {
                    lbNumfiles.Content = _items.Count.ToString() + " Datei(en) ausgewählt";
                }
            }
        }
    

        private void But_next1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StateMachine_Next(1);

        }

        /// <summary>
        /// Base step of the wizard: 0 file selection, 1 target choice, 2 sticker entry, 3 progress.
        /// The finish, cancel and license panels never store their step here.
        /// </summary>
        private int __ind_state = 0;
        /// <summary>
        /// Shows the panel for __ind_state + iNext. Only sums 1 to 3 become the new state. Example:
        /// from step 2, Next(1) gives 3, which shows progress and stores 3. Completion then calls
        /// Next(1), giving 4, which shows finish while the state stays 3.
        /// </summary>
        private void StateMachine_Next(int iNext)
        {
            cstep0.Visibility = Visibility.Hidden;    // intro
            cstep1.Visibility = Visibility.Hidden;    //select
            cstep2.Visibility = Visibility.Hidden;    // select dest folder
            cstep3.Visibility = Visibility.Hidden;    // input sticker num
            cstep4.Visibility = Visibility.Hidden;    // progressing copy
            cstep5.Visibility = Visibility.Hidden;     // finish copy
            cstep6.Visibility = Visibility.Hidden; // cancel convert

            // Clears keyboard focus, so it does not stay on a control of the panel just hidden.
            Keyboard.ClearFocus();
            switch (__ind_state + iNext)
            {
                case 99:
                    cstep0.Visibility = Visibility.Visible;
                    break;


                // Reached as 3 + 2, from cancellation or a failed run.
                case 5:
                    cstep6.Visibility = Visibility.Visible;
                    break;


                case 4:
                    cstep5.Visibility = Visibility.Visible;
                    break;

                case 3:
                    cstep4.Visibility = Visibility.Visible;
                    __ind_state = iNext + __ind_state;
                    break;

                case 2:
                    cstep3.Visibility = Visibility.Visible;
                    txtstickernum.Focus();
                    // Rescans the pens when sticker entry opens, so the pen count and pen choice
                    // are current before conversion starts.
                    Scan_USB_Connection();
                    __ind_state = iNext + __ind_state;
                    break;

                case 1:
                    cstep2.Visibility = Visibility.Visible;
                    __ind_state = iNext + __ind_state;
                    // Next is enabled only if a target is already chosen, for example on coming
                    // back from sticker entry.
                    but_next2.IsEnabled = but_pen.Focusable || but_folder.Focusable;
                    break;
                case 0:
                // Any other sum lands here, including 3 + 99 = 102 from the restart button, and
                // resets the wizard to file selection.
                default:
                    cstep1.Visibility = Visibility.Visible;
                    __ind_state = 0;
                    break;
            }
        }

        /// <summary>
        /// Marks the pens as the target and clears any folder choice. The button is only enabled
        /// while pens are present.
        /// </summary>
        private void But_pen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            but_pen.Focusable = true;
            but_folder.Focusable = false;
            txt_DestFolder.Text = "";
            destFolder = "";
            but_next2.IsEnabled = true;

        }

        private void But_folder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            // The pen choice is cleared before the dialog opens, so even a cancelled dialog leaves
            // the pen unchosen.
            but_pen.Focusable = false;
            CommonOpenFileDialog openFileDlg = new CommonOpenFileDialog();
            openFileDlg.Title = "Wähle den Zielordner aus";
            openFileDlg.IsFolderPicker = true;
            openFileDlg.AddToMostRecentlyUsedList = false;
            openFileDlg.AllowNonFileSystemItems = false;
            openFileDlg.EnsureFileExists = true;
            openFileDlg.EnsurePathExists = true;
            openFileDlg.EnsureReadOnly = false;
            openFileDlg.EnsureValidNames = true;
            openFileDlg.Multiselect = false;
            openFileDlg.ShowPlacesList = true;


            if (openFileDlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                destFolder = openFileDlg.FileName;
                txt_DestFolder.Text = destFolder;
            }

            // If the dialog was cancelled but a folder was chosen earlier, that folder stays the
            // target.
            if (destFolder.Length > 0)
            {
                but_next2.IsEnabled = true;
                but_folder.Focusable = true;
            }
        }

        private void But_next2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StateMachine_Next(1);
        }

        /// <summary>
        /// From step 1, -1 gives 0, back to file selection.
        /// </summary>
        private void But_back2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StateMachine_Next(-1);
        }

        /// <summary>
        /// Step 3: entering sticker num
        /// is this condition true , do -> to convertion
        /// </summary>
        private void But_convert3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Empty or non-numeric text throws FormatException, and values above the uint
                // range throw OverflowException; the catch below shows either message.
                isticker = Convert.ToUInt32(txtstickernum.Text);
                // Accepts 100000 and up. For example, 099999 parses to 99999 and is refused.
                if (isticker < 100000)
                {
                    lberrorbox.Content = "Bitte geben Sie eine 6-stellige Codenummer ein";
                    lberrorbox.Visibility = Visibility.Visible;
                    return;
                }
                // The pen choice is cleared when the last pen is unplugged, so the target is
                // chosen again on the previous step.
                if (!but_pen.Focusable && !but_folder.Focusable)
                {
                    // From step 2, -1 gives 1, the target choice panel.
                    StateMachine_Next(-1);
                    return;
                }
                // The worker starts before the progress panel is shown. Its completion is posted
                // back to this UI thread, so Next(1) has already set the state to 3 when the
                // completion handler runs.
                Copy2Destination();// next is on background worker 
                StateMachine_Next(1);
                
            }
            catch (System.Exception err)
            {
                lberrorbox.Content = err.Message;
                lberrorbox.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// From step 2, -2 gives 0, straight back to file selection.
        /// </summary>
        private void But_back3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StateMachine_Next(-2);
        }

        private void Txtstickernum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides an old error message.
            lberrorbox.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Created anew for each run, and null until the first conversion.
        /// </summary>
        private BackgroundWorker bg_worker = null;
        private void Copy2Destination()
        {

            bg_worker = new BackgroundWorker();
            bg_worker.WorkerReportsProgress = true;
            bg_worker.WorkerSupportsCancellation = true;
            bg_worker.ProgressChanged += Bg_worker_ProgressChanged;
            bg_worker.RunWorkerCompleted += Bg_worker_RunWorkerCompleted;
            bg_worker.DoWork += Bg_worker_DoWork;
            // The target choice goes in as the argument, so the worker does not have to read the
            // button's dependency property off the UI thread.
            bg_worker.RunWorkerAsync(but_pen.Focusable);       // pass option to the background 
        }

        /// <summary>
        /// 888 and 999 are codes outside the 0 to 100 percentage range. 888 carries a pen name and
        /// 999 an error message. Otherwise UserState is the zero-based index of the file being
        /// converted.
        /// </summary>
        private void Bg_worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 888)
            {
                lbstatus.Content = "Kopiere auf den Jaldetia Audiostift " + e.UserState.ToString();
            }
            else if (e.ProgressPercentage == 999)
            {
                MessageBox.Show(e.UserState.ToString());
            }
            else
            {
                lbstatus.Content = "Wandle Dateien um " + e.UserState.ToString() + "(" + e.ProgressPercentage.ToString() + "%)";
            }
        }
        private void Bg_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled or failed gives step 3 + 2 = the cancel screen. Normal completion gives
            // step 3 + 1 = the finish screen.
            if (e.Cancelled || e.Error != null)
                StateMachine_Next(2);
            else
                StateMachine_Next(1);
        }

        /// <summary>
        /// copy folder
        /// </summary>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
            {
                Debug.Print("source files " + file.FullName);
                file.CopyTo(System.IO.Path.Combine(target.FullName, file.Name), true);
            }
                
        }

        /// <summary>
        /// Runs on a worker thread. Cancellation is checked only between files and between pens, so
        /// the current conversion or copy finishes first. An exception sets e.Cancel, which leads
        /// to the cancel panel.
        /// </summary>
        private void Bg_worker_DoWork(object sender, DoWorkEventArgs e)
        {
         

            bool bpen = (bool)e.Argument;
            if (bpen)
            {
                // Old staging content is removed first, so files from an earlier cancelled or
                // failed run are not copied.
                if (Directory.Exists(tmppath)) Directory.Delete(tmppath, true);
                try
                {
                    // i and isticker advance together, so file i gets the starting number plus i.
                    // For example, a start of 611112 with three files gives 611112, 611113 and
                    // 611114.
                    for (int i = 0; i < _items.Count; i++, isticker++)
                    {
                        if (bg_worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // Percentage before the file starts. With three files that gives 0, 33 and
                        // 66, so 100 is never reported.
                        int pg = (i * 100) / _items.Count;
                        bg_worker.ReportProgress(pg, i);
                        A18codec.Convert2A18(_items[i].FullPath, isticker.ToString(),tmppath);

                    }
                    DirectoryInfo source = new DirectoryInfo(tmppath);

                    // A copy of the list is walked, as the UI thread adds and removes pens while
                    // this runs.
                    foreach (UsbDisk pen in connectedUsbDevice.ToArray())
                    {
                        if (bg_worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // The files go to the root of each pen. For example, a Name of E: gives
                        // E:\.
                        string drivepath = pen.Name + "\\";
                        bg_worker.ReportProgress(888, pen.Name);
                        CopyFilesRecursively(source, new DirectoryInfo(drivepath));
                        Debug.Print("copying files to  " + drivepath);
                    }
                    // Reached only after every pen is copied. A cancel or an error leaves the
                    // staging folder, which the next run removes at the start.
                    Directory.Delete(tmppath, true);
                    
                }
                catch (System.Exception erx)
                {
                    Debug.Print("copying files error ->" + erx.Message);
                    // The message box is raised from the UI side of ReportProgress. e.Cancel then
                    // sends the completion handler to the cancel panel.
                    bg_worker.ReportProgress(999, erx.Message);
                    e.Cancel = true;

                }

            }
            else  // destfolder
            {
                try {
                    for (int i = 0; i < _items.Count; i++, isticker++)
                    {
                        if (bg_worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        int pg = (i * 100) / _items.Count;
                        bg_worker.ReportProgress(pg, i);
                        // The folder target skips staging; Convert2A18 gets destFolder directly.
                        A18codec.Convert2A18(_items[i].FullPath, isticker.ToString(),destFolder);
                    }
                }
                catch (System.Exception erx)
                {
                    bg_worker.ReportProgress(999, erx.Message);
                    e.Cancel = true;
                }

            }
        }

        /// <summary>
        /// Also called by UsbPenStateChanged with null arguments. It only requests cancellation,
        /// then shows the cancel panel at once (3 + 2 = 5). The completion handler later shows the
        /// same panel again.
        /// </summary>
        private void but_endconvert_Click(object sender, RoutedEventArgs e)
        {
            if (bg_worker != null && bg_worker.IsBusy)
            {
                bg_worker.CancelAsync();
            }
            StateMachine_Next(2);
        }

        private void But_goodbye_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void But_restart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // From the finish or cancel panel the state is 3, so 3 + 99 = 102 falls to the default
            // case. This gives file selection, not the license panel.
            Clear_all_value();
            StateMachine_Next(99);// work around to go first
        }
        private void Clear_all_value()
        {
            _items.Clear();
            lbNumfiles.Content = "";
            imgDelete.Visibility = Visibility.Hidden;

            lberrorbox.Focus();
            txtstickernum.KeepWatermarkOnGotFocus = true;
            txtstickernum.Text = "";
            txtstickernum.Watermark = "611112";

            // Both target flags are cleared, so the target must be chosen again.
            but_pen.Focusable  = but_folder.Focusable = false;
            txt_DestFolder.Text = "";
        }
        /// <summary>
        /// Walks up the visual tree from the parent of child, one level per call, and returns the
        /// first ancestor of type T, or null at the root.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }

        /// <summary>
        /// A drag starts only with the left button held and the pointer moved beyond the system
        /// drag distance from _dragStartPoint. Both positions are measured against the window. The
        /// dragged data is the row's Item, which ListBoxItem_Drop reads back by type.
        /// </summary>
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = this._dragStartPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Get the dragged ListBoxItem
                ListBoxItem listBoxItem =
                    FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (listBoxItem != null)
                {
                    DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.Move);
                    Debug.Print("ListBox_PreviewMouseMove");
                }
            }
        }
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._dragStartPoint = e.GetPosition(null);
            Debug.Print("ListBoxItem_PreviewMouseLeftButtonDown");
        }

        /// <summary>
        /// A file drop replaces the list using the same extension rule as Image_Drop. A row dropped
        /// onto another row reorders the list instead.
        /// </summary>
        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                int nAc = 0;

                _items.Clear();
                lbNumfiles.Content = "";

                for (int i = 0; i < filenames.Length; i++)
                {
                    if (System.IO.Path.GetExtension(filenames[i]).ToUpper().Contains("WAV") || System.IO.Path.GetExtension(filenames[i]).ToUpper().Contains("MP3"))
                    {
                        _items.Add(new Item(System.IO.Path.GetFileName(filenames[i]),filenames[i],false));
                        nAc++;
                    }

                    
                }

                if (nAc > 0)
                {
                    lbNumfiles.Content = _items.Count.ToString() + " Datei(en) ausgewählt";
                }
                else {
                    lbNumfiles.Content = "";
                }
            }
            // others item is dropped
            else if (sender is ListBoxItem)
            {
                Debug.Print("ListBoxItem_Drop");
                Item source = e.Data.GetData(typeof(Item)) as Item;
                Item target = ((ListBoxItem)(sender)).DataContext as Item;

                int sourceIndex = lstbox_selfiles.Items.IndexOf(source);
                int targetIndex = lstbox_selfiles.Items.IndexOf(target);

                Move(source, sourceIndex, targetIndex);
            }
        }

        /// <summary>
        /// Insert comes before remove, so indices shift. [A,B,C,D] moving A from 0 onto C at 2
        /// inserts at 3, giving [A,B,C,A,D], then removes index 0, giving [B,C,A,D]. Moving D from
        /// 3 onto B at 1 inserts at 1, then removes index 4, giving [A,D,B,C].
        /// </summary>
        private void Move(Item source, int sourceIndex, int targetIndex)
        {
            if (sourceIndex < targetIndex)
            {
                _items.Insert(targetIndex + 1, source);
                _items.RemoveAt(sourceIndex);
            }
            else
            {
                // In this branch the insert lands at or before the source, pushing the old copy
                // one place on; that is why its index goes up by one.
                int removeIndex = sourceIndex + 1;
                if (_items.Count + 1 > removeIndex)
                {
                    _items.Insert(targetIndex, source);
                    _items.RemoveAt(removeIndex);
                }
            }
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Prints the folder of the running assembly to the debug output.
            string exePathletter = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            Debug.Print("Hyperlink_RequestNavigate " + exePathletter );
        }

        private void lstbox_selfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The delete icon is visible only while a row is selected.
            if (lstbox_selfiles.SelectedIndex >=0)
                imgDelete.Visibility = Visibility.Visible;
            else
                imgDelete.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Appends the chosen files to the current list instead of replacing it.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var dialog = new OpenFileDialog { Multiselect = true, Title = "Wähle die Audio-Dateien zum Umwandeln aus", Filter = "Audio Files(*.mp3; *.wav)|*.mp3;*.wav|All files(*.*)|*.*" };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                string[] safenames = dialog.SafeFileNames;
                string[] names = dialog.FileNames;
                for (int i = 0; i < safenames.Length; i++)
                {
                    _items.Add(new Item(safenames[i], names[i],true));
                }
                if (_items.Count > 0)
                    lbNumfiles.Content = _items.Count.ToString() + " Datei(en) ausgewählt";
                else
                    lbNumfiles.Content = "";
            }

        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lstbox_selfiles.SelectedIndex >= 0)
            {
                // Removes the selected row from the bound collection, which also updates the list
                // box.
                _items.RemoveAt(lstbox_selfiles.SelectedIndex);
                if (_items.Count > 0)
                    lbNumfiles.Content = _items.Count.ToString() + " Datei(en) ausgewählt";
                else
                    lbNumfiles.Content = "";

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the link by passing its NavigateUri to Process.Start.
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        private void but_help_tooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            but_help_tooltip.IsOpen = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Accepting the license stores the current build version, so Show_EULA skips the license
        /// until the version changes. A write error is shown, but the wizard still moves on to file
        /// selection.
        /// </summary>
        private void but_next0_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                using (StreamWriter wfile = new StreamWriter(version_file))
                {
                    wfile.WriteLine(buildver);
                    wfile.Close();
                }
          
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            StateMachine_Next(0);
        }

        /// <summary>
        /// Returns true when the license panel is needed: the file is missing or its text does not
        /// contain buildver. In that case it also loads the license text into the panel.
        /// </summary>
        private bool Show_EULA()
        {
            bool bfirst = true;
            if (File.Exists(version_file))
            {
                using (StreamReader rfile = new StreamReader(version_file))
                {
                    string line = rfile.ReadToEnd();
                    if (line.Contains(buildver))
                    {
                        bfirst = false;
                    }
                    
                    rfile.Close();
                }
            }
             if(bfirst)
             {
              
                try
                {
                    // The relative path resolves against the current working directory. Any load
                    // failure is swallowed, and the license panel still opens, without text.
                    using (var stream = new FileStream(@".\res\EULA_de.rtf", FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Loading into the selection of the empty box puts the whole RTF document
                        // into it.
                        rtf_eula.Selection.Load(stream, DataFormats.Rtf);
                        rtf_eula.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    
                }
                catch { }
            }

            return bfirst;
        }
    }
}
