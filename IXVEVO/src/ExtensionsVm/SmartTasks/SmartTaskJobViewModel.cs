/*
 * Bindable holder for one smart task job's name, id, state and error text; each setter raises
 * change notification only when the value actually differs, and ToString joins the four backing
 * fields into one log line.
 */
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
	public class SmartTaskJobViewModel : BindableBase
	{
		private string _name;
		private string _jobId;
		private string _jobState;
		private string _errorString;

		public string Name
		{
			get { return _name; }
			set { if (_name != value) { SetProperty(ref _name, value); } }
		}

		public string Id
		{
			get { return _jobId; }
			set { if (_jobId != value) { SetProperty(ref _jobId, value); } }
		}

		public string State
		{
			get { return _jobState; }
			set { if (_jobState != value) { SetProperty(ref _jobState, value); } }
		}
		public string ErrorString
		{
			get { return _errorString; }
			set { if (_errorString != value) { SetProperty(ref _errorString, value); } }
		}

		public override string ToString()
		{
			return "STJobVm: name:" + _name + " id:" + _jobId + " state:" + _jobState + " err:" + _errorString;
		}

		/// <summary>
		/// All four values start null until set.
		/// </summary>
		public SmartTaskJobViewModel()
		{
		}
	}
}
