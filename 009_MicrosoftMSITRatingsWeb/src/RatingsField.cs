/*
 * Defines a text column type whose rendering on forms is handed to RatingsFieldControl. Each read
 * of FieldRenderingControl builds a new control and binds it to this field by its internal name.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;

namespace Microsoft.MSIT.Ratings.Web
{
    [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel=true)]
    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel=true)]
    public class RatingsField : SPFieldText
    {
        public RatingsField(SPFieldCollection fields, string fieldName) :
			base(fields, fieldName)
        {
        }
        public RatingsField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
        }
        public override BaseFieldControl FieldRenderingControl
        {
            get 
            { 
                BaseFieldControl control = new RatingsFieldControl(this);
                // Binding by internal name keeps the control on this column even if the display
                // name changes.
                control.FieldName = InternalName;

                return control;
            }
        }
    }
}
