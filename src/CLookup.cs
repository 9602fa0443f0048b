using System.Data;

namespace IMAlertsStudio
{
  // SKELETON: filled by the lookup work (issue 6).
  public class CLookup
  {
    public void vStartLookup(string strTarget) { }
    public void vWaitForLookupsToFinish() { }
    public void vGetLookupTable(out DataTable dt) { dt = null; }
  }
}
