using System;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    /// <summary>
    /// The organization chooser's answers, and the sign-in callback the set-up web page is sent back with.
    /// </summary>
    public partial class OwsWebContentVm
    {
        private UserOrg _chosenOrg;

        /// <summary>
        /// The organization the user picked in the chooser that DisplayOrgSelector shows.
        /// </summary>
        public void OrgSelectionHandler(UserOrg selectedOrg)
        {
            _chosenOrg = selectedOrg;
        }

        /// <summary>
        /// The chooser is closed: the sign-in ends with the chosen organization and the pending action goes on.
        /// </summary>
        public async Task OrgChooserDoneHandler()
        {
            _logger?.LogEnter(() => $"org:{_chosenOrg?.OrgId}");
            DisplayOrgSelector = false;
            await FinishSigninHp(_chosenOrg, _fromUserSession);
            _logger?.LogExit();
        }

        /// <summary>
        /// The sign-in page came back to the app's callback address; true when it carries a code (the user signed in).
        /// </summary>
        public bool HandleCallbackUrl(Uri uri)
        {
            var query = uri?.Query ?? string.Empty;
            var parameters = query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            var hasCode = false;
            foreach (var parameter in parameters)
            {
                if (parameter.StartsWith("error=", StringComparison.Ordinal))
                {
                    _logger?.LogError($"HandleCallbackUrl: {parameter}");
                    return false;
                }
                hasCode |= parameter.StartsWith("code=", StringComparison.Ordinal);
            }
            return hasCode;
        }
    }
}
