/*
 * ISkin exposes one read-only Control to render, and IToolpartSkin extends it with a settable
 * configuration string, a read-only configuration id, and settable skin and button titles.
 */
using System.Web.UI;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    public interface ISkin
    {
        Control SkinControl
        {
            get;
        }
    }

    public interface IToolpartSkin : ISkin
    {
        string Configuration
        {
            get;
            set;
        }

        string ConfigurationID
        {
            get;
        }
        string SkinTitle
        {
            get;
            set;
        }
        string ButtonTitle
        {
            get;
            set;
        }
    }
}
