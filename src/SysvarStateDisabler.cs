/*
 * Disables SysvarState for one named system variable, using that name both as Sysvar and as the
 * inherited identifier.
 */
namespace Autodesk.AutoCAD.MacroRecorder
{
    public class SysvarStateDisabler
        : ExplicitStateDisabler
    {
        private string m_sysvar;

        public SysvarStateDisabler(string sysvar)
            : base(typeof(SysvarState))
        {
            m_sysvar = sysvar;
            m_identifier = sysvar;
        }

        public string Sysvar
        {
          get { return m_sysvar; }
        }
    }
}
