using Foundation;
using System.CodeDom.Compiler;

namespace Gotham_Mac
{
	partial class AgreementsView
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
