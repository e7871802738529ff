/*
 * Models where a smart task sends its output: print, email and save-to-cloud, each sharing title,
 * icon and selection state from a common base. DestinationViewModel either builds the three with
 * defaults from a resource instance, or deep-copies them from another instance and ties the copies
 * to a given main view model. SaveToDestination seeds its cloud entries from the main view model's
 * Repositories and works out its own selection from whether any entry is switched on. Switching a
 * CloudDestinationType entry through its property raises a change notification and passes the new
 * value to the smart task view model's ConnectRepoDestination.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.SmartTasks;
using HPResourceInstance.Abstractions;
using IXVEVO.SmartAppChimera;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.SwaggerServices;
using IXVEVO.Jarvis.SysUtils;
using HPCloudPhotos.PCL;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
    public class DestinationViewModel: BindableBase
    {
        private readonly SmartTasksMainViewModel _stmainVm;
        public PrintDestination Print { get; }
        public EmailDestination Email { get; }
        public SaveToDestination SaveTo { get; }

        /// <summary>
        /// Print selection does not count here; only Email or a save-to entry makes this true.
        /// </summary>
        public bool HasCloudSelected => Email.IsSelected || SaveTo.IsSelected;

        public DestinationViewModel(IResourceInstance resourceInstance, SmartTasksMainViewModel stmainVm)
        {
            _stmainVm = stmainVm; 
            Print = new PrintDestination(resourceInstance);
            Email = new EmailDestination(resourceInstance);
            SaveTo = new SaveToDestination(resourceInstance, _stmainVm);
        }

        /// <summary>
        /// When other is null, Print, Email and SaveTo stay null, so callers must pass a source
        /// before reading them or HasCloudSelected.
        /// </summary>
        public DestinationViewModel(DestinationViewModel other, SmartTasksMainViewModel stmainVm)
        {
            _stmainVm = stmainVm;
            if (other != null)
            {
                this.Print = new PrintDestination(other.Print);
                this.Email = new EmailDestination(other.Email);
                this.SaveTo = new SaveToDestination(other.SaveTo, _stmainVm);
            }
        }      

    }
    public class PrintDestination : DestinationProperties
    {
        public string Copies { get; set; }
        public PrintConfigColor Color { get; set; }
        public PrintConfigPrintDuplex Duplex { get; set; }

        public bool IsSkippedByUser { get; set; }


        /// <summary>
        /// Copies is kept as text and starts at "1"; Color and Duplex keep their enum defaults
        /// until set.
        /// </summary>
        public PrintDestination(IResourceInstance resourceInstance) : base(resourceInstance) { Copies = "1"; }

        public PrintDestination(PrintDestination other) : base(other)
        {
            if (other != null)
            {
                Copies = other.Copies;
                Color = other.Color;
                Duplex = other.Duplex;
                IsSkippedByUser = other.IsSkippedByUser;
            }
        }

    }
    public class EmailDestination : DestinationProperties
    {
        public List<string> Recipients { get; }
        public string Subject { get; set; }
        public string Message { get; set; }

        public EmailDestination(IResourceInstance resourceInstance) : base(resourceInstance) 
        {
            Recipients = new List<string>();
        }

        public EmailDestination(EmailDestination other) : base(other)
        {
            if (other != null)
            {
                Message = other.Message;
                Subject = other.Subject;
            }
            // A new list is always built, so editing the copy's recipients never changes the
            // source; a null source gives an empty list.
            Recipients = new List<string>(other?.Recipients ?? Enumerable.Empty<string>());
        }
    }
    public class DestinationProperties : BindableBase
    {
        private bool _isSelected;

        protected readonly IResourceInstance _resourceInstance;
        public string Title { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Virtual so SaveToDestination can work out selection from its cloud entries instead of
        /// this field; SetProperty is only reached on a real change.
        /// </summary>
        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                    SetProperty(ref _isSelected, value);
            }
        }

        public DestinationProperties(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;
        }

        /// <summary>
        /// Selection is copied into the field, not through the property, so no change is raised and
        /// a derived setter that throws is never called. For a SaveToDestination source,
        /// other.IsSelected is read through its override, which reads the source's cloud entries. A
        /// null source leaves every field at its default, including a null resource instance.
        /// </summary>
        public DestinationProperties(DestinationProperties other)
        {
            if (null != other)
            {
                Title = other.Title;
                Icon = other.Icon;
                _isSelected = other.IsSelected;
                _resourceInstance = other._resourceInstance;
            }
        }
    }
    public class SaveToDestination : DestinationProperties
    {

        private readonly ObservableCollection<CloudDestinationType> _cloudDestinations;
        private readonly SmartTasksMainViewModel _stmainVm;
        public ObservableCollection<CloudDestinationType> SupportedCloudDestinations => _cloudDestinations;

        /// <summary>
        /// One entry is added per repository, in repository order. Destination is assigned before
        /// IsCloudDestinationSelected in the initializer, so a repository that is already selected
        /// goes through the setter and calls ConnectRepoDestination with the right destination name
        /// while this object is still being built.
        /// </summary>
        public SaveToDestination(IResourceInstance resourceInstance, SmartTasksMainViewModel stmainVm) : base(resourceInstance)
        {
            _stmainVm = stmainVm;
            _cloudDestinations = new ObservableCollection<CloudDestinationType>();
            // remove all items from current list.
            _cloudDestinations?.Clear();
            if (_stmainVm?.Repositories != null)
            {
                foreach (var repo in _stmainVm.Repositories)
                {
                    _cloudDestinations.Add(new CloudDestinationType(_stmainVm)
                    {
                        Destination = repo.Destination,
                        DisplayName = repo.DisplayName,
                        Icon = repo.Icon,
                        IsCloudDestinationSelected = repo.IsCloudDestinationSelected
                    });
                }
            }
        }

        /// <summary>
        /// Entries are copied with CloudDestinationType's copy constructor, which writes the
        /// selection field directly, so copying never calls ConnectRepoDestination.
        /// </summary>
        public SaveToDestination(SaveToDestination other, SmartTasksMainViewModel stmainVm) : base(other)
        {
            _stmainVm = stmainVm;
            _cloudDestinations = new ObservableCollection<CloudDestinationType>();

            if(other != null){
                foreach (var repo in other._cloudDestinations)
                {
                    _cloudDestinations.Add(new CloudDestinationType(repo, _stmainVm));
                }
            }
        }

        /// <summary>
        /// Selection is true when at least one cloud entry is on; to change it, toggle entries or
        /// call SetCloudSelected, since assigning here throws.
        /// </summary>
        public override bool IsSelected
        {
            get => _cloudDestinations.Any(d => d.IsCloudDestinationSelected);
            set => throw new InvalidOperationException("SaveToDestination.IsSelected should not be set!!!");
        }

        /// <summary>
        /// Lazy queries: each enumeration reflects the toggles at that moment, in collection order,
        /// giving the destination key or the display name.
        /// </summary>
        public IEnumerable<string> SelectedDestinations => _cloudDestinations
            .Where(d => d.IsCloudDestinationSelected)
            .Select(d => d.Destination);

        public IEnumerable<string> SelectedDestinationsForDisplay => _cloudDestinations
            .Where(d => d.IsCloudDestinationSelected)
            .Select(d => d.DisplayName);

        /// <summary>
        /// Matches the first entry whose Destination equals typeString with an exact,
        /// case-sensitive comparison. A null or empty string, or no match, changes nothing. An
        /// actual change goes through the setter and so reaches ConnectRepoDestination.
        /// </summary>
        public void SetCloudSelected(string typeString, bool val = true)
        {
            if (!string.IsNullOrEmpty(typeString))
            {
                var cloudDest = _cloudDestinations.FirstOrDefault(d => d.Destination.Equals(typeString));
                if (cloudDest != null && cloudDest.IsCloudDestinationSelected != val)
                {
                    cloudDest.IsCloudDestinationSelected = val;
                }
            }
        }
    }

    public class CloudDestinationType : BindableBase
    {
        private bool _isCloudDestinationSelected;
        private string _destination;
        private Uri _icon;
        private string _displayName;
        private readonly SmartTasksMainViewModel _stMainVm;

        /// <summary>
        /// Looked up on each access, so with no main view model, or no smart task view model on it,
        /// toggles are not passed on.
        /// </summary>
        public SmartTaskViewModel StVm => _stMainVm?.SmartTaskVm;

        /// <summary>
        /// Order in the setter: store, notify bindings, then tell the smart task view model;
        /// setting the same value does none of these.
        /// </summary>
        public bool IsCloudDestinationSelected
        {
            get => _isCloudDestinationSelected;
            set
            {
                if (_isCloudDestinationSelected != value)
                {
                    _isCloudDestinationSelected = value;
                    OnPropertyChanged(nameof(IsCloudDestinationSelected));
                    StVm?.ConnectRepoDestination(Destination, value);

                }
            }
        }

        /// <summary>
        /// Unlike the selection flag, DisplayName, Icon and Destination raise a change on every
        /// assignment, even when the value is the same.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public Uri Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Destination
        {
            get => _destination;
            set
            {
                _destination = value;
                OnPropertyChanged(nameof(Destination));
            }
        }

        public CloudDestinationType(SmartTasksMainViewModel stmainVm)
        {
            _stMainVm = stmainVm;
        }

        /// <summary>
        /// Selection is written to the field, bypassing the setter, so the copy starts in the same
        /// state without calling ConnectRepoDestination.
        /// </summary>
        public CloudDestinationType(CloudDestinationType other, SmartTasksMainViewModel stmainVm)
        {
            _stMainVm = stmainVm;
            if (other != null)
            {
                this.DisplayName = other.DisplayName;
                this.Icon = other.Icon;
                this.Destination = other.Destination;
                this._isCloudDestinationSelected = other.IsCloudDestinationSelected;
            }
        }

        /// <summary>
        /// Used as a readable dump, for example "destName:X toggleVal:ON displayName:Y".
        /// </summary>
        public override string ToString()
        {
            return "destName:" + Destination + " toggleVal:" + (IsCloudDestinationSelected ? "ON" : "OFF") + " displayName:" + DisplayName;
        }
    }
}
