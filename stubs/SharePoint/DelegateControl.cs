// Stand-in for SharePoint's delegate control (as its master page places AdditionalPageHead): the
// controls that the features activated on the farm, the request's web application, site and web
// register for its ControlId (<Control Id ControlClass ControlAssembly | ControlSrc Sequence/> in their
// element manifests), the lowest Sequence first, all of them only with AllowMultipleControls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    public partial class DelegateControl : Control
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/sharepoint/";

        public string ControlId { get; set; }
        public bool AllowMultipleControls { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPContext context = SPContext.Current;
            IEnumerable<SPFeature> features = SPFarm.Local.Features.Concat(context.Site.WebApplication.Features)
                .Concat(context.Site.Features).Concat(context.Web.Features);
            List<XElement> controls = new List<XElement>();
            foreach (SPFeatureDefinition definition in features.Select(f => SPFeatureDefinition.Installed(f.DefinitionId)).Where(d => d != null))
                foreach (XElement elements in definition.ElementManifests)
                    controls.AddRange(elements.Elements(ns + "Control").Where(c => FarmStore.Attr(c, "Id") == ControlId));
            controls = controls.OrderBy(c => int.Parse(FarmStore.Attr(c, "Sequence") ?? "100")).ToList();
            foreach (XElement control in AllowMultipleControls ? controls : controls.Take(1))
                Controls.Add(FarmStore.Attr(control, "ControlSrc") != null ? Page.LoadControl(FarmStore.Attr(control, "ControlSrc"))
                    : (Control)FarmStore.Create(FarmStore.Attr(control, "ControlAssembly"), FarmStore.Attr(control, "ControlClass")));
        }
    }
}
