// Stand-in for the Office ribbon interfaces (Microsoft.Office.Core), which the host implements or
// calls. Declarations only, with the members the add-in uses. RibbonControl is the control object
// the host hands to the ribbon callbacks.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    /// <summary>A ribbon control as the host passes it to a callback.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag, object context)
        {
            Id = id;
            Tag = tag;
            Context = context;
        }

        public string Id { get; }
        public string Tag { get; }
        public object Context { get; }
    }
}
