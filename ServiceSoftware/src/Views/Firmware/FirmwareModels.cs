/*
 * Bindable descriptor records for a firmware screen: one for a computer, one for a board camera
 * and one for a board's firmware. The board records pair current and expected version strings with
 * status flags. Every property follows the same NotifierBase pattern. The setter returns early
 * when the new value equals the stored one; otherwise it stores the value and calls Notify with
 * the property's name, so bound views refresh only on real changes. No property is derived from
 * another: the flags are set by whatever code fills these objects and are not computed from the
 * version strings here.
 */
using GalvoTro.WPF.Core;

namespace ServiceSoftware.Views.Firmware
{
    /// <summary>
    /// Holds only a name and a current version; unlike the two board descriptors below, it has no
    /// expected version and no status flags.
    /// </summary>
    class ComputerDescriptor : NotifierBase
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                Notify(nameof(Name));
            }
        }

        private string _currentVersion;
        public string CurrentVersion
        {
            get => _currentVersion;
            set
            {
                // String == compares by value, so assigning an equal string raises no
                // notification, and assigning null when the field is already null also returns
                // early.
                if (_currentVersion == value)
                {
                    return;
                }
                _currentVersion = value;
                Notify(nameof(CurrentVersion));
            }
        }
    }

    /// <summary>
    /// Camera counterpart of BoardFirmwareDescriptor: current and expected camera versions plus an
    /// out-of-date flag, without the update-selection and download flags.
    /// </summary>
    class BoardCameraDescriptor : NotifierBase
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                Notify(nameof(Name));
            }
        }

        private string _currentCameraVersion;
        public string CurrentCameraVersion
        {
            get => _currentCameraVersion;
            set
            {
                if (_currentCameraVersion == value)
                {
                    return;
                }
                _currentCameraVersion = value;
                Notify(nameof(CurrentCameraVersion));
            }
        }

        private string _expectedCameraVersion;
        public string ExpectedCameraVersion
        {
            get => _expectedCameraVersion;
            set
            {
                if (_expectedCameraVersion == value)
                {
                    return;
                }
                _expectedCameraVersion = value;
                Notify(nameof(ExpectedCameraVersion));
            }
        }

        /// <summary>
        /// Stored exactly as given and not recomputed when either camera version changes, so the
        /// code filling this object must keep it consistent with them.
        /// </summary>
        private bool _firmwareOutOfDate;
        public bool FirmwareOutOfDate
        {
            get => _firmwareOutOfDate;
            set
            {
                if (_firmwareOutOfDate == value)
                {
                    return;
                }
                _firmwareOutOfDate = value;
                Notify(nameof(FirmwareOutOfDate));
            }
        }
    }

    /// <summary>
    /// Per-board firmware state: a name, current and expected versions, and three independent flags
    /// for being out of date, being chosen for update and having a download running.
    /// </summary>
    class BoardFirmwareDescriptor : NotifierBase
    {
        private string _boardName;
        public string BoardName
        {
            get => _boardName;
            set
            {
                if (_boardName == value)
                {
                    return;
                }
                _boardName = value;
                Notify(nameof(BoardName));
            }
        }

        private string _currentFirmwareVersion;
        public string CurrentFirmwareVersion
        {
            get => _currentFirmwareVersion;
            set
            {
                if (_currentFirmwareVersion == value)
                {
                    return;
                }
                _currentFirmwareVersion = value;
                Notify(nameof(CurrentFirmwareVersion));
            }
        }

        private string _expectedFirmwareVersion;
        public string ExpectedFirmwareVersion
        {
            get => _expectedFirmwareVersion;
            set
            {
                if (_expectedFirmwareVersion == value)
                {
                    return;
                }
                _expectedFirmwareVersion = value;
                Notify(nameof(ExpectedFirmwareVersion));
            }
        }

        /// <summary>
        /// Independent of FirmwareOutOfDate; neither setter touches the other flag, so the two can
        /// hold any combination.
        /// </summary>
        private bool _firmwareToUpdate;
        public bool FirmwareToUpdate
        {
            get => _firmwareToUpdate;
            set
            {
                if (_firmwareToUpdate == value)
                {
                    return;
                }
                _firmwareToUpdate = value;
                Notify(nameof(FirmwareToUpdate));
            }
        }

        private bool _firmwareOutOfDate;
        public bool FirmwareOutOfDate
        {
            get => _firmwareOutOfDate;
            set
            {
                if (_firmwareOutOfDate == value)
                {
                    return;
                }
                _firmwareOutOfDate = value;
                Notify(nameof(FirmwareOutOfDate));
            }
        }

        /// <summary>
        /// Like the other flags, a change here notifies only its own name; no other property of
        /// this object is raised with it.
        /// </summary>
        private bool _downloadingInProgress;
        public bool DownloadingInProgress
        {
            get => _downloadingInProgress;  
            set
            {
                if (_downloadingInProgress == value)
                {
                    return;
                }
                _downloadingInProgress = value;
                Notify(nameof(DownloadingInProgress));
            }
        }
    }
}
