// Stand-in for iTuner's UsbManager, which no registry here serves. It lists the USB disks through
// WMI and looks again once a second: StateChanged is raised on the thread that made the manager,
// Connected for a disk that has appeared and Removed for one that has gone.
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Threading;

namespace iTuner
{
    public enum UsbStateChange
    {
        Connected,
        Removed,
        Plugged
    }

    public class UsbDisk
    {
        public UsbDisk(string name, string model, string volume)
        {
            Name = name;
            Model = model;
            Volume = volume;
        }

        /// <summary>
        /// The drive, such as E:
        /// </summary>
        public string Name { get; private set; }
        public string Model { get; private set; }
        public string Volume { get; private set; }
    }

    public class UsbDiskCollection : List<UsbDisk>
    {
    }

    public class UsbStateChangedEventArgs
    {
        public UsbStateChangedEventArgs(UsbStateChange state, UsbDisk disk)
        {
            State = state;
            Disk = disk;
        }

        public UsbStateChange State { get; private set; }
        public UsbDisk Disk { get; private set; }
    }

    public delegate void UsbStateChangedEventHandler(UsbStateChangedEventArgs e);

    public class UsbManager
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Timer timer;
        private UsbDiskCollection known;

        public event UsbStateChangedEventHandler StateChanged;

        public UsbManager()
        {
            timer = new Timer(Poll);
            timer.Change(0, Timeout.Infinite);
        }

        public UsbDiskCollection GetAvailableDisks()
        {
            var disks = new UsbDiskCollection();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType = 'USB'"))
            {
                foreach (ManagementObject drive in searcher.Get())
                    foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                        foreach (ManagementObject logical in partition.GetRelated("Win32_LogicalDisk"))
                            disks.Add(new UsbDisk((string)logical["Name"], (string)drive["Model"], (string)logical["VolumeName"]));
            }
            return disks;
        }

        // The first look only notes the disks that are there; each later one reports the change.
        private void Poll(object state)
        {
            UsbDiskCollection now = GetAvailableDisks();
            if (known != null)
            {
                foreach (UsbDisk disk in now.Where(d => !known.Any(k => k.Name == d.Name)))
                    Raise(UsbStateChange.Connected, disk);
                foreach (UsbDisk disk in known.Where(k => !now.Any(d => d.Name == k.Name)))
                    Raise(UsbStateChange.Removed, disk);
            }
            known = now;
            timer.Change(1000, Timeout.Infinite);
        }

        private void Raise(UsbStateChange change, UsbDisk disk)
        {
            dispatcher.BeginInvoke((System.Action)(() => StateChanged?.Invoke(new UsbStateChangedEventArgs(change, disk))));
        }
    }
}
