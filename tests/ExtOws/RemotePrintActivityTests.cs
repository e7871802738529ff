/*
 * Tests the remote print job store and the activity center rows built from it. Each test first
 * clears the resource module registry and registers the activity center string module, from which
 * rows take their texts, and gets a fresh app folder through developer settings initialized under
 * a unique name; Dispose clears the registry and deletes that folder. Jobs are saved through one
 * store and loaded by another to check the file round trip, then turned into rows whose titles,
 * bodies, dates and buttons follow the job's status id.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Storage;
using Xunit;
using Instance = IXVEVO.ResourceInstance.HPResourceInstance;

namespace Tests.ExtOws
{
    /// <summary>
    /// Remote print jobs as the remote print path stores them (ConnectedRemoteJobStorage in the app's
    /// storage folder) and as the activity center shows them (ActivityViewRec with the ActivityCenter
    /// strings, registered as MainWindowController registers them).
    /// </summary>
    [Collection("ResourceModuleRegistry")]
    public class RemotePrintActivityTests : IDisposable
    {
        readonly DeveloperSettings _devSettings = new DeveloperSettings();
        readonly HPFileSystem _fileSystem;

        public RemotePrintActivityTests()
        {
            ResourceModule.UnregisterAll();
            ResourceModule.Register<ActivityCenterResources.OSX.ActivityCenterResourceModule, Instance>(this);
            // Wait is used because a constructor cannot await; the guid gives each test its own
            // storage folder.
            _devSettings.Initialize("ExtOwsTests-" + Guid.NewGuid().ToString("N")).Wait();
            _fileSystem = new HPFileSystem(_devSettings, null);
        }

        public void Dispose()
        {
            ResourceModule.UnregisterAll();
            if (Directory.Exists(_devSettings.GetLocalStorageFolder()))
            {
                Directory.Delete(_devSettings.GetLocalStorageFolder(), true);
            }
        }

        /// <summary>
        /// The registered string module, looked up on each use; rows read their titles and bodies
        /// from it.
        /// </summary>
        static IResourceInstance Strings => ResourceModule.GetRegisteredInstance(ResourceModuleId.ActivityCenter);

        [Fact]
        public async Task StoredJobsAreShownInProgressFirst()
        {
            // The remote print path loads the store, adds the sent job and saves it.
            var store = new ConnectedRemoteJobStorage();
            Assert.True(await store.Load(_fileSystem));
            store.AddEntry(new ConnectedRemoteJob { JobID = 8, DocumentName = "Report.pdf", StatusID = (uint)RemoteJobStatusIDs.IPP_SUCCESS, StartTime = DateTime.Now.AddDays(-1) });
            store.AddEntry(new ConnectedRemoteJob { JobID = 9, DocumentName = "Q&A.pdf", StatusID = (uint)RemoteJobStatusIDs.SEND_STARTING });
            // Save returns how many jobs it wrote, here the 2 added.
            Assert.Equal(2u, await store.Save(_fileSystem));

            // The activity center reads the file again and builds a row for each job.
            var shown = new ConnectedRemoteJobStorage();
            await shown.Load(_fileSystem);
            shown.MarkEntriesAsSeenByUser();
            // Each row is built from a job, a null second argument and the registered strings.
            var rows = shown.Entries.Select(job => new ActivityViewRec(job, null, Strings)).ToList();

            // Entry ids 2 and 1 are the store's own numbers, not the job ids 9 and 8; job 9, still
            // sending, comes first.
            Assert.Equal(new uint[] { 2, 1 }, rows.Select(r => r.EntryID).ToArray());
            Assert.Equal("Print job processing", rows[0].TitleText);
            // The & in the document name comes back escaped as &amp; in the body text.
            Assert.Equal("Q&amp;A.pdf is being processed.", rows[0].BodyText);
            Assert.True(rows[0].IsInProgress);
            Assert.True(rows[0].HasCancelBtn);
            Assert.Equal("Job printed", rows[1].TitleText);
            // A start time one day back gives the relative text Yesterday.
            Assert.Equal("Yesterday", rows[1].RelativeDateTimeText);
            Assert.True(rows[1].HasClearNotificationBtn);
            Assert.All(shown.Entries, job => Assert.False(job.IsFlagSet((uint)RemoteJobRecFlags.SEEN_BY_USER)));
        }

        [Fact]
        public void JobsOfSevenDaysAndClearedJobsAreRemoved()
        {
            var store = new ConnectedRemoteJobStorage();
            // Job 1 is exactly seven days old when built and a little older by the time
            // RemoveExpiredJobs runs, so it goes; job 2 at 6.9 days stays.
            store.AddEntry(new ConnectedRemoteJob { JobID = 1, StartTime = DateTime.Now.AddDays(-7) });
            store.AddEntry(new ConnectedRemoteJob { JobID = 2, StartTime = DateTime.Now.AddDays(-6.9) });
            store.AddEntry(new ConnectedRemoteJob { JobID = 3, StartTime = DateTime.Now });
            // Job 3 is new but flagged as expired, so it is removed too.
            store.FindJobEntry(3).SetFlag(ConnectedRemoteJobStorage.NotificationFlags_ExpiredJob);

            // True when something was removed; the second call finds nothing left to remove and
            // returns false.
            Assert.True(store.RemoveExpiredJobs());
            Assert.Equal(new[] { 2 }, store.Entries.Select(job => job.JobID).ToArray());
            Assert.False(store.RemoveExpiredJobs());
        }

        [Fact]
        public void StatusChangeRewritesTheRow()
        {
            var job = new ConnectedRemoteJob { DocumentName = "Photo.jpg", PrinterMakeModel = "ENVY", StatusID = (uint)RemoteJobStatusIDs.SEND_STARTING };
            var row = new ActivityViewRec(job, null, Strings);

            // Setting StatusID on the row rebuilds its title, body, date text and buttons from the
            // new status.
            row.StatusID = (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_CANCELLED;
            Assert.Equal("Job canceled", row.TitleText);
            Assert.Equal("Printing of Photo.jpg was cancelled.", row.BodyText);
            Assert.Equal(string.Empty, row.DateTimeText);
            Assert.False(row.HasCancelBtn);
            Assert.True(row.HasClearNotificationBtn);

            // An id the activity center does not know keeps the texts and buttons of the last one.
            row.StatusID = 12345;
            // The row's StatusID setter writes through to the job it wraps.
            Assert.Equal(12345u, job.StatusID);
            Assert.Equal("Job canceled", row.TitleText);
            Assert.Equal((uint)2, row.Buttons);
        }

        [Fact]
        public void JobThatFinishesAfterProcessingShowsItsDateAgain()
        {
            var job = new ConnectedRemoteJob { DocumentName = "Photo.jpg", StatusID = (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_PROCESSING };
            var row = new ActivityViewRec(job, null, Strings);
            // A job still processing shows no date.
            Assert.Equal(string.Empty, row.DateTimeText);

            row.StatusID = (uint)ActivityViewRec.XmlTokenValue.eXK_ACTIVITY_CENTER_STATUS_COMPLETED;
            Assert.Equal("Job printed", row.TitleText);
            // On completion the date returns, led by the start time in the long date format D.
            Assert.StartsWith(job.StartTime.ToString("D"), row.DateTimeText);
        }
    }
}
