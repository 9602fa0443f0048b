using System.Windows.Forms;

namespace IMAlertsStudio
{
  // SKELETON: each form gets its own file (issue 4); this file is deleted then.
  public class frmSenders : Form { }
  public class frmSelectFrom : Form { public ComboBox txtSender = new ComboBox(); }
  public class frmSubjectLine : Form { public TextBox txtSubjectLine = new TextBox(); public string _strSubjectLine; }
  public class frmLogon : Form { public TextBox txtUri = new TextBox(); public TextBox txtPassword = new TextBox(); public CheckBox optSavePassword = new CheckBox(); }
  public class frmConfirmSignOut : Form { }
  public class abAbout : Form { }
}
