using System.Windows.Forms;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;

namespace Lorronex.Vs.Php.RemoteServices.UI {
	public partial class WebCopyDialog : Form{

		// Constructor.

		public WebCopyDialog(SecureFTPConnection connection){
			// The panes exist only after InitializeComponent, so the shared connection is assigned
			// afterwards.
			InitializeComponent();
			
			// Set the panes' ExFTPConnection properties to
			// the given connection.
			
			localList.Connection = remoteList.Connection = syncView.Connection =
			    connection;
		}
	}
}
