using AppKit;

namespace Gotham_Mac.About
{
    /// <summary>
    /// Gives the sharing service the user picks the subject it was created with (the mail's
    /// subject when the log file is mailed).
    /// </summary>
    public class SharingServicePickerDelegate : NSSharingServicePickerDelegate
    {
        private readonly string _subject;

        public SharingServicePickerDelegate(string subject)
        {
            _subject = subject;
        }

        public override void DidChooseSharingService(NSSharingServicePicker sharingServicePicker, NSSharingService service)
        {
            if (service != null)
            {
                service.Subject = _subject;
            }
        }
    }
}
